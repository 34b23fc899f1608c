/*
 * Builds the general settings page as five label-and-dropdown pairs stacked vertically. Each
 * dropdown is filled with its choices, marked with the choice stored in GlobalSave, and applies a
 * new choice as soon as it is picked. Every handler writes the chosen id to GlobalSave under its
 * setting key, and most then push it to the running game through Backbone, Cursor or ModelThread.
 * Resolution and screen mode are applied together, so each of those two handlers reads the other
 * value back from the save.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;

public class GeneralOptions : Layout
{
    public GeneralOptions() { }

    public override void CreateUI()
    {
        base.CreateUI();

        // Child force-expand is off, so each label and dropdown keeps the 40-unit height and
        // 300-unit width set on it below instead of stretching across the padded column.
        Vertical().Spacing(10).Padding(100, 100, 100, 100).DisableChildForceExpandWidth().DisableChildForceExpandHeight();
        // Each pair is a label under the OptionsMenuLabels style, which is closed before the
        // dropdown is added, then a dropdown whose selection callback is the matching OnSelect
        // method. The out argument keeps the dropdown so its options can be filled once all five
        // exist.
        OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("languageLabel")).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
            .Add<DropdownWrapper>(out languageDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectLanguage).Width(300).Height(40).Finish();

        OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("resolutionLabel")).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
            .Add<DropdownWrapper>(out resolutionDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectResolution).Width(300).Height(40).Finish();

        OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("screenModeLabel")).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
            .Add<DropdownWrapper>(out screenModeDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectScreenMode).Width(300).Height(40).Finish();

        OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("cursorModeLabel")).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
            .Add<DropdownWrapper>(out cursorModeDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectCursorMode).Width(300).Height(40).Finish();

        OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("limitSimulationSpeedLabel")).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
            .Add<DropdownWrapper>(out limitSimulationSpeedDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectLimitSimulation).Width(300).Height(40).Finish();

        languageDropdown.SetOptions(SS.GetAvailableLanguagesForDropdown());
        // The stored language id is read with a null default, and the name and font passed to the
        // selection are looked up for that same id.
        string current = GlobalSave.instance.GetGenericSetting("language", default(string));
        languageDropdown.SetCurrentDropdownData(new DropdownData(current, SS.GetForLanguage("languageName", current), SS.GetForLanguage("font", current)));

        resolutionDropdown.SetOptions(Parameters.values.GetResolutions());
        current = GlobalSave.instance.GetGenericSetting("resolution", default(string));
        // Resolution strings serve as both the id and the visible text of the selected entry.
        resolutionDropdown.SetCurrentDropdownData(new DropdownData(current, current));

        // These ids are the values saved by OnSelectScreenMode and also the keys of
        // screenModeByString, and each id is passed to SS.Get for its visible text.
        List<DropdownData> options = new List<DropdownData>();
        options.Add(new DropdownData("fullscreenWindow", SS.Get("fullscreenWindow")));
        options.Add(new DropdownData("window", SS.Get("window")));
        options.Add(new DropdownData("exclusiveFullscreen", SS.Get("exclusiveFullscreen")));
        screenModeDropdown.SetOptions(options);
        // Unlike language and resolution, the three fixed lists have explicit defaults, so a fresh
        // save shows fullscreenWindow, cursorModeConfined and unlimited.
        current = GlobalSave.instance.GetGenericSetting("screenMode", "fullscreenWindow");
        screenModeDropdown.SetCurrentDropdownData(new DropdownData(current, SS.Get(current)));

        options = new List<DropdownData>();
        options.Add(new DropdownData("cursorModeUnconfined", SS.Get("cursorModeUnconfined")));
        options.Add(new DropdownData("cursorModeConfined", SS.Get("cursorModeConfined")));
        cursorModeDropdown.SetOptions(options);
        current = GlobalSave.instance.GetGenericSetting("cursorMode", "cursorModeConfined");
        cursorModeDropdown.SetCurrentDropdownData(new DropdownData(current, SS.Get(current)));

        options = new List<DropdownData>();
        options.Add(new DropdownData("limited", SS.Get("limited")));
        options.Add(new DropdownData("unlimited", SS.Get("unlimited")));
        limitSimulationSpeedDropdown.SetOptions(options);
        // The setting key is simulationSpeed while the dropdown ids are limited and unlimited;
        // OnSelectLimitSimulation turns the saved value into the model thread flag.
        current = GlobalSave.instance.GetGenericSetting("simulationSpeed", "unlimited");
        limitSimulationSpeedDropdown.SetCurrentDropdownData(new DropdownData(current, SS.Get(current)));
    }

    DropdownWrapper languageDropdown;
    DropdownWrapper resolutionDropdown;
    DropdownWrapper screenModeDropdown;
    DropdownWrapper cursorModeDropdown;
    DropdownWrapper limitSimulationSpeedDropdown;
    DropdownWrapper autosaveDropdown;

    void OnSelectLanguage(DropdownData obj)
    {
        // Work happens only when the id differs from the stored one. With nothing stored, the
        // comparison is against "en", so picking the "en" entry on a fresh save changes nothing.
        bool changed = GlobalSave.instance.GetGenericSetting("language", "en") != obj.id;
        if (changed)
        {
            SS.SetLanguage(obj.id, true);
            GlobalSave.instance.SetGenericSetting("language", obj.id);
            GlobalSave.instance.SetupFrenchDefaults();
            SingletonPrefab<Backbone>.instance.UpdateLanguage();
        }
    }

    void OnSelectResolution(DropdownData obj)
    {
        // The resolution is saved first, then applied together with the saved screen mode, which
        // falls back to fullscreenWindow just as the dropdown default does.
        GlobalSave.instance.SetGenericSetting("resolution", obj.id);
        SingletonPrefab<Backbone>.instance.ChangeResolutionAndScreenMode(obj.id, GlobalSave.instance.GetGenericSetting("screenMode", "fullscreenWindow"));
    }

    /// <summary>
    /// Maps the three screen mode ids used by the dropdown to Unity's FullScreenMode values;
    /// looking up any other string through the indexer throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<string, FullScreenMode> screenModeByString = new Dictionary<string, FullScreenMode>()
    {
        { "fullscreenWindow", FullScreenMode.FullScreenWindow },
        { "window", FullScreenMode.Windowed },
        { "exclusiveFullscreen", FullScreenMode.ExclusiveFullScreen },
    };

    void OnSelectScreenMode(DropdownData obj)
    {
        GlobalSave.instance.SetGenericSetting("screenMode", obj.id);
        // Mirrors OnSelectResolution: the saved resolution is read with a null default, so on a
        // save without one the resolution argument is null.
        SingletonPrefab<Backbone>.instance.ChangeResolutionAndScreenMode(GlobalSave.instance.GetGenericSetting("resolution", default(string)), obj.id);
    }

    void OnSelectCursorMode(DropdownData obj)
    {
        GlobalSave.instance.SetGenericSetting("cursorMode", obj.id);

        // Only the exact id cursorModeUnconfined frees the cursor; every other id, including the
        // default, confines it to the game window.
        if (obj.id == "cursorModeUnconfined")
            Cursor.lockState = CursorLockMode.None;
        else
            Cursor.lockState = CursorLockMode.Confined;
    }

    void OnSelectLimitSimulation(DropdownData obj)
    {
        // The setting is saved before GetLimitModelThread is called, so the flag copied into
        // ModelThread.limitModelThread is computed after the new value is stored.
        GlobalSave.instance.SetGenericSetting("simulationSpeed", obj.id);
        ModelThread.limitModelThread = GlobalSave.instance.GetLimitModelThread();
    }

    void OnSelectAutosave(DropdownData obj)
    {
        GlobalSave.instance.SetGenericSetting("autosave", obj.id);
    }

    public override void Style()
    {
        base.Style();
    }
}
