/*
 * Builds the interface settings page with two dropdowns: one sets what a second selection does
 * (closeWindow or keepOpen), the other sets when the reload mods button shows. Label texts are
 * upper-cased with ToUpperInvariant. Each dropdown is filled from fixed ids and set to the stored
 * choice. Each handler only stores the new id in GlobalSave and applies nothing itself.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class InterfaceOptions : Layout
{
    public InterfaceOptions() { }

    public override void CreateUI()
    {
        base.CreateUI();

        Vertical().Spacing(10).Padding(100, 100, 100, 100).DisableChildForceExpandWidth().DisableChildForceExpandHeight();
        // Both pairs are built in one chain, and the out arguments keep the dropdowns so their
        // options can be filled after the chain finishes.
        OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("clickAgainToClose").ToUpperInvariant()).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
            .Add<DropdownWrapper>(out secondTimeSelectedDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectCursorMode).Width(300).Height(40).Finish()

            .OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("reloadModsButton").ToUpperInvariant()).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
            .Add<DropdownWrapper>(out moddersMode).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectModdersMode).Width(300).Height(40).Finish();



        List<DropdownData> options = new List<DropdownData>();
        options.Add(new DropdownData("closeWindow", SS.Get("closeWindow")));
        options.Add(new DropdownData("keepOpen", SS.Get("keepOpen")));
        secondTimeSelectedDropdown.SetOptions(options);
        // A fresh save shows closeWindow and hiddenUnlessSettingsChange, and the same ids serve as
        // SS keys for the visible text.
        string current = GlobalSave.instance.GetGenericSetting("secondTimeSelected", "closeWindow");
        secondTimeSelectedDropdown.SetCurrentDropdownData(new DropdownData(current, SS.Get(current)));

        options = new List<DropdownData>();
        options.Add(new DropdownData("hiddenUnlessSettingsChange", SS.Get("hiddenUnlessSettingsChange")));
        options.Add(new DropdownData("alwaysVisible", SS.Get("alwaysVisible")));
        moddersMode.SetOptions(options);
        current = GlobalSave.instance.GetGenericSetting("reloadModsButton", "hiddenUnlessSettingsChange");
        moddersMode.SetCurrentDropdownData(new DropdownData(current, SS.Get(current)));
    }

    DropdownWrapper secondTimeSelectedDropdown;
    DropdownWrapper moddersMode;

    /// <summary>
    /// Whatever its name, this is the callback wired to secondTimeSelectedDropdown, and it stores
    /// the secondTimeSelected setting.
    /// </summary>
    void OnSelectCursorMode(DropdownData obj)
    {
        GlobalSave.instance.SetGenericSetting("secondTimeSelected", obj.id);
    }

    void OnSelectModdersMode(DropdownData obj)
    {
        // Stored under reloadModsButton, the same key CreateUI reads back.
        GlobalSave.instance.SetGenericSetting("reloadModsButton", obj.id);
    }

    public override void Style()
    {
        base.Style();
    }
}
