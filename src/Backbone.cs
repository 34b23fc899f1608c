/*
 * Starts up and coordinates the whole game from the Unity side. Start sets the data paths and the
 * screen mode, then builds the styles, sound, store and loading screen over two deferred steps,
 * and chains the loading coroutines before bringing up the main menu. Load and StartGame stop any
 * running model, clear the previous session's UI and scene, and hand a new model to ModelThread;
 * the exit and menu methods reverse this. Update drives the render thread, sound reloading, a
 * timed autosave and the model's real-time counter, but only after reachedMainMenu is set.
 * Resolution and language changes run behind the transition screen and rebuild the background, the
 * menu and the game UI.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Vectrosity;
using ZalsaRix.Fbx;

/// <summary>
/// Singleton component that holds the long-lived managers and UI roots; BaseGameObject.backbone
/// returns its instance.
/// </summary>
public class Backbone : SingletonPrefab<Backbone>
{
    public const string GAME_NAME = "Megaquarium";

    /// <summary>
    /// Set by SetUpUserDataPath and ends in a slash, so file and folder names can be appended
    /// directly.
    /// </summary>
    public static string USER_DATA_PATH;
    /// <summary>
    /// Set in Start from Application.dataPath, with a trailing slash.
    /// </summary>
    public static string GAME_DATA_PATH;

    public const float NATIVE_SCREEN_HEIGHT = 1080f;
    public const float NATIVE_SCREEN_WIDTH = 1920f;
    /// <summary>
    /// Backing fields for the lazily resolved properties below.
    /// </summary>
    private Camera _uiCamera;
    private ResourceManager _resourceManager;
    private MeshStore _meshStore;
    private CameraControl _worldCamera;
    /// <summary>
    /// Created once by LoadGameData and reused when the game data is reloaded.
    /// </summary>
    public WorkerThreadManager workerThreadManager;
    public MeshControllerManager meshControllerManager = new MeshControllerManager();

    public UIBaseLayer uiBaseLayer;
    public MainMenu mainMenu;
    public DropdownAtHand dropdownAtHand;
    public GameScene gameScene;
    public GameUI gameUI;
    public WorldUI worldUI;
    public ImageWrapper background;
    public DiagnosticUI diagnosticUI;
    public LoadingScreen loadingScreen;

    public Control control;
    public Store store;
    public FBXImporter fbxImporter;
    public TransitionScreen transitionScreen;
    public SoundManager soundManager;
    public StorefrontManager storefront;
    /// <summary>
    /// Set by both Load overloads and cleared only when StartGame's transition has faded out, so a
    /// second Load during that window is ignored.
    /// </summary>
    public bool initialisingNewGame;
    [HideInInspector]
    public bool reachedMainMenu;

    /// <summary>
    /// Counts frames, not seconds; at the 60 fps target, 180 frames is about three seconds between
    /// sound reloads.
    /// </summary>
    int reloadSoundTimer;
    /// <summary>
    /// Real-time snapshot used to add elapsed time to the model's realSeconds; it is reset on
    /// resume and game start so time spent in the menu is not counted.
    /// </summary>
    float lastRealTime;

    /// <summary>
    /// Public and static so the user folder under Documents can be resolved without an instance.
    /// </summary>
    public static void SetUpUserDataPath()
    {
        USER_DATA_PATH = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/My Games/Megaquarium/";
    }

    public Camera uiCamera
    {
        get
        {
            // Unity's null check is also true for a destroyed object, so the camera is looked up
            // again by name in that case; if no object has that name, GetComponent is called on
            // null and throws.
            if(_uiCamera == null)
            {
                _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
            }
            return _uiCamera;
        }
    }

    public ResourceManager resourceManager
    {
        get
        {
            // Looks only on the GameObject that carries Backbone.
            if (_resourceManager == null)
            { 
                _resourceManager = GetComponent<ResourceManager>();
            }
            return _resourceManager;
        }
    }

    public MeshStore meshStore
    {
        get
        {
            if (_meshStore == null)
            {
                _meshStore = GetComponent<MeshStore>();
            }
            return _meshStore;
        }
    }

    public CameraControl worldCamera
    {
        get
        {
            if (_worldCamera == null)
            {
                _worldCamera = GameObject.Find("WorldCamera").GetComponent<CameraControl>();
            }
            return _worldCamera;
        }
    }

    void Start()
    {
        // Physics is no longer stepped automatically; any simulation has to be stepped by code.
        Physics.autoSimulation = false;
        PrintMemoryUsage("Start");

        ThreadProfiler.Init();

        // Paths are set first because all later loading reads them.
        GAME_DATA_PATH = Application.dataPath + "/GameData/";
        SetUpUserDataPath();

        // Makes the tween library destroy the old tween when a new one targets the same property.
        Go.duplicatePropertyRule = GoDuplicatePropertyRuleType.DestroyOldTween;
        
        TestCode.DoTestCodePreLoad();

        // Must run before the resolution change below, which reads nativeRes when switching into
        // exclusive fullscreen.
        DetectNativeResolution();

        string initialResString = GlobalSave.instance.GetGenericSetting("resolution", default(string));
        // On the first run no resolution is stored, so the current one is saved as the setting.
        if (initialResString == null)
        {
            initialResString = Utility.GetIdFromResolution(Screen.currentResolution);
            GlobalSave.instance.SetGenericSetting("resolution", initialResString);
        }
        // Applied instantly because the transition screen does not exist yet.
        ChangeResolutionAndScreenMode(initialResString, GlobalSave.instance.GetGenericSetting("screenMode", "fullscreenWindow"), true);

        PrintMemoryUsage("After changing resolution");

        Cursor.lockState = GlobalSave.instance.GetCursorMode();
        ModelThread.limitModelThread = GlobalSave.instance.GetLimitModelThread();
        Application.targetFrameRate = 60;
        GraphicsOptions.Init();

        RenderThread.Start();

        PrintMemoryUsage("Before resourceManager.Init");
        resourceManager.Init();
        PrintMemoryUsage("After resourceManager.Init");

        // Runs after resourceManager.Init because it reads textures by name.
        SetupVectrosity();

        // Later setup is deferred through coroutines; UIKit and the styles must exist before any
        // UI is built.
        StartCoroutine(Utility.DoInOneFrame(() =>
        {
            UIKit.Init();

            StyleSheet.Init();
            UIKit.OpenStyle(StyleSheet.Global);

            PrintMemoryUsage("Before creating SoundManager");

            // The sound manager uses the world camera's audio sources for UI sound and music, and
            // needs Init before playing the title music.
            soundManager = new SoundManager();
            soundManager.SetUIAudioSource(worldCamera.audioSource);
            soundManager.SetMusicSource(worldCamera.musicSource);
            soundManager.Init();
            soundManager.PlayTitleMusic();
            PrintMemoryUsage("After creating SoundManager (loaded title music)");

            // 0.42871097 is the reciprocal of 2.332574, so both branches keep the background image
            // at the same proportions: wide screens pin it left and derive height from width,
            // others pin it top-centre and derive width from height.
            if (UIKit.screenWidth / UIKit.screenHeight >= 2.332574f)  // aspect ratio greater than or equal to 21:9 wide screen
            {
                UIKit.backCanvas.Add(out background).BackgroundImage("sharpbackground").Anchor(UIAnchor.CenterLeft).Pivot(UIAnchor.Centre).FitHeightToWidth(0.42871097f).Finish();
            }
            else
            {
                UIKit.backCanvas.Add(out background).BackgroundImage("sharpbackground").Anchor(UIAnchor.TopCentre).Pivot(UIAnchor.Centre).FitWidthToHeight(2.332574f).Finish();
            }
            // Placed on the BackUI layer so it is drawn with the back canvas.
            background.gameObject.layer = LayerMask.NameToLayer("BackUI");
            background.name = "Background";

            // Second deferred step: the store and the remaining screens are built only after the
            // sound manager and background exist.
            StartCoroutine(Utility.DoInOneFrame(() =>
            {
                storefront = new StorefrontManager();

                store = new Store();
                PrintMemoryUsage("Store created");
                // Vanilla data loads here; mods and post-processing follow later in LoadGameData.
                store.LoadVanillaData();
                PrintMemoryUsage("Store.LoadGameData");

                UIKit.uiCanvas.Add(out diagnosticUI).Finish();
                diagnosticUI.gameObject.SetActive(false);
                // Final visibility follows the showDebugInfo parameter.
                diagnosticUI.gameObject.SetActive(store.parameters.showDebugInfo);

                UIKit.uiCanvas.Add(out loadingScreen).Finish();

                // The TransitionScreen style is open only while the transition screen is built;
                // every OpenStyle is paired with a CloseStyle.
                UIKit.OpenStyle(StyleSheet.TransitionScreen);
                UIKit.uiCanvas.Add(out transitionScreen).Finish();
                UIKit.CloseStyle();
                // Stays hidden until a transition runs.
                transitionScreen.gameObject.SetActive(false);

                // When the global save failed to load, only a warning with a quit button is shown;
                // no data is loaded and the menu is never reached, so Update stays idle.
                if (GlobalSave.instance.loadFailed)
                {
                    UIKit.OpenStyle(StyleSheet.Global);
                    UIKit.OpenStyle(StyleSheet.MainMenu);
                    UIKit.OpenStyle(StyleSheet.ConfirmationDialog);

                    // Backslashes are turned into forward slashes for the path shown to the
                    // player.
                    string savePath = (USER_DATA_PATH + "Saves").Replace('\\', '/');
					
                    loadingScreen.Add<ConfirmationDialog>()
                        .Title(SS.Get("saveWarningTitle"))
                        .Text(SS.Get("saveWarningTitleText", savePath))
                        .FlatTextButton(SS.Get("quit"), () =>
                        {
                            StartCoroutine(Utility.DoWithDelay(0.1f, () =>
                            {
                                Debug.Log("Quit");
                                Application.Quit();
                            }));
                        }, true)
                        .WidthAndHeight(500, 400)
                        .Finish();
                    // Three closes for the three styles opened above.
                    UIKit.CloseStyle();
                    UIKit.CloseStyle();
                    UIKit.CloseStyle();
                }
                else
                {
                    loadingScreen.FadeIn(() =>
                    {
                        // Game data loads before control settings and the cloud save, then the
                        // loading screen fades out before the menu appears.
                        this.Cochain(LoadGameData)
                        .Then(LoadControlSettingsSaveRecoveryAndCloudSave)
                        .ThenAction(() =>
                        {
                            loadingScreen.FadeOut(() =>
                            {
                                StartCoroutine(BringUpMainMenuAfterLoading());
                            });
                        });
                    });
                }
            }));
        }));
    }

    /// <summary>
    /// Fades the main menu out, then runs the full reload.
    /// </summary>
    internal void ReloadEntireGameWithDelay(float delay)
    {
        UITransitions.FadeOut(mainMenu.gameObject, () =>
        {
            StartCoroutine(ReloadEntireGameWithDelayCo());
        }, delay);
    }

    /// <summary>
    /// reachedMainMenu is cleared first so Update pauses. ClearUp is called with false because
    /// StopAllCoroutines would also stop this coroutine. The store, meshes and sounds are emptied
    /// and loaded again, while control settings and cloud save are not.
    /// </summary>
    IEnumerator ReloadEntireGameWithDelayCo()
    {
        Destroy(mainMenu.gameObject);
        reachedMainMenu = false;
        ModelThread.inMenu = false;
        yield return ModelThread.StopCurrentModel();
        ClearUp(false);

        yield return new WaitForSeconds(0.1f);
        loadingScreen.Clear();
        loadingScreen.FadeIn(() =>
        {
            store.ClearStore();
            store.LoadVanillaData();
            meshStore.ClearStore();
            soundManager.ClearStore();

            this.Cochain(LoadGameData)
                .ThenAction(() =>
                {
                    loadingScreen.FadeOut(() =>
                    {
                        StartCoroutine(BringUpMainMenuAfterLoading());
                    });
                });
        });
    }

    /// <summary>
    /// The game scene and uiBaseLayer are created only on the first visit, since gameScene survives
    /// reloads. The menu is added inactive and faded in at the end; setting reachedMainMenu enables
    /// Update.
    /// </summary>
    IEnumerator BringUpMainMenuAfterLoading()
    {
        yield return new WaitForSeconds(0.05f);
        if (gameScene == null)
        {
            CreateGameScene();

            UIKit.backCanvas.Add(out uiBaseLayer).Anchor(UIAnchor.BottomRight);
        }

        TestCode.DoTestCodePostLoad();
        UIKit.uiCanvas.Add(out mainMenu);
        mainMenu.gameObject.SetActive(false);

        yield return null;
        storefront.CheckAllAchievements();
        reachedMainMenu = true;
        ModelThread.inMenu = true;
        // The in-game UI layer stays hidden while the menu is showing.
        uiBaseLayer.gameObject.SetActive(false);
        // Created once and kept across reloads.
        if (dropdownAtHand == null)
        {
            UIKit.uiCanvas.Add(out dropdownAtHand).Finish();
        }
        dropdownAtHand.gameObject.SetActive(false);
        
        PrintMemoryUsage("Reached main menu");
        UIKit.CheckStyleStackGlobalOnly();

        if (GlobalSave.instance.IsLastVersionOlderOrEqualTo(1, 2, 2) && GlobalSave.instance.language == "en")
        {
            mainMenu.ShowUpdateNotes();
        }
        GlobalSave.instance.SetGenericSetting("lastVersionRun", Parameters.values.version);

        yield return new WaitForSeconds(0.1f);
        UITransitions.FadeIn(mainMenu.gameObject);
    }

    /// <summary>
    /// Two elements, width then height; null until DetectNativeResolution runs.
    /// </summary>
    int[] nativeRes;
    float aspectRatio;

    /// <summary>
    /// Takes the listed resolution with the greatest height; on equal heights the first one listed
    /// wins. With 1920x1080, 2560x1440 and 2560x1080 it picks 2560x1440, aspect about 1.778. An
    /// empty list leaves 0x0 and the aspect becomes NaN.
    /// </summary>
    void DetectNativeResolution()
    {
        this.nativeRes = new int[2];

        Resolution[] resolutions = Screen.resolutions;
        for (int i = 0; i < resolutions.Length; i++)
        {
            Resolution resolution = resolutions[i];
            if (resolution.height > this.nativeRes[1])
            {
                this.nativeRes[0] = resolution.width;
                this.nativeRes[1] = resolution.height;
            }
        }
        aspectRatio = (float)this.nativeRes[0] / (float)this.nativeRes[1];
        Debug.Log("Estimated native resolution is: {0}x{1}, aspect ratio: {2}".Insert(new object[]
        {
            this.nativeRes[0],
            this.nativeRes[1],
            aspectRatio
        }));
    }

    /// <summary>
    /// Returns false for an id that cannot be parsed. With a native aspect of 1.778, 1280x720
    /// matches within 0.01 and 1280x1024 (1.25) does not.
    /// </summary>
    internal bool AspectRatioMatchesNative(string s)
    {
        int[] resolution = Utility.GetResolutionFromId(s);
        if (resolution == null)
        {
            return false;
        }
        return aspectRatio.RoughlyEquals((float) resolution[0] / (float) resolution[1], 0.01f);
    }

    /// <summary>
    /// Returns null if called before DetectNativeResolution.
    /// </summary>
    public string GetNativeResolutionAsString()
    {
        if (this.nativeRes == null)
        {
            Debug.LogError("Error: Native resolution not set. Returning null.");
            return null;
        }
        return Utility.GetResolutionIdFromValues(this.nativeRes[0], this.nativeRes[1]);
    }

    void PrintMemoryUsage(string label)
    {
    }

    public void ChangeResolutionAndScreenMode(string resString, string screenMode, bool instant = false)
    {
        ChangeResolutionAndScreenMode(Utility.GetResolutionFromId(resString), screenMode, instant);
    }

    /// <summary>
    /// Waits 1.5 s after applying when the screen mode changes and 0.05 s when only the size
    /// changes; returns early when both already match. Switching into exclusive fullscreen forces
    /// the native resolution, stores it and overwrites the caller's array. A screen mode missing
    /// from screenModeByString throws inside the try, so the error is logged and nothing changes.
    /// </summary>
    public void ChangeResolutionAndScreenMode(int[] res, string screenMode, bool instant, int count = 0)
    {
        float delay = .05f;
        try
        {
            if (Screen.fullScreenMode != GeneralOptions.screenModeByString[screenMode])
            {
                delay = 1.5f;
            }
            else if (UIKit.screenWidth == res[0] && UIKit.screenHeight == res[1])
            {
                Debug.Log("Current resolution and screen mode match desired resolution and screen mode.");
                return;
            }

            if (Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen && screenMode == "exclusiveFullscreen")
            {
                string nres = GetNativeResolutionAsString();
                if (nres != null)
                {
                    GlobalSave.instance.SetGenericSetting("resolution", nres);
                    res[0] = nativeRes[0];
                    res[1] = nativeRes[1];
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Error switching resolutions. ", e));
            return;
        }
        // Insert is the project's string formatting helper.
        Debug.Log("Switching res and screen mode: {0}x{1}, {2}".Insert(res[0], res[1], screenMode));

        if (instant)
        {
            SetResolution(res, screenMode);
        }
        else
        {
            transitionScreen.DoTransition(() =>
            {
                SetResolution(res, screenMode);

                // The transition screen is resized to the new resolution so it still covers the
                // screen while the switch happens.
                if(transitionScreen != null)
                {
                    transitionScreen.widthAndHeightFitter.enabled = false;
                    transitionScreen.FixedWidth(res[0]).FixedHeight(res[1]);
                    transitionScreen.rectTransform.SetAsLastSibling();
                }

                // The delay gives the new resolution time to apply before UIKit.UpdateScales reads
                // the screen size.
                StartCoroutine(Utility.DoWithDelay(delay, () =>
                {
                    UIKit.UpdateScales();

                    if (background != null)
                    {
                        Destroy(background.gameObject);
                    }
                    if (UIKit.screenWidth / UIKit.screenHeight >= 2.332574f)  // aspect ratio greater than or equal to 21:9 wide screen
                    {
                        UIKit.backCanvas.Add(out background).BackgroundImage("sharpbackground").Anchor(UIAnchor.CenterLeft).Pivot(UIAnchor.Centre).FitHeightToWidth(0.42871097f).Finish();
                    }
                    else
                    {
                        UIKit.backCanvas.Add(out background).BackgroundImage("sharpbackground").Anchor(UIAnchor.TopCentre).Pivot(UIAnchor.Centre).FitWidthToHeight(2.332574f).Finish();
                    }
                    background.gameObject.layer = LayerMask.NameToLayer("BackUI");
                    background.name = "Background";
                    // First sibling so the background draws behind everything else on the back
                    // canvas.
                    background.rectTransform.SetAsFirstSibling();

                    if (transitionScreen != null)
                    {
                        // The old transition screen was built at the old scale, so a new one is
                        // made, kept as last sibling to stay on top, then faded out.
                        Destroy(transitionScreen.gameObject);
                    }

                    UIKit.OpenStyle(StyleSheet.TransitionScreen);
                    UIKit.uiCanvas.Add(out transitionScreen).Finish();
                    UIKit.CloseStyle();
                    transitionScreen.rectTransform.SetAsLastSibling();

                    // The menu is rebuilt at the new scale and reopened on the general options
                    // page.
                    Destroy(mainMenu.gameObject);
                    if (gameUI != null)
                    {
                        gameUI.hand.CancelAllActions();
                        Destroy(gameUI.gameObject);
                        UIKit.uiCanvas.Add(out gameUI).Finish();
                        gameUI.gameObject.SetActive(false);

                        // The new game UI is empty, so the scenario is told on the model thread
                        // that the UI was recreated; both null checks cover being in the menu with
                        // no game.
                        ModelThread.Do(() =>
                        {
                            if (ModelThread.model != null)
                            {
                                if (ModelThread.model.playerData.scenario != null)
                                {
                                    ModelThread.model.playerData.scenario.UIRecreated();
                                }
                            }
                        });
                    }

                    UIKit.uiCanvas.Add(out mainMenu);
                    mainMenu.JumpToOptionsWindowGeneralOptions();

                    UITransitions.FadeOut(transitionScreen.gameObject);
                }));
            }, false);
        }
    }

    /// <summary>
    /// Same rebuild as after a resolution change, but without touching the screen: the menu and any
    /// game UI are built again behind the transition screen.
    /// </summary>
    public void UpdateLanguage()
    {
        transitionScreen.DoTransition(() =>
        {
            Destroy(mainMenu.gameObject);
            if(gameUI != null)
            {
                gameUI.hand.CancelAllActions();
                Destroy(gameUI.gameObject);
                UIKit.uiCanvas.Add(out gameUI).Finish();
                gameUI.gameObject.SetActive(false);

                ModelThread.Do(() =>
                {
                    if (ModelThread.model != null)
                    {
                        if (ModelThread.model.playerData.scenario != null)
                        {
                            ModelThread.model.playerData.scenario.UIRecreated();
                        }
                    }
                });
            }

            UIKit.uiCanvas.Add(out mainMenu);
            mainMenu.JumpToOptionsWindowGeneralOptions();

            UITransitions.FadeOut(transitionScreen.gameObject);
        }, false);
    }

    /// <summary>
    /// Errors are logged and not rethrown.
    /// </summary>
    void SetResolution(int[] res, string screenMode)
    {
        try
        {
            Screen.SetResolution(res[0], res[1], GeneralOptions.screenModeByString[screenMode]);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Steps run in a fixed order: FBX models into the importer, textures, audio, mods, then
    /// transfer of the importer data into the mesh store and store post-processing. The short waits
    /// yield frames between steps.
    /// </summary>
    IEnumerator LoadGameData()
    {
        ThreadProfiler.StartProfile("Load time");
        PrintMemoryUsage("After creating loading screen, about to load models, sounds and textures");
        loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ":" + SS.Get("gameData"));
        yield return new WaitForSeconds(.2f);

        if(workerThreadManager == null)
        {
            workerThreadManager = new WorkerThreadManager();
        }
        yield return new WaitForSeconds(.05f);
        
        yield return new WaitForSeconds(.05f);
        // The FBX cache is wiped only when the last version run was 1.0.0 or older.
        if (GlobalSave.instance.IsLastVersionOlderOrEqualTo(1, 0, 0))
        {
            FBXImporter.WipeCache();
        }
        yield return new WaitForSeconds(.05f);
        
        fbxImporter = new FBXImporter(45f);
        yield return fbxImporter.LoadVanillaFBX();
        PrintMemoryUsage("Loaded FBX files");
        yield return new WaitForSeconds(.05f);

        yield return meshStore.LoadVanillaTextures();
        PrintMemoryUsage("Loaded textures files");
        yield return new WaitForSeconds(.05f);

        yield return soundManager.LoadAudioFiles();
        PrintMemoryUsage("Loaded sound files");

        yield return ModInfo.LoadMods();

        PrintMemoryUsage("Loaded mods");

        yield return new WaitForSeconds(.05f);
        yield return fbxImporter.TransferDataToMeshStore();
        yield return new WaitForSeconds(.02f);
        PrintMemoryUsage("Combined textures");

        ThreadProfiler.StartProfile("PostProcessData");
        yield return store.PostProcessData();
        ThreadProfiler.StopProfile("PostProcessData");

        yield return null;
        // The importer is only needed during loading; dropping it lets the forced collection below
        // reclaim it.
        fbxImporter = null;

        yield return new WaitForSeconds(.05f);
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        Resources.UnloadUnusedAssets();
        yield return null;
        
        ThreadProfiler.StopProfile("Load time");
    }

    /// <summary>
    /// Only the first startup runs this, so the Control component is added once and a full reload
    /// does not add another.
    /// </summary>
    IEnumerator LoadControlSettingsSaveRecoveryAndCloudSave()
    {
        ThreadProfiler.StartProfile("LoadControlSettingsSaveRecoveryAndCloudSave time");

        this.control = gameObject.AddComponent<Control>();
        this.control.LoadControlSettings();
        PrintMemoryUsage("Control settings loaded");
        yield return null;

        Model.CheckForCorruptAutosave();
        yield return null;

        GlobalSave.instance.UpgradeWithCloudSave();
        yield return null;

        storefront.ReadAndWriteToCloud();
        yield return null;

        ThreadProfiler.StopProfile("LoadControlSettingsSaveRecoveryAndCloudSave time");
    }

    /// <summary>
    /// Creates the root object for the game scene, then initialises the world camera.
    /// </summary>
    void CreateGameScene()
    {
        GameObject gameSceneObj = new GameObject();
        gameSceneObj.name = "GameScene";
        gameScene = gameSceneObj.AddComponent<GameScene>();

        worldCamera.Init();
    }

    /// <summary>
    /// Nothing here runs before the main menu is reached, not even RenderThread.Update.
    /// </summary>
    void Update()
    {
        if (!reachedMainMenu)
        {
            return;
        }
        RenderThread.Update();

        if (reachedMainMenu && store.parameters.reloadSoundsAtRuntime)
        {
            reloadSoundTimer++;
            if (reloadSoundTimer > 180 && !soundManager.isReloading)
            {
                soundManager.ReloadSoundData();
                reloadSoundTimer = 0;
            }
        }

        // The autosave timer runs only with a model loaded, the game not in the menu, and the
        // autosave setting on (the default). After 30 s it saves only when the hand is empty;
        // otherwise the timer keeps growing and the save happens on the first frame the hand
        // empties, e.g. 42 s.
        if(ModelThread.model != null && !ModelThread.inMenu && GlobalSave.instance.GetGenericSetting("autosave", "on") == "on")
        {
            autosaveTimer += Time.deltaTime;
            if (autosaveTimer > 30)
            {
                if (ModelThread.model.playerData.handData.hand.Count == 0)
                {
                    AutosaveThenGotoMenu(false);
                    autosaveTimer = 0;
                }
            }
        }


        if (ModelThread.model != null && !ModelThread.inMenu)
        {
            // Time is added only outside the menu; resume and game start reset lastRealTime so
            // menu time is not counted.
            ModelThread.model.realSeconds += Time.realtimeSinceStartup - lastRealTime;
            lastRealTime = Time.realtimeSinceStartup;
        }

        meshControllerManager.Update();

        if (soundManager != null)
        {
            soundManager.Update();
        }

        if (diagnosticUI != null)
        {
            diagnosticUI.UpdateMemoryUsage();
        }

        GlobalSave.instance.Update();
    }

    /// <summary>
    /// Unlike Update, this runs before the main menu is reached.
    /// </summary>
    void LateUpdate()
    {
        RenderThread.LateUpdate();
    }

    /// <summary>
    /// Ignored while another game is starting. Behind the transition, the save is loaded one
    /// deferred step after the optional jump back to the menu.
    /// </summary>
    public void Load(string saveName, bool fromGameData = false, bool switchToMainMenu = false)
    {
        if (initialisingNewGame)
        {
            return;
        }
        initialisingNewGame = true;
        soundManager.FadeMusic();
        transitionScreen.DoTransition(() =>
        {
            if (switchToMainMenu)
            {
                mainMenu.GotoMainMenuInstant();
            }

            StartCoroutine(Utility.DoInOneFrame(() =>
            {
                StartCoroutine(StartGame(Model.Load(saveName, fromGameData)));
            }));

        }, false);
    }

    /// <summary>
    /// Same guard as above, but the menu is always reset and the given model starts straight away.
    /// </summary>
    public void Load(Model model)
    {
        if (initialisingNewGame)
        {
            return;
        }
        initialisingNewGame = true;
        soundManager.FadeMusic();
        transitionScreen.DoTransition(() =>
        {
            mainMenu.GotoMainMenuInstant();

            StartCoroutine(StartGame(model));
        }, false);
    }

    /// <summary>
    /// The old model is stopped before the new one is assigned, and the previous UI is cleared
    /// before the new game and world UI exist. The model then attaches itself to the scene and UI
    /// on the model thread.
    /// </summary>
    IEnumerator StartGame(Model model)
    {
        yield return StartCoroutine(ModelThread.StopCurrentModel());

        ModelThread.AssignNewModel(model);

        ClearUp();

        mainMenu.gameObject.SetActive(false);
        worldCamera.SwitchToMenuMode(false);
        uiBaseLayer.gameObject.SetActive(true);
        control.hotkeyAndToolsDisabled = false;

        UIKit.uiCanvas.Add(out gameUI).Finish();
        UIKit.worldCanvas.Add(out worldUI).Finish();

        transitionScreen.rectTransform.SetAsLastSibling();

        worldCamera.movementEnabled = true;

        ModelThread.StartModel();

        ModelThread.Do(() =>{

            ModelThread.model.AssignToScene();
            ModelThread.model.AssignToGameUI();
            ModelThread.inMenu = false;

            // Set up time for first time:
            RenderThread.Do(() =>
            {
				this.StartCoroutine(Utility.DoWithDelay(.1f, () =>
				{
					lastRealTime = Time.realtimeSinceStartup;
					UITransitions.FadeOut(transitionScreen.gameObject, () =>
					{
						initialisingNewGame = false;

						// tell model thread it is okay to render now
						ModelThread.Do(() =>
						{
							ModelThread.SetRenderThreadReady();
						});
					});

					this.StartCoroutine(Utility.DoWithDelay(.5f, () =>
					{
						soundManager.PlayGameMusic();
					}));
				}));
                
            });
        });
    }

    #region Control state transitioning
    /// <summary>
    /// Fades the music, then tears the game down behind the transition screen.
    /// </summary>
    internal void ExitGameAndReturnToMenu(string returnToCampaign = null)
    {
        soundManager.FadeMusic();
        transitionScreen.DoTransition(() =>
        {
            StartCoroutine(ExitGameAndReturnToMenuCo(returnToCampaign));
            
        }, false);
    }

    /// <summary>
    /// The model is stopped and cleared, so the menu's save and resume entries are disabled. A
    /// campaign id reopens that campaign's menu.
    /// </summary>
    IEnumerator ExitGameAndReturnToMenuCo(string returnToCampaign)
    {
        yield return StartCoroutine(ModelThread.StopCurrentModel());
        ClearUp();

        worldCamera.SwitchToMenuMode(true);
        uiBaseLayer.gameObject.SetActive(false);
        control.hotkeyAndToolsDisabled = true;

        transitionScreen.rectTransform.SetAsLastSibling();

        worldCamera.movementEnabled = false;
        mainMenu.gameObject.SetActive(true);
        mainMenu.SetSaveMenuAndResumeEnabled(false, false);
        ModelThread.inMenu = true;
        if(returnToCampaign != null)
        {
            mainMenu.JumpToCampaignMenu(returnToCampaign);
        }
        soundManager.PlayTitleMusic();
        UITransitions.FadeOut(transitionScreen.gameObject);
    }

    /// <summary>
    /// The model keeps running in the background; inMenu alone stops autosave and realSeconds. Save
    /// and resume stay available, and ResumeGame undoes this.
    /// </summary>
    public void GoToMainMenuFromGame()
    {
        ModelThread.inMenu = true;
        uiBaseLayer.gameObject.SetActive(false);
        control.hotkeyAndToolsDisabled = true;
        worldCamera.SwitchToMenuMode(true);
        FadeOutGameUI();
        UITransitions.FadeIn(mainMenu.gameObject);
        mainMenu.SetSaveMenuAndResumeEnabled(true, true);
    }

    /// <summary>
    /// lastRealTime is reset so the time spent in the menu does not count toward realSeconds.
    /// </summary>
    internal void ResumeGame()
    {
        worldCamera.SwitchToMenuMode(false);
        FadeInGameUI();
        UITransitions.FadeOut(mainMenu.gameObject);
        ModelThread.inMenu = false;
        lastRealTime = Time.realtimeSinceStartup;
        uiBaseLayer.gameObject.SetActive(true);
        control.hotkeyAndToolsDisabled = false;
    }

    public void FadeOutGameUI()
    {
        UITransitions.FadeOut(gameUI.gameObject);
        UITransitions.FadeOut(worldUI.gameObject);
    }

    public void FadeInGameUI()
    {
        UITransitions.FadeIn(gameUI.gameObject);
        UITransitions.FadeIn(worldUI.gameObject);
    }
    #endregion

    /// <summary>
    /// The reload path passes false because it runs as a coroutine on this object. Assets are
    /// unloaded and a forced collection runs after the UI and dynamic materials are released.
    /// </summary>
    void ClearUp(bool stopCoroutines = true)
    {
        if (stopCoroutines)
        {
            StopAllCoroutines();
        }
        
        soundManager.isReloading = false;

        if (gameUI != null)
        {
            gameUI.ClearUp();
            Destroy(gameUI.gameObject);
        }
        if (worldUI != null)
        {
            Destroy(worldUI.gameObject);
        }
        gameScene.Clear();

        meshStore.ClearDynamicMaterials();
        Resources.UnloadUnusedAssets();
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
    }
								  
	/// <summary>
	/// The global save is forced before the model thread is stopped.
	/// </summary>
	private void OnApplicationQuit()
	{
        GlobalSave.instance.ForceSave();
        ModelThread.StopExistingThreadIfAny();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Pausing the app marks the game as in the menu, which halts autosave and realSeconds.
        ModelThread.inMenu = pauseStatus;
    }
    #region sound
    public void PlaySound(string id)
    {
        PlaySound(SoundData.Create(id));
    }

    public void PlaySound(SoundData data)
    {
        soundManager.PlaySound(data);
    }
    #endregion sound
    #region UI objectdata manipulation functions
    /// <summary>
    /// Both UIs must exist, so this applies only after StartGame has created them.
    /// </summary>
    public void AssignToGameUI(ObjectData o)
    {
        gameUI.AssignToGameUI(o);
        worldUI.AssignToGameUI(o);
    }

    public void UnassignFromGameUI(ObjectData o)
    {
        gameUI.UnassignFromGameUI(o);
        worldUI.UnassignFromGameUI(o);
    }
    #endregion UI objectdata manipulation functions

    #region autosave
    /// <summary>
    /// From Update it is called with false, so it only saves; otherwise the switch to the menu
    /// comes one deferred step after the save starts.
    /// </summary>
    public void AutosaveThenGotoMenu(bool gotoMenu = true)
    {
        StartCoroutine(SaveAutosave());
        if (gotoMenu)
        {
            StartCoroutine(Utility.DoInOneFrame(() =>
            {
                GoToMainMenuFromGame();
            }));
        }
    }

    /// <summary>
    /// Seconds since the last autosave; reset only when a save actually starts.
    /// </summary>
    float autosaveTimer;
    /// <summary>
    /// True from the start of a save until its completion callback runs.
    /// </summary>
    public bool autosaving;

    /// <summary>
    /// Turns on the screenshot camera for a new thumbnail and waits 0.21 s for the capture. Any
    /// exception while setting the save name is swallowed before the save runs.
    /// </summary>
    IEnumerator SaveAutosave()
    {
        autosaving = true;
        worldCamera.takeScreenshotCamera.captureNewThumb = true;
        worldCamera.takeScreenshotCamera.enabled = true;
        yield return new WaitForSeconds(.21f);
        try
        {
            ModelThread.model.saveName = "autosave";
        }
        catch(Exception)
        {
        }

        ModelThread.model.SaveFromRenderThread("autosave", worldCamera.takeScreenshotCamera.currentThumb, () =>
        {
            autosaving = false;
        });
    }
    #endregion autosave
    const float VECTROSITY_ENDCAP_LINEWIDTH = 0.5f;
    /// <summary>
    /// Registers the PipeLine end cap from three textures by name; needs resourceManager.Init to
    /// have run and throws if a texture name is missing.
    /// </summary>
    void SetupVectrosity()
    {
        VectorLine.SetEndCap("PipeLine", EndCap.Both, -VECTROSITY_ENDCAP_LINEWIDTH, resourceManager.textureByName["pipeLine"], resourceManager.textureByName["pipeStart"], resourceManager.textureByName["pipeEnd"]);
    }
}
