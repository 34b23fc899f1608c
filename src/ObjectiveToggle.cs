/*
 * A toggle tab tied to one scenario section that drives the shared objectives window. Switching it
 * on shows its section in the window. Switching it off dismisses the window at the end of the
 * frame, but only if the window still shows this section. SetParent must supply the owning
 * ObjectiveToggles, whose animating flag makes these handlers do nothing while a completion
 * animation runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class ObjectiveToggle : FlatImageToggleButton
{
    public ScenarioSection section;
    ObjectiveToggles toggles;

    public override void CreateUI()
    {
        base.CreateUI();
        OnValueChanged(ToggleValueChanged).Width(59).FixedHeight(2 + UIKit.ScaleYDimension(73)).Anchor(UIAnchor.Center).Pivot(UIAnchor.Center);
    }

    public override void Style()
    {
        base.Style();
    }

    public ObjectiveToggle SetParent(ObjectiveToggles toggles)
    {
        this.toggles = toggles;
        return this;
    }

    void ToggleValueChanged(bool onOff)
    {
        if (!toggles.animating) {
            if (onOff) {
                Backbone.instance.gameUI.windowManager.objectivesWindow.SetSection(section);
            }
            else {
                // Only the tab whose section is on screen can close the window; switching off any
                // other tab leaves the window alone.
                if (Backbone.instance.gameUI.windowManager.objectivesWindow.currentSection == section) {
                    Backbone.instance.StartCoroutine(DismissAtEndOfFrameIfStillActive());
                }
            }
        }
    }

    IEnumerator DismissAtEndOfFrameIfStillActive()
    {
        // Waiting a frame lets another tab in the toggle group switch on and change currentSection
        // first, and in that case the window stays open.
        yield return new WaitForEndOfFrame();
        if (Backbone.instance.gameUI.windowManager.objectivesWindow.currentSection == section) {
            Backbone.instance.gameUI.windowManager.DismissSingleWindow(Backbone.instance.gameUI.windowManager.objectivesWindow);
        }
    }
}
