/*
 * Builds the graphics settings page with a shadow quality dropdown and a general detail dropdown,
 * both listing numbered levels whose text comes from defaultSetting keys. Init applies the saved
 * shadow and detail levels, and the two handlers save a newly picked level and apply it at once.
 * Turning shadows back on in a running game snapshots the model objects on ModelThread and then
 * sends each one a shadow update event on RenderThread.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GraphicsOptions : Layout
{
    /// <summary>
    /// Set by UpdateGeneralDetailLevel to 2 raised to the detail level; see the worked values
    /// there.
    /// </summary>
    public static float generalDetailLevelFloat; //The detail level used in calculations

    /// <summary>
    /// Level -2 is the only level that disables shadows; any other level picked in
    /// OnSelectShadowQuality switches shadows to All.
    /// </summary>
    public static int DisabledShadowLevel = -2;

    public static int checkEveryXTicks = 20;
    public static int checkEveryXTicksLong = 60;
    
    public GraphicsOptions() { }

    public override void CreateUI()
    {
        base.CreateUI();

        Vertical().Spacing(10).Padding(100, 100, 100, 100).DisableChildForceExpandWidth().DisableChildForceExpandHeight();
        OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("shadowQuality")).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
            .Add<DropdownWrapper>(out shadowDropdown).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectShadowQuality).Width(300).Height(40).Finish();

        OpenStyle(StyleSheet.OptionsMenuLabels).Add<TextWrapper>().Text(SS.Get("generalDetailLevel")).Alignment(TextAlignmentOptions.BottomLeft).Height(40).Finish().CloseStyle()
            .Add<DropdownWrapper>(out generalDetail).SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground).SetItemStyle(StyleSheet.OptionsDropdown).SetItemHeight(40).SetOnSelected(OnSelectDetailLevel).Width(300).Height(40).Finish();


        List<DropdownData> options = new List<DropdownData>();

        // Builds entries for levels -2 to 2, so index 0 holds -2, index 1 holds -1, index 2 holds
        // 0, and so on.
        for (int i = DisabledShadowLevel; i <= 2; i++)
            options.Add(new DropdownData(i, SS.Get("defaultSetting." + i)));

        // Shadows offer -2 to 1, while the detail dropdown below starts at index 1 and so offers
        // -1 to 1.
        shadowDropdown.SetOptions(new List<DropdownData>() { options[0], options[1], options[2], options[3] });
        // Both settings default to level 0 when nothing is stored.
        int current = GlobalSave.instance.GetGenericSetting("shadowDetailLevel", 0);
        shadowDropdown.SetCurrentDropdownData(new DropdownData(current, SS.Get("defaultSetting." + current)));

        generalDetail.SetOptions(new List<DropdownData>() { options[1], options[2], options[3] });
        int current2 = GlobalSave.instance.GetGenericSetting("generalDetailLevel", 0);
        generalDetail.SetCurrentDropdownData(new DropdownData(current2, SS.Get("defaultSetting." + current2)));
    }

    DropdownWrapper shadowDropdown;
    DropdownWrapper generalDetail;

    public override void Style()
    {
        base.Style();
    }

    internal static void Init()
    {
        if (GlobalSave.instance.shadowDetailLevel == DisabledShadowLevel)
        {
            QualitySettings.shadows = ShadowQuality.Disable;
        }

        UpdateGeneralDetailLevel();
    }

    private static void UpdateGeneralDetailLevel()
    {
        // 2^(level+1)/2 equals 2^level, so level -1 gives 0.5, level 0 gives 1 and level 1 gives
        // 2.
        generalDetailLevelFloat = Mathf.Pow(2, (GlobalSave.instance.generalDetailLevel + 1)) / 2;
        Debug.Log("generalDetailLevel = " + GlobalSave.instance.generalDetailLevel);
        Debug.Log("generalDetailLevelFloat = " + generalDetailLevelFloat);
    }

    static System.Action detailLevelChanged;

    void OnSelectShadowQuality(DropdownData obj)
    {
        // Nothing is saved or applied when the picked number equals the stored one.
        bool changed = GlobalSave.instance.GetGenericSetting("shadowDetailLevel", 0) != obj.number;
        if (changed)
        {
            GlobalSave.instance.SetGenericSetting("shadowDetailLevel", obj.number);

            if (GlobalSave.instance.shadowDetailLevel == DisabledShadowLevel)
            {
                QualitySettings.shadows = ShadowQuality.Disable;
            }
            else
            {
                QualitySettings.shadows = ShadowQuality.All;

                // Objects are refreshed only when a game scene and a model are present; otherwise
                // the QualitySettings change is the whole effect.
                if (SingletonPrefab<Backbone>.instance.gameScene != null && ModelThread.model != null)
                {
                    ModelThread.Do(() =>
                    {
                        // Copying the objects into a new set on the model thread lets the render
                        // thread walk this snapshot instead of the live collection.
                        HashSet<ObjectData> objs = new HashSet<ObjectData>(ModelThread.model.objects);
                        RenderThread.Do(() =>
                        {
                            foreach (var o in objs)
                            {
                                o.Do(Events.ShadowSettingUpdate);
                            }
                        });
                    }
                    );

                    // The collection manager is notified directly from this handler, not from
                    // inside the queued lambdas.
                    SingletonPrefab<Backbone>.instance.gameScene.voCollectionManager.ShadowSettingUpdated();
                }
            }
        }
    }

    void OnSelectDetailLevel(DropdownData obj)
    {
        // UpdateGeneralDetailLevel runs after the save and recomputes the float from
        // GlobalSave.instance.generalDetailLevel.
        GlobalSave.instance.SetGenericSetting("generalDetailLevel", obj.number);
        UpdateGeneralDetailLevel();
    }
}
