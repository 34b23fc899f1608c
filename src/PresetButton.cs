/*
 * A toggle button bound to one sandbox scenario preset. SetPreset must store the SandBox and the
 * preset before the toggle or the tooltip is used. After that, switching the toggle on calls
 * SandBox.SetPreset with that preset.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class PresetButton : FlatTextToggleButton
{
    private ScenarioSetup preset;
    private SandBox sandbox;
    
    public override void CreateUI()
    {
        base.CreateUI();
        
        OnValueChanged(OnValueChanged);
        
        SetOnPointerEnter(ShowTooltip);
        SetOnPointerExit(HideTooltip);
    }

    public override void Style()
    {
        base.Style();
    }

    private void OnValueChanged(bool b)
    {
        // Only the switch to on is forwarded. Turning off, as when another toggle in the group is
        // chosen, does nothing.
        if (b)
        {
            sandbox.SetPreset(preset);
        }
    }

    internal PresetButton SetPreset(SandBox sandbox, ScenarioSetup preset)
    {
        this.sandbox = sandbox;
        this.preset = preset;

        return this;
    }

    private void ShowTooltip()
    {
        // A tooltip shows only when the string table has an entry under the preset id plus
        // ".tooltip".
        if (SS.Exists(preset.id + ".tooltip"))
        {
            Backbone.instance.mainMenu.mainMenuTooltip.SetTooltipNow(SS.Get(preset.id + ".tooltip"), this, false);
        }
    }

    private void HideTooltip()
    {
        Backbone.instance.mainMenu.mainMenuTooltip.HideTooltip(this);
    }
}
