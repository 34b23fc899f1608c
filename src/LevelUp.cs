/*
 * Shows a staff member's level-up choice inside a host panel. CreateUI builds a fixed two-column
 * layout. SetStaffRenderThread copies the staff's talents, skills and priorities on the model
 * thread, then fills or reuses pooled bars on the render thread. A click on a skill bar runs
 * LevelUpSkill, which raises the skill on the model thread and animates the bar and salary on the
 * render thread; RemoveMessageFromLog then deletes the log message being answered. messageUID,
 * newMessage, levelUpChosen and animating are shared across these steps, and SetStaffRenderThread
 * must run before any click so that cachedStaffObject is set.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LevelUp : Layout
{
    public override void CreateUI()
    {
        base.CreateUI();

        // The root is a centered horizontal row, 686 by 475, holding the two 256-wide columns
        // built below. Force-expand is off so that children keep their set sizes.
        Horizontal().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.MiddleCenter)
                .Padding(22f, 22f, 0f, 0f).Width(686f).Height(475f);
        {
            // Every OpenStyle is matched by a CloseStyle. This outer one stays open across both
            // columns and closes at the end, so both columns are built under the
            // content-background style.
            OpenStyle(StyleSheet.StaffContentBackground);
            // Left column: the name and salary header, a divider, the 3D model, the talents
            // header, and the container that receives talent bars.
            Add(out staffDetails2).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                    .Padding(0f, 22f, 0f, 0f).ChildAlignment(TextAnchor.UpperCenter).Height(475f).Width(256f);
            {
                Add().Horizontal().ChildAlignment(TextAnchor.MiddleLeft).DisableChildForceExpandHeight()
                        .DisableChildForceExpandWidth().Height(49f);
                {
                    // nameText and salaryText share one 49-high row, with the name aligned left
                    // and the salary aligned right. SetStaffRenderThread and the level-up
                    // animation write into both.
                    OpenStyle(StyleSheet.StaffTitle);
                    Add(out nameText).Alignment(TextAlignmentOptions.MidlineLeft).FlexibleHeight().Finish();
                    CloseStyle();
                    OpenStyle(StyleSheet.StaffSalary);
                    Add(out salaryText).Alignment(TextAlignmentOptions.MidlineRight).FlexibleHeight().Finish();
                    CloseStyle();
                }
                Finish();
                OpenStyle(StyleSheet.MiniTitle);
                // A 1-high image in the MiniTitle style serves as a divider line.
                Add<BackgroundImage>().FixedHeight(1f).Finish();
                CloseStyle();
                Add(out model).SetEulerAngles(Vector3.zero).Width(299f).Height(225f).Finish();
                // The subtitle style is opened on top of StaffTitle, and both are closed
                // afterwards.
                OpenStyle(StyleSheet.StaffTitle);
                OpenStyle(StyleSheet.StaffSubTitle);
                Add<TextWrapper>().Text(SS.Get("talents")).Alignment(TextAlignmentOptions.Bottom).Margin(0f, 0f, 0f, 2f).Height(49f).Finish();
                CloseStyle();
                CloseStyle();
                OpenStyle(StyleSheet.MiniTitle);
                Add<BackgroundImage>().FixedHeight(1f).Finish();
                CloseStyle();
                // talentsContainer starts empty; SetStaffRenderThread adds talent bars to it on
                // demand.
                Add(out talentsContainer).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth()
                        .Padding(0f, 0f, 11f, 0f).FlexibleHeight().Finish();
            }
            Finish();
            // Right column: the prompt text, the skills header, a divider, and skillBarContainer,
            // which is 185 high with spacing 2 and holds one clickable bar per offered skill.
            Add(out staffDetails).Vertical().DisableChildForceExpandHeight().DisableChildForceExpandWidth().ChildAlignment(TextAnchor.UpperCenter)
                    .Padding(22f, 0f, 0f, 0f).Height(475f).Width(256f);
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
            CloseStyle();
        }

        // Both pools start empty and only grow. SetStaffRenderThread creates bars as needed and
        // hides surplus ones rather than destroying them.
        talentBars = new List<SkillBar>();
        skillBars = new List<ToggleSkillBarButton>();
    }

    public override void Style()
    {
        // base.Style runs with StaffContentBackground pushed; the close keeps the style stack
        // balanced.
        OpenStyle(StyleSheet.StaffContentBackground);
        base.Style();
        CloseStyle();
    }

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

    /// <summary>
    /// Set when a level-up animation starts and cleared by SetStaffRenderThread. The fade callbacks
    /// check it to learn whether the panel was reassigned to another message mid-animation.
    /// </summary>
    private bool animating = false;

    /// <summary>
    /// Read when removal finishes, to choose between closing the new-message popup and reloading
    /// the message window.
    /// </summary>
    private bool newMessage = false;

    /// <summary>
    /// Identifies the log message being answered; LevelUpSkill copies it at click time.
    /// </summary>
    private int messageUID = 0;

    private ObjectData cachedStaffObject;

    /// <summary>
    /// Stores the message and staff, resets the choice and animation flags, then gathers display
    /// data on the model thread and applies it on the render thread. Resetting animating here is
    /// what lets an animation still running for a previous message end early.
    /// </summary>
    public void SetStaffRenderThread(ObjectData staffObject, int messageUID, bool newMessage)
    {
        this.messageUID = messageUID;
        this.cachedStaffObject = staffObject;

        this.newMessage = newMessage;

        levelUpChosen = false;
        animating = false;

        // Talent, skill and priority values are copied into local collections on the model thread,
        // so the render-thread closure reads these snapshots rather than the live staff
        // collections.
        ModelThread.Do(() =>
        {
            Dictionary<string, int> talentValues = new Dictionary<string, int>();
            foreach (string talentStringName in cachedStaffObject.staff.talents.Keys)
                talentValues[talentStringName] = cachedStaffObject.staff.talents[talentStringName];

            List<string> talentNamesSorted = new List<string>(talentValues.Keys);
            // Talents are ordered by their rank in StaffDesign.OrderOfTalents, so each talent the
            // staff has needs an entry there for the comparison to look up.
            talentNamesSorted.Sort((string a, string b) =>
            {
                return StaffDesign.OrderOfTalents[a].CompareTo(StaffDesign.OrderOfTalents[b]);
            });

            Dictionary<string, int> skillValues = new Dictionary<string, int>();
            foreach (string skillStringName in cachedStaffObject.staff.skills.Keys)
                skillValues[skillStringName] = cachedStaffObject.staff.skills[skillStringName];

            // The rows start from every skill in OrderOfSkills, not just the learned ones, so
            // unlearned skills get a row offering to learn them.
            List<string> skillNamesSorted = new List<string>(StaffDesign.OrderOfSkills.Keys);

            if (ModelThread.model.gameParameters.hiddenFromLevelUp != null)
            {
                // Iterating over a copy allows items to be removed from skillNamesSorted; removing
                // from the list being enumerated would throw.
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
            // Disabled skills are removed after sorting. List.Remove on a name that is not present
            // returns false and changes nothing.
            if (ModelThread.model.gameParameters.disabledSkills != null)
            {
                foreach (string disabledSkill in ModelThread.model.gameParameters.disabledSkills)
                {
                    skillNamesSorted.Remove(disabledSkill);
                }
            }

            Dictionary<string, int> skillPriorities = new Dictionary<string, int>();
            // Priorities are cast to int. The render pass looks up the priority of every learned
            // skill it shows, so each such skill needs an entry here.
            foreach (string staffSkill in cachedStaffObject.staff.priorities.Keys)
                skillPriorities[staffSkill] = (int)cachedStaffObject.staff.priorities[staffSkill];

            string name = cachedStaffObject.name;

            RenderThread.Do(() =>
            {
                gameObject.SetActive(true);
                model.Model(cachedStaffObject);
                nameText.Text(name);
                // The salary is truncated to int before formatting and is combined with the
                // localized per-day text.
                salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString((int)cachedStaffObject.staff.salary), SS.Get("perDay")));
                // Loops to the larger of the needed count and the pooled count. For example, 3
                // talents with 5 pooled bars fills bars 0 to 2 and hides bars 3 and 4, while 5
                // talents with 3 pooled bars creates bars 3 and 4.
                for (int i = 0; i < Mathf.Max(talentNamesSorted.Count, talentBars.Count); i++)
                {
                    if (talentNamesSorted.Count > i)
                    {
                        if (talentBars.Count <= i)
                        {
                            // These bars are created outside CreateUI, so the Global, GameUI and
                            // bar styles are pushed explicitly and then popped in reverse order.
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
                        // Every talent tooltip receives the staff name and the fitness speed as a
                        // percent, so talentValues must contain "fitness" even while another
                        // talent is being shown.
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
                            // j copies i because closures created in a C# for loop share the
                            // single loop variable; without the copy, every handler would see the
                            // final value of i.
                            int j = i;

                            // The handler is bound only when the bar is created, using that row's
                            // skill name and index. Reused bars keep this binding, so row i keeps
                            // calling with the skill it was first built for.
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
                            // A learned skill shows its bar and priority toggle. At SkillMax (10)
                            // the tooltip is null; otherwise the tooltip describes the next level,
                            // e.g. a value of 4 gets GetLevelUpTooltip(name, 4, talentValues).
                            skillBars[i].Tooltip(
                                skillValues[skillName] == SkillMax ? null : StaffDesign.GetLevelUpTooltip(skillName, skillValues[skillName], talentValues)).ShowBar(true).Value(skillValues[skillName]).Label(SS.Get(skillName)).SetupToggle(cachedStaffObject, skillPriorities[skillName], skillName);
                        }
                        else
                        {
                            // An unlearned skill hides the bar and is labeled as learnable, with
                            // its tooltip computed from level 0; no toggle is set up for it.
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
    /// Handles a click on skill bar n. Only the first valid click after SetStaffRenderThread
    /// counts, and it must target an unlearned skill or one below SkillMax. A click on a maxed
    /// skill is ignored and does not use up the choice.
    /// </summary>
    internal void LevelUpSkill(string skillName, int n)
    {
        // The message id is copied now, so the eventual removal targets the message this click
        // answered even if SetStaffRenderThread has since stored another one.
        int cachedMessageUID = messageUID;

        if (!levelUpChosen)
        {
            if (!cachedStaffObject.staff.skills.ContainsKey(skillName) ||
                cachedStaffObject.staff.skills[skillName] < SkillMax)
            {
                levelUpChosen = true;
                animating = true;

                // Captured at the click, so the raise and later callbacks use the chosen staff
                // rather than whatever cachedStaffObject holds by then.
                ObjectData tempCache = cachedStaffObject;
                ModelThread.Do(() =>
                {
                    tempCache.staff.LevelUpSkill(skillName);
                    // The new value, salary and priority are read on the model thread after
                    // LevelUpSkill, then handed to the render thread as plain ints.
                    int newSkillValue = (int)tempCache.staff.skills[skillName];
                    int salary = (int)tempCache.staff.salary;
                    int priority = (int)tempCache.staff.priorities[skillName];

                    RenderThread.Do(() =>
                    {
                        SingletonPrefab<Backbone>.instance.PlaySound("staff_level_up");

                        // The salary and the bar fade out together over 0.5 s. The bar's
                        // completion callback swaps in the new values and fades both back in.
                        salaryText.gameObject.FadeOut(0.5f);
                        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltipAlways();
                        skillBars[n].gameObject.FadeOut(0.5f, () =>
                        {
                            // If SetStaffRenderThread ran during the fade-out, animating is false.
                            // In that case the bar and salary are snapped back to full opacity
                            // without writing this staff's values, and the message is removed at
                            // once.
                            if (animating)
                            {
                                skillBars[n].ShowBar(true).Value(newSkillValue).Label(SS.Get(skillName)).SetupToggle(tempCache, priority, skillName);
                                salaryText.Text("{0}{1}".Insert(Utility.GetMoneyString(salary), SS.Get("perDay")));
                                salaryText.Color(0x7eb55effL.ColorFromHex());
                                salaryText.gameObject.FadeIn(0.5f);
                                skillBars[n].gameObject.FadeIn(0.5f, () =>
                                {
                                    if (animating)
                                    {
                                        // After the fade-in, a 0.5 s delay on the Backbone
                                        // coroutine runner keeps the new value visible before the
                                        // message is removed. If the panel was reassigned in the
                                        // meantime, removal happens immediately.
                                        SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.5f, () =>
                                        {
                                            RemoveMessageFromLog(cachedMessageUID);
                                        }));
                                    }
                                    else
                                    {
                                        RemoveMessageFromLog(cachedMessageUID);
                                    }
                                });
                            }
                            else
                            {
                                skillBars[n].canvasGroup.alpha = 1f;

                                salaryText.canvasGroup.alpha = 1;
                                RemoveMessageFromLog(cachedMessageUID);
                            }
                        });
                    });
                });
            }
        }
    }

    /// <summary>
    /// Deletes the message on the model thread. Then, on the render thread, it either closes the
    /// new-message popup or reloads the message window, based on newMessage at that moment rather
    /// than at the click, and hides any tooltip.
    /// </summary>
    private void RemoveMessageFromLog(int cachedMessageUID)
    {
        ModelThread.Do(() =>
        {
            ModelThread.model.playerData.logManager.DeleteMessage(cachedMessageUID);

            RenderThread.Do(() =>
            {
                if (newMessage)
                {
                    SingletonPrefab<Backbone>.instance.gameUI.newMessage.Close();
                }
                else
                {
                    SingletonPrefab<Backbone>.instance.gameUI.messageWindow.Reload();
                }

                SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltipAlways();
            });
        });

    }
}
