/*
 * Shows a warning button that fades in while at least one animal is flagged, and moves the camera
 * through the flagged animals on each click. Monitored animals are rechecked one per UpdateValues
 * call. An animal whose bar value is below the mood-bubble threshold is added as a warning, and
 * any other is removed. The ordered list and the set of warnings are always changed together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EmergencyWarning : BasicButton
{
    private string tooltip;

    /// <summary>
    /// Cursor shared by JumpToNextWarning and UpdateValues; each call advances it and wraps it by
    /// the length of the list it indexes.
    /// </summary>
    private int counter;
    private List<ObjectData> warningObjects = new List<ObjectData>();
    /// <summary>
    /// Mirrors warningObjects so duplicate checks take constant time; the list keeps the order used
    /// for cycling.
    /// </summary>
    private HashSet<ObjectData> warningObjectsSet = new HashSet<ObjectData>();

    private List<ObjectData> animals = new List<ObjectData>();

    public EmergencyWarning()
    {
    }

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.UpperCenter, false).Y(-120).Width(120).Height(200).Finish();
        Pivot(UIAnchor.MiddleCenter);
        background.sprite = UIKit.GetSprite("risk_of_death");
        background.preserveAspect = true;
        OnClick(this.JumpToNextWarning);
        OnHoverOver(this.ShowTooltip);
        OnHoverOut(this.HideTooltip);
        this.tooltip = SS.Get("emergencyWarning");
    }

    public override void Style()
    {
         OpenStyle(StyleSheet.EmergencyWarningButton);
        base.Style();
         CloseStyle();
    }

    public void AddWarning(ObjectData o)
    {
        if(!warningObjectsSet.Contains(o))
        {
            warningObjects.Add(o);
            warningObjectsSet.Add(o);
            // Fades in only on the first warning, so later additions do not replay the transition.
            if (warningObjects.Count == 1)
                UITransitions.FadeIn(gameObject);
        }
    }

    public void RemoveWarning(ObjectData o)
    {
        if (warningObjectsSet.Contains(o))
        {
            warningObjects.Remove(o);
            warningObjectsSet.Remove(o);
            if (warningObjects.Count == 0)
                UITransitions.FadeOut(gameObject);
        }
    }

    private void JumpToNextWarning()
    {
        if (warningObjects.Count == 0)
        {
            return;
        }
        // Example: with 3 warnings and counter at 2, (2 + 1) % 3 = 0 wraps to the first warning.
        this.counter = (this.counter + 1) % this.warningObjects.Count;
        ObjectData o = warningObjects[counter];
        Backbone.instance.worldCamera.CenterOnObject(o);
    }

    internal void UnmonitorAnimal(ObjectData o)
    {
        this.RemoveWarning(o);
        this.animals.Remove(o);
    }

    internal void MonitorAnimal(ObjectData o)
    {
        this.animals.Add(o);
    }

    public void UpdateValues()
    {
        if(animals.Count == 0)
        {
            return;
        }
        // Checks one animal per call, so with 4 monitored animals each is rechecked every 4 calls.
        counter = (counter + 1) % this.animals.Count;
        ObjectData o = this.animals[counter];
        if(o.animal.GetBarValue() < Parameters.values.showMoodBubbleThreshold)
        {
            this.AddWarning(o);
        }
        else
        {
            this.RemoveWarning(o);
        }
    }

    private void HideTooltip()
    {
        Backbone.instance.gameUI.tooltip.HideTooltip(this);
    }

    private void ShowTooltip()
    {
        Backbone.instance.gameUI.tooltip.SetTooltipNow(this.tooltip, this);
    }
}
