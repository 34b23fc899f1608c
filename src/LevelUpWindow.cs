/*
 * Shows a staff level-up window that slides up from the bottom of the screen, letting the player
 * raise one skill or pick a "nothing" row to skip. SetStaffModelThread resets the window and
 * starts its slide and fade, gathers the staff's talents, skills and priorities on the model
 * thread, and fills pooled bars on the render thread. A click on a bar calls LevelUpSkill, which
 * raises the skill, animates the change, clears the forced pause and closes the window. The title
 * bar's dismiss button goes through DismissClicked. cachedStaffObject and levelUpChosen carry
 * state from setup to the click.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LevelUpWindow : Layout
{
    public override void CreateUI()
    {
        base.CreateUI();

        // The window is anchored and pivoted at bottom center and scaled by screen height.
        // SetStaffModelThread animates anchoredPosition relative to this anchor.
        Anchor(UIAnchor.BottomCenter);
        Pivot(UIAnchor.BottomCenter);

        ScaleBy(UIKit.ScaleType.ScreenHeight);

        // A 752-wide column made of a 2-high top line, a 73-high title bar, and a 509-high content
        // row.
        Vertical().Width(752)
            .DisableChildForceExpandHeight().DisableChildForceExpandWidth();
        {
            OpenStyle(StyleSheet.WindowTopLine);
            Add<BackgroundImage>().FixedHeight(2f).Anchor(UIAnchor.TopStretch).Finish();
            CloseStyle();

            OpenStyle(StyleSheet.TitleBar);
            // The title bar's dismiss action is routed to DismissClicked.
            Add(out titleBar).OnDismiss(DismissClicked).Height(73f).Finish();
            CloseStyle();

            OpenStyle(StyleSheet.StaffContentBackground);
            // The content row has 55 padding on each side and holds the 256-wide details column
            // and the 256-wide skills column.
            Add<LayoutPanel>().Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                    .ChildAlignment(TextAnchor.MiddleCenter).Padding(55f, 55f, 55f, 55f).Height(509f);
            {
                // Left column: the name and salary header, a divider, the 3D model, the talents
                // header, and the initially empty talentsContainer.
                Add(out staffDetails2).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                        .Padding(0f, 22f, 22f, 0f).ChildAlignment(TextAnchor.UpperCenter).Height(509f).Width(256f);
                {
                    Add().Horizontal().ChildAlignment(TextAnchor.MiddleLeft).DisableChildForceExpandHeight().DisableChildForceExpandWidth().Height(49f);
                    {
                        OpenStyle(StyleSheet.StaffTitle);
                        Add(out nameText).Alignment(TextAlignmentOptions.MidlineLeft).FlexibleHeight().Finish();
                        CloseStyle();
                        OpenStyle(StyleSheet.StaffSalary);
                        Add(out salaryText).Alignment(TextAlignmentOptions.MidlineRight).FlexibleHeight().Finish();
                        CloseStyle();
                    }
                    Finish();
                    OpenStyle(StyleSheet.MiniTitle);
                    Add<BackgroundImage>().FixedHeight(1f).Finish();
                    CloseStyle();
                    Add(out model).SetEulerAngles(Vector3.zero).Width(299f).Height(225f).Finish();
                    OpenStyle(StyleSheet.StaffTitle);
                    OpenStyle(StyleSheet.StaffSubTitle);
                    Add<TextWrapper>().Text(SS.Get("talents")).Alignment(TextAlignmentOptions.Bottom).Margin(0f, 0f, 0f, 2f).Height(49f).Finish();
                    CloseStyle();
                    CloseStyle();
                    OpenStyle(StyleSheet.MiniTitle);
                    Add<BackgroundImage>().FixedHeight(1f).Finish();
                    CloseStyle();
                    Add(out talentsContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                            .Padding(0f, 0f, 11f, 0f).FlexibleHeight().Finish();
                }
                Finish();
                // Right column: the prompt, the skills header, a divider, and skillBarContainer,
                // which is 185 high with spacing 2 and receives one toggle bar per offered skill.
                Add(out staffDetails).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.UpperCenter)
                        .Padding(22f, 0f, 22f, 0f).Height(509f).Width(256f);
                {
                    OpenStyle(StyleSheet.LevelUpText);
                    Add<TextWrapper>().Text(SS.Get("chooseASkillToLevel")).Alignment(TextAlignmentOptions.Midline).Margin(0f, 0f, 11f, 3f).FlexibleHeight().Finish();
                    CloseStyle();
                    OpenStyle(StyleSheet.StaffTitle);
                    OpenStyle(StyleSheet.StaffSubTitle);
                    Add<TextWrapper>().Text(SS.Get("skills")).Alignment(TextAlignmentOptions.Midline).Margin(0f, 0f, 22f, 2f).FlexibleHeight().Finish();
                    CloseStyle();
                    CloseStyle();
                    OpenStyle(StyleSheet.MiniTitle);
                    Add<BackgroundImage>().FixedHeight(1f).Finish();
                    CloseStyle();
                    Add(out skillBarContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                            .Padding(0f, 0f, 11f, 22f).Spacing(2).Height(185f).Finish();
                }
                Finish();
            }
            Finish();
            CloseStyle();
        }
        Finish();

        // Both pools start empty and grow on demand in SetStaffModelThread; surplus bars are
        // hidden, never removed.
        talentBars = new List<SkillBar>();
        skillBars = new List<ToggleSkillBarButton>();
    }

    public override void Style()
    {
        base.Style();
    }

    private TitleBar titleBar;
    private ModelWrapper model;
    private TextWrapper nameText;
    private TextWrapper salaryText;
    private TextWrapper staffCount;
    private Layout staffDetails;
    private Layout staffDetails2;
    private Layout talentsContainer;
    private Layout skillBarContainer;

    private List<SkillBar> talentBars;
    private List<ToggleSkillBarButton> skillBars;

    private bool initialised;

    private bool forcedPause = false;
    private bool levelUpChosen = false;

    private ObjectData cachedStaffObject;

    /// <summary>
    /// Begins with render-side work (position, tween, fade and tool deselection), then hands data
    /// gathering to the model thread. levelUpChosen is reset here, allowing one new choice per
    /// call.
    /// </summary>
    public void SetStaffModelThread(ObjectData staffObject)
    {
        this.cachedStaffObject = staffObject;

        // anchoredPosition is reset to zero first, so the relative Go.from tween always starts
        // UIKit.ScaleYDimension(300) below the resting spot and eases back up with QuadOut over
        // 0.4 s, wherever an earlier animation left the window.
        rectTransform.anchoredPosition = Vector2.zero;
        Go.from(rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300f)), true).setEaseType(GoEaseType.QuadOut));
        gameObject.FadeIn(0.4f);
        SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();

        levelUpChosen = false;

        ModelThread.Do(() =>
        {
            // Talent, skill and priority values are copied into locals on the model thread, and
            // the render-thread closure reads them as snapshots.
            Dictionary<string, int> talentValues = new Dictionary<string, int>();
            foreach (string talentStringName in cachedStaffObject.staff.talents.Keys)
                talentValues[talentStringName] = cachedStaffObject.staff.talents[talentStringName];

            List<string> talentNamesSorted = new List<string>(talentValues.Keys);
            talentNamesSorted.Sort((string a, string b) =>
            {
                return StaffDesign.OrderOfTalents[a].CompareTo(StaffDesign.OrderOfTalents[b]);
            });

            Dictionary<string, int> skillValues = new Dictionary<string, int>();
            foreach (string skillStringName in cachedStaffObject.staff.skills.Keys)
                skillValues[skillStringName] = cachedStaffObject.staff.skills[skillStringName];

            // Rows come from every skill in OrderOfSkills, so unlearned skills appear as
            // learnable. Hidden skills are dropped by iterating a copy, because removing from the
            // list being enumerated would throw; disabled skills are dropped after sorting, where
            // removing an absent name does nothing.
            List<string> skillNamesSorted = new List<string>(StaffDesign.OrderOfSkills.Keys);

            if (ModelThread.model.gameParameters.hiddenFromLevelUp != null)
            {
                foreach (string hiddenSkill in new List<string>(skillNamesSorted))
                {
                    if (ModelThread.model.gameParameters.hiddenFromLevelUp.Contains(hiddenSkill))
                    {
                        skillNamesSorted.Remove(hiddenSkill);
                    }
                }
            }

            skillNamesSorted.Sort((string a, string b) =>
            {
                return StaffDesign.OrderOfSkills[a].CompareTo(StaffDesign.OrderOfSkills[b]);
            });

            if (ModelThread.model.gameParameters.disabledSkills != null)
            {
                foreach (string disabledSkill in ModelThread.model.gameParameters.disabledSkills)
                {
                    skillNamesSorted.Remove(disabledSkill);
                }
            }

            // The "nothing" row is appended last, after sorting and filtering, so neither step
            // affects it; clicking it skips the level-up. Unless the staff has a skill of that
            // name, its row takes the unlearned branch below and gets the learn-new-skill label.
            skillNamesSorted.Add("nothing");

            Dictionary<string, int> skillPriorities = new Dictionary<string, int>();
            foreach (string staffSkill in cachedStaffObject.staff.priorities.Keys)
                skillPriorities[staffSkill] = (int)cachedStaffObject.staff.priorities[staffSkill];

            string name = cachedStaffObject.name;

            RenderThread.Do(() =>
            {
                titleBar.Text(SS.Get("levelUpStaffTitle", name));
                model.Model(cachedStaffObject);
                nameText.Text(name);
                salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString((int)cachedStaffObject.staff.salary), SS.Get("perDay")));
                // Pooling loop that runs to the larger of the needed and existing counts. For
                // example, 4 talents with 2 pooled bars creates bars 2 and 3, while 2 talents with
                // 4 pooled bars hides bars 2 and 3.
                for (int i = 0; i < Mathf.Max(talentNamesSorted.Count, talentBars.Count); i++)
                {
                    if (talentNamesSorted.Count > i)
                    {
                        if (talentBars.Count <= i)
                        {
                            // Styles are pushed explicitly because this runs outside CreateUI, and
                            // they are popped in reverse order once the bar is finished.
                            OpenStyle(StyleSheet.Global);
                            OpenStyle(StyleSheet.GameUI);

                            OpenStyle(StyleSheet.TalentBar);

                            talentsContainer.Add(out SkillBar sb).Max(10).Finish();
                            talentBars.Add(sb);

                            CloseStyle();
                            CloseStyle();
                            CloseStyle();
                        }

                        talentBars[i].gameObject.SetActive(true);
                        string talentName = talentNamesSorted[i];
                        // Every talent tooltip is given the staff name and the fitness speed
                        // percent, so talentValues needs a "fitness" entry.
                        talentBars[i].Value(talentValues[talentName]).Label(SS.Get(talentName)).Tooltip(SS.Get(talentName + ".tooltip", name, StaffDesign.CalculateFitnessSpeed(talentValues["fitness"]).ToPercent()));
                    }
                    else
                    {
                        talentBars[i].gameObject.SetActive(false);
                    }
                }
                for (int i = 0; i < Mathf.Max(skillNamesSorted.Count, skillBars.Count); i++)
                {
                    if (skillNamesSorted.Count > i)
                    {
                        string skillName = skillNamesSorted[i];

                        if (skillBars.Count <= i)
                        {
                            OpenStyle(StyleSheet.Global);
                            OpenStyle(StyleSheet.GameUI);

                            OpenStyle(StyleSheet.SkillBar);

                            skillBarContainer.Add(out ToggleSkillBarButton sb).Max(SkillMax).Finish();
                            // j copies i for the closure, since all closures in a for loop share
                            // one i. The handler is bound only at creation, so a reused bar keeps
                            // its original skill name and index.
                            int j = i;

                            sb.OnClick(() =>
                            {
                                LevelUpSkill(skillName, j);
                            });

                            skillBars.Add(sb);

                            CloseStyle();
                            CloseStyle();
                            CloseStyle();
                        }

                        skillBars[i].gameObject.SetActive(true);

                        if (skillValues.ContainsKey(skillName))
                        {
                            // Learned skills show the bar and a priority toggle. At SkillMax the
                            // tooltip is null; below it, the tooltip describes the next level. The
                            // priority lookup needs an entry for each learned skill.
                            skillBars[i].Tooltip(
                                skillValues[skillName] == SkillMax ? null : StaffDesign.GetLevelUpTooltip(skillName, skillValues[skillName], talentValues)).ShowBar(true).Value(skillValues[skillName]).Label(SS.Get(skillName)).SetupToggle(cachedStaffObject, skillPriorities[skillName], skillName);
                        }
                        else
                        {
                            // Unlearned skills hide the bar and show a learn prompt, with the
                            // tooltip computed at level 0.
                            skillBars[i].Tooltip(StaffDesign.GetLevelUpTooltip(skillName, 0, talentValues)).ShowBar(false).Label(SS.Get("learnNewSkill", SS.Get(skillName)));
                        }
                    }
                    else
                    {
                        skillBars[i].gameObject.SetActive(false);
                    }
                }
            });
        });
    }

    private const int SkillMax = 10;

    /// <summary>
    /// Handles a click on bar n. The "nothing" row is checked before levelUpChosen, so it can still
    /// clear the forced pause and close the window after a skill has been chosen.
    /// </summary>
    internal void LevelUpSkill(string skillName, int n)
    {
        if (skillName == "nothing")
        {
            ModelThread.Do(() =>
            {
                ModelThread.model.dateAndTimeData.ClearForcedPause();
            });
            Close();
            return;
        }

        // Allows only one raise per SetStaffModelThread call, and only for an unlearned skill or
        // one below SkillMax. Clicks on a maxed skill are ignored and do not use up the choice.
        if (!levelUpChosen)
        {
            if (!cachedStaffObject.staff.skills.ContainsKey(skillName) ||
                cachedStaffObject.staff.skills[skillName] < SkillMax)
            {
                levelUpChosen = true;

                ModelThread.Do(() =>
                {
                    // tempCache is read when this model-thread job runs, and the later render
                    // callbacks use it for the toggle setup.
                    ObjectData tempCache = cachedStaffObject;
                    tempCache.staff.LevelUpSkill(skillName);
                    // The raised value, salary and priority are read as ints after LevelUpSkill
                    // and passed to the render thread.
                    int newSkillValue = (int)tempCache.staff.skills[skillName];
                    int salary = (int)tempCache.staff.salary;
                    int priority = (int)tempCache.staff.priorities[skillName];

                    RenderThread.Do(() =>
                    {
                        SingletonPrefab<Backbone>.instance.PlaySound("staff_level_up");

                        salaryText.gameObject.FadeOut(0.5f);
                        // The bar and salary fade out over 0.5 s. The bar's completion callback
                        // writes the new values, tints the salary and fades both back in.
                        skillBars[n].gameObject.FadeOut(0.5f, () =>
                        {
                            skillBars[n].ShowBar(true).Value(newSkillValue).Label(SS.Get(skillName)).SetupToggle(tempCache, priority, skillName);
                            salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString(salary), SS.Get("perDay")));
                            salaryText.Color(0x7eb55effL.ColorFromHex());
                            salaryText.gameObject.FadeIn(0.5f);
                            skillBars[n].gameObject.FadeIn(0.5f, () =>
                            {
                                // After the fade-in, a 0.5 s delay on the Backbone coroutine
                                // runner keeps the result visible. Then the forced pause is
                                // cleared on the model thread and the window closes.
                                SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.5f, () =>
                                {
                                    ModelThread.Do(() =>
                                    {
                                        ModelThread.model.dateAndTimeData.ClearForcedPause();
                                    });
                                    Close();
                                }));
                            });
                        });
                    });
                });
            }
        }
    }

    /// <summary>
    /// When forcedPause is set, dismissing asks for confirmation. The dialog is stored in
    /// gameUI.dialog, the choose-now button has no action so the window stays open, and
    /// choose-later closes the window without clearing the forced pause. Otherwise the window
    /// closes directly.
    /// </summary>
    internal void DismissClicked()
    {
        if (forcedPause)
        {
            // Three styles are pushed on UIKit's stack for the dialog and popped after Finish,
            // before the dialog fades in.
            UIKit.OpenStyle(StyleSheet.Global);
            UIKit.OpenStyle(StyleSheet.MainMenu);
            UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
            SingletonPrefab<Backbone>.instance.gameUI.Add(out SingletonPrefab<Backbone>.instance.gameUI.dialog);
            SingletonPrefab<Backbone>.instance.gameUI.dialog.Title(SS.Get("researchLaterTitle")).Text(SS.Get("researchLaterText")).FlatTextButton(SS.Get("researchChooseNow")).FlatTextButton(SS.Get("researchChooseLater"), () =>
            {
                Close();
                return;
            }, true).Finish();
            UIKit.CloseStyle();
            UIKit.CloseStyle();
            UIKit.CloseStyle();
            SingletonPrefab<Backbone>.instance.gameUI.dialog.gameObject.FadeIn();
        }
        else
        {
            Close();
        }
    }

    /// <summary>
    /// Closing only fades the window out. It does not clear the forced pause; the callers above do
    /// that themselves where needed.
    /// </summary>
    internal void Close()
    {

        gameObject.FadeOut();
    }
}
