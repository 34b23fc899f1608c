/*
 * Shows one staff member as a 75-high row: a portrait button, a text of what they are currently
 * doing, a zone button and two columns of skill bars. A new staff object is set on the render
 * thread, its values are read on the model thread, and the results are handed back to the render
 * thread to update the widgets. The row is hidden while it has no staff and made active again when
 * an update lands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class StaffRow : LayoutPanel
{
    private ObjectButton objectButton;
    private float SkillBarWidth = 143f;
    /// <summary>
    /// Holds the first three skill bars; the second container holds the rest.
    /// </summary>
    private Layout skillBarContainer1; 
    private Layout skillBarContainer2;
    private List<ToggleSkillBar> skillBars = new List<ToggleSkillBar>();
    private TextWrapper current;
    private ZoneButton zoneButton;
    private FlatTextToggleButton editZoneButton;
    private ObjectData currentStaff;
  

    public StaffRow() { }

    public override void CreateUI()
    {
        base.CreateUI();

        Horizontal().Height(75);

        OpenStyle(StyleSheet.ContentsGridButtons);
        // Left click opens the staff member's window; right click opens the same window and
        // switches it to its advanced view.
        Add(out objectButton).SetMaskable(true).Tooltip("staffRowPortraitTooltip").OnClick(OpenObjectWindow).OnRightClick(OpenStaffWindowAdvanced).Width(75).Height(75).Finish();
        CloseStyle();

        OpenStyle(StyleSheet.BestFit);
        // The huge flexible width lets this text take all the width its fixed-size siblings leave
        // over.
        Add(out current).Margin(6, 6, 6, 6).FlexibleWidth(100000000).Height(75).Finish();
        CloseStyle();

        OpenStyle(StyleSheet.ZoneButton);
        Add(out zoneButton).Margin(4).Width(110).Finish();
        CloseStyle();

        

        Add<Spacer>().Width(6).Finish();

        Add(out skillBarContainer1).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(0, 0, 3, 3).Spacing(2).Width(SkillBarWidth).Height(75).Finish();
        Add(out skillBarContainer2).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(0, 0, 3, 3).Spacing(2).Width(SkillBarWidth).Height(75).Finish();

        Add<Spacer>().Width(18).Finish();

        // Prepopulate with the correct number of bars. 
        for (int i = 0; i < StaffDesign.OrderOfSkills.Count; i++)
        {
            // Bars are created once per skill slot; the count check skips slots that already have
            // a bar.
            if (skillBars.Count <= i)
            {
                OpenStyle(StyleSheet.Global);
                OpenStyle(StyleSheet.GameUI);
                OpenStyle(StyleSheet.SkillBar);

                ToggleSkillBar skillBar;
                // Slots 0 to 2 go in the left column and the rest in the right, so with six skills
                // each column holds three bars.
                if (i < 3)
                {
                    skillBarContainer1.Add(out skillBar).Max(10).HideBar().Finish();
                }
                else
                {
                    skillBarContainer2.Add(out skillBar).Max(10).HideBar().Finish();
                }
                skillBars.Add(skillBar);

                // Closes the three styles opened above in turn, so the style stack is balanced
                // before the next bar.
                CloseStyle();
                CloseStyle();
                CloseStyle();
            }
        }
    }

    public override void Style()
    {
        base.Style();
    }

    public void SetStaffObjectRenderThread(ObjectData o)
    {
        // Setting the same object again does nothing, so repeated calls don't restart the fade-in.
        if(currentStaff != o)
        {
            currentStaff = o;

            // set inactive first so that it doesn't repeatedly fade in when we SetData(), but this way it does fade in the first time.
            gameObject.SetActive(false);

            UpdateValuesRenderThread();

        }
    }

    internal void UpdateValuesRenderThread()
    {
        // The staff data is read only on the model thread; this queues that read, which in turn
        // queues the widget update on the render thread.
        ModelThread.Do(() =>
        {
            UpdateValuesModelThread();
        });
    }

    private void UpdateValuesModelThread()
    {
        if(currentStaff == null) // no staff to show? 
        {
            RenderThread.Do(() =>
            {
                gameObject.SetActive(false);
            });
            return;
        }

        var data = new ObjectButton.Data(currentStaff);

        // Talents, skills and priorities are copied into local dictionaries so the render-thread
        // closure below reads a snapshot rather than the live staff data.
        Dictionary<string, int> talentValues = new Dictionary<string, int>();
        foreach(var k in currentStaff.staff.talents.Keys)
        {
            talentValues[k] = currentStaff.staff.talents[k];
        }

        Dictionary<string, int> skillValues = new Dictionary<string, int>();
        Dictionary<string, int> skillPriorities = new Dictionary<string, int>();

        float experience = currentStaff.staff.experience;
        // Skills are gathered from the priorities keys, so a skill with no priority entry gets no
        // visible bar below.
        foreach (var skill in currentStaff.staff.priorities.Keys)
        {
            skillValues[skill] = currentStaff.staff.skills[skill];
            skillPriorities[skill] = currentStaff.staff.priorities[skill];
        }

        zoneButton.SetStaffObject(currentStaff);

        string itemString = currentStaff.staff.GetCurrentlyString();

        RenderThread.Do(() =>
        {
            gameObject.SetActive(true);
            objectButton.SetData(data);

            for (int i = 0; i < StaffDesign.OrderOfSkills.Count; i++)
            {
                string skill = StaffDesign.SkillsInOrder[i];
                // A bar whose skill is absent is made fully transparent rather than removed, so
                // the remaining bars keep their slots.
                if(skillValues.ContainsKey(skill))
                {
                    skillBars[i].canvasGroup.alpha = 1;
                    skillBars[i].Value(skillValues[skill]).Label(SS.Get(skill)).SetupToggle(currentStaff, skillPriorities[skill], skill).Tooltip(
                        StaffDesign.GetSkillTooltip(skill, skillValues, talentValues));
                }
                else
                {
                    skillBars[i].canvasGroup.alpha = 0;
                }
            }

            current.Text(itemString);
        });
    }

    private void OpenObjectWindow()
    {
        if (currentStaff != null)
        {
            Backbone.instance.gameUI.windowManager.OpenWindow(currentStaff);
        }
    }

    private void OpenStaffWindowAdvanced()
    {
        if (currentStaff != null)
        {
            var ow = Backbone.instance.gameUI.windowManager.OpenWindow(currentStaff);
            if (ow != null)
            {
                ow.Do(Events.OpenOnAdvanced);
            }
        }
    }


   
}
