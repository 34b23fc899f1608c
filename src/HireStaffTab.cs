/*
 * Hiring tab that shows one available staff member at a time: name, salary, description, a model,
 * talent and skill bars and a hire button, with arrow buttons that step through the list.
 * SetStaffModelThread reads the data on the model thread, copies it into local collections and
 * hands it to the render thread, which alone touches UI elements. currentStaffNumber is the shared
 * cursor: the arrows step it, SetStaffModelThread brings it into range, and Hire uses it to pick
 * whom to hire. Bars are created on demand and kept, so the pools only grow, and unused bars are
 * hidden.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HireStaffTab : Layout {

	ModelWrapper model;
	TextWrapper nameText;
	TextWrapper salaryText;
	TextWrapper desc;
	TextWrapper staffCount;
	Layout staffDetails;
	Layout staffDetails2;
	Layout talentsContainer;
	Layout skillBarContainer;

	/// <summary>
	/// Reused bar pools, created empty after the layout is built and grown by SetStaffModelThread.
	/// </summary>
	List<SkillBar> talentBars;
	List<SkillBar> skillBars;

	int currentStaffNumber = 0;

	public HireStaffTab () {
        
	}

    public override void CreateUI () {
        base.CreateUI();
        Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().FlexibleHeight(0).OpenStyle(StyleSheet.StaffContentBackground).Add<LayoutPanel>().
			Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.MiddleCenter).Padding(55, 55, 55, 55).Height(539).
			Add(out staffDetails2).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(0,22,22,0).ChildAlignment(TextAnchor.UpperCenter).Height(539).Width(256).
				Add<Layout>().Horizontal().ChildAlignment(TextAnchor.MiddleLeft).DisableChildForceExpandHeight().DisableChildForceExpandWidth().Height(49).
					OpenStyle(StyleSheet.StaffTitle).Add(out nameText).Alignment(TextAlignmentOptions.MidlineLeft).FlexibleHeight(0).Finish().CloseStyle().
					OpenStyle(StyleSheet.StaffSalary).Add(out salaryText).Alignment(TextAlignmentOptions.MidlineRight).FlexibleHeight(0).Finish().CloseStyle().
				Finish().
				OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle().
				OpenStyle(StyleSheet.StaffDesc).Add(out desc).Alignment(TextAlignmentOptions.TopJustified).Margin(0,0,21,0).Height(116).Finish().CloseStyle().
				Add(out model).SetEulerAngles(Vector3.zero).Width(299).Height(321).Finish().
			Finish().
			Add(out staffDetails).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.UpperCenter).Padding(22,0,22,0).Height(539).Width(256).
				OpenStyle(StyleSheet.StaffTitle).OpenStyle(StyleSheet.StaffSubTitle).Add<TextWrapper>().Text(SS.Get("talents")).Alignment(TextAlignmentOptions.Bottom).Margin(0,0,0,2).Height(49).Finish().CloseStyle().CloseStyle().
				OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle().
				Add(out talentsContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(0,0,11,0).FlexibleHeight(0).Finish().
				OpenStyle(StyleSheet.StaffTitle).OpenStyle(StyleSheet.StaffSubTitle).Add<TextWrapper>().Text(SS.Get("skills")).Alignment(TextAlignmentOptions.Midline).Margin(0,0,22,2).FlexibleHeight(0).Finish().CloseStyle().CloseStyle().
				OpenStyle(StyleSheet.MiniTitle).Add<BackgroundImage>().FixedHeight(1).Finish().CloseStyle().
				Add(out skillBarContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Padding(0,0,11,22).Height(185).Finish().
				OpenStyle(StyleSheet.HireButton).Add<FlatTextButton>().Text(SS.Get("hire")).OnClick(Hire).Height(50).Finish().CloseStyle().
			Finish().
		Finish().CloseStyle().
		OpenStyle(StyleSheet.HireTabBottomBar).Add<LayoutPanel>().Horizontal().DisableChildForceExpandWidth().DisableChildForceExpandHeight().ChildAlignment(TextAnchor.MiddleCenter).Height(62).
			Add<FlatImageButton>().Image("arrow_button", 0.5f).Rotate(180).OnClick(PreviousStaff).Width(30).SoundId("cycle_staff").Finish().
			Add(out staffCount).Alignment(TextAlignmentOptions.Midline).Width(110).Height(30).Finish().
			Add<FlatImageButton>().Image("arrow_button", 0.5f).OnClick(NextStaff).Width(30).SoundId("cycle_staff").Finish().
		Finish().CloseStyle().
		Finish();

		talentBars = new List<SkillBar>();
		skillBars = new List<SkillBar>();
    }

	public override void Style () {
		base.Style();
	}

	void PreviousStaff () {
		SetStaff(currentStaffNumber - 1);
	}

	void NextStaff () {
		SetStaff(currentStaffNumber + 1);
	}

	public void SetStaff (int i) {
		ModelThread.Do(()=>{
			SetStaffModelThread(i);
		});
	}

	void SetStaffModelThread (int i) {
		var availableStaff = ModelThread.model.staffManager.GetAvailableStaff();

		int availableCount = availableStaff.Count;
		if (availableCount > 0) {

			// Utility.Mod maps the requested index onto the list; the result indexes
			// availableStaff, so it must lie in 0..availableCount-1.
			currentStaffNumber = Utility.Mod(i, availableCount);
			// Copy captured by the render-thread closure, so a later change to the field cannot
			// alter what this refresh shows.
			int cachedCurrentStaffNumber = currentStaffNumber;

			var cachedCurrentStaff = availableStaff[cachedCurrentStaffNumber];
			
			// Talents and skills are copied on the model thread so the render thread reads a
			// snapshot rather than the live staff data.
			Dictionary<string, int> talentValues = new Dictionary<string, int>();
			foreach (var skill in cachedCurrentStaff.staff.talents.Keys) {
				talentValues[skill] = cachedCurrentStaff.staff.talents[skill];
			}
			
			List<string> talentNamesSorted = new List<string>(talentValues.Keys);
			// Display order comes from StaffDesign's order tables; a name missing from them makes
			// the sort throw.
			talentNamesSorted.Sort((a, b) => {
				return StaffDesign.OrderOfTalents[a].CompareTo(StaffDesign.OrderOfTalents[b]);
			});


			Dictionary<string, int> skillValues = new Dictionary<string, int>();
			foreach (var skill in cachedCurrentStaff.staff.skills.Keys) {
				skillValues[skill] = cachedCurrentStaff.staff.skills[skill];
			}
			

			List<string> skillNamesSorted = new List<string>(skillValues.Keys);
			skillNamesSorted.Sort((a, b) => {
				return StaffDesign.OrderOfSkills[a].CompareTo(StaffDesign.OrderOfSkills[b]);
			});

			var staffName = cachedCurrentStaff.name;

			// All UI changes run on the render thread, using only the values gathered above.
			RenderThread.Do(()=>{
				staffDetails.canvasGroup.alpha = 1;
				staffDetails2.canvasGroup.alpha = 1;
				model.gameObject.SetActive(true);
				model.Model(cachedCurrentStaff);
				nameText.Text(cachedCurrentStaff.name);
				salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString(cachedCurrentStaff.staff.salary, 1), SS.Get("perDay")));
				desc.Text(SS.Get(cachedCurrentStaff.staff.staffDesc, cachedCurrentStaff.name));

				// Loops to the larger of data count and pool size: indexes with data reuse or
				// create a bar, and the rest are hidden; for example, 3 talents and 5 bars show 3
				// and hide 2.
				for (int index = 0; index < Mathf.Max(talentNamesSorted.Count, talentBars.Count); ++index) {
					if (talentNamesSorted.Count > index) {
						if (talentBars.Count <= index) {
							// Bars added after CreateUI need the same style stack opened by hand,
							// in the same nesting, and closed again afterwards.
							OpenStyle(StyleSheet.Global);
							OpenStyle(StyleSheet.GameUI);
							OpenStyle(StyleSheet.TalentBar);
								SkillBar bar;
								talentsContainer.Add(out bar).Max(10).Finish();
								talentBars.Add(bar);
							CloseStyle();
							CloseStyle();
							CloseStyle();
						}
						talentBars[index].gameObject.SetActive(true);
						var str = talentNamesSorted[index];
						
						// Every talent tooltip gets the staff name and the fitness-based speed as
						// a percentage, so talentValues must contain "fitness".
						talentBars[index].Value(talentValues[str]).Label(SS.Get(str)).Tooltip(SS.Get(str + ".tooltip", staffName, StaffDesign.CalculateFitnessSpeed(talentValues["fitness"]).ToPercent()));
					} else {
						talentBars[index].gameObject.SetActive(false);
					}
				}

				for (int index = 0; index < Mathf.Max(skillNamesSorted.Count, skillBars.Count); ++index) {
					if (skillNamesSorted.Count > index) {
						if (skillBars.Count <= index) {
							OpenStyle(StyleSheet.Global);
							OpenStyle(StyleSheet.GameUI);
							OpenStyle(StyleSheet.SkillBar);
								SkillBar bar;
								skillBarContainer.Add(out bar).Max(10).Finish();
								skillBars.Add(bar);
							CloseStyle();
							CloseStyle();
							CloseStyle();
						}
						skillBars[index].gameObject.SetActive(true);
						var str = skillNamesSorted[index];
						
						// Skill tooltips are built by StaffDesign from both the skill and the
						// talent values.
						skillBars[index].Value(skillValues[str]).Label(SS.Get(str)).Tooltip(StaffDesign.GetSkillTooltip(str, skillValues, talentValues));
						
					} else {
						skillBars[index].gameObject.SetActive(false);
					}
				}

				// One-based position over the count, so index 2 of 5 shows 3 and 5; the width goes
				// back to 110 after the wider empty-list message.
				staffCount.Text("{0}/{1}".Insert(cachedCurrentStaffNumber + 1, availableCount));
				staffCount.Width(110);

            });
		} else {
			// With no staff, both detail columns are hidden by alpha, the model is switched off
			// and the counter is widened for the message.
			RenderThread.Do(()=>{
				staffCount.Text(SS.Get("noStaffAvailable"));
				staffCount.Width(180);
				staffDetails.canvasGroup.alpha = 0;
				staffDetails2.canvasGroup.alpha = 0;
				model.gameObject.SetActive(false);

			});			
		}

	}

	void Hire () {
		ModelThread.Do(()=>{
			var availableStaff = ModelThread.model.staffManager.GetAvailableStaff();
			// The cursor may be stale if the list has shrunk since it was set, so it is checked
			// before hiring.
			if (currentStaffNumber < availableStaff.Count) {
				ModelThread.model.staffManager.HireStaff(availableStaff[currentStaffNumber]);
				// Refreshes the view at the same position against the list as it is after hiring.
				SetStaffModelThread(currentStaffNumber);
			}
		});
	}
}
