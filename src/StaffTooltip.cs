/*
 * Shows a tooltip that follows the mouse with a staff member's name, a grid of skill bars with
 * priority toggles, and a hint line underneath. SetStaff stores the staff and calls UpdateValues.
 * UpdateValues reads the skill data inside a ModelThread.Do delegate, then fills the bars inside a
 * nested RenderThread.Do delegate. Each frame, Update moves the tooltip to the cursor and flips
 * its pivot near the edges. The currentStaff field links these steps: the render step and
 * HideTooltip both check it before acting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;
using TMPro;

public class StaffTooltip : Layout
{
	private TextWrapper title;
	private Layout skillBarContainer1;
	private Layout skillBarContainer2;
	private TextWrapper underText;

	private List<ToggleSkillBar> skillBars = new List<ToggleSkillBar>();
	private ObjectData currentStaff;

	private List<string> skillNamesSorted = new List<string>();

	/// <summary>
	/// Fixed width of each of the two skill-bar columns.
	/// </summary>
	private const float SkillBarWidth = 143;
	private const float SkillBarUpDownPadding = 3;

	/// <summary>
	/// Added to the mouse position, so the tooltip sits 2 units left of and 2 units above the
	/// cursor.
	/// </summary>
	static Vector2 OffsetVector = new Vector2(-2, 2);

	public override void CreateUI()
	{
		OpenStyle(StyleSheet.TooltipStyle);
		base.CreateUI();

		Vertical()
			.DisableChildForceExpandHeight()
			.DisableChildForceExpandWidth()
			.ChildAlignment(TextAnchor.LowerRight)
			.Anchor(UIAnchor.BottomLeft, false)
			.Pivot(UIAnchor.BottomRight)
			.Width(270)
			.Add<LayoutPanel>().Vertical()
                .DisableChildForceExpandWidth()
                .DontExpand()
                .OpenStyle(StyleSheet.StaffTooltip)


				.Add<TextWrapper>(out title)
					.Margin(9, 0, 0, 0)
					.Alignment(TextAlignmentOptions.MidlineLeft)
					.Height(30)
				.Finish()
                .CloseStyle()

				.Add<LayoutPanel>().Horizontal() 
                    .DisableChildForceExpandWidth()

                    .Add<Layout>(out skillBarContainer1).Vertical()
		        	.DisableChildForceExpandHeight()
		        	.DisableChildForceExpandWidth()
		        	.Padding(0, 0, SkillBarUpDownPadding, SkillBarUpDownPadding)
		        	.Spacing(2)
                    .Width(SkillBarWidth)
                    .PreferredHeight(1)
		        	.Finish()

		        	.Add<Layout>(out skillBarContainer2).Vertical()
		        	.DisableChildForceExpandHeight()
		        	.DisableChildForceExpandWidth()
		        	.Padding(0, 0, SkillBarUpDownPadding, SkillBarUpDownPadding)
		        	.Spacing(2)
                    .Width(SkillBarWidth)
                    .PreferredHeight(1)
		        	.Finish()
		        .Finish()

		        .OpenStyle(StyleSheet.StaffTooltipUnderText)
		        .Add<TextWrapper>(out underText)
		        .Margin(9, 0, 0, 5)
					.Alignment(TextAlignmentOptions.MidlineLeft)
		        .Finish()
                .CloseStyle()
			.Finish()

			;
		// Lets the tooltip's height follow its content, so it grows or shrinks with the number of
		// skill rows.
		contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

		CloseStyle();
	}

	public override void Style()
	{
		OpenStyle(StyleSheet.TooltipStyle);
		base.Style();

		CloseStyle();
	}

	/// <summary>
	/// Also called directly from UpdateValues, so the tooltip is placed correctly before its first
	/// frame.
	/// </summary>
	void Update()
	{
		var position = (Vector2)Input.mousePosition;
		position += OffsetVector;
		rectTransform.anchoredPosition = position;

		// Example: at (100, 900) the pivot becomes TopLeft and the box moves 30 units right, so it
		// hangs below and to the right of the cursor. At (500, 400) the pivot is BottomRight, so
		// the box rises to the left of the cursor.
		if (rectTransform.anchoredPosition.x < 280)
		{
			if (rectTransform.anchoredPosition.y > 830)
			{
				Pivot(UIAnchor.TopLeft);
			}
			else
			{
				Pivot(UIAnchor.BottomLeft);
			}
			ChildAlignment(TextAnchor.LowerLeft);
			rectTransform.anchoredPosition += new Vector2(30, 0);
		}
		else 
		{
			if (rectTransform.anchoredPosition.y > 830)
			{
				Pivot(UIAnchor.TopRight);
			}
			else 
			{
				Pivot(UIAnchor.BottomRight);
			}
			ChildAlignment(TextAnchor.LowerRight);
		}

		// A right click hides the tooltip but keeps currentStaff.
		if (Input.GetMouseButtonDown(1))
		{
			HideTooltipInternal();
		}
	}

	public void SetStaff(ObjectData staff, bool currentlySelected, bool fade = false)
	{
		currentStaff = staff;
		UpdateValues(fade);

		// The hint text is set at once, while the name and bars are filled later by the queued
		// delegates.
		if (currentlySelected)
		{
			underText.Text(SS.Get("clickToZoomToStaff"));
		}
		else 
		{
			underText.Text(SS.Get("clickToSelectStaff"));
		}
	}

	/// <summary>
	/// Passing null always hides the tooltip. Passing a staff hides it only if that staff is the
	/// one shown, so a stale hide request cannot close a newer tooltip.
	/// </summary>
	public void HideTooltip(ObjectData staff = null)
	{
		if (staff == null || currentStaff == staff) 
		{
			HideTooltipInternal();
			currentStaff = null;
		}
	}

	void HideTooltipInternal()
	{
		gameObject.SetActive(false);
	}

	void UpdateValues(bool fade)
	{
		// Captured so the later render step can tell whether SetStaff was called again in the
		// meantime.
		ObjectData cachedStaffData = currentStaff;

		ModelThread.Do(delegate {
			string name = cachedStaffData.name;
			Dictionary<string, int> skillValues = new Dictionary<string, int>();	
			Dictionary<string, int> skillPriorities = new Dictionary<string, int>();
			// Each key in priorities must also exist in skills and in StaffDesign.OrderOfSkills,
			// or the lookups below throw.
			foreach (var skill in cachedStaffData.staff.priorities.Keys)
			{
				skillValues[skill] = cachedStaffData.staff.skills[skill];
				skillPriorities[skill] = cachedStaffData.staff.priorities[skill];
			}

			// This list is a field read later by the render delegate, which sees whatever it holds
			// when that delegate runs.
			skillNamesSorted.Clear();
			skillNamesSorted.AddRange(skillValues.Keys);
			skillNamesSorted.Sort((a,b)=>StaffDesign.OrderOfSkills[a].CompareTo(StaffDesign.OrderOfSkills[b]));

			RenderThread.Do(delegate {
				// Drops the update if another staff was set, or the tooltip was hidden, since the
				// call.
				if (this.currentStaff != cachedStaffData)
				{
					return;
				}
				if (fade)
				{
					UITransitions.FadeIn(gameObject);
				}
				else 
				{
					gameObject.SetActive(true);
				}

				Update();
				title.Text(name);

				gameObject.SetActive(true);
				// Starts in the one-column, 180-wide layout; the step after the loop widens it to
				// 270 and shows the second column when there are four or more skills.
				skillBarContainer2.gameObject.SetActive(false);
				Width(180);

				// Walks the longer of the two lists: it creates missing bars and hides leftover
				// ones. Example: 5 skills and 2 existing bars create bars 2 to 4, with bar 2 in
				// the first column and bars 3 and 4 in the second. A later staff with 2 skills
				// then hides bars 2 to 4.
				for (int i = 0; i < Mathf.Max(skillNamesSorted.Count, skillBars.Count); ++i)
				{
					if (skillNamesSorted.Count > i)
					{
						if (skillBars.Count <= i)
						{
							// The three styles opened here are closed by the three CloseStyle
							// calls after the bar is stored.
							OpenStyle(StyleSheet.Global);
							OpenStyle(StyleSheet.GameUI);
							OpenStyle(StyleSheet.SkillBar);
							ToggleSkillBar skillBar;
							if (i < 3) 
							{				
								skillBarContainer1.Add<ToggleSkillBar>(out skillBar).Max(10).HideBar().Finish();
							}
							else 
							{
								skillBarContainer2.Add<ToggleSkillBar>(out skillBar).Max(10).HideBar().Finish();
							}
							skillBars.Add(skillBar);
							CloseStyle();
							CloseStyle();
							CloseStyle();
						}
						skillBars[i].gameObject.SetActive(true);
						var key = skillNamesSorted[i];
						skillBars[i].Value(skillValues[key])
							.Label(SS.Get(key))
							.SetupToggle(currentStaff, skillPriorities[key], key);
					}
					else
					{
						skillBars[i].gameObject.SetActive(false);
					}
				}
				if (skillNamesSorted.Count >= 4)
				{
					skillBarContainer2.gameObject.SetActive(true);
					Width(270);
				}
			});
		});
	}
}
