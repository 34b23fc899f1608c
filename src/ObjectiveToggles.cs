/*
 * Shows a vertical column of objective tabs, one pooled ObjectiveToggle per active scenario
 * section, held in a ToggleGroup. AddObjectiveTab takes a toggle from the pool and styles it as a
 * main or side tab. It moves the main section's tab to the top and turns the new tab on, and
 * through the toggle's handler this opens the objectives window on that section. SectionComplete
 * sets the animating flag, then after a delay fades the tab out, returns it to the pool and
 * animates the window out. The update methods forward text and completion changes to the window
 * only while it shows that section with its tab on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveToggles : Layout
{
    ObjectPoolContainer objectiveTogglePool;
    Dictionary<ScenarioSection, ObjectiveToggle> toggleBySection = new Dictionary<ScenarioSection, ObjectiveToggle>();
    ToggleGroup toggleGroup;
    public bool animating;

    public override void CreateUI()
    {
        base.CreateUI();
        Add<ObjectPoolContainer>(out objectiveTogglePool).SetCreateMethod(CreateObjectiveToggle).Finish();
        Vertical().Anchor(UIAnchor.Center).Pivot(UIAnchor.Center).X(-30).Y(-132);
        AddComponent<ToggleGroup>(out toggleGroup);
        // Switch-off is allowed so unchecking the active tab can leave none on, which lets
        // ObjectiveToggle dismiss the window.
        toggleGroup.allowSwitchOff = true;
    }

    public override void Style()
    {
        base.Style();
    }

    ObjectiveToggle CreateObjectiveToggle()
    {
        // The styles are opened and closed in pairs around the Add, so the new toggle is built
        // with both and the style stack returns to its prior depth.
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.ObjectiveToggle);
        ObjectiveToggle result;
        Add<ObjectiveToggle>(out result).SetParent(this).Finish();
        CloseStyle();
        CloseStyle();
        return result;
    }

    public void AddObjectiveTab(ScenarioSection section)
    {
        UnityEngine.Debug.Log("AddObjectiveTab: " + section.sectionId);
        ObjectiveToggle objectiveToggle = objectiveTogglePool.GetInstance<ObjectiveToggle>();
        if (section.mainSection) {
            objectiveToggle.Image("main_objective", 0.5f);
        } else {
            objectiveToggle.Image("side_objective", 0.5f);
        }
        // Reparenting is needed because ReturnToPool moves returned toggles under the pool
        // container.
        objectiveToggle.rectTransform.SetParent(this.rectTransform);
        objectiveToggle.SetToggleGroup(toggleGroup);
        objectiveToggle.section = section;
        // The indexer replaces any existing entry for the same section, so an earlier toggle for
        // it drops out of the dictionary.
        toggleBySection[section] = objectiveToggle;
        UITransitions.FadeIn(objectiveToggle.gameObject, 0.5f);
        SetMainObjectiveFirst();
        // Turning the tab on after it joins the group switches the other tabs off, and the
        // toggle's handler then shows this section in the window.
        objectiveToggle.isOn = true;
        ModelThread.Do(() =>
        {
            section.SetHasTab();
        });
    }

    void RemoveObjectiveTab(ScenarioSection section)
    {
        UnityEngine.Debug.Log("RemoveObjectiveTab: " + section.sectionId);
        // The indexer throws KeyNotFoundException for a section without a tab; SectionComplete
        // checks ContainsKey before scheduling this call.
        ObjectiveToggle objectiveToggle = toggleBySection[section];
        objectiveToggle.isOn = false;
        toggleBySection.Remove(section);
        objectiveTogglePool.ReturnToPool(objectiveToggle);
    }

    void SetMainObjectiveFirst()
    {
        // Stops at the first main section found; dictionary order is not defined, so with several
        // main sections the one moved to the top is not fixed.
        foreach (KeyValuePair<ScenarioSection, ObjectiveToggle> kvp in toggleBySection) {
            if (kvp.Key.mainSection) {
                kvp.Value.rectTransform.SetAsFirstSibling();
                return;
            }
        }
    }

    public void SectionComplete(ScenarioSection section)
    {
        // A completion that arrives during another completion's animation is dropped, not queued.
        if (!animating) {
            if (toggleBySection.ContainsKey(section)) {
                UnityEngine.Debug.Log("Section complete: " + section.sectionId);
                ObjectiveToggle toggle = toggleBySection[section];
                // isOn is set before animating becomes true, so the toggle's handler still runs
                // and the window shows this section before it animates out.
                toggle.isOn = true;
                animating = true;
                Backbone.instance.StartCoroutine(Utility.DoWithDelay(0.5f, delegate
                                                                      {
                    UITransitions.FadeOut(toggle.gameObject , 0.2f, delegate {
                        RemoveObjectiveTab(section);
                        // The flag is cleared only after the tab is back in the pool, so toggles
                        // stay inert for the whole fade.
                        animating = false;
                    }, 0.65f);
                    Backbone.instance.gameUI.windowManager.objectivesWindow.AnimateOut();
                                                                      }));
            }
        }
    }

    internal void UpdateObjectiveText(ScenarioSection updatedSection)
    {
        if (Backbone.instance.gameUI.windowManager.objectivesWindow.currentSection == updatedSection) {
            foreach (ObjectiveToggle objectiveToggle in toggleBySection.Values) {
                if (objectiveToggle.isOn && objectiveToggle.section == updatedSection) {
                    Backbone.instance.gameUI.windowManager.objectivesWindow.UpdateObjectiveText();
                    // One call refreshes every row in the window, so the loop stops at the first
                    // matching tab.
                    break;
                }
            }
        }
    }

    internal void SetObjectiveComplete(ScenarioSection section, Objective o, bool v)
    {
        if (Backbone.instance.gameUI.windowManager.objectivesWindow.currentSection == section) {
            // This loop has no break, so each tab that is on for the section forwards the call.
            foreach (ObjectiveToggle objectiveToggle in toggleBySection.Values) {
                if (objectiveToggle.isOn && objectiveToggle.section == section) {
                    Backbone.instance.gameUI.windowManager.objectivesWindow.SetObjectiveComplete(o, v);
                }
            }
        }
    }
}
