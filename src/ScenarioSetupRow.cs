/*
 * One labelled row of toggle buttons for a single scenario setting, with one button per integer
 * value in a group that keeps one on. Buttons come from a pool through CreateButton and keep their
 * value as a string id. Switching a button on reports that value to SandBox.SetSetting.
 * UpdateValue shows a setup's value with dontSendSetting raised, so that change is not reported
 * back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class ScenarioSetupRow : Layout
{
    private ToggleGroup toggle;
    private ObjectPoolContainer buttonPool;
    private TextWrapperPanel label;
    private List<FlatTextToggleButton> buttons;
    private SandBox sandBox;
    private string settingId;
    /// <summary>
    /// Raised only around isOn changes in UpdateValue. Without it, showing a preset's values would
    /// call SandBox.SetSetting and turn the setup into a custom one.
    /// </summary>
    private bool dontSendSetting;

    public override void CreateUI()
    {
        base.CreateUI();

        buttons = new List<FlatTextToggleButton>();
        
        toggle = gameObject.AddComponent<ToggleGroup>();

        Add(out buttonPool)
            .SetCreateMethod(CreateButton)
            .Finish();
        
        Horizontal()
            .Spacing(1)
            .ChildAlignment(TextAnchor.MiddleCenter)
            .DisableChildForceExpandWidth()
            .Anchor(UIAnchor.LowerCenter)
            .Pivot(UIAnchor.MiddleCenter)
            .Y(55)
            .DisableContentSizeFitter()
            .Height(55)
        
            //title
            .OpenStyle(StyleSheet.DifficultyTitle)
            .Add(out label)
                .Alignment(TextAlignmentOptions.Midline)
                .Margin(8, 8, 0, 0)
                .Width(175)
                .Finish()
            .CloseStyle();

        toggle.allowSwitchOff = false;
    }

    public override void Style()
    {
        base.Style();
    }

    /// <summary>
    /// Earlier buttons return to the pool and one is taken for each value from min to max. Labels
    /// are the number itself when numbers is true. Otherwise they come from id + "." + value,
    /// falling back to "defaultDifficultySetting." + value. For example, "trades" with -1 looks up
    /// "trades.-1".
    /// </summary>
    public ScenarioSetupRow SetScenarioSetting(SandBox sandBox, string id, int min, int max, bool numbers = false, float customWidth = 0)
    {
        this.sandBox = sandBox;
        
        buttonPool.ReturnAllToPool();
        
        buttons.Clear();
        
        settingId = id;

        label.Text(SS.Get(id));

        for (int i = min; i <= max; i++)
        {
            FlatTextToggleButton instance = buttonPool.GetInstance<FlatTextToggleButton>();
            instance.rectTransform.SetParent(rectTransform);
            // A customWidth of 0 keeps the width of 155 set in CreateButton.
            if (customWidth != 0)
            {
                instance.Width(customWidth);
            }

            string v;
            
            if (numbers)
            {
                v = i.ToString();
            }
            else
            {
                string key = id + "." + i;
                
                if (!SS.Exists(key))
                {
                    key = "defaultDifficultySetting" + "." + i;
                }
                
                v = SS.Get(key);
            }

            instance.Text(v);
            instance.id = i.ToString();
            
            buttons.Add(instance);
        }

        return this;
    }
    
    private FlatTextToggleButton CreateButton()
    {
        OpenStyle(StyleSheet.DifficultyButtons);
        
        Add(out FlatTextToggleButton r)
            .Margin(5, 5, 5, 5)
            .SetToggleGroup(toggle)
            .SetOnPointerEnter(() => { HoverOverButton(r); })
            .SetOnPointerExit(() => { HoverOutButton(r); })
            .Width(155)
            .Finish();

        // The id is parsed back to the int it was built from, so only non-programmatic changes
        // reach the SandBox.
        r.OnValueChanged(v =>
        {
            if (v && !dontSendSetting)
            {
                SetSetting(int.Parse(r.id));
            }
        });
        
        CloseStyle();

        r.rectTransform.SetParent(rectTransform);

        return r;
    }

    private void HoverOverButton(FlatTextToggleButton b)
    {
        // The tooltip key combines setting id, button value and ".tooltip", as in
        // "merchants.1.tooltip". Nothing is shown when the key is absent.
        string tooltip = settingId + "." + b.id + ".tooltip";

        if (SS.Exists(tooltip))
        {
            Backbone.instance.mainMenu.mainMenuTooltip.SetTooltipNow(SS.Get(tooltip), b, true);    
        }
    }
    
    private void HoverOutButton(FlatTextToggleButton b)
    {
        Backbone.instance.mainMenu.mainMenuTooltip.HideTooltip(b);
    }

    private void SetSetting(int v)
    {
        sandBox.SetSetting(settingId, v);
    }

    internal void UpdateValue(ScenarioSetup setup)
    {
        // A value with no matching button leaves the current selection as it was.
        int v = setup.GetSetting(settingId);

        foreach (var button in buttons)
        {
            int id = int.Parse(button.id);
            
            if (id == v)
            {
                dontSendSetting = true;
                button.isOn = true;
                dontSendSetting = false;
            }
        }
    }
}
