/*
 * Holds the full state of one game: player data, parameters, time, costs, staff and every
 * ObjectData. It writes that state as indented JSON to a .sav file with a PNG thumbnail, and also
 * sends both through the storefront. Load reads or creates a model, and Init must then run before
 * AssignToScene and AssignToGameUI, because Init builds the pathfinding and tasking those steps
 * use, and AssignToGameUI refuses to run before the scene step. Each tick, Update fans out to the
 * registered update objects and the subsystems. When a grid setter has flagged a change, Update
 * also sends two rounds of floor-grid events. Tile, wall and placeable creation checks floorGrid
 * and edgeGrid, charges money, then either creates objects here or hands coordinates to the render
 * thread for animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;

public class Model
{
    //Model data
    public string version;
    public string defaultTheme;
    public PlayerData playerData = new PlayerData();
    public GameParameters gameParameters = new GameParameters();
    public DateAndTimeData dateAndTimeData = new DateAndTimeData();
    public CostData costData = new CostData();
    public SystemManager systemManager = new SystemManager();
    public AvailableStaffManager staffManager = new AvailableStaffManager();

    /// <summary>
    /// Fields marked JsonIgnore are not written to the save. The grids and lookup tables below are
    /// filled again as objects are registered and placed. fileName and fullPath are set by the job
    /// sets after loading.
    /// </summary>
    [JsonIgnore] public string fileName;
    [JsonIgnore] public string fullPath;
    public string saveName;
    public float realSeconds;
    public int tickNumber;
    public bool isPaused;
    /// <summary>
    /// The last UID handed out. GetNextUID increments it before returning it, so the first object
    /// gets 1. It is saved, so a loaded game continues the sequence instead of starting again at 1.
    /// </summary>
    public int nextUID;
    public string mapName;
    public ScenarioSetup scenarioSetup;
    public CameraData cameraData;
    public int seed;
    /// <summary>
    /// Init calls Load on each of these specs and then passes the whole collection to
    /// costData.Init.
    /// </summary>
    public Dictionary<string, ObjectSpec> dynamicSpecs = new Dictionary<string, ObjectSpec>();
    /// <summary>
    /// The master set of objects, and the only object collection that is saved. Being a HashSet,
    /// its iteration order is not defined, so Init sorts a copy by initPriority before running the
    /// init phases.
    /// </summary>
    public HashSet<ObjectData> objects = new HashSet<ObjectData>();
    /// <summary>
    /// Only objects registered through AddUpdateObject receive Update and UpdateWhilePaused. Every
    /// removal path also takes them out of this set.
    /// </summary>
    [JsonIgnore] private HashSet<ObjectData> updateObjects = new HashSet<ObjectData>();
    /// <summary>
    /// A key here means the coord is floor. The value is the immobile object standing on that tile,
    /// or null for bare floor. IsFloor tests the key and GetImmobileObjectAtCoord reads the value,
    /// so null from the lookup alone cannot tell "no floor" from "empty floor".
    /// </summary>
    [JsonIgnore] private Dictionary<Coord, ObjectData> floorGrid = new Dictionary<Coord, ObjectData>();
    /// <summary>
    /// The floor object itself (the tile) for each floor coord. RemoveFloor and
    /// RemoveFloorPreserveVO look it up here to delete it.
    /// </summary>
    [JsonIgnore] public Dictionary<Coord, ObjectData> floorObjectByCoord = new Dictionary<Coord, ObjectData>();
    /// <summary>
    /// Edge occupants keyed by coord plus angle. Angle 90 is the edge between c and c+(1,0), and
    /// angle 0 is the edge between c and c+(0,1), as IsPlaceValid's footprint checks show. Edges on
    /// the other two sides are reached through the neighbouring coord.
    /// </summary>
    [JsonIgnore] private Dictionary<CoordAngle, ObjectData> edgeGrid = new Dictionary<CoordAngle, ObjectData>();
    /// <summary>
    /// Filled only by PreInit, and only for objects that pass CheckObject. An object can therefore
    /// be in objects without being findable by UID.
    /// </summary>
    [JsonIgnore] private Dictionary<int, ObjectData> objectByUID = new Dictionary<int, ObjectData>();
    [JsonIgnore] public AutoPrimitiveDictionary<string, int> objectsInGameWorldCounts = new AutoPrimitiveDictionary<string, int>();

    [JsonIgnore]
    public DayTick dayTick
    {
        get { return dateAndTimeData.dayTick; }
    }

    //Other game data
    [JsonIgnore] public bool assignedToScene;
    [JsonIgnore] public bool assignedToGameUI;
    [JsonIgnore] private bool floorGridUpdated = false;
    [JsonIgnore] public PathFinding pathfinding;
    [JsonIgnore] public Interaction interaction;
    [JsonIgnore] public Tasking tasking;
    [JsonIgnore] public System.Random random;
    [JsonIgnore] public Coord minX;
    /// <summary>
    /// Counts ticks since the last batch of object updates. Update compares it with the game speed
    /// to throttle object updates.
    /// </summary>
    [JsonIgnore] private int updateCounter = 0;
    /// <summary>
    /// True while the model thread is serialising and writing a save. It is exposed through
    /// GetTempSavePause and cleared on both the success path and the manual-save failure path.
    /// </summary>
    [JsonIgnore] private bool tempSavePause = false;
    [JsonIgnore] public Action OnAssignToGameUI;
    /// <summary>
    /// Set by OnCreate when a scenario is loaded from game data. In Init it causes nameNumbers to
    /// be cleared and OnScenarioCreate to run on every object.
    /// </summary>
    private bool justCreated;

    public bool GetTempSavePause()
    {
        return tempSavePause;
    }

    //Saving and loading game
    public static string GetSavePath(bool fromGameData = false)
    {
        // Maps shipped with the game come from the game data folder, while player saves live under
        // the user data folder.
        var path = fromGameData ? Backbone.GAME_DATA_PATH + "Maps" : Backbone.USER_DATA_PATH + "Saves";
        
        // The folder is created if it is missing, so later GetFiles and WriteAllText calls do not
        // fail on a fresh install. This happens for the game data path too.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return path;
    }

    public static string GetSaveName(string name, bool fromGameData = false)
    {
        // For example, the name "mypark" gives the save folder followed by "/mypark.sav". The
        // thumbnail helper below builds the same path with ".png".
        var path = GetSavePath(fromGameData) + "/" + name + ".sav";
        return path;
    }

    public static string GetCloudSavesPathDotSav(string name)
    {
        var path = GetCloudSavePath(name) + ".sav";
        return path;
    }

    public static string GetThumbName(string name, bool fromGameData = false)
    {
        var path = GetSavePath(fromGameData) + "/" + name + ".png";
        return path;
    }

    public static string GetCloudSavesPathDotPng(string name)
    {
        var path = GetCloudSavePath(name) + ".png";
        return path;
    }

    public static string GetCloudSavePath(string name)
    {
        // This is a relative path with no extension. GetCloudSavesPathDotSav and
        // GetCloudSavesPathDotPng append the extension for the storefront copies.
        var path = "Saves/" + name;
        return path;
    }

    public void SaveFromRenderThread(string name, Texture2D thumb, Action callbackOnRenderThread = null)
    {
        // Camera data, version and PNG encoding are taken on the calling thread because they touch
        // Unity objects. Only the serialisation and file I/O are moved to the model thread.
        cameraData = Backbone.instance.worldCamera.GetCameraDataForSave();
        version = Parameters.values.version;
        saveName = name;

        //Save thumb from render thread
        var png = thumb.EncodeToPNG();

        // Everything inside runs later on the model thread. The caller returns at once and learns
        // of completion only through callbackOnRenderThread.
        ModelThread.Do(() =>
        {
            tempSavePause = true;

            //Save model from model thread
            try
            {
                var path = GetSaveName(name);

                // Autosave rotates three files so that a complete copy exists at each step. The
                // new text goes to the New file first. The Old file is deleted, the current file
                // becomes Old, and New is moved into place. CheckForCorruptAutosave relies on this
                // order to recover.
                if (name == "autosave")
                {
                    var pathNew = GetSaveName(name + GlobalSave.New);
                    var pathOld = GetSaveName(name + GlobalSave.Old);
                    var str = JsonConvert.SerializeObject(this, Formatting.Indented, SETTINGS);
                    File.WriteAllText(pathNew, str);
                    File.Delete(pathOld);

                    // The move of the current file is allowed to fail silently, for example on the
                    // first autosave when no current file exists yet.
                    try
                    {
                        File.Move(path, pathOld);
                    } catch (Exception) { }

                    File.Move(pathNew, path);
                    Backbone.instance.storefront.WriteAllText(GetCloudSavesPathDotSav(name), str); //Backup to the cloud
                }
                else
                {
                    var str = JsonConvert.SerializeObject(this, Formatting.Indented, SETTINGS);
                    File.WriteAllText(path, str);
                    Backbone.instance.storefront.WriteAllText(GetCloudSavesPathDotSav(name), str); //Backup to the cloud
                }

                // The thumbnail is written only after the .sav succeeded. Any exception above
                // jumps past it, so a failed save leaves the old thumbnail in place.
                File.WriteAllBytes(GetThumbName(name), png);
                Backbone.instance.storefront.WriteAllBytes(GetCloudSavesPathDotPng(name), png); //Backup to the cloud
                Debug.Log("Saved game to: " + path);
            }
            catch (Exception e)
            {
                // A failed autosave is only logged, and execution falls through to the completion
                // callback below. A failed manual save instead shows a dialog and returns early.
                if (name == "autosave")
                {
                    Debug.LogException(new Exception("Unable to autosave game to save folder due to Exception: ", e));
                }
                else
                {
                    try
                    {
                        // The dialog is built on the render thread inside three style scopes, each
                        // closed after Finish. The text shows the save folder, taken from
                        // GetSaveName with an empty name and with backslashes turned into forward
                        // slashes.
                        RenderThread.Do(() =>
                        {
                            UIKit.OpenStyle(StyleSheet.Global);
                            UIKit.OpenStyle(StyleSheet.MainMenu);
                            UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
                            Backbone.instance.mainMenu.Add(out Backbone.instance.gameUI.dialog)
                                .Title(SS.Get("saveWarningTitle"))
                                .Text(SS.Get("saveWarningTitleText", GetSaveName(string.Empty).Replace('\\', '/').TrimEnd(4)))
                                .FlatTextButton(SS.Get("ok"), null, true)
                                .Finish();
                            UIKit.CloseStyle();
                            UIKit.CloseStyle();
                            UIKit.CloseStyle();
                            UITransitions.FadeIn(Backbone.instance.gameUI.dialog.gameObject);
                        });
                        Debug.LogException(new Exception("Unable to manually save game to save folder due to UnauthorisedAccessException."));
                    }
                    catch (Exception e2)
                    {
                        Debug.LogException(new Exception("Error trying to put up the error dialog when a save fails.", e2));
                    }

                    // The pause flag is cleared here, since this return skips the end of the block.
                    tempSavePause = false;
                    return;
                }
            }

            //Callback on render thread to say save is complete
            if (callbackOnRenderThread != null)
            {
                // Reached after a successful save and after a failed autosave, but not after a
                // failed manual save. The callback is marshalled back to the render thread.
                RenderThread.Do(() =>
                {
                    callbackOnRenderThread();
                });
            }

            tempSavePause = false;
        });
    }
    
    internal int GetCampaignOrder()
    {
        // Stays 0 when parsing fails, because TryParse writes 0 on failure and any exception, such
        // as a name with no '-', is swallowed. For example, "campaign-10-megalopolis" splits into
        // campaign, 10 and megalopolis, which gives 10.
        int campNum = 0;
        try
        {
            int.TryParse(saveName.TrimBeforeFinalSlash().Split('-')[1], out campNum);
        }
        catch (Exception e) { }
        return campNum;
    }

    internal Model SetDifficulty(DifficultyPreset difficultySetting)
    {
        // Returns this so the call can be chained after Load or New.
        gameParameters.SetDifficulty(difficultySetting);
        return this;
    }

    /// <summary>
    /// Null members and members holding their type's default value are left out of the written
    /// JSON. Load deserialises without these settings, so omitted members keep whatever the Model
    /// constructor gives them. For the plain value fields here, that is the same default that was
    /// skipped.
    /// </summary>
    public static Newtonsoft.Json.JsonSerializerSettings SETTINGS = new Newtonsoft.Json.JsonSerializerSettings()
    {
        NullValueHandling = NullValueHandling.Ignore, 
        DefaultValueHandling = DefaultValueHandling.Ignore
    };

    public static Model New()
    {
        return new Model();
    }

    public static Model Load(string name, bool fromGameData, bool fullpath = false)
    {
        Model model = null;
        string path = null;
        // When fullpath is true, name is already a complete file path, as the job sets pass it.
        // Otherwise name is resolved through GetSaveName.
        if (fullpath)
            path = name;
        else
            path = GetSaveName(name, fromGameData);
        // A missing file does not throw. It yields a fresh, empty Model instead, which scenario
        // code then fills through OnCreate. Deserialisation errors are not caught here and reach
        // the caller; the job sets catch them.
        if (!File.Exists(path))
        {
            model = Model.New();
            Debug.Log("Creating fresh map");
        }
        else
        {
            model = JsonConvert.DeserializeObject<Model>(File.ReadAllText(path));
            Debug.Log("Loaded game from: " + path);
        }
        // Maps from game data get the one-time scenario setup. Player saves get the load-time
        // adjustments instead. Neither path calls Init; that is left to the caller.
        if (fromGameData)
        {
            Debug.Log("Starting scenerio, run one-time code");
            model.OnCreate();
        }
        else
        {
            model.DoLoadUpgradeCode();
        }
        return model;
    }

    /// <summary>
    /// Runs on every load of a player save, not just once. Each step must therefore give the same
    /// result when repeated.
    /// </summary>
    private void DoLoadUpgradeCode()
    {
        try
        {
			//To ensure that everyone has the latest versions of unlocks.
			playerData.unlockableManager.SetModel(this);
            // Unlocks are re-evaluated on every load, so content unlocked by rules added since the
            // save was written becomes available.
            playerData.unlockableManager.AutoUnlockStuff(true);
			
			//Added in as a one-time, just megalopolis fix.
			if (mapName == "campaign-10-megalopolis"){
				foreach(ScenarioSection section in playerData.scenario.sections){
					if (section.sectionId == "megalopolis_rank_12_c"){
						section.objectives[2].conditions[0].tank.volume = 1080;
						break;
					}
				}
			}
			
			// For saves older than 1.4.7, the giftShop number is copied into giftShopCategory,
			// replacing any value already there.
			if (Utility.IsVersionOlderThan(version, 1, 4, 7))
			{
                //Copy gift shop cash to new gift shop category cash. This won't matter for most old maps (because they won't have long to go to level up, but we do it here anyway)
				if (playerData.nameNumbers.ContainsKey("giftShop"))
				{
					playerData.nameNumbers["giftShopCategory"] = playerData.nameNumbers["giftShop"];
				}
			}
		}
        catch (Exception e)
        {
            Debug.LogException(new Exception("Error trying to upgrade game", e));
        }
    }

    public static JobSet<Model> GetSavesJobSet(Predicate<string> predicate, bool fromGameData)
    {
        JobSet<Model> jobSet = new JobSet<Model>();

        var directory = new DirectoryInfo(GetSavePath(fromGameData));
        var saves = directory.GetFiles("*.sav");
        Debug.Log("saves = " + saves.PrintArray());
        // The sort puts autosave.sav first, then the remaining saves from newest to oldest by last
        // write time. For example, autosave.sav, then b.sav saved today, then a.sav saved last
        // week.
        Array.Sort(saves, delegate(FileInfo f1, FileInfo f2)
        {
            int result = (f2.Name == "autosave.sav").CompareTo(f1.Name == "autosave.sav");
            if (result != 0) return result;
            return f2.LastWriteTimeUtc.CompareTo(f1.LastWriteTimeUtc);
        });
        foreach (var fi in saves)
        {
            var cachedPath = fi.FullName;
            // The predicate filters on the full path before any file is read. Rejected saves never
            // get a job.
            if (predicate(cachedPath))
            {
                // Each job loads its file only when the job set runs it. A file that fails to load
                // is logged and yields null, so consumers must skip null results.
                jobSet.Add(Job<Model>.Create(() =>
                {
                    try
                    {
                        Model model = Model.Load(cachedPath, fromGameData, true);
                        model.fileName = fi.Name;
                        model.fullPath = cachedPath;
                        return model;
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Warning: Could not load save file at {0}. Probably created with an old, now incompatible, version of the game.\nException: {1}".Insert(cachedPath, e));
                    }
                    return null;
                }));
            }
        }
        return jobSet;
    }

    public static JobSet<Model> GetMapsJobSet(List<string> mapPaths, Predicate<string> predicate, bool fromGameData)
    {
        JobSet<Model> jobSet = new JobSet<Model>();

        Debug.Log("maps = " + mapPaths.PrintArray());
        // This sorts the caller's list in place, so the caller sees the reordered list afterwards.
        mapPaths.Sort();
        foreach (var path in mapPaths)
        {
            var cachedPath = path;
            if (predicate(cachedPath))
            {
                jobSet.Add(Job<Model>.Create(() =>
                {
                    try
                    {
                        Model model = Model.Load(cachedPath, fromGameData, true);
                        // The display file name is the path after its final slash, minus ".sav".
                        // For example, ".../campaign-1-intro.sav" gives "campaign-1-intro".
                        model.fileName = cachedPath.TrimBeforeFinalSlash().TrimEnd(".sav".Length);
                        model.fullPath = cachedPath;
                        Debug.Log("model.fileName = " + model.fileName);
                        return model;
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Warning: Could not load save file at {0}. Probably created with an old, now incompatible, version of the game.\nException: {1}".Insert(cachedPath, e));
                    }
                    return null;
                }));
            }
        }
        return jobSet;
    }

    /// <summary>
    /// Called only from Load for game-data maps. Setting justCreated makes the next Init run the
    /// scenario-start code for every object.
    /// </summary>
    private void OnCreate()
    {
        playerData.unlockableManager.OnCreate(this);
        playerData.resources.OnCreate(this);
        justCreated = true;
    }

    public void Init()
    {
        // Pathfinding, interaction, tasking and the random generator are all created here. This
        // happens even for loaded models, so any random set before Init is replaced by a new
        // unseeded one.
        pathfinding = new PathFinding(this, -20, 20);
        interaction = new Interaction();
        tasking = new Tasking(this);
        random = new System.Random();

        gameParameters.Init(this);

        // Dynamic specs are loaded before cost data is built from them, and before any object that
        // may refer to one is initialised.
        foreach (var spec in dynamicSpecs.Values)
        {
            spec.Load();
        }
        costData.Init(dynamicSpecs.Values);

        // This iterates over a copy, so PreInit can register objects without breaking the
        // enumeration of objects.
        foreach (ObjectData o in new List<ObjectData>(objects))
        {
            PreInit(o);
        }
        if (justCreated)
        {
            Debug.Log("Running new scenario code for each object");
            // Only for a freshly started scenario: nameNumbers is emptied before each object runs
            // OnScenarioCreate.
            playerData.nameNumbers.Clear();

            foreach (var o in objects)
            {
                o.OnScenarioCreate();
            }
        }

        var objectList = new List<ObjectData>(objects);
        // Objects are initialised in ascending initPriority. List.Sort is not stable, so objects
        // with equal priority have no fixed order relative to each other.
        objectList.Sort(delegate(ObjectData a, ObjectData b) { return a.GetSpec().initPriority.CompareTo(b.GetSpec().initPriority); });

        //Init all the data for objects, before initing the objects of the model
        playerData.Init(this);

        // Each phase finishes for every object before the next phase starts. Init and Load run per
        // object first. Then the model subsystems and the sector map are set up. Then PostLoad,
        // PostInit and PostInit2 each run over the whole list in turn.
        foreach (var o in objectList)
        {
            o.Init();
            o.Load();
        }

        //Init all the stuff specific to the model
        systemManager.Init(this);
        staffManager.Init(this);
        dateAndTimeData.Init(this);

        pathfinding.UpdateSectorMapImmediately();

        foreach (var o in objectList)
        {
            o.PostLoad();
        }

        foreach (var o in objectList)
        {
            o.PostInit();
        }

        foreach (var o in objectList)
        {
            o.PostInit2();
        }

        // Relies on an object tagged "entrance" being present. Its position coord is stored in
        // minX.
        minX = GetObjectByTag("entrance").Get<Coord>(Events.GetPositionCoord);

        // Unlimited-money setups get their money reset to the unlimited value on every Init,
        // including after loading a save.
        if (scenarioSetup != null && scenarioSetup.unlimitedMoney == 1)
        {
            playerData.resources.money = ResourceData.UnlimitedMoney;
        }
    }

    public void AssignToScene()
    {
        assignedToScene = true;

        // Three separate passes over snapshots of objects. Every in-world object gets
        // AssignToGameScene before any gets PostAssignToGameScene, and likewise for the second
        // post step. The snapshots keep each pass valid if objects are added or removed during it.
        foreach (ObjectData o in new HashSet<ObjectData>(objects))
        {
            if (o.inGameWorld)
                o.AssignToGameScene(null);
        }
        foreach (ObjectData o in new HashSet<ObjectData>(objects))
        {
            if (o.inGameWorld)
                o.PostAssignToGameScene();
        }
        foreach (ObjectData o in new HashSet<ObjectData>(objects))
        {
            if (o.inGameWorld)
                o.PostAssignToGameScene2();
        }

        tasking.AssignToGameScene();

        RenderThread.Do(() =>
        {
            // The saved camera position is applied on the render thread once every object has its
            // scene representation.
            Backbone.instance.worldCamera.SetCameraData(cameraData);
        });
    }

    public void UnassignFromScene()
    {
        assignedToScene = false;

        // Uses each object's own assignedToScene flag rather than inGameWorld, so only objects
        // that actually got a scene assignment are unassigned.
        foreach (ObjectData o in objects)
        {
            if (o.assignedToScene)
                o.UnassignFromGameScene();
        }

        tasking.UnassignToGameScene();
    }

    public void AssignToGameUI()
    {
        if (!assignedToScene)
        {
            Debug.LogError("Error: Cannot assign game UI until model has been assign to scene.");
            return;
        }

        assignedToGameUI = true;

        // Listeners run before any object is given its UI.
        if (OnAssignToGameUI != null)
        {
            OnAssignToGameUI();
        }

        foreach (ObjectData o in objects)
        {
            if (o.assignedToScene) //gameScene
                o.AssignToGameUI();
        }
    }

    public void UnassignFromGameUI()
    {
        assignedToGameUI = false;

        foreach (ObjectData o in objects)
        {
            if (o.assignedToGameUI)
                o.UnassignFromGameUI();
        }
    }

    /// <summary>
    /// A reduced tick used while paused. tickNumber, date and time, playerData.Update and staff
    /// updates are not advanced. Registered objects, pathfinding, tasking and systems still run.
    /// </summary>
    public void UpdateWhilePaused()
    {
        foreach (ObjectData o in new HashSet<ObjectData>(updateObjects))
        {
            o.UpdateWhilePaused();
        }

        playerData.UpdateWhilePaused();
        pathfinding.LateUpdate();
        tasking.Update();
        systemManager.Update();

        // Grid changes made while paused are announced the same way as in Update: every object
        // gets PreFloorGridUpdated before any gets FloorGridUpdated.
        if (floorGridUpdated)
        {
            foreach (ObjectData o in objects)
            {
                o.Do(Events.PreFloorGridUpdated);
            }
            foreach (ObjectData o in objects)
            {
                o.Do(Events.FloorGridUpdated);
            }
            floorGridUpdated = false;
        }
    }

    /// <summary>
    /// Tries the current autosave, then the New file, then the Old file. The first one that
    /// deserialises to a non-null model replaces the current autosave. When none does, the current
    /// autosave is deleted. A missing file throws on read and is treated the same as a corrupt one.
    /// </summary>
    internal static void CheckForCorruptAutosave()
    {
        try
        {
            // Despite its name, pathOld holds the current autosave path. pathOlder is the rotated
            // Old copy.
            var pathOld = GetSaveName("autosave");
            var pathNew = GetSaveName("autosave" + GlobalSave.New);
            var pathOlder = GetSaveName("autosave" + GlobalSave.Old);

            try
            {
                var model = JsonConvert.DeserializeObject<Model>(File.ReadAllText(pathOld));

                if (model == null)
                    throw new Exception(pathOld + " was corrupt!");

                Debug.Log("Autosave check successful");
            }
            catch (Exception e)
            {
                Debug.Log(e);

                try
                {
                    var model = JsonConvert.DeserializeObject<Model>(File.ReadAllText(pathNew));

                    if (model == null)
                        throw new Exception(pathNew + " was corrupt!");
                    
                    // For example, if the current file is corrupt and New parses, New is moved
                    // into place. If New is missing but Old parses, Old is moved into place by the
                    // next block instead.
                    File.Delete(pathOld);
                    File.Move(pathNew, pathOld);
                    Debug.Log("Using {0} for autosave".Insert(pathNew));
                }
                catch (Exception e2)
                {
                    Debug.Log(e2);

                    try
                    {
                        var model = JsonConvert.DeserializeObject<Model>(File.ReadAllText(pathOlder));

                        if (model == null)
                            throw new Exception(pathOlder + " was corrupt!");
                        
                        File.Delete(pathOld);
                        File.Move(pathOlder, pathOld);
                        Debug.Log("Using {0} for autosave".Insert(pathOlder));
                    }
                    catch (Exception e3)
                    {
                        Debug.Log(e3);
                        File.Delete(pathOld);
                        Debug.Log("No suitable autosaves, deleting " + pathOld);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Error when trying to fix corrupt autosave", e));
        }
    }

    //Updating
    public void Update()
    {
        // tickNumber advances on every call, whatever the game speed.
        tickNumber++;

        updateCounter++;
        // Object updates are throttled to one batch every GetGameSpeed ticks. For example, at
        // speed 3 objects update on every third call, and at speed 1 or below on every call. The
        // subsystems below still run each tick.
        if (updateCounter >= ModelThread.GetGameSpeed()) //Let all updates run if game is on dumb speed
        {
            // This iterates over a copy, so an object can register or unregister update objects
            // during its own Update.
            foreach (ObjectData o in new HashSet<ObjectData>(updateObjects))
            {
                // Each object is wrapped on its own, so one failing object is logged and the rest
                // of the batch still updates.
                try
                {
                    o.Update();
                }
                catch (Exception e)
                {
                    if (o != null)
                    {
                        Debug.LogException(new Exception("Error during " + o.name + ".DoTick", e));
                    }
                    else
                    {
                        Debug.LogException(new Exception("Error during null.DoTick", e));
                    }
                }
            }
            updateCounter = 0;
        }

        dateAndTimeData.UpdateDateAndTime();
        systemManager.Update();
        playerData.Update();
        pathfinding.LateUpdate();
        tasking.Update();
        staffManager.Update();

        // Set by any grid setter since the last tick. All objects see PreFloorGridUpdated before
        // any sees FloorGridUpdated, and the flag is then cleared.
        if (floorGridUpdated)
        {
            foreach (ObjectData o in objects)
            {
                o.Do(Events.PreFloorGridUpdated);
            }
            foreach (ObjectData o in objects)
            {
                o.Do(Events.FloorGridUpdated);
            }
            floorGridUpdated = false;
        }
    }

    public int GetNextUID()
    {
        nextUID++;
        return nextUID; //UID = 0 is reserved for situations that need an invalid uid to signify none.
    }

    private ObjectData CreateObject(string specId)
    {
        // PreInit runs before Create so the object already has its model and callbacks. The object
        // joins objects only after Create.
        ObjectData o = new ObjectData(specId, GetNextUID());

        PreInit(o);
        o.Create();

        objects.Add(o);
        return o;
    }

    private void PreInit(ObjectData o)
    {
        o.model = this;
        // Registration happens once per UID and only for objects passing CheckObject. A second
        // PreInit with the same UID, as Init does for loaded objects, leaves the existing entry
        // untouched.
        if (!objectByUID.ContainsKey(o.uid) && o.CheckObject()) //HACK: Only register if it persists a test (e.g. passes OnPostInit tests, or has base spec We do this so we don't get deleted objects being given callbacks, set to Controller isntances and put in "objectByUID".
        {
            objectByUID[o.uid] = o;           
            o.RegisterCallbacks();
        }
    }

    public ObjectData CreateObjectInternal(string specId, Coord c, int angle, bool addToGameWorld, bool createVO = true, VisualObject vo = null, ObjectData hostObject = null)
    {
        // Order matters here. The object is attached to its host before it is placed, and placed
        // before the init phases. It is added to the game world last. A null coord skips
        // placement.
        ObjectData o = CreateObject(specId);

        if (hostObject != null)
            o.Do(Events.AttachToHost, hostObject);
        if (c != null)
            o.Do(Events.PlaceAtCoordWithAngle, c, angle);
        o.Init();
        o.PostInit();
        o.PostInit2();
        // createVO false with vo null creates no visual here. Callers that animate the object in
        // supply or build the visual themselves.
        if (addToGameWorld)
            o.AddToGameWorld(createVO, vo);

        return o;
    }

    public ObjectData CreateObjectDataOnly(string specId)
    {
        // Creates and initialises an object with no coord, no host, and no presence in the game
        // world.
        return CreateObjectInternal(specId, null, 0, false, true);
    }

    public static float STORY_HEIGHT = 5f;
    public static float EXIT_GRAVITY = 1f;

    public ObjectData CreateFree(string specId, Coord c, int angle)
    {
        return CreateObjectInternal(specId, c, angle, true);
    }

    public void CreateTilesAtCoords(ICollection<Coord> allTiles, bool animating)
    {
        List<Coord> newTiles = new List<Coord>();
        List<Coord> newWalls = new List<Coord>();
        List<Coord> addRemoveWalls = new List<Coord>();
        List<Coord> removeWalls = new List<Coord>();
        List<VisualObject> removeWallsVOs = null;
        if (animating)
            removeWallsVOs = new List<VisualObject>();

        // Coords that are not floor yet become new tiles. They also go to addRemoveWalls, which is
        // only passed to the animation. Existing floor holding a wall goes to removeWalls, so
        // carving through a wall opens it up.
        foreach (Coord c in allTiles)
        {
            if (!IsFloor(c))
            {
                newTiles.Add(c);
                addRemoveWalls.Add(c);
            }
            else
            {
                ObjectData immobile = GetImmobileObjectAtCoord(c);
                if (immobile != null && immobile.wall != null)
                {
                    removeWalls.Add(c);
                    if (animating)
                        removeWallsVOs.Add(immobile.GetVisualObject());
                }
            }
        }

        // Nothing to do. The carve tool is still told it has finished, so it leaves its placing
        // state.
        if (newTiles.Count + removeWalls.Count == 0)
        {
            RenderThread.Do(() =>
            {
                CarveTool.instance.FinishedPlace();
            });
            return;
        }

        // The player pays per new tile and per removed wall, but not for the ring of walls added
        // below. For example, 3 new tiles and 1 removed wall at an expand cost of 50 gives 200.
        int moneyChange = costData.GetCostOfExpanding() * (newTiles.Count + removeWalls.Count);

        if (!playerData.resources.HasMoney(moneyChange))
        {
            RenderThread.Do(() =>
            {
                Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("notEnoughMoney"));
                CarveTool.instance.FinishedPlace();
            });
            return;
        }

        Vector3 location = Coord.GetCenter(allTiles).ToVector();
        ModelThread.model.playerData.resources.ChangeMoneyAt(-moneyChange, location, ResourceData.MoneyType.Building);

        // This iterates over a copy because AddNewWallCoordsAroundTile appends ring coords to
        // newTiles itself. A ring is also added around each removed wall, so opening a wall does
        // not leave the map edge exposed.
        foreach (Coord c in new List<Coord>(newTiles))
        {
            AddNewWallCoordsAroundTile(newWalls, newTiles, c);
        }

        foreach (Coord c in removeWalls)
        {
            AddNewWallCoordsAroundTile(newWalls, newTiles, c);
        }

        // When animating, the lists are handed to the game scene and no objects are created here.
        // Otherwise the tiles and walls are created immediately.
        if (animating)
        {
            RenderThread.Do(() =>
            {
                Backbone.instance.PlaySound(SoundData.Create("tile_place"));
                Backbone.instance.gameScene.AnimateInTiles(newTiles, newWalls, addRemoveWalls, removeWalls, removeWallsVOs);
            });
        }
        else
        {
            CreateNewTilesAndWalls(newTiles, newWalls, removeWalls);
        }
    }

    public void CreateNewTilesAndWallsAssignVisuals(List<Coord> newTiles, List<Coord> newWalls, List<Coord> removeWalls, List<VisualObject> newTilesVO, List<VisualObject> newWallsVO)
    {
        // The lists are index-aligned: newTilesVO[i] is the visual for newTiles[i], and
        // newWallsVO[i] is the visual for newWalls[i]. Unequal lengths would throw or leave
        // visuals unused.
        for (int i = 0; i < newTiles.Count; i++)
        {
            CreateObjectInternal("tile", newTiles[i], 0, true, false, newTilesVO[i]);
        }

        for (int i = 0; i < newWalls.Count; i++)
        {
            CreateObjectInternal("wall", newWalls[i], 0, true, false, newWallsVO[i]);
        }

        foreach (Coord c in removeWalls)
        {
            RemoveObject(GetImmobileObjectAtCoord(c));
        }
    }

    public void CreateNewTilesAndWalls(ICollection<Coord> newTiles, ICollection<Coord> newWalls, ICollection<Coord> removeWalls)
    {
        // Ring coords appear in both newTiles and newWalls, so they get a tile first and then a
        // wall on top. Creating all tiles before all walls ensures the floor exists under each
        // wall.
        foreach (Coord c in newTiles)
        {
            CreateObjectInternal("tile", c, 0, true);
        }

        foreach (Coord c in newWalls)
        {
            CreateObjectInternal("wall", c, 0, true);
        }

        foreach (Coord c in removeWalls)
        {
            RemoveObject(GetImmobileObjectAtCoord(c));
        }
    }

    private void AddNewWallCoordsAroundTile(ICollection<Coord> newWalls, ICollection<Coord> newTiles, Coord c)
    {
        // Each neighbour that is not floor and not yet queued is added to both lists, so the new
        // area ends up bordered by walls.
        foreach (Coord coord in c.Adjacents())
        {
            if (!IsFloor(coord) && !newTiles.Contains(coord))
            {
                newTiles.Add(coord);
                newWalls.Add(coord);
            }
        }
    }

    public void CreateWallsAtCoords(ICollection<Coord> allTiles, bool isUsingTool)
    {
        HashSet<CoordVisualObject> addWalls = new HashSet<CoordVisualObject>();
        HashSet<Coord> addRemoveWalls = new HashSet<Coord>();
        HashSet<Coord> removeWalls = new HashSet<Coord>();
        HashSet<Coord> possibleRemoves = new HashSet<Coord>();

        // Only floor coords are considered. Bare floor gets a wall unless IsRemoveWall says it
        // would be enclosed, in which case the floor itself is removed. An existing wall is
        // removed together with its floor when it would be enclosed.
        foreach (Coord c in allTiles)
        {
            if (IsFloor(c))
            {
                ObjectData immobile = GetImmobileObjectAtCoord(c);
                if (immobile == null)
                {
                    if (IsRemoveWall(c, allTiles, possibleRemoves))
                    {
                        addRemoveWalls.Add(c);
                    }
                    else
                    {
                        addWalls.Add(new CoordVisualObject(c, null));
                    }
                }
                else if (immobile.wall != null)
                {
                    if (IsRemoveWall(c, allTiles, possibleRemoves))
                    {
                        removeWalls.Add(c);
                    }
                }
            }
        }

        // With nothing to build, the wall tool is released without charging.
        if (addWalls.Count + addRemoveWalls.Count == 0)
        {
            RenderThread.Do(() =>
            {
                WallTool.instance.FinishedPlace();
            });
            return;
        }

        // Only added walls and floor removals are charged. Removing existing walls is free.
        int moneyChange = (addWalls.Count + addRemoveWalls.Count) * WallTool.CostOfWalling;

        if (!ModelThread.model.playerData.resources.HasMoney(moneyChange))
        {
            RenderThread.Do(() =>
            {
                Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("notEnoughMoney"));
                WallTool.instance.FinishedPlace();
            });
            return;
        }

        ModelThread.model.playerData.resources.ChangeMoneyAt(-moneyChange, Coord.GetCenter(allTiles).ToVector(), ResourceData.MoneyType.Building);

        // Walls just outside the selection, collected by IsRemoveWall, are rechecked here. A wall
        // now surrounded only by walls or selected coords is removed as well. Passing null stops
        // the recheck from collecting further walls.
        foreach (Coord c in possibleRemoves)
        {
            if (IsRemoveWall(c, allTiles, null))
            {
                removeWalls.Add(c);
            }
        }

        foreach (var cvo in addWalls)
        {
            // With the tool, walls are created without visuals because the game scene animates
            // them in.
            if (isUsingTool)
            {
                CreateObjectInternal("wall", cvo.c, 0, true, false);
            }
            else
            {
                CreateObjectInternal("wall", cvo.c, 0, true);
            }
        }

        HashSet<VisualObject> vosToAnimateAway = null;
        if (isUsingTool)
        {
            vosToAnimateAway = new HashSet<VisualObject>();
        }

        // Removing a wall also removes the floor beneath it, so that coord stops being floor. With
        // the tool, the visuals are kept and collected for the removal animation.
        foreach (Coord c in removeWalls)
        {
            if (isUsingTool)
            {
                vosToAnimateAway.Add(RemoveObjectPreserveVO(GetImmobileObjectAtCoord(c)));
                vosToAnimateAway.Add(RemoveFloorPreserveVO(c));
            }
            else
            {
                RemoveObject(GetImmobileObjectAtCoord(c));
                RemoveFloor(c);
            }
        }

        foreach (Coord c in addRemoveWalls)
        {
            if (isUsingTool)
            {
                vosToAnimateAway.Add(RemoveFloorPreserveVO(c));
            }
            else
            {
                RemoveFloor(c);
            }
        }

        if (isUsingTool)
        {
            RenderThread.Do(() =>
            {
                Backbone.instance.gameScene.AnimateInWalls(addWalls, addRemoveWalls, vosToAnimateAway);
            });
        }
    }

    /// <summary>
    /// Returns true when every neighbouring floor coord is either a wall or bare floor that is part
    /// of the selection. Non-floor neighbours are ignored. A neighbour holding any non-wall object,
    /// even inside the selection, returns false. Wall neighbours outside the selection are added to
    /// perimeter when perimeter is given.
    /// </summary>
    private bool IsRemoveWall(Coord c, ICollection<Coord> newWalls, ICollection<Coord> perimeter)
    {
        bool isRemove = true;
        foreach (Coord other in c.Adjacents())
        {
            ObjectData immobile;
            if (floorGrid.TryGetValue(other, out immobile))
            {
                if (immobile == null)
                {
                    if ((!newWalls.Contains(other)))
                    {
                        isRemove = false;
                    }
                }
                else if (immobile.wall == null)
                {
                    isRemove = false;
                }
                else
                {
                    if (!newWalls.Contains(other) && perimeter != null)
                    {
                        perimeter.Add(other);
                    }
                }
            }
        }
        return isRemove;
    }

    /// <summary>
    /// Each wall gets all three scene-assignment phases with its supplied visual. A coord that no
    /// longer holds a wall is only warned about.
    /// </summary>
    internal void AssignVisualObjectsToWalls(HashSet<CoordVisualObject> newWalls)
    {
        foreach (CoordVisualObject cvo in newWalls)
        {
            ObjectData immobile = GetImmobileObjectAtCoord(cvo.c);
            if (immobile != null && immobile.wall != null)
            {
                immobile.AssignToGameScene(cvo.vo);
                immobile.PostAssignToGameScene();
                immobile.PostAssignToGameScene2();
            }
            else
            {
                Debug.LogWarning("Warning: Trying to assign visual object to wall at coord but existing object is not a wall.");
            }
        }
    }

    /// <summary>
    /// The result of a placement check. valid starts false and whyInvalid starts as the generic
    /// invalid-location text, so any failure path that sets no specific reason reports that text.
    /// </summary>
    public class PlaceInfo
    {
        public bool valid;
        public Coord coord;
        public float floorHeight;
        public Coord adjacentOffset;
        public ObjectData hostObject;
        public ObjectSpec spec;
        public ObjectData o;
        public int angle;
        public bool instant;
        public string whyInvalid;

        public PlaceInfo()
        {
            whyInvalid = SS.Get("invalidLocation");
        }
    }

    internal void CreatePlaceableOnHost(ObjectData hostObject, ObjectSpec spec)
    {
        CreatePlaceable(IsHostedPlaceValid(hostObject, spec), spec);
    }

    internal void CreatePlaceableAtCoord(Coord coord, ObjectSpec spec, int inputAngle, bool ignoreCost = false)
    {
        CreatePlaceable(IsPlaceValid(coord, spec, inputAngle), spec, ignoreCost);
    }

    private void CreatePlaceable(PlaceInfo placeInfo, ObjectSpec spec, bool ignoreCost = false)
    {
        // The cost is computed before validity is checked. Items never have money checked or
        // charged.
        int cost = ignoreCost ? 0 : ModelThread.model.costData.GetCost(spec, placeInfo.hostObject);
        ResourceData.MoneyType moneyType = ModelThread.model.costData.GetMoneyType(spec);

        if (!placeInfo.valid)
        {
            RenderThread.Do(() =>
            {
                Backbone.instance.gameUI.notificationBox.SetNotification(placeInfo.whyInvalid);
            });
        }
        else if (cost > 0 && !spec.HasSpec("item") && !playerData.resources.HasMoney(cost))
        {
            RenderThread.Do(() =>
            {
                Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("notEnoughMoney"));
            });
        }
        else //Create the placeable
        {
            // The money change is shown above the host when there is no coord (hosted placement),
            // or above the spec's rotated centre at the coord otherwise.
            if (!spec.HasSpec("item"))
            {
                if (placeInfo.coord == null)
                {
                    playerData.resources.ChangeMoneyAt(-cost, placeInfo.hostObject.Get<Vector3>(Events.GetPosition) + placeInfo.hostObject.Get<Vector3>(EventsSpec.GetCenter).Rotate(placeInfo.angle) + new Vector3(0, 2f, 0), moneyType);
                }
                else
                {
                    playerData.resources.ChangeMoneyAt(-cost, placeInfo.coord.ToVector() + spec.Get<Vector3>(EventsSpec.GetCenter).Rotate(placeInfo.angle) + new Vector3(0, 4f, 0), moneyType);
                }
            }

            // Instant placements are created with their visual and play the place sound. Others
            // are created without a visual, and the game scene animates them in.
            if (placeInfo.instant)
            {
                ObjectData o = CreateObjectInternal(spec.id, placeInfo.coord, placeInfo.angle, true, true, null, placeInfo.hostObject);

                RenderThread.Do(() =>
                {
                    if (o.sound != null)
                    {
                        o.sound.PlayPlaceSound(o.GetVisualObject());
                    }
                });
            }
            else
            {
                ObjectData o = CreateObjectInternal(spec.id, placeInfo.coord, placeInfo.angle, true, false, null, placeInfo.hostObject);

                RenderThread.Do(() =>
                {
                    Backbone.instance.gameScene.AnimateInPlaceable(placeInfo.coord, o, placeInfo.angle, placeInfo);
                });
            }
        }
    }

    internal void PlaceFromHandOnHost(ObjectData hostObject, ObjectData o)
    {
        PlaceFromHand(IsHostedPlaceValid(hostObject, o.GetSpec(), o), o);
    }

    internal void PlaceFromHand(Coord coord, ObjectData o, int inputAngle)
    {
        // Passing the held object as existingObject exempts it from the one-per-species limit and
        // lets hosting checks account for it.
        var placeInfo = ModelThread.model.IsPlaceValid(coord, o.GetSpec(), inputAngle, false, false, o);

        if (placeInfo.valid && o.hosting != null)
        {
            // Every immobile object hosted on the moved object must also fit. Its stored offset is
            // rotated by the input angle and added to the new coord, and its angle gains the input
            // angle. One failure invalidates the whole move.
            foreach (ObjectData ohosted in o.hosting.GetObjectsHostedOnMe())
            {
                if (ohosted.immobile != null)
                {
                    if (!ModelThread.model.IsPlaceValid(ohosted.immobile.coord.Rotate(inputAngle) + coord, ohosted.GetSpec(), ohosted.immobile.angle + inputAngle, true, !ohosted.hosting.IsExternallyHosted(), ohosted).valid)
                    {
                        placeInfo.valid = false;
                        break;
                    }
                }
            }
        }
        PlaceFromHand(placeInfo, o);
    }

    private void PlaceFromHand(PlaceInfo placeInfo, ObjectData o)
    {
        if (!placeInfo.valid)
        {
            RenderThread.Do(() =>
            {
                Backbone.instance.gameUI.notificationBox.SetNotification(placeInfo.whyInvalid);
            });
        }
        else //Place the placeable
        {
            // Marks the scenario as having had an object moved.
            playerData.scenario.didMove = true;

            if (placeInfo.hostObject != null)
            {
                o.Do(Events.AttachToHost, placeInfo.hostObject);
            }

            // A hosted placement has no coord, so the object is only added to the world after
            // attaching. Otherwise it is placed and added in one step.
            if (placeInfo.coord == null)
            {
                o.AddToGameWorld();
            }
            else
            {
                PlaceObjectAtCoordWithAngle(o, placeInfo.coord, placeInfo.angle);
            }

            if (o.sound != null)
            {
                RenderThread.Do(() =>
                {
                    o.sound.PlayPlaceSound(o.GetVisualObject());
                });
            }
            // Tells the hand data that the held item has been placed.
            playerData.handData.ItemPlacedFromHand();
        }
    }

    public void PlaceObjectAtCoordWithAngle(ObjectData o, Coord coord, int angle)
    {
        o.Do(Events.PlaceAtCoordWithAngle, coord, angle);
        o.AddToGameWorld();
    }

    private PlaceInfo IsHostedPlaceValid(ObjectData hostObject, ObjectSpec spec, ObjectData existingObject = null)
    {
        var placeInfo = new PlaceInfo();

        // The one-per-species limit applies only to new objects, so moving an existing animal is
        // not blocked by itself.
        if (existingObject == null && gameParameters.limit1PerSpecies && spec.animal != null && GetObjectBySpecId(spec.id) != null)
        {
            placeInfo.valid = false;
            placeInfo.whyInvalid = SS.Get("limit1PerSpecies");
            return placeInfo;
        }

        placeInfo.spec = spec;
        placeInfo.valid = spec.hosting.CanBeHostedOn(hostObject, existingObject, null, ref placeInfo.whyInvalid);
        placeInfo.hostObject = hostObject;
        placeInfo.o = existingObject;
        // Hosted placements are always instant, so CreatePlaceable never animates them.
        placeInfo.instant = true;
        return placeInfo;
    }

    internal PlaceInfo IsPlaceValid(Coord coord, ObjectSpec spec, int angle, bool alreadyHosted = false, bool hostedInternally = false, ObjectData existingObject = null)
    {
        var placeInfo = new PlaceInfo();

        placeInfo.coord = coord;
        placeInfo.spec = spec;
        placeInfo.o = existingObject;

        if (existingObject == null && gameParameters.limit1PerSpecies && spec.animal != null && GetObjectBySpecId(spec.id) != null)
        {
            placeInfo.valid = false;
            placeInfo.whyInvalid = SS.Get("limit1PerSpecies");
            return placeInfo;
        }

        // Without a hosting spec, the result keeps valid false and the generic reason.
        if (spec.hosting == null)
        {
            Debug.LogError("Error: " + spec.id + " cannot be placed. It doesn't have a 'hosting' spec.");
            return placeInfo;
        }

        //Check the hosting
        HashSet<Coord> placesTaken = (spec.map != null) ? spec.map.GetCoords(angle, new char[] { 'x', '.' }, null) : new HashSet<Coord>(new Coord[] { new Coord(0, 0) });

        placeInfo.valid = true;
        placeInfo.angle = angle;
        bool overFloor = false;
        ObjectData foundObject = null;
        bool heightFound = true;

        foreach (var offset in placesTaken)
        {
            Coord tileCoord = offset + coord;
            // Every footprint cell must already be floor.
            if (!ModelThread.model.IsFloor(tileCoord))
            {
                placeInfo.valid = false;
                break;
            }

            ObjectData immobileOnTop;

            // If the object occupies edges only, e.g. a red wall, we need to ensure that we look for it on an edge instead of
            // solely on a tile.
            if (spec.immobile != null && spec.immobile.occupiesEdgeOnly)
            {
                // An edge-only object looks up its occupant on the edge at this angle. It is
                // rejected when the tile and the tile across that edge hold the same object, since
                // the edge would cut through it. The tile across is +(1,0) at angle 90 and +(0,1)
                // otherwise.
                immobileOnTop = ModelThread.model.GetImmobileObjectAtEdge(new CoordAngle(tileCoord, angle));

                // Now we have to check for an existing collision between this new occupiedEdgeOnly and the tile occupying the 
                // position in front.
                ObjectData onThisTile = ModelThread.model.GetImmobileObjectAtCoord(tileCoord);
                ObjectData inFrontTile = ModelThread.model.GetImmobileObjectAtCoord(tileCoord + (angle == 90 ? new Coord(1, 0) : new Coord(0, 1)));
                if (onThisTile != null && onThisTile == inFrontTile)
                {
                    placeInfo.valid = false;
                    break;
                }
            }
            else
            {
                immobileOnTop = ModelThread.model.GetImmobileObjectAtCoord(tileCoord);

                // Check for an occupied edge collision with the thing we are about to put here (if it is merely occupying the tile
                // and not the edge).
                ObjectData occupiedE = ModelThread.model.GetImmobileObjectAtEdge(new CoordAngle(tileCoord, 90));
                ObjectData occupiedN = ModelThread.model.GetImmobileObjectAtEdge(new CoordAngle(tileCoord, 0));

                // A tile object is rejected when an occupied edge runs between two of its own
                // cells. For example, footprint {(0,0),(1,0)} at (5,5) fails if edge ((5,5),90) is
                // taken.
                if (occupiedE != null && placesTaken.Contains(offset + new Coord(1, 0)))
                {
                    placeInfo.valid = false;
                    break;
                }

                if (occupiedN != null && placesTaken.Contains(offset + new Coord(0, 1)))
                {
                    placeInfo.valid = false;
                    break;
                }
            }

            if (immobileOnTop == null)
            {
                // Allow hosting on other non-occupying objects
                if (!alreadyHosted && (foundObject != null || !spec.hosting.CanBeHostedOnFloor()))
                {
                    placeInfo.valid = false;
                    break;
                }

                overFloor = true;
            }
            else
            {
                // A hosted-internally object that is being moved keeps its current host, so the
                // host checks are skipped for it.
                if (!alreadyHosted || !hostedInternally) //If we're checking for not hostedInternally, we will require the same host as before, to lock it down
                {
                    if (overFloor || (foundObject != null && foundObject != immobileOnTop) || !spec.hosting.CanBeHostedOn(immobileOnTop, existingObject, tileCoord, ref placeInfo.whyInvalid))
                    {
                        placeInfo.valid = false;
                        break;
                    }
                }
                foundObject = immobileOnTop;
                if (spec.hosting.hostedOnTop)
                {
                    placeInfo.floorHeight = immobileOnTop.Get<int>(Events.GetAccessHeight) * 0.7f; //make sure we are carrying and placeables set on top of a counter, don't get placed then "fall" through.
                }
                else
                {
                    if (heightFound)
                    {
                        // The scenery height is read at the cell's offset in the host's own frame:
                        // the cell minus the host position, rotated back by the host angle. The
                        // first cell sets the height, and every later cell must match it exactly.
                        placeInfo.floorHeight = immobileOnTop.Get<Coord, float>(Events.GetSceneryHeight, (tileCoord - immobileOnTop.Get<Coord>(Events.GetPositionCoord)).Rotate(-immobileOnTop.Get<int>(Events.GetAngle)));
                        heightFound = false;
                    }
                    else if (placeInfo.floorHeight != immobileOnTop.Get<Coord, float>(Events.GetSceneryHeight, (tileCoord - immobileOnTop.Get<Coord>(Events.GetPositionCoord)).Rotate(-immobileOnTop.Get<int>(Events.GetAngle))))
                    {
                        placeInfo.valid = false; //If the scenery heights change, or was different for this object placed on more than one tile, we probably can also say it is invalid because is would be FUGLY!.
                        break;
                    }

                }
            }
        }

        if (!alreadyHosted && placeInfo.valid)
        {
            if (spec.hosting.limitPerHost != 0)
            {
                // Counts objects of this spec already on the host found above. For example, a
                // limit of 2 with two present makes the placement invalid with the limitXPer
                // message.
                int count = 0;
                foreach (ObjectData o in foundObject.hosting.GetObjectsHostedOnMe())
                {
                    if (o.GetSpec() == spec)
                        count++;
                }

                if (count >= spec.hosting.limitPerHost)
                {
                    placeInfo.valid = false;
                    placeInfo.whyInvalid = SS.Get("limitXPer", spec.hosting.limitPerHost);
                }
            }

            if (spec.hosting.hostedAdjacent != null)
            {
                // Adjacent hosting starts as invalid and becomes valid only if a suitable
                // neighbour is found.
                placeInfo.valid = false;

                //Find hosts
                Dictionary<int, ObjectData> hosts = new Dictionary<int, ObjectData>();
                HashSet<Coord> hostedAdjacentOffsets = spec.map.GetCoords(0, 'd', null);
                // With no 'd' cells in the map, any side neighbour outside the footprint may host.
                // The first suitable one becomes the host. A different suitable neighbour found
                // later clears hostObject but leaves valid true.
                if (hostedAdjacentOffsets.Count == 0) //Non Directional
                {
                    foreach (Coord offset in placesTaken)
                    {
                        Coord tileCoord = offset + coord;
                        foreach (Coord adjCoord in tileCoord.NonDiagonalAdjacents())
                        {
                            if (!placesTaken.Contains(adjCoord - coord))
                            {
                                ObjectData o = GetImmobileObjectAtCoord(adjCoord);
                                if (o != null && spec.hosting.CanBeHostedAdjacent(o))
                                {
                                    if (placeInfo.valid && placeInfo.hostObject != o)
                                    {
                                        placeInfo.hostObject = null;
                                    }
                                    else
                                    {
                                        placeInfo.valid = true;
                                        placeInfo.hostObject = o;
                                    }
                                }
                            }
                        }
                    }
                }
                else //Directional
                {
                    // With 'd' cells, each of the four rotations is tried, and the first suitable
                    // neighbour is recorded per rotation. Two different hosts within one rotation
                    // set valid false, but a later rotation may set it true again.
                    for (int aOffset = 0; aOffset <= 270; aOffset += 90)
                    {
                        hostedAdjacentOffsets = spec.map.GetCoords(aOffset, 'd', null);
                        foreach (var offset in hostedAdjacentOffsets)
                        {
                            ObjectData o = GetImmobileObjectAtCoord(coord + offset);
                            if (o != null && spec.hosting.CanBeHostedAdjacent(o))
                            {
                                if (!hosts.ContainsKey(aOffset))
                                {
                                    hosts[aOffset] = o;
                                    placeInfo.valid = true;
                                }
                                else if (hosts[aOffset] != o)
                                {
                                    placeInfo.valid = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (placeInfo.valid && hosts.Count > 0)
                    {
                        if (hosts.Count == 3 && angle == 0)
                        {
                            angle = 90;
                        }
                        var offsetOptions = new List<int>(hosts.Keys);
                        // The player's angle cycles through the rotations that have a host. For
                        // example, with hosts at 0 and 180 and an input angle of 270, (270/90)%2 =
                        // 1 picks 180. With three hosts, angle 0 is treated as 90 before this
                        // step.
                        int offsetIndex = ((angle / 90) % hosts.Count);
                        placeInfo.angle = offsetOptions[offsetIndex];
                        placeInfo.hostObject = hosts[placeInfo.angle];
                        if (spec.hosting.hostedOnTop)
                        {
                            placeInfo.floorHeight = placeInfo.hostObject.Get<int>(Events.GetAccessHeight) * 0.7f; //make sure we are carrying and placeables set on top of a counter, don't get placed then "fall" through.
                        }
                    }
                    else
                    {
                        placeInfo.valid = false;
                    }
                }

                if (!placeInfo.valid)
                {
                    // Gives a more specific reason when the adjacent-host list names pump and
                    // tank, or tank alone.
                    if (spec.hosting.hostedAdjacent.Contains("pump") && spec.hosting.hostedAdjacent.Contains("tank"))
                    {
                        placeInfo.whyInvalid = SS.Get("hostedAdjacentToPumpTank");
                    }
                    else if (spec.hosting.hostedAdjacent.Contains("tank"))
                    {
                        placeInfo.whyInvalid = SS.Get("hostedAdjacentToTank");
                    }
                }
            }
            else //Hosted on one host, NOT multiple adjacents (e.g. most things are this way when they are not hosted internally or get attached adjacent to something)
            {
                // Bare-floor placements leave the host null.
                placeInfo.hostObject = foundObject;
            }
        }

        //Check for special coords
        if (spec.map != null)
        {
            // Cells marked 'c' and 'v' must give at least one accessible coord, or the placement
            // fails with noAccess or noView respectively.
            CheckSpecialCoords(placeInfo, 'c', coord, "noAccess", spec);
            CheckSpecialCoords(placeInfo, 'v', coord, "noView", spec);

            CheckEdges(placeInfo, spec);
        }

        if (spec.animal != null)
        {
            // Animals are always created instantly rather than animated in.
            placeInfo.instant = true;
        }

        return placeInfo;
    }

    private void CheckEdges(PlaceInfo placeInfo, ObjectSpec spec)
    {
        // Cells marked '^' must have a free edge on the side the rotated footprint faces. At 180
        // and 270 that edge belongs to the coord below or to the left. Angles other than the four
        // right angles are not checked.
        foreach (var c in spec.map.GetCoords(placeInfo.angle, '^', placeInfo.coord))
        {
            switch (placeInfo.angle)
            {
                case 0:
                    if (GetImmobileObjectAtEdge(new CoordAngle(c, 0)) != null)
                    {
                        placeInfo.valid = false;
                        return;
                    }
                    break;
                case 90:
                    if (GetImmobileObjectAtEdge(new CoordAngle(c, 90)) != null)
                    {
                        placeInfo.valid = false;
                        return;
                    }
                    break;
                case 180:
                    if (GetImmobileObjectAtEdge(new CoordAngle(c + new Coord(0, -1), 0)) != null)
                    {
                        placeInfo.valid = false;
                        return;
                    }
                    break;
                case 270:
                    if (GetImmobileObjectAtEdge(new CoordAngle(c + new Coord(-1, 0), 90)) != null)
                    {
                        placeInfo.valid = false;
                        return;
                    }
                    break;
            }
        }

        // Cells marked '>' check the edge one quarter turn further round than '^'. For example, at
        // angle 0 they use edge (c,90), as '^' does at 90.
        foreach (var c in spec.map.GetCoords(placeInfo.angle, '>', placeInfo.coord))
        {
            switch (placeInfo.angle)
            {
                case 0:
                    if (GetImmobileObjectAtEdge(new CoordAngle(c, 90)) != null)
                    {
                        placeInfo.valid = false;
                        return;
                    }
                    break;
                case 90:
                    if (GetImmobileObjectAtEdge(new CoordAngle(c + new Coord(0, -1), 0)) != null)
                    {
                        placeInfo.valid = false;
                        return;
                    }
                    break;
                case 180:
                    if (GetImmobileObjectAtEdge(new CoordAngle(c + new Coord(-1, 0), 90)) != null)
                    {
                        placeInfo.valid = false;
                        return;
                    }
                    break;
                case 270:
                    if (GetImmobileObjectAtEdge(new CoordAngle(c, 0)) != null)
                    {
                        placeInfo.valid = false;
                        return;
                    }
                    break;
            }
        }
    }

    private void CheckSpecialCoords(PlaceInfo placeInfo, char code, Coord coord, string notificationCode, ObjectSpec spec)
    {
        // Does nothing once the placement is already invalid, or when the map has no cell with
        // this code.
        if (placeInfo.valid && spec.map.HasAtLeastOne(code))
        {
            var accessibleCoords = spec.map.GetAccessibleCoords(this, code, placeInfo.angle, coord, false);
            if (accessibleCoords.Count > 0)
            {
                placeInfo.valid = true;
            }
            else
            {
                placeInfo.valid = false;
                placeInfo.whyInvalid = SS.Get(notificationCode);
            }
        }
    }

    internal void CameraUpdated(bool[] quarters)
    {
        foreach (ObjectData o in objects)
        {
            // Every object receives the same quarters array.
            o.Do<bool[]>(Events.CameraUpdated, quarters);
        }
    }

    public ObjectData GetObjectByUID(int uid)
    {
        ObjectData o;
        // Only objects registered by PreInit can be found. UID 0 is never issued, so it always
        // returns null.
        if (objectByUID.TryGetValue(uid, out o))
            return o;
        return null;
    }

    public ObjectData GetObjectByTag(string tag)
    {
        foreach (ObjectData o in objects)
        {
            // Returns the first match in HashSet order, which is not defined when several objects
            // share the tag.
            if (o.HasTag(tag))
                return o;
        }
        return null;
    }

    public List<ObjectData> GetObjectsByTag(string tag)
    {
        List<ObjectData> list = new List<ObjectData>();
        foreach (ObjectData o in objects)
        {
            if (o.HasTag(tag))
                list.Add(o);
        }
        return list;
    }

    public ObjectData GetObjectBySpecId(string id)
    {
        foreach (ObjectData o in objects)
        {
            if (o.specId == id)
                return o;
        }
        return null;
    }

    public List<ObjectData> GetObjectsBySpecId(string id)
    {
        List<ObjectData> list = new List<ObjectData>();
        foreach (ObjectData o in objects)
        {
            // Compares GetModifiedId, whereas GetObjectBySpecId compares specId, so the two
            // lookups can disagree for the same id.
            if (o.GetModifiedId() == id)
                list.Add(o);
        }
        return list;
    }

    public List<ObjectData> GetObjectsByHasSpec(string spec)
    {
        List<ObjectData> list = new List<ObjectData>();
        foreach (ObjectData o in objects)
        {
            if (o.HasSpec(spec))
                list.Add(o);
        }
        return list;
    }

    public List<ObjectData> GetObjectsByNotHasSpec(params string[] specs)
    {
        List<ObjectData> list = new List<ObjectData>();
        foreach (ObjectData o in objects)
        {
            // An object is excluded when it has any of the given specs. With no specs given, every
            // object is returned.
            bool found = false;
            for (int i = 0; i < specs.Length; i++)
            {
                if (o.HasSpec(specs[i]))
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                list.Add(o);
        }
        return list;
    }

    public void SetCoordToFloor(Coord c, ObjectData floorObject)
    {
        // Makes c a floor with nothing standing on it, and clears both edges that c owns, since a
        // floor occupies them.
        floorGrid[c] = null;

        // Since floors occupy every edge on a tile, we need to clear off the edges!
        edgeGrid[new CoordAngle(c, 0)] = null;
        edgeGrid[new CoordAngle(c, 90)] = null;

        pathfinding.SetWalkwable(c, true);

        floorObjectByCoord[c] = floorObject;
        floorGridUpdated = true;
    }

    public void SetFloorOccupied(Coord c, ObjectData o, bool walkable, bool staffOnly, bool occupiesEdge, int angle)
    {
        // An edge occupant updates edgeGrid and the edge walkability. A tile occupant updates
        // floorGrid, which also makes c count as floor in IsFloor.
        if (occupiesEdge)
        { 
            var edge = new CoordAngle(c, angle);

            edgeGrid[edge] = o;

            pathfinding.SetEdgeWalkwable(edge, walkable, staffOnly);
        }
        else 
        {
            floorGrid[c] = o;

            pathfinding.SetWalkwable(c, walkable);
        }

        floorGridUpdated = true;
    }

    public void SetEdgeOccupied(CoordAngle ca, ObjectData o, ushort flag)
    {
        edgeGrid[ca] = o;

        // Sets the given flag bits on that edge in pathfinding. SetEdgeUnoccupied removes the same
        // bits.
        pathfinding.SetFlag(ca, flag);

        floorGridUpdated = true;
    }

    public void SetEdgeUnoccupied(CoordAngle ca, ObjectData o, ushort flag)
    {
        edgeGrid[ca] = null;

        pathfinding.RemoveFlag(ca, flag);

        floorGridUpdated = true;
    }

    public ObjectData GetImmobileObjectAtCoord(Coord c)
    {
        ObjectData c2;
        if (floorGrid.TryGetValue(c, out c2))
            return c2;
        return null;
    }

    public ObjectData GetImmobileObjectAtEdge(CoordAngle c)
    {
        ObjectData c2;
        if (edgeGrid.TryGetValue(c, out c2))
            return c2;
        return null;
    }

    public bool IsFloor(Coord c)
    {
        return floorGrid.ContainsKey(c);
    }

    public void RemoveObject(ObjectData o)
    {
        // Order matters here. The object leaves the scene before Remove runs, and then it is
        // dropped from objects, updateObjects and objectByUID. The grids are not touched here.
        o.UnassignFromGameScene();
        o.Remove();
        objects.Remove(o);
        updateObjects.Remove(o);
        objectByUID.Remove(o.uid);
    }

    public VisualObject RemoveObjectPreserveVO(ObjectData o)
    {
        // Skips UnassignFromGameScene so the visual survives for a removal animation. The caller
        // receives it.
        var rc = o.Get<VisualObject>(Events.GetVisualObject);
        o.Remove();
        objects.Remove(o);
        updateObjects.Remove(o);
        objectByUID.Remove(o.uid);
        return rc;
    }

    private void RemoveFloor(Coord c)
    {
        // Throws if c has no floor object. Removing the key makes IsFloor false, and the coord
        // becomes unwalkable.
        RemoveObject(floorObjectByCoord[c]);
        floorGrid.Remove(c);
        floorObjectByCoord.Remove(c);

        pathfinding.SetWalkwable(c, false);

        floorGridUpdated = true;
    }

    private VisualObject RemoveFloorPreserveVO(Coord c)
    {
        var rc = RemoveObjectPreserveVO(floorObjectByCoord[c]);
        floorGrid.Remove(c);
        floorObjectByCoord.Remove(c);

        pathfinding.SetWalkwable(c, false);

        return rc;
    }

    public int RandomRange(int min, int max)
    {
        // System.Random.Next excludes max. For example, RandomRange(0, 3) returns 0, 1 or 2.
        return random.Next(min, max);
    }

    public float RandomRange(float min, float max)
    {
        // Scales NextDouble into the range from min up to, but not including, max.
        return (float)random.NextDouble() * (max - min) + min;
    }

    public int RandomMinusOneOrOne()
    {
        // Next(0, 2) gives 0 or 1, which maps to -1 or 1.
        return random.Next(0, 2) * 2 - 1;
    }

    internal void AddUpdateObject(ObjectData o)
    {
        updateObjects.Add(o);
    }

    internal void SetHeight(Coord coord, int height)
    {
        pathfinding.SetHeight(coord, height);
    }

    internal float GetHeight(Vector3 position)
    {
        Coord coord = new Coord(position);

        // Converts the pathfinding height level to world height. For example, level 2 gives 0.7.
        return pathfinding.GetHeight(coord) * 0.35f;
    }

    internal int GetHeightLevel(Coord coord)
    {
        return pathfinding.GetHeight(coord);
    }

    internal static Model CreateSandBoxWithSettingsAndDifficulty(ScenarioSetup setup, DifficultyPreset difficultySetting, int seed)
    {
        // Loaded from game data, so OnCreate has already run on the sandbox map before the
        // adjustments below.
        var model = Model.Load("Special/sandbox", true, false);
        
        model.random = new System.Random(seed);
        model.SetDifficulty(difficultySetting);

        // Parameters are initialised again after SetDifficulty so they reflect the chosen preset.
        model.gameParameters.Init(model);

        model.mapName = setup.id;

        //Rank Adjustment
        model.playerData.resources.rankNumber = setup.startRank - 1;

        //Money Adjustment
        if (setup.unlimitedMoney == 1)
        {
            model.playerData.resources.money = ResourceData.UnlimitedMoney;
        }
        else
        {
            // For example, startRank 3 gives rankNumber 2, and 2000 × 3 = 6000 starting money.
            model.playerData.resources.money = GetMoneyForRank(model.playerData.resources.rankNumber);
        }

        //Unlock Adjustment
        model.playerData.unlockableManager.SetForSandbox(setup);

        //Scenario Adjustment
        model.playerData.scenario.SetForSandbox(setup, model);

        //Staff Adjustment
        model.staffManager.SetRandomisedStaff();

        model.scenarioSetup = setup;

        return model;
    }

    private static int GetMoneyForRank(int rankNumber)
    {
        // Money grows linearly with rank: rank 0 gives 2000 and each further rank adds 2000.
        return (rankNumber+1)*2000;
    }
    public static int TicksInSecond = 60;
}
