/*
 * Tests each options tab from the main menu. A setting is changed the way the player does it (a
 * dropdown pick, key presses, a slider drag), and its effect is checked at once. Restart then
 * starts afresh with the previous run's global.data copied in, to show the setting was kept. Menu
 * and Options are looked up on Backbone.instance on every access, so after a restart they follow
 * the new scene. Quit must be called while the old run still owns the user folder.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class OptionsTests
{
    /// <summary>
    /// This is read on each access because each Harness start builds a new Backbone and menu.
    /// </summary>
    static GameObject Menu => Backbone.instance.mainMenu.gameObject;

    /// <summary>
    /// includeInactive is true, so the tab is found even while it is hidden.
    /// </summary>
    static OptionsTab Options => Menu.GetComponentInChildren<OptionsTab>(true);

    /// <summary>Main menu, Options, then the named tab (General opens by itself).</summary>
    static void OpenTab(string tab)
    {
        Harness.Click(Harness.Button(Menu, SS.Get("options")));
        // 120 frames let the options tab open before its tab buttons are searched for.
        Harness.Step(120);
        if (tab != "generalOptions") Harness.Click(Harness.Button(Menu, SS.Get(tab)));
        Harness.Step(2);
    }

    /// <summary>
    /// Dropdowns are counted in hierarchy order, inactive ones included, so n is a position in the
    /// page's layout. A change to the page order changes which setting a test picks.
    /// </summary>
    static DropdownWrapper Dropdown(UIObject page, int n) => page.GetComponentsInChildren<DropdownWrapper>(true)[n];

    /// <summary>Opens the page's n-th dropdown and picks the option.</summary>
    static void Pick(UIObject page, int n, string option)
    {
        DropdownWrapper d = Dropdown(page, n);
        // The first FlatTextButton in the wrapper opens its list. The option is then the button
        // whose label equals option exactly, and First throws if none does.
        Harness.Click(d.GetComponentInChildren<FlatTextButton>(true).gameObject);
        Harness.Click(d.GetComponentsInChildren<FlatTextButton>(true).First(b => b.GetComponentInChildren<TMP_Text>(true).text == option).gameObject);
        Harness.Step(2);
    }

    /// <summary>Quits as the player does; the next start (to the menu, or a sandbox game) finds global.data again.</summary>
    static System.Action<string> Quit()
    {
        // Harness.UserData is read here, before the next Start changes home, so saved points at
        // this run's file. The returned action copies it into the next run's folder.
        Application.Quit();
        string saved = Path.Combine(Harness.UserData, "Saves", "global.data");
        return user =>
        {
            Directory.CreateDirectory(Path.Combine(user, "Saves"));
            // File.Copy throws if the quit wrote no global.data.
            File.Copy(saved, Path.Combine(user, "Saves", "global.data"));
        };
    }

    static Backbone Restart() => Harness.StartToMainMenu(Quit());

    /// <summary>Selects the key's row and presses the key, as the player binds one.</summary>
    static void Bind(int row, KeyCode key)
    {
        // Rows are indexed among the tab's toggle buttons, inactive ones included. The other tests
        // treat row 0 as the UP key, whose default is W.
        Harness.Click(Options.keyAssignment.GetComponentsInChildren<FlatTextToggleButton>(true)[row].gameObject);
        Harness.Press(key);
    }

    /// <summary>A string's {n} inserts, in order.</summary>
    static string Inserts(string text) => string.Concat(Regex.Matches(text, @"\{\d+[^}]*\}").Select(m => m.Value).OrderBy(v => v));

    [Fact]
    public void GeneralLanguageSpeedAndResolutionAreAppliedAndKept()
    {
        Harness.StartToMainMenu();
        OpenTab("generalOptions");
        // Dropdown 4 of General sets ModelThread.limitModelThread at once when "limited" is
        // picked.
        Pick(Options.generalOptions, 4, SS.Get("limited"));
        Assert.True(ModelThread.limitModelThread);
        Pick(Options.generalOptions, 1, "1280x720");
        // The test waits for the new width and for the General page to be active again before the
        // next pick.
        Assert.True(Harness.StepUntil(() => Screen.width == 1280 && Options.generalOptions.gameObject.activeInHierarchy));
        Pick(Options.generalOptions, 0, "Deutsch");
        Assert.True(Harness.StepUntil(() => Menu.GetComponentsInChildren<TMP_Text>().Any(t => t.text == "Allgemein")));
        // The string files are read from the game data path, and any read error is rethrown. The
        // test treats getting the key back from TryGet as a missing German string.
        foreach (var english in Backbone.instance.store.ReadStringsFromPath(Backbone.GAME_DATA_PATH, e => throw e).Where(s => s.twoLetterCode == "en").SelectMany(s => s.stringFile))
        {
            string german = SS.TryGet(english.Key);
            Assert.True(german != english.Key, english.Key + " has no German string");
            Assert.True(Inserts(english.Value) == Inserts(german), english.Key + " has other inserts in German");
        }

        Restart();
        // After the restart the menu is expected in German, so the options button is found by its
        // German label.
        Harness.Click(Harness.Button(Menu, "Optionen"));
        Assert.True(ModelThread.limitModelThread);
        Assert.Equal(1280, Screen.width);
    }

    [Fact]
    public void GraphicsShadowsAndDetailAreAppliedAndKept()
    {
        Harness.StartToMainMenu();
        OpenTab("graphicsOptions");
        // Dropdown 0 is shadows and dropdown 1 is detail. The labels picked are expected to
        // disable shadows and set the detail level to 2.
        Pick(Options.graphicsOptions, 0, SS.Get("defaultSetting.-2"));
        Pick(Options.graphicsOptions, 1, SS.Get("defaultSetting.1"));
        Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
        Assert.Equal(2f, GraphicsOptions.generalDetailLevelFloat);

        // These values are overwritten before the restart, so the checks that follow pass only if
        // the restart reapplies the saved settings.
        QualitySettings.shadows = ShadowQuality.All;
        GraphicsOptions.generalDetailLevelFloat = 1f;
        Restart();
        Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);
        Assert.Equal(2f, GraphicsOptions.generalDetailLevelFloat);
        Assert.Equal(SS.Get("defaultSetting.1"), Dropdown(Options.graphicsOptions, 1).GetComponentInChildren<TMP_Text>(true).text);
    }

    [Fact]
    public void AReboundKeyIsKeptAndMovesTheCamera()
    {
        Harness.StartToMainMenu();
        OpenTab("keyAssignment");
        Bind(0, KeyCode.I);

        Backbone backbone = Harness.StartSandbox(beforeStart: Quit());
        Transform camera = backbone.worldCamera.transform;
        Vector3 start = camera.position;
        Input.SetKey(KeyCode.W, true);
        Harness.Step(30);
        Assert.Equal(start, camera.position);
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(KeyCode.I, true);
        Harness.Step(30);
        Assert.NotEqual(start, camera.position);
    }

    [Fact]
    public void EscapeClearsABindingAndResetRestoresTheDefaultsAfterConfirming()
    {
        Harness.StartToMainMenu();
        OpenTab("keyAssignment");
        // Pressing Escape while binding clears the binding instead of assigning Escape, and the
        // key tab stays open.
        Bind(0, KeyCode.Escape);
        Assert.Null(GlobalSave.instance.GetKeyCombination(Control.Key.UP));
        Assert.True(Options.keyAssignment.gameObject.activeInHierarchy);

        Harness.Click(Harness.Button(Options.keyAssignment.gameObject, SS.Get("resetToDefault")));
        // Reset needs confirmation, so UP is still unbound until the dialog's confirm is clicked.
        Assert.Null(GlobalSave.instance.GetKeyCombination(Control.Key.UP));
        Harness.Click(Harness.Button(Object.FindObjectOfType<ConfirmationDialog>().gameObject, SS.Get("confirm")));
        Assert.Equal(KeyCode.W, GlobalSave.instance.GetKeyCombination(Control.Key.UP).key);
    }

    [Fact]
    public void AVolumeReachesItsAudioSourceAndIsKept()
    {
        Backbone backbone = Harness.StartToMainMenu();
        OpenTab("soundOptions");
        Slider music = Options.soundOptions.GetComponentsInChildren<Slider>(true)[1];
        // The press lands 20% of the slider's width from its left edge in screen space; y is set
        // to 0. Pointer-down followed by end-drag sets the music volume to 0.2.
        float left = music.rectTransform.GetPositionInScreenSpace(UIKit.uiCanvas.worldCamera).x;
        PointerEventData drag = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = new Vector2(left + music.rectTransform.rect.width * 0.2f, 0) };
        ExecuteEvents.Execute(music.gameObject, drag, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(music.gameObject, drag, ExecuteEvents.endDragHandler);
        // The source gets 0.2 scaled by 0.3, so 0.06, compared to three decimals.
        Assert.Equal(0.3f * 0.2f, backbone.worldCamera.musicSource.volume, 3);
        // A right-button release away from any drag moves no slider.
        float main = GlobalSave.instance.GetGenericSetting("mainVolume", 0f);
        Harness.Press(KeyCode.Mouse1);
        Assert.True(main > 0);
        Assert.Equal(main, GlobalSave.instance.GetGenericSetting("mainVolume", 0f));

        backbone = Restart();
        // Both the stored 0.2 and the 0.06 on the source must survive the restart.
        Assert.Equal(0.2f, GlobalSave.instance.musicVolume);
        Assert.Equal(0.3f * 0.2f, backbone.worldCamera.musicSource.volume, 3);
    }

    [Fact]
    public void InterfaceChoicesAreKeptAndShowTheReloadModsButton()
    {
        Harness.StartToMainMenu();
        OpenTab("interfaceOptions");
        // Dropdown 0 stores "keepOpen" as secondTimeSelected. Dropdown 1's "alwaysVisible" is what
        // should show the reload-mods button in the mod manager.
        Pick(Options.interfaceOptions, 0, SS.Get("keepOpen"));
        Pick(Options.interfaceOptions, 1, SS.Get("alwaysVisible"));

        Restart();
        Assert.Equal("keepOpen", GlobalSave.instance.secondTimeSelected);
        Harness.Click(Harness.Button(Menu, SS.Get("modManager")));
        Harness.Step(120);
        // Button only proves the text exists, inactive objects included; activeInHierarchy checks
        // that it is actually shown.
        Assert.True(Harness.Button(Menu, SS.Get("reloadMods")).activeInHierarchy);
    }

    [Fact]
    public void SelectingAShownObjectAgainClosesItsWindowUnlessKeptOpen()
    {
        Backbone backbone = Harness.StartSandbox();
        WindowManager windows = backbone.gameUI.windowManager;
        ObjectData entrance = ModelThread.model.objects.First(o => o.entrance != null);
        // By default a second OpenWindow on an object whose window is shown closes that window: it
        // returns null and leaves no window for the object.
        Assert.NotNull(windows.OpenWindow(entrance));
        Assert.Null(windows.OpenWindow(entrance));
        Assert.Null(windows.GetObjectWindowAssociatedWithObject(entrance));

        // With keepOpen set directly in GlobalSave, the first call reopens the window and the
        // second must return it instead of closing it.
        GlobalSave.instance.SetGenericSetting("secondTimeSelected", "keepOpen");
        windows.OpenWindow(entrance);
        Assert.NotNull(windows.OpenWindow(entrance));
    }

    [Fact]
    public void AnUnknownScreenModeIsRefused()
    {
        Backbone backbone = Harness.StartToMainMenu();
        MainMenu menu = backbone.mainMenu;
        // The unknown mode "bogus" must change nothing: after 200 frames the width is still 1920
        // and the same MainMenu instance is kept, so the menu was not rebuilt.
        backbone.ChangeResolutionAndScreenMode("1280x720", "bogus");
        Harness.Step(200);
        Assert.Equal(1920, Screen.width);
        Assert.Same(menu, backbone.mainMenu);
    }

    [Fact]
    public void TheDefaultKeysAreBoundAndAChangedOneIsReadBack()
    {
        Backbone backbone = Harness.StartToMainMenu();
        Assert.Equal(KeyCode.W, backbone.control.GetKeyCombination(Control.Key.UP, false).key);
        Assert.Equal(KeyCode.Space, backbone.control.GetKeyCombination(Control.Key.PAUSE, false).key);

        // Shift+P is saved for PAUSE and must read back equal to that exact combination after a
        // restart.
        GlobalSave.instance.SaveKeyCombination(Control.Key.PAUSE, new KeyCombination(KeyCode.P, Control.SHIFT), true);
        Restart();
        Assert.Equal(new KeyCombination(KeyCode.P, Control.SHIFT), GlobalSave.instance.GetKeyCombination(Control.Key.PAUSE, true));
    }
}
