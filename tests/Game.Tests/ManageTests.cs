/*
 * Plays a sandbox game through its interface, the way a player does. Each test starts a fresh
 * sandbox with Harness, clicks game-bar buttons and window entries found by text, sound id or
 * component, and steps frames until the model or the UI shows the result. Setup and changes to the
 * live model run on the model thread through Harness.OnModel, and non-public game methods are
 * called through Harness.Call. The tests rely on the shipped specs and strings, so labels are
 * looked up through SS.Get instead of being written out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Managing a running sandbox aquarium through the game bar and its windows.
/// </summary>
public class ManageTests
{
    /// <summary>
    /// The running model; each StartSandbox replaces it.
    /// </summary>
    static Model M => ModelThread.model;

    /// <summary>
    /// Steps up to Harness.StepUntil's default of 3000 frames and returns false on timeout instead
    /// of throwing. Each use is therefore wrapped in Assert.True with a message.
    /// </summary>
    static bool Wait(Func<bool> condition) => Harness.StepUntil(condition);

    /// <summary>
    /// The game-bar image button with the given sound (image buttons carry no text).
    /// </summary>
    static GameObject BarButton(GameUI ui, string soundId)
    {
        // Searches inactive children too and keeps only objects that handle clicks. First throws
        // if no button has the given sound.
        return ui.gameBar.GetComponentsInChildren<UIObject>(true).First(b => b.soundId == soundId && b is IPointerClickHandler).gameObject;
    }

    static bool Shows(GameObject root, string text)
    {
        // A substring match over active texts only, so hidden windows and closed lists do not
        // count.
        return root.GetComponentsInChildren<TMP_Text>().Any(t => t.text.Contains(text));
    }

    /// <summary>
    /// Waits for a level-up message, opens it from the message log and returns its first skill
    /// button.
    /// </summary>
    static SkillBarButton LevelUpSkillButton(GameUI ui)
    {
        // Needs a staff member with enough experience to raise the message. The first log row is
        // opened, and its skill buttons appear once the level-up panel has been built.
        Assert.True(Wait(() => M.playerData.logManager.messages.Any(m => m.id == "levelUpStaff")), "no level-up");
        Harness.Click(BarButton(ui, "messages"));
        Assert.True(Wait(() => ui.messageWindow.GetComponentInChildren<LogRow>() != null), "the level-up is not listed");
        Harness.Click(ui.messageWindow.GetComponentInChildren<LogRow>().gameObject);
        SkillBarButton skill = null;
        Assert.True(Wait(() => (skill = ui.messageWindow.GetComponentInChildren<SkillBarButton>()) != null), "no skill buttons");
        return skill;
    }

    static GameObject ResearchCard(ResearchWindow window, string specId)
    {
        // Returns null while the window has no such card, so Wait can poll it.
        return window.GetComponentsInChildren<ObjectInfoButton>().FirstOrDefault(b => b.spec != null && b.spec.id == specId)?.gameObject;
    }

    /// <summary>
    /// Hiring takes no money (the code checks none): the hire goes through with an empty purse, and
    /// the salary is charged at the day's end.
    /// </summary>
    [Fact]
    public void HiringAddsStaffWithoutMoneyAndChargesTheSalaryAtDayEnd()
    {
        GameUI ui = Harness.StartSandbox().gameUI;
        // The first clock click opens the aquarium and starts time, after which candidates to hire
        // appear.
        Harness.Click(ui.gameBar.dateAndTimeControls.gameObject);
        Assert.True(Wait(() => Harness.OnModel(() => M.staffManager.GetAvailableStaff().Count) > 0), "no candidates");
        // Money is set to zero on the model thread, so the hire has nothing to spend.
        Harness.OnModel(() => M.playerData.resources.money = 0);

        Harness.Click(BarButton(ui, "staff_button"));
        GameObject window = ui.windowManager.staffWindow.gameObject;
        // The first candidate is the one the tab lists first, so the first hire label found
        // belongs to it.
        ObjectData candidate = Harness.OnModel(() => M.staffManager.GetAvailableStaff()[0]);
        Assert.True(Wait(() => Shows(window, candidate.name)), "the hire tab does not show the first candidate");
        Harness.Click(Harness.Button(window.GetComponentInChildren<HireStaffTab>().gameObject, SS.Get("hire")));
        Assert.True(Wait(() => candidate.inGameWorld), "the hired staff did not walk in");
        Assert.Contains(candidate, M.playerData.staffManager.staffObjects);

        int salary = candidate.staff.salary;
        Assert.True(salary > 0);
        // Setting the tick two before the day's end makes the day roll over almost at once.
        Harness.OnModel(() => M.dateAndTimeData.dayTick.timeTickNumber = DateAndTimeData.TicksInDay - 2);
        Assert.True(Wait(() => M.dateAndTimeData.dayTick.dayNumber == 1 && ui.dayAnnouncer.gameObject.activeSelf), "no new day");
        var history = M.playerData.resources.moneyHistoryByType;
        // The last history entry belongs to the new day, so the day that just ended is second to
        // last, and its salaries come to -salary.
        Assert.Equal(-salary, history[history.Count - 2][ResourceData.MoneyType.StaffSalaries]);

        // The money button opens the cashflow table, whose salaries row lists the day's salary.
        Harness.Click(ui.gameBar.GetComponentsInChildren<FlatTextButton>(true).First().gameObject);
        // The expected amount is built with Utility.GetMoneyString, so the match follows that
        // helper's formatting.
        Assert.True(Wait(() => ui.windowManager.cashflowWindow.GetComponentsInChildren<TMP_Text>()
            .Any(t => t.text.StartsWith(SS.Get("cashflowHeading5")) && t.text.Contains(Utility.GetMoneyString(-salary, 0.8f)))), "no salary in the cashflow");
    }

    /// <summary>
    /// The first point earned asks for a research (a forced pause opens the window); the chosen spec
    /// unlocks once its cost in points is earned.
    /// </summary>
    [Fact]
    public void ChoosingResearchAndEarningItsPointsUnlocksTheSpec()
    {
        GameUI ui = Harness.StartSandbox().gameUI;
        ObjectSpec kelp = Backbone.instance.store.allObjectSpecs["kelp"];
        Harness.OnModel(() =>
        {
            // rock_arch is excluded before the first point arrives, so the window lists it as
            // unavailable.
            M.playerData.unlockableManager.excludedSpecs.Add("rock_arch");
            M.playerData.resources.AddPointAt(PointType.Ecology, Vector3.zero, 1);
        });
        // Checked with no frames stepped, because adding the point on the model thread sets the
        // pause itself.
        Assert.True(M.dateAndTimeData.IsForcedPaused());
        Assert.True(Wait(() => ResearchCard(ui.ecologyWindow, "kelp") != null), "no research window");
        // Ticking "show unlocked and unavailable" also lists the spec this game excludes.
        Harness.Click(ui.ecologyWindow.GetComponentInChildren<CheckBox>().gameObject);
        Assert.True(Wait(() => Shows(ui.ecologyWindow.gameObject, SS.Get("researchUnavailable"))), "the unavailable spec is not listed");

        // Choosing a card sets the research, lifts the forced pause and closes the window.
        Harness.Click(ResearchCard(ui.ecologyWindow, "kelp"));
        Assert.True(Wait(() => !M.dateAndTimeData.IsForcedPaused() && !ui.ecologyWindow.gameObject.activeSelf), "the choice did not end the pause");
        Assert.Equal(kelp, M.playerData.unlockableManager.GetCurrentResearch(PointType.Ecology));
        Assert.False(M.playerData.unlockableManager.IsUnlocked(kelp));

        // Far more points than the cost, so the unlock happens inside this call. The window's note
        // uses kelp's first tag.
        Harness.OnModel(() => M.playerData.resources.AddPointAt(PointType.Ecology, Vector3.zero, 100000));
        Assert.True(M.playerData.unlockableManager.IsUnlocked(kelp));
        Assert.True(Wait(() => Shows(ui.ecologyWindow.gameObject, SS.Get("newlyResearched", SS.Get(kelp.tags[0])))), "not shown as researched");
    }

    [Fact]
    public void SwitchingResearchAsksFirstAndHalvesThePoints()
    {
        GameUI ui = Harness.StartSandbox().gameUI;
        ObjectSpec kelp = Backbone.instance.store.allObjectSpecs["kelp"];
        Harness.OnModel(() =>
        {
            // SetCurrentResearch is non-public. The points are set directly so the halving starts
            // from a known value.
            Harness.Call(M.playerData.unlockableManager, "SetCurrentResearch", kelp);
            M.playerData.resources.points[PointType.Ecology] = 40;
        });

        // The research bar shows once a research is set.
        Assert.True(Wait(() => ui.gameBar.ecologyBar.gameObject.activeInHierarchy), "no research bar");
        Harness.Click(ui.gameBar.ecologyBar.gameObject);
        Assert.True(Wait(() => ResearchCard(ui.ecologyWindow, "rock_arch") != null), "no research window");
        Harness.Click(ResearchCard(ui.ecologyWindow, "rock_arch"));
        ConfirmationDialog dialog = null;
        // The dialog is found by its title text among all the ConfirmationDialogs in the scene.
        Assert.True(Wait(() => (dialog = UnityEngine.Object.FindObjectsOfType<ConfirmationDialog>()
            .FirstOrDefault(d => Shows(d.gameObject, SS.Get("switchResearchTitle")))) != null), "not asked");
        // Until the player confirms, the research stays unchanged.
        Assert.Equal(kelp, M.playerData.unlockableManager.GetCurrentResearch(PointType.Ecology));

        Harness.Click(Harness.Button(dialog.gameObject, SS.Get("confirm")));
        Assert.True(Wait(() => M.playerData.unlockableManager.GetCurrentResearch(PointType.Ecology).id == "rock_arch"), "not switched");
        // Switching halves the 40 points held, leaving 20.
        Assert.Equal(20, M.playerData.resources.points[PointType.Ecology]);
    }

    [Fact]
    public void ReachingTheRanksPrestigeAndClickingRankUpRaisesTheRank()
    {
        GameUI ui = Harness.StartSandbox().gameUI;
        // Setting base prestige to the next rank's threshold raises a single forced pause with the
        // rank-up statement, checked straight away.
        Harness.OnModel(() => M.playerData.scenario.Do(new ScenarioAction { basePrestige = M.playerData.resources.GetCurrentRank().nextRankAt }, null));
        Assert.Equal("rankUpPrestige", M.dateAndTimeData.forcedPauses.Single().statementCode);
        GameObject window = ui.prestigeWindow.gameObject;
        Assert.True(Wait(() => window.activeSelf && Shows(window, SS.Get("rankUpButton"))), "no rank-up window");

        Harness.Click(Harness.Button(window, SS.Get("rankUpButton")));
        Assert.True(Wait(() => M.playerData.resources.rankNumber == 1), "no rank up");
        // What the new rank makes available is listed; a hover over it plays its style's sound.
        Assert.True(Wait(() => Shows(window, SS.Get("sea_fan"))), "the new rank's specs are not listed");
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        // The hover event is sent by hand while standard error is captured, so a missing sound
        // name would show up as text in the errors.
        Assert.DoesNotContain("could not find sound", Harness.ErrorsDuring(() => ExecuteEvents.Execute(window.GetComponentInChildren<ModelTextWrapper>().gameObject, pointer, ExecuteEvents.pointerEnterHandler)));
        Harness.Click(Harness.Button(window, SS.Get("letsgo")));
        // letsgo closes the window and lifts the rank-up pause.
        Assert.True(Wait(() => !M.dateAndTimeData.IsForcedPaused()), "the rank-up pause stays");
    }

    [Fact]
    public void AMerchantReplyChargesMoneyAndGivesTheAnimal()
    {
        GameUI ui = Harness.StartSandbox().gameUI;
        int money = M.playerData.resources.money;
        // The merchant action adds one message, whose first reply button requires the price.
        Harness.OnModel(() => M.playerData.scenario.Do(new ScenarioAction { merchant = new MerchantData { id = "clownfish", quantity = 2 } }, null));
        MessageData message = M.playerData.logManager.messages.Single();
        // The price is read from that button's money condition and must be affordable with the
        // sandbox's money.
        int cost = message.buttons[0].req.conditions[0].haveMoney.quantity;
        Assert.True(cost > 0 && cost <= money);

        Harness.Click(BarButton(ui, "messages"));
        GameObject window = ui.messageWindow.gameObject;
        Assert.True(Wait(() => window.GetComponentsInChildren<LogRow>().Length == 1), "the message is not listed");
        Harness.Click(window.GetComponentInChildren<LogRow>().gameObject);
        // The reply label is built from the same string and the message's inserts.
        string reply = SS.Get("merchant.reply.0", message.inserts.SSAll().ToArray());
        Assert.True(Wait(() => Shows(window, reply)), "no reply button");
        Harness.Click(Harness.Button(window, reply));

        // Once paid, the animals show as enclosed objects to pick up.
        Assert.True(Wait(() => window.GetComponentsInChildren<ObjectButton>().Length == 2), "the animals are not enclosed");
        // Exactly the price is charged, and both enclosed UIDs resolve to clownfish, one for each
        // unit of the quantity.
        Assert.Equal(money - cost, M.playerData.resources.money);
        Assert.Equal(new[] { "clownfish", "clownfish" }, message.enclosed.Select(uid => M.GetObjectByUID(uid).specId));
    }

    /// <summary>
    /// A section started the way a side objective's reply starts it: its tab shows the objective and
    /// reward, and the section completes (running its completion) once the condition holds.
    /// </summary>
    [Fact]
    public void AnObjectiveCompletesWhenItsConditionHolds()
    {
        GameUI ui = Harness.StartSandbox().gameUI;
        // A section built in code: its objective asks for 900000 money, and both its reward and
        // its completion action name 500.
        ScenarioSection section = new ScenarioSection
        {
            sectionId = "s1",
            reward = new Reward { money = 500 },
            objectives = new List<Objective> { new Objective { id = "o1", conditions = new[] { new Condition { haveMoney = new Condition.HaveMoney { quantity = 900000 } } } } },
            doOnComplete = new[] { new ScenarioAction { money = 500 } },
        };
        Harness.OnModel(() =>
        {
            // The section is registered in both the list and the id lookup, and initialised,
            // before the side-objective action starts it by id.
            M.playerData.scenario.sections.Add(section);
            M.playerData.scenario.sectionById["s1"] = section;
            section.Init(M, M.playerData.scenario);
            M.playerData.scenario.Do(new ScenarioAction { sideObjectiveStart = "s1" }, null);
        });
        GameObject window = ui.windowManager.objectivesWindow.gameObject;
        Assert.True(Wait(() => window.activeSelf && Shows(window, "o1") && Shows(window, SS.Get("money", 500))), "no objectives window");
        // Thirty more frames with the condition unmet leave the section current.
        Harness.Step(30);
        Assert.Contains("s1", M.playerData.scenario.currentSections);

        // Reaching the money completes the section. The final 900500 shows that 500 was added
        // once, and the objectives window closes.
        Harness.OnModel(() => M.playerData.resources.money = 900000);
        Assert.True(Wait(() => !M.playerData.scenario.currentSections.Contains("s1")), "section not completed");
        Assert.Equal(900500, M.playerData.resources.money);
        Assert.False(window.activeSelf);
    }

    /// <summary>
    /// The sounds and icons the interface asks for by name ship: a tank's window with its stickers,
    /// and a staff member's level-up, whose skill button plays the click sound of its style.
    /// </summary>
    [Fact]
    public void TheInterfaceFindsTheSoundsAndIconsItAsksForByName()
    {
        GameUI ui = Harness.StartSandbox().gameUI;
        string errors = Harness.ErrorsDuring(() =>
        {
            // A tank at (3, 3) with a fish placed inside it, so the tank window has stickers to
            // show.
            ObjectData tank = Harness.OnModel(() => M.CreateObjectInternal("tank_2_2", new Coord(3, 3), 0, true));
            Harness.OnModel(() => M.CreateObjectInternal("fish1", null, 0, true, true, null, tank));
            ui.windowManager.OpenWindow(tank);
            Assert.True(Wait(() => ui.windowManager.GetObjectWindowAssociatedWithObject(tank)?.GetComponentInChildren<StickerGrid>() != null), "no tank window");

            Harness.Click(ui.gameBar.dateAndTimeControls.gameObject);
            Harness.OnModel(() =>
            {
                M.staffManager.GenerateSpecificStaffs(new[] { "staffSim" });
                M.staffManager.HireStaff(M.staffManager.GetAvailableStaff()[0]);
                // Experience 1 is enough for a level-up message to be logged.
                M.playerData.staffManager.staffObjects.First().staff.experience = 1;
            });
            Harness.Click(LevelUpSkillButton(ui).gameObject);
            // The frames after the click let the skill button's sound play while standard error is
            // still being captured.
            Harness.Step(10);
        });
        Assert.DoesNotContain("could not find sound", errors);
        Assert.DoesNotContain("Sprite not in the sprite list", errors);
    }

    /// <summary>
    /// The panel is given another staff member after the skill click but before the model thread
    /// applies it: the raise still goes to the staff member whose message was answered.
    /// </summary>
    [Fact]
    public void ASkillRaiseGoesToTheStaffWhoseLevelUpWasAnswered()
    {
        GameUI ui = Harness.StartSandbox().gameUI;
        Harness.Click(ui.gameBar.dateAndTimeControls.gameObject);
        // Two staff are hired, and only the first is given experience, so only the first levels
        // up.
        ObjectData[] staff = Harness.OnModel(() =>
        {
            M.staffManager.GenerateSpecificStaffs(new[] { "staffSim", "staffSim" });
            M.staffManager.HireStaff(M.staffManager.GetAvailableStaff()[0]);
            M.staffManager.HireStaff(M.staffManager.GetAvailableStaff()[0]);
            M.playerData.staffManager.staffObjects.First().staff.experience = 1;
            return M.playerData.staffManager.staffObjects.ToArray();
        });
        // Each staff member's total across all skills, read on the model thread.
        int[] Skills() => Harness.OnModel(() => staff.Select(s => s.staff.skills.Values.Sum()).ToArray());
        int[] skills = Skills();
        SkillBarButton skill = LevelUpSkillButton(ui);

        var gate = new System.Threading.ManualResetEventSlim();
        // The gate blocks the model thread, so the work the click hands to it waits until the
        // panel has been switched to the second staff member.
        ModelThread.Do(() => gate.Wait());
        Harness.Click(skill.gameObject);
        ui.messageWindow.GetComponentInChildren<LevelUp>().SetStaffRenderThread(staff[1], 0, false);
        // The gate is released only after the switch, yet the raise must still go to the first
        // staff member.
        gate.Set();

        Assert.True(Wait(() => Skills().Sum() > skills.Sum()), "no raise");
        // Only the first total grows, and by exactly 1.
        Assert.Equal(new[] { skills[0] + 1, skills[1] }, Skills());
    }

    [Fact]
    public void TheClockOpensTheAquariumThenPauses()
    {
        GameUI ui = Harness.StartSandbox().gameUI;
        ObjectData entrance = M.GetObjectByTag("entrance");
        GameObject clock = ui.gameBar.dateAndTimeControls.gameObject;
        // The entrance is looked up by its tag. Before the first click, the clock reads
        // clickToOpen.
        Assert.True(Shows(clock, SS.Get("clickToOpen")));

        Harness.Click(clock);
        // The first click opens the entrance and unpauses the game. Whether a guest has arrived is
        // checked on the model thread.
        Assert.True(Wait(() => entrance.entrance.open && !M.isPaused), "not opened");
        Assert.True(Wait(() => Harness.OnModel(() => M.GetObjectBySpecId("guest") != null)), "no guest came");

        // The second click pauses the game, and 100 frames then pass with the tick number
        // unchanged.
        Harness.Click(clock);
        Assert.True(Wait(() => M.isPaused), "not paused");
        int tick = M.tickNumber;
        Harness.Step(100);
        Assert.Equal(tick, M.tickNumber);

        // Fast forward unpauses and runs at speed 3.
        Harness.Click(ui.gameBar.fastForwardButton.gameObject);
        // GetGameSpeed is a non-public static, so Harness.Call is given the type itself and
        // invokes it with no instance.
        Assert.True(Wait(() => (int)Harness.Call(typeof(ModelThread), "GetGameSpeed") == 3 && !M.isPaused), "no fast forward");
    }
}
