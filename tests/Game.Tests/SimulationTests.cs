using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The model running a sandbox day after day: the set-up is built through the model calls the
/// build tools make, the aquarium is opened with the clock button, and frames are stepped at a
/// raised game speed.
/// </summary>
public class SimulationTests
{
    static Model M => ModelThread.model;

    static ResourceData Money => M.playerData.resources;

    /// <summary>
    /// Steps frames until the condition holds or the seconds run out: the model thread runs in
    /// real time beside the frames. The research prompt that the earned points raise at a new day
    /// is answered as a player would, each button clicked once while its window is open: past the
    /// newly researched page, then a research not yet done (with none left, the page's button
    /// closes it). A prompt whose window closed before it was answered is reopened from the clock.
    /// </summary>
    static bool Until(Func<bool> condition, int seconds)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds) return false;
            GameUI ui = Backbone.instance.gameUI;
            var open = new[] { ui.ecologyWindow, ui.scienceWindow }.Where(w => w.gameObject.activeInHierarchy).ToList();
            foreach (ResearchWindow w in open)
            {
                var next = w.GetComponentsInChildren<TMP_Text>().FirstOrDefault(t => t.text == SS.Get("pickNextResearch") || t.text == SS.Get("nothingLeftToResearch"));
                var card = w.GetComponentsInChildren<ObjectInfoButton>().FirstOrDefault(b => b.spec != null && !M.playerData.unlockableManager.IsUnlocked(b.spec));
                GameObject target = next != null ? Harness.Button(w.gameObject, next.text) : card?.gameObject;
                if (target != null && Clickable(target) && clicked.Add(target)) Harness.Click(target);
            }
            if (open.Count == 0)
            {
                clicked.Clear();
                DateAndTimeControls clockButton = ui.gameBar.dateAndTimeControls;
                if (clockButton.GetComponentsInChildren<TMP_Text>().Any(t => t.text == SS.Get("chooseResearchForcedPause"))) clockButton.ButtonClicked();
            }
            Harness.Step(1);
        }
        return true;
    }

    static readonly HashSet<GameObject> clicked = new HashSet<GameObject>();

    /// <summary>
    /// Whether a pointer reaches the object: a fading canvas group blocks no raycasts.
    /// </summary>
    static bool Clickable(GameObject target)
    {
        for (Transform t = target.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<CanvasGroup>()?.blocksRaycasts == false) return false;
        }
        return true;
    }

    /// <summary>
    /// Until, with the condition read on the model thread between ticks.
    /// </summary>
    static bool Eventually(Func<bool> condition, int seconds = 20)
    {
        return Until(() => Read(condition), seconds);
    }

    static T Read<T>(Func<T> read)
    {
        T value = default;
        OnModel(() => value = read());
        return value;
    }

    /// <summary>
    /// Runs the action on the model thread, as the tools do, and steps frames until it has run.
    /// </summary>
    static void OnModel(Action a)
    {
        bool done = false;
        ModelThread.Do(() => { a(); done = true; });
        Assert.True(Until(() => done, 20), "the model thread did not run the action");
    }

    static ObjectData Place(string id, int m, int n, ObjectData host = null)
    {
        ObjectData o = null;
        ObjectSpec spec = Backbone.instance.store.allObjectSpecs[id];
        OnModel(() =>
        {
            if (host == null) Harness.Call(M, "CreatePlaceableAtCoord", new Coord(m, n), spec, 0, false);
            else Harness.Call(M, "CreatePlaceableOnHost", host, spec);
            o = M.GetObjectBySpecId(id);
        });
        Assert.True(o != null && Eventually(() => o.inGameWorld), id + " not placed");
        return o;
    }

    /// <summary>
    /// A sandbox with a tank (view cells left, access cells right) holding one fish; returns the fish.
    /// </summary>
    static ObjectData FishInTank()
    {
        Harness.StartSandbox();
        return Place("fish1", 0, 0, Place("tank_2_2", 2, 5));
    }

    static ObjectData Hire()
    {
        OnModel(() =>
        {
            M.staffManager.GenerateSpecificStaffs(new[] { "staffSim" });
            M.staffManager.HireStaff(M.staffManager.GetAvailableStaff().Last());
        });
        ObjectData staff = M.playerData.staffManager.staffObjects.Single();
        Assert.True(Eventually(() => staff.inGameWorld), "staff did not enter");
        return staff;
    }

    /// <summary>
    /// The clock button opens the aquarium and toggles the pause (the map is saved paused; a
    /// second click runs one the first click paused). Then the speed is raised past the player's 3.
    /// </summary>
    static void Open()
    {
        DateAndTimeControls clock = Backbone.instance.gameUI.gameBar.dateAndTimeControls;
        clock.ButtonClicked();
        Assert.True(Read(() => M.GetObjectByTag("entrance").entrance.open), "not opened");
        if (Read(() => M.isPaused)) clock.ButtonClicked();
        Assert.False(Read(() => M.isPaused), "still paused");
        Harness.Call(typeof(ModelThread), "SetSpeed", 20);
    }

    /// <summary>
    /// Moves the clock to the last tick of the day and steps until the day has rolled over (read
    /// between ticks, so the new day's handlers have all run).
    /// </summary>
    static void EndDay()
    {
        int day = M.dayTick.dayNumber;
        OnModel(() => M.dateAndTimeData.dayTick.timeTickNumber = DateAndTimeData.TicksInDay - 1);
        Assert.True(Eventually(() => M.dayTick.dayNumber > day, 60), "the day did not end, forced pauses: " + string.Join(", ", M.dateAndTimeData.forcedPauses.Select(f => f.statementCode)));
    }

    static bool Logged(string id) => Read(() => M.playerData.logManager.messages.Any(x => x.id == id));

    [Fact]
    public void AGuestArrivesPaysViewsTheTankAndLeaves()
    {
        ObjectData tank = FishInTank().hosting.hostObject;
        var viewers = new List<ObjectData>();
        tank.RegisterDo<ObjectData>(viewers, Events.AttractionViewedBy, viewers.Add);
        var sitters = new List<ObjectData>();
        Place("seat1", 5, 3).RegisterDo<ObjectData>(sitters, Events.AttractionViewedBy, sitters.Add);
        string errors = Harness.ErrorsDuring(() =>
        {
            Open();

            int price = M.gameParameters.GetEntrancePrice(Money.rankNumber);
            Assert.True(Eventually(() => Money.moneyHistoryByType.Last()[ResourceData.MoneyType.EntranceTickets] >= price), "no guest paid");
            ObjectData guest = null;
            OnModel(() => guest = M.GetObjectBySpecId("guest"));
            Assert.True(Eventually(() => viewers.Contains(guest), 40), "the guest did not view the tank");
            // The scenario actions a tutorial uses: tiredness counts from the first rank, and the guest
            // is tired, so it sits on the bench by the entrance.
            OnModel(() => M.playerData.scenario.Do(new[] { new ScenarioAction { enableMoodletAtRank = new EnableMoodletAtRank { moodlet = "energy", rank = 1 } }, new ScenarioAction { makeAGuest = "energy" } }));
            Assert.True(Eventually(() => sitters.Contains(guest), 40), "the guest did not sit");
            Assert.True(Eventually(() => !guest.isAlive, 40), "the guest did not leave");
        });
        Assert.DoesNotContain("Exception", errors);
    }

    [Fact]
    public void TheStaffMemberFeedsTheAnimalAndItGrows()
    {
        ObjectData fish = FishInTank();
        Place("filter1", 2, 7);
        Place("foodBox1", 8, 8);
        Place("toolBox1", 9, 8);
        ObjectData staff = Hire();
        Open();

        for (int day = 0; day < fish.animal.stage.growthTime; day++)
        {
            Assert.True(Eventually(() => fish.animal.fed, 40), "not fed on day " + day);
            EndDay();
        }
        Assert.True(fish.animal.stageNumber == 1, $"growth {fish.animal.growth}, {fish.animal.GetWorstProblem()}");
        Assert.True(Logged("growthEvent"));
        Assert.True(staff.staff.experience > 0);

        // Three more fish: the food runs out before all are fed, and after the box is refilled at
        // day end the staff member feeds the one left hungry.
        ObjectData tank = fish.hosting.hostObject;
        for (int i = 0; i < 3; i++) Place("fish1", 0, 0, tank);
        Assert.True(Eventually(() => M.tasking.GetTask(tank, fish.animal.GetFoodTask()) is { } t && t.IsItemNotAccessibleFromTask() && t.NobodyAssigned() && staff.staff.currentItem != "food1", 40), "the food did not run out");
        ObjectData hungry = Read(() => tank.hosting.GetObjectsHostedOnMe().First(f => f.animal != null && !f.animal.fed));
        EndDay();
        Assert.True(Eventually(() => hungry.animal.fed, 40), "not fed after the refill");
    }

    [Fact]
    public void ANeglectedAnimalDies()
    {
        ObjectData fish = FishInTank();
        Open();

        for (int day = 0; day < 200 && fish.isAlive; day++)
        {
            EndDay();
        }
        Assert.False(fish.isAlive);
        Assert.True(fish.animal.daysWithoutBeingFed > 0);
        Assert.True(Logged("deathEvent"));
    }

    [Fact]
    public void ABrokenFilterIsFixedByTheStaffMember()
    {
        Harness.StartSandbox();
        Place("tank_2_2", 2, 5);
        ObjectData filter = Place("filter1", 2, 7);
        ObjectData heater = Place("heater1", 3, 7);
        Place("toolBox1", 9, 8);
        ObjectData staff = Hire();
        Open();

        Assert.True(Eventually(() => M.tasking.GetTask(filter, Events.FixEquipment) != null, 40), "the filter did not break down");
        Assert.True(filter.chemistry.BrokenDown());
        Assert.True(Eventually(() => M.tasking.GetTask(filter, Events.FixEquipment) == null, 40), "the filter was not fixed");
        Assert.False(filter.chemistry.BrokenDown());
        Assert.Equal("15_toolbox", staff.staff.currentItem);
        // Equipment without a reliability in 1..99 never wears out.
        Assert.Equal(0, heater.chemistry.breakdownOnTick);
    }

    /// <summary>
    /// A candidate with the talking skill, hired, fetches the microphone from the tool cupboard and
    /// gives the podium's talk of the day: a guest within the podium's range thinks of it, one
    /// farther away does not.
    /// </summary>
    [Fact]
    public void AStaffMemberWithTheTalkingSkillGivesTheDaysTalkToTheGuestsInRange()
    {
        Harness.StartSandbox();
        ObjectData podium = Place("podium", 2, 2);
        Place("toolBox1", 9, 8);
        ObjectData speaker = null;
        OnModel(() =>
        {
            for (int i = 0; i < 100 && speaker == null; i++)
            {
                M.staffManager.GenerateSpecificStaffs(new string[] { null });
                speaker = M.staffManager.GetAvailableStaff().FirstOrDefault(s => s.staff.skills.ContainsKey("talking"));
            }
            M.staffManager.HireStaff(speaker);
        });
        Assert.True(speaker != null && Eventually(() => speaker.inGameWorld), "no speaker hired");
        Open();

        // Once the talk is under way it ends at the next tick, with one guest beside the podium
        // and one out of its range.
        ObjectData near = null, far = null;
        string item = null;
        Assert.True(Eventually(() =>
        {
            if (speaker.staff.taskFinishesOn == 0 || speaker.taskfinder.currentTask?.task.parent != podium) return false;
            item = speaker.staff.currentItem;
            near = M.CreateFree("guest", new Coord(3, 2), 0);
            far = M.CreateFree("guest", new Coord(10, 3), 0);
            speaker.staff.taskFinishesOn = M.tickNumber + 1;
            return true;
        }, 60), "the talk did not start");
        Assert.Equal("microphone1", item);
        Assert.True(Eventually(() => podium.podium.lastTalkDay == M.dayTick.dayNumber), "the talk was not given");
        string thought = SS.Get("attendedTalk", podium.podium.talkType.GetDisplayString(false));
        IEnumerable<string> Thoughts(ObjectData guest) => Read(() => ((IEnumerable<PrestigeData>)Harness.Call(M.playerData.prestigeList, "GetThoughtsAssociatedWithGuest", guest)).Select(t => t.thought).ToList());
        Assert.Contains(thought, Thoughts(near));
        Assert.DoesNotContain(thought, Thoughts(far));
        Assert.Null(Read(() => M.tasking.GetTask(podium, Events.GiveTalk)));
    }

    [Fact]
    public void TheDaySummaryChargesSalaries()
    {
        Harness.StartSandbox();
        ObjectData staff = Hire();
        Open();

        EndDay();
        var yesterday = Money.moneyHistoryByType[Money.moneyHistoryByType.Count - 2];
        Assert.True(staff.staff.salary > 0);
        Assert.Equal(-staff.staff.salary, yesterday[ResourceData.MoneyType.StaffSalaries]);
    }

    [Fact]
    public void AScenarioTriggerRunsItsAction()
    {
        Harness.StartSandbox();
        int money = Money.money;
        var trigger = new Trigger
        {
            conditions = new[] { new Condition { haveMoney = new Condition.HaveMoney { quantity = 1 } } },
            doOnTrigger = new[] { new ScenarioAction { money = 500 } },
        };
        OnModel(() => M.playerData.scenario.globalTriggers = new List<Trigger> { trigger });

        Assert.True(Eventually(() => trigger.inactive), "the trigger did not fire");
        Assert.Equal(money + 500, Money.money);
        Assert.Equal(500, Money.moneyHistoryByType.Last()[ResourceData.MoneyType.Gift]);
    }
}
