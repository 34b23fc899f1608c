/*
 * Builds a tab strip in which each text toggle shows its own content panel and hides the one shown
 * before. The toggles share one toggle group, and each content panel stays hidden until its tab is
 * selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Tabs : LayoutPanel
{
    RectTransform currentlyShowing;
    List<FlatTextToggleButton> tabs = new List<FlatTextToggleButton>();
    ToggleGroup toggleGroup;

    public Tabs()
    {

    }

    public override void CreateUI()
    {
        this.toggleGroup = gameObject.AddComponent<ToggleGroup>();
        // With switch-off disallowed, clicking the active tab cannot leave the strip with no tab
        // on.
        this.toggleGroup.allowSwitchOff = false;
    }

    public override void Style()
    {

    }

    public Tabs AddTextTab(string id, RectTransform attachedContent)
    {
        // The listener reacts only to turning on; when the group switches the old tab off it sends
        // false, which is ignored.
        Add<FlatTextToggleButton>(out FlatTextToggleButton b).Text(id).OnValueChanged(delegate (bool v) { if (v) { Show(attachedContent); } }).Finish();
        tabs.Add(b);
        attachedContent.gameObject.SetActive(false);
        b.SetToggleGroup(this.toggleGroup);
        return this;
    }

    private void Show(RectTransform attachedContent)
    {
        if(currentlyShowing != null)
        {
            this.currentlyShowing.gameObject.SetActive(false);
        }
        currentlyShowing = attachedContent;
        currentlyShowing.gameObject.SetActive(true);
    }

    public void SelectTab(int i)
    {
        // Indices outside the tab list are ignored; setting isOn fires the listener above, which
        // calls Show.
        if(i >= 0 && i < tabs.Count)
        {
            tabs[i].isOn = true;
        }
    }
}
