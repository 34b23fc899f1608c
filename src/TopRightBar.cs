/*
 * Builds the top-right row of view toggles and window buttons and maps each one to a display
 * setting. Most toggles write a flag on the info bubble manager, and the task toggle calls the
 * task bubble manager. The walls toggle plays a sound and sets the state of each dropaway object
 * on the model thread. The two plain buttons close or tidy all windows.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class TopRightBar : Layout
{
    public bool currentTankUIValue;
    /// <summary>
    /// Last value passed to ToggleTaskBubbles.
    /// </summary>
    public bool currentTaskBubbleValue;
    /// <summary>
    /// Last value passed to ToggleWalls.
    /// </summary>
    public bool currentDropdownValue;
    /// <summary>
    /// Kept as a field, unlike the other buttons, so its state can be reached after creation.
    /// </summary>
    public FlatImageToggleButton pointBubbleToggle;

    public TopRightBar()
    {
    }

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.UpperRight, false).X(-30).Y(-30);
        // Two styles are stacked for the buttons and closed by the two CloseStyle calls at the
        // end.
        OpenStyle(StyleSheet.GameBarButtons);
        OpenStyle(StyleSheet.TopRightButtons);
        // Ten buttons at 71 units wide with spacing 1 make a row 10 × 71 + 9 = 719 units wide.
        Horizontal().Spacing(1).DisableChildForceExpandWidth().ChildAlignment(TextAnchor.MiddleRight).Height(71).Anchor(UIAnchor.UpperRight, false).Pivot(UIAnchor.UpperRight)
            .Add<FlatImageToggleButton>().Image("viewrate", 0.5f).OnValueChanged(ToggleViewRate).Tooltip("viewRateTooltip").Width(71).Finish()
            .Add<FlatImageToggleButton>().Image("size", 0.5f).OnValueChanged(ToggleSizeBubbles).Tooltip("capacityToggleTooltip").Width(71).Finish()
            .Add<FlatImageToggleButton>().Image("all_points", 0.5f).OnValueChanged(TogglePointBubbles).Tooltip("pointToggleTooltip").Width(71).Finish()
            .Add<FlatImageToggleButton>().Image("toggle_needs", 0.5f).OnValueChanged(ToggleNeeds).Tooltip("needsToggleTooltip").Width(71).Finish()
            .Add<FlatImageToggleButton>(out this.pointBubbleToggle).Image("point_bubble", 0.5f).OnValueChanged(TogglePointFloatOff).Tooltip("pointBubbleToggleTooltip").Width(71).Finish()
            .Add<FlatImageToggleButton>().Image("hidetasks", 0.5f).OnValueChanged(ToggleTaskBubbles).Tooltip("tasksToggleTooltip").Width(71).Finish()
            .Add<FlatImageToggleButton>().Image("hidewarnings", 0.5f).OnValueChanged(ToggleWarningBubbles).Tooltip("warningsToggleTooltip").Width(71).Finish()
            .Add<FlatImageToggleButton>().Image("dropdownwalls", 0.5f).OnValueChanged(ToggleWalls).Tooltip("partitionToggleTooltip").SoundId("lower_walls").Width(71).Finish()
            .Add<FlatImageButton>().Image("organise_windows", 0.5f).OnClick(TidyWindows).Tooltip("organiseWindowsTooltip", false).Width(71).SoundId("organise_windows").Finish()
            .Add<FlatImageButton>().Image("close_windows", 0.5f).OnClick(CloseAllWindows).Tooltip("closeWindowsTooltip", false).Width(71).SoundId("close_all_windows").Finish();
        this.CloseStyle();
        this.CloseStyle();
    }


    public override void Style()
    {
        base.Style();
    }


    /// <summary>
    /// Inverted: turning the toggle on calls SetPointFloatOff(false).
    /// </summary>
    private void TogglePointFloatOff(bool b)
    {
        Backbone.instance.gameScene.SetPointFloatOff(!b);
    }

    private void ToggleViewRate(bool b)
    {
        Backbone.instance.worldUI.infoBubbleManager.viewRateOn = b;
    }

    private void ToggleNeeds(bool b)
    {
        // On sets needsAlwaysOff, so an active toggle hides needs.
        Backbone.instance.worldUI.infoBubbleManager.needsAlwaysOff = b;
    }

    private void ToggleSizeBubbles(bool b)
    {
        Backbone.instance.worldUI.infoBubbleManager.sizeBubblesAlwaysOn = b;
    }

    private void TogglePointBubbles(bool b)
    {
        Backbone.instance.worldUI.infoBubbleManager.pointBubblesAlwaysOn = b;
    }

    private void ToggleTaskBubbles(bool value)
    {
        currentTaskBubbleValue = value;
        // Inverted like the point toggle: on passes false to Toggle, which matches the hidetasks
        // icon.
        Backbone.instance.worldUI.taskBubbleManager.Toggle(!value);
    }

    private void ToggleWarningBubbles(bool b)
    {
        Backbone.instance.worldUI.infoBubbleManager.warningsAlwaysOff = b;
        // Turning the toggle off, which shows warnings again, clears every line from
        // PipeConnectorTool.
        if(b == false)
        {
            PipeConnectorTool.instance.RemoveAllLines();
        }
    }

    private void ToggleWalls(bool value)
    {
        if(value)
        {
            Backbone.instance.PlaySound(SoundData.Create("lower_walls"));
        }
        else
        {
            Backbone.instance.PlaySound(SoundData.Create("raise_walls"));
        }
        currentDropdownValue = value;
        // The change runs through ModelThread.Do, which receives the loop with value captured and
        // sets each object found by its dropaway spec.
        ModelThread.Do(()=>
                        {foreach (ObjectData o in ModelThread.model.GetObjectsByHasSpec("dropaway"))
                        {
                            o.dropaway.SetDropped(value);
                        }});
    }

    private void CloseAllWindows()
    {
        Backbone.instance.gameUI.windowManager.CloseAllWindows();
    }

    private void TidyWindows()
    {
        Backbone.instance.gameUI.windowManager.TidyAllWindows();
    }
}
