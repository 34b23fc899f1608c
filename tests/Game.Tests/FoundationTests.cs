/*
 * Checks the rules the game is built on, one per test. The pathfinding cases build small sector
 * graphs or walkable grids by hand and need no running game. The tween, coroutine and UI cases
 * start the game to its main menu through Harness and move it forward by stepping engine frames.
 * The spec and point cases load data into the store or change a running sandbox. Changes to a live
 * model go through Harness.OnModel so they happen on the model thread, and non-public members are
 * reached through Harness.Call or reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules the game's jobs rest on: the pathfinder, tweens and coroutines over frames, Coord,
/// the spec model and the UI kit.
/// </summary>
public class FoundationTests
{
    /// <summary>
    /// The model that the model thread is running. Harness.Start sets it to null, so it can only be
    /// used after a sandbox has started.
    /// </summary>
    static Model M => ModelThread.model;

    /// <summary>
    /// Runs the action on the model thread, where the game changes its model, and steps until done.
    /// </summary>
    // The CyneNex pathfinder over the game's sectors.

    static Sector Rect(int left, int top, int right, int bottom)
    {
        // Bounds are inclusive: Rect(1, 1, 1, 1) is one cell and Rect(0, 2, 2, 3) spans three
        // columns and two rows. Finish is called only after right and bottom are assigned, because
        // the constructor takes just left and top.
        Sector s = new Sector(left, top) { right = right, bottom = bottom };
        s.Finish();
        return s;
    }

    static void Link(Sector a, Sector.Direction d, Sector b, Sector.ConnectionType type = Sector.ConnectionType.Open)
    {
        a.AddAdjacent(d, b, type);
        // Each link is added in both directions. The reverse direction swaps the two low bits of
        // the direction value with the two bits above them, then masks to four bits: 1 becomes 4,
        // and 4 becomes 1 because the mask cuts 16 | 1 down to 1.
        b.AddAdjacent((Sector.Direction)(((int)d << 2 | (int)d >> 2) & 15), a, type);
    }

    /// <summary>
    /// From s to d: through the staff-only m (cost 2), over t (3 with the turn) or under the
    /// taller b (4).
    /// </summary>
    [Fact]
    public void PathfinderTakesTheCheapestRouteAroundABlockedSector()
    {
        // s, m and d lie in a row at y 1. t is the row above, spanning columns 0 to 2, and b
        // covers the two rows below, so both detours touch s and d.
        Sector s = Rect(0, 1, 0, 1), m = Rect(1, 1, 1, 1), d = Rect(2, 1, 2, 1), t = Rect(0, 0, 2, 0), b = Rect(0, 2, 2, 3);
        Link(s, Sector.Direction.PosHorizontal, m, Sector.ConnectionType.StaffOnly);
        Link(m, Sector.Direction.PosHorizontal, d, Sector.ConnectionType.StaffOnly);
        Link(s, Sector.Direction.NegVertical, t);
        Link(t, Sector.Direction.PosVertical, d);
        Link(s, Sector.Direction.PosVertical, b);
        Link(b, Sector.Direction.NegVertical, d);
        // A PathFinding with no model and zero bounds, used only for its sector pathfinder.
        // FindPath returns the sectors in order from start to goal.
        var finder = new PathFinding(null, 0, 0).pathfinder;

        // With no parameters, the staff-only links through m are allowed and make the cheapest
        // route. With AvoidStaffAreas they are skipped, and the pathfinder chooses t over b.
        Assert.Equal(new[] { s, m, d }, finder.FindPath(s, d, PathFinding.Parameters.None));
        Assert.Equal(new[] { s, t, d }, finder.FindPath(s, d, PathFinding.Parameters.AvoidStaffAreas));
    }

    // A behaviour on the tween stand-in.

    [Fact]
    public void FadeOutHidesTheObjectAndCallsBackAfterItsDuration()
    {
        Harness.StartToMainMenu();
        GameObject go = new GameObject();
        bool done = false;
        UITransitions.FadeOut(go, 0.5f, () => done = true);
        // At twenty frames the fade is halfway: the object is still active, alpha is strictly
        // between 0 and 1, and the callback has not run.
        Harness.Step(20);
        Assert.False(done);
        Assert.True(go.activeSelf);
        Assert.InRange(go.GetComponent<CanvasGroup>().alpha, 0.01f, 0.99f);
        // By forty frames the half second has passed. The callback has run, the object is
        // deactivated, and alpha is set back to 1 instead of being left at the faded value.
        Harness.Step(20);
        Assert.True(done);
        Assert.False(go.activeSelf);
        Assert.Equal(1f, go.GetComponent<CanvasGroup>().alpha);
    }

    // Coord, the string and coroutine helpers.

    [Fact]
    public void CoordsAreEqualByCellAndCoordAnglesAlsoByAngle()
    {
        var cells = new HashSet<Coord> { new Coord(1, 2) };
        Assert.Contains(new Coord(1, 2), cells);
        // A CoordAngle is a Coord. In a set of plain Coords it matches the Coord of its cell, and
        // the angle is ignored.
        Assert.Contains(new CoordAngle(new Coord(1, 2), 90), cells);
        Assert.DoesNotContain(new Coord(2, 1), cells);
        var edges = new HashSet<Coord> { new CoordAngle(new Coord(1, 2), 90) };
        // In a set holding a CoordAngle, the same cell with a different angle does not match, so
        // the edges of one cell stay distinct.
        Assert.DoesNotContain(new CoordAngle(new Coord(1, 2), 0), edges);
        // Addition works per component: (0, 1) + (1, 1) gives (1, 2).
        Assert.True(new Coord(1, 2) == new Coord(0, 1) + new Coord(1, 1));
    }

    [Fact]
    public void RotationTurnsOffsetsTheWayTheAnglesPointToNeighbours()
    {
        Coord c = new Coord(2, 1);
        // Rotate maps (x, y) to (y, -x) for 90, to (-x, -y) for 180 and to (-y, x) for 270. An
        // angle of -90 gives the same result as 270.
        Assert.Equal(new Coord(1, -2), c.Rotate(90));
        Assert.Equal(new Coord(-2, -1), c.Rotate(180));
        Assert.Equal(new Coord(-1, 2), c.Rotate(270));
        Assert.Equal(c.Rotate(270), c.Rotate(-90));
        foreach (int angle in new[] { 0, 90, 180, 270 })
        {
            // The neighbour at each angle is (1, 0) rotated by that angle: 0 gives (1, 0), 90
            // gives (0, -1), 180 gives (-1, 0) and 270 gives (0, 1).
            Assert.Equal(new Coord(0, 0).AdjacentByAngle(angle).coord, new Coord(1, 0).Rotate(angle));
        }
    }

    /// <summary>
    /// A corridor (0,0)..(4,0) with (1,1) beside it, a wall on the east edge of (2,0).
    /// </summary>
    [Fact]
    public void RangeFloodStopsAtWallsUnwalkableCellsAndTheRange()
    {
        Model model = Model.New();
        // The fresh model gets its own grid with bounds -20 to 20, and only the cells listed below
        // are made walkable.
        model.pathfinding = new PathFinding(model, -20, 20);
        foreach (Coord c in Coord.Between(new Coord(0, 0), new Coord(4, 0)).Append(new Coord(1, 1)))
        {
            model.pathfinding.SetWalkwable(c, true);
        }
        model.pathfinding.SetEdgeWalkwable(new CoordAngle(new Coord(2, 0), 90), false, false);

        // With range 3, (3,0) would be three steps along the corridor. It is missing because the
        // wall on (2,0) cuts that step, and (4,0) lies beyond it. (1,1) is included, reached
        // through (1,0).
        var flood = Coord.GetCoordsWithinRangeFlood(model, new HashSet<Coord> { new Coord(0, 0) }, 3);
        Assert.Equal(new HashSet<Coord> { new Coord(0, 0), new Coord(1, 0), new Coord(2, 0), new Coord(1, 1) }, flood.ToHashSet());
        // Range 1 counts the start and the cells one step away. (1,1) is left out, so it is not
        // one step from (0,0).
        var near = Coord.GetCoordsWithinRangeFlood(model, new HashSet<Coord> { new Coord(0, 0) }, 1);
        Assert.Equal(new HashSet<Coord> { new Coord(0, 0), new Coord(1, 0) }, near.ToHashSet());
    }

    /// <summary>
    /// Walls on the east and north edges of (1,1) in a 4x4 room.
    /// </summary>
    [Fact]
    public void AStraightWalkIsStoppedByAWallEitherWayAndOnlyByIt()
    {
        PathFinding pathfinding = new PathFinding(Model.New(), -20, 20);
        // All sixteen cells of the room are walkable, so only the two walls can block a step.
        foreach (Coord c in Coord.Between(new Coord(0, 0), new Coord(3, 3)))
        {
            pathfinding.SetWalkwable(c, true);
        }
        pathfinding.SetEdgeWalkwable(new CoordAngle(new Coord(1, 1), 90), false, false);
        pathfinding.SetEdgeWalkwable(new CoordAngle(new Coord(1, 1), 0), false, false);

        // Each wall blocks the step across it from either side.
        Assert.False(pathfinding.IsWalkableBetweenCoords(new Coord(1, 1), new Coord(2, 1)));
        Assert.False(pathfinding.IsWalkableBetweenCoords(new Coord(2, 1), new Coord(1, 1)));
        Assert.False(pathfinding.IsWalkableBetweenCoords(new Coord(1, 1), new Coord(1, 2)));
        Assert.False(pathfinding.IsWalkableBetweenCoords(new Coord(1, 2), new Coord(1, 1)));
        // The other edges of (1,1) stay open, and so do the far sides of (2,1) and (1,2).
        Assert.True(pathfinding.IsWalkableBetweenCoords(new Coord(0, 1), new Coord(1, 1)));
        Assert.True(pathfinding.IsWalkableBetweenCoords(new Coord(3, 1), new Coord(2, 1)));
        Assert.True(pathfinding.IsWalkableBetweenCoords(new Coord(1, 0), new Coord(1, 1)));
        Assert.True(pathfinding.IsWalkableBetweenCoords(new Coord(1, 3), new Coord(1, 2)));
    }

    [Fact]
    public void InsertFormatsItsArguments()
    {
        // Arguments fill the placeholders by position: {0} takes 3, {1} takes 5 and {2} takes
        // fish.
        Assert.Equal("3/5 of fish", "{0}/{1} of {2}".Insert(3, 5, "fish"));
    }

    [Fact]
    public void DoWithDelayRunsItsActionOnceTheDelayHasPassed()
    {
        Backbone backbone = Harness.StartToMainMenu();
        bool done = false;
        // The coroutine runs on the backbone, so it only advances as frames are stepped.
        backbone.StartCoroutine(Utility.DoWithDelay(0.5f, () => done = true));
        Harness.Step(25);
        Assert.False(done);
        // The 0.5 s delay has not passed after 25 frames but has passed after 35 frames in total.
        Harness.Step(10);
        Assert.True(done);
    }

    // Specs from a data file, conditions, point sets.

    [Fact]
    public void SpecsReadByTheStoreCreateObjectsWithTheirComponents()
    {
        Backbone backbone = Harness.StartToMainMenu();
        // Specs are read from the fresh home folder, so the data file is written under specs/Data
        // there before the store reads it.
        string dir = Path.Combine(Harness.home, "specs") + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(dir + "Data");
        File.WriteAllText(dir + "Data/test.data", @"{""objects"": [
            {""id"": ""ttank_2_2"", ""tags"": [""tank""], ""tank"": {""volumePerTile"": 10}, ""map"": {""map"": ""ox\nxx""}, ""immobile"": {}, ""hosting"": {""hostedOn"": [""floor""], ""hostTags"": [""tank""]}},
            {""id"": ""t_fish"", ""tags"": [""animal""], ""animal"": {""stages"": [{""size"": 5}], ""stats"": {""ecology"": {""value"": 2}}}, ""contained"": {}, ""hosting"": {""hostedOn"": [""tank""]}},
            {""id"": ""t_food"", ""tags"": [""food""], ""item"": {""itemValue"": 1}}]}");
        Store store = backbone.store;
        // The error handler rethrows, so any read error fails the test.
        store.StoreDataFiles(store.ReadDataFromPath(dir, e => throw e));
        var objects = new Dictionary<string, ObjectData>();
        foreach (string id in new[] { "ttank_2_2", "t_fish", "t_food" })
        {
            // Each spec is post-processed before it creates data. The object UIDs are 1, 2 and 3,
            // following the order of the ids.
            store.PostProcessSingle(store.allObjectSpecs[id]);
            objects[id] = new ObjectData(id, objects.Count + 1);
            store.allObjectSpecs[id].CreateData(objects[id]);
        }
        ObjectData tank = objects["ttank_2_2"], fish = objects["t_fish"], food = objects["t_food"];
        // The map has two rows of two characters. At 10 per tile, its four cells give 40, so every
        // map cell counts toward the volume.
        Assert.Equal(40, tank.GetSpec().tank.volume);
        // Only the components named in a spec's entry get data; the others stay null.
        Assert.True(tank.tank != null && tank.map != null && tank.immobile != null && tank.hosting != null && tank.animal == null);
        Assert.True(fish.animal != null && fish.contained != null && fish.tank == null);
        Assert.True(food.item != null && food.hosting == null && food.map == null);
        // The fish lists tank in hostedOn, and the tank carries tank as both a tag and a host tag.
        // The tank itself is hosted only on floor, so it cannot go on a tank.
        Assert.True(fish.GetSpec().hosting.CanBeHostedOn(tank, null));
        Assert.False(tank.GetSpec().hosting.CanBeHostedOn(tank, null));
    }

    /// <summary>
    /// plant1 (a decoration) and clownfish (an animal) each give prestige 1 in data.
    /// </summary>
    [Fact]
    public void APrestigeGivenInDataIsTheSpecsPrestige()
    {
        Backbone backbone = Harness.StartToMainMenu();
        foreach (string id in new[] { "plant1", "clownfish" })
        {
            ObjectSpec spec = backbone.store.allObjectSpecs[id];
            // Uses the shipped specs loaded at start. The stickers are built from the spec alone,
            // with no object data. Assert.Single also fails if more than one prestige sticker
            // appears.
            var stickers = spec.Get<AnimalStats>(EventsSpec.GetAnimalStats).GetStickers(null, spec);
            Assert.Equal("1", Assert.Single(stickers, s => s.image == "prestige").label);
        }
    }

    /// <summary>
    /// Ecology counts the points held; prestige the rating, which bubbles leave alone and hiring
    /// staff (base prestige) raises.
    /// </summary>
    [Fact]
    public void PointConditionsTurnTrueWhenTheModelReachesThem()
    {
        Harness.StartSandbox();
        ResourceData resources = M.playerData.resources;
        // Targets are set relative to the sandbox's starting values, so the test does not depend
        // on those values. Changes run on the model thread; IsComplete is read from the test
        // thread.
        var ecology = new Condition { havePoints = new Condition.HavePoints { id = PointType.Ecology, quantity = resources.points[PointType.Ecology] + 5 } };
        // The rating is prestige points plus base prestige, so the target sits 3 above the current
        // rating R.
        int rating = resources.points[PointType.Prestige] + resources.basePrestige;
        var prestige = new Condition { havePoints = new Condition.HavePoints { id = PointType.Prestige, quantity = rating + 3 } };
        Assert.False(ecology.IsComplete(M));

        Harness.OnModel(() => resources.AddPointAt(PointType.Ecology, Vector3.zero, 5));
        Assert.True(ecology.IsComplete(M));
        Harness.OnModel(() => resources.AddPointAt(PointType.Prestige, Vector3.zero, 5));
        // Five prestige points still leave the rating below R + 3.
        Assert.False(prestige.IsComplete(M));
        // AddBasePrestige is private, so it is invoked by reflection. Adding 3 brings the rating
        // to exactly R + 3.
        Harness.OnModel(() => typeof(ResourceData).GetMethod("AddBasePrestige", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(resources, new object[] { 3 }));
        Assert.True(prestige.IsComplete(M));
    }

    /// <summary>
    /// A thought equal to one held collapses into it, so it counts once and goes with one removal.
    /// </summary>
    [Fact]
    public void ARepeatedThoughtCountsOnceInThePrestigeSum()
    {
        var list = new PrestigeList();
        list.AddThought(new PrestigeData { thought = "messy", value = -1, guestUID = 7 }, false);
        list.AddThought(new PrestigeData { thought = "messy", value = -1, guestUID = 7 }, false);
        // Two equal thoughts from guest 7 give -1, not -2. GetTargetPrestige is non-public, so it
        // is reached through Harness.Call.
        Assert.Equal(-1, (int)Harness.Call(list, "GetTargetPrestige"));
        // Here the held thought is in tick bucket 0, so clearing that bucket removes it and the
        // sum goes back to 0.
        list.RemoveThoughtsAssociatedWithTickBucket(0);
        Assert.Equal(0, (int)Harness.Call(list, "GetTargetPrestige"));
    }

    /// <summary>
    /// A stage change is the difference of two sets; a penalty scales a set and floors it.
    /// </summary>
    [Fact]
    public void PointValueSetsSubtractScaleAndRoundDown()
    {
        // The first constructor argument is Ecology and the second is Science, as the values below
        // show.
        var adult = new PointValueSet(10, 3, 0);
        var young = new PointValueSet(4, 3, 0);
        young[PointType.NegPrestige] = 1;
        // Subtraction builds a new set, type by type: Ecology is 10 - 4 = 6 and NegPrestige is 0 -
        // 1 = -1. young keeps its 4.
        PointValueSet change = adult - young;
        Assert.Equal(6f, change[PointType.Ecology]);
        Assert.Equal(-1f, change[PointType.NegPrestige]);
        Assert.Equal(4f, young[PointType.Ecology]);

        // Scaling gives -4.5 for Ecology and -1.5 for Science. RoundDown floors toward negative
        // infinity, giving -5 and -2, not toward zero.
        PointValueSet penalty = new PointValueSet(15, 5, 0) * -0.3f;
        penalty.RoundDown();
        Assert.Equal(-5f, penalty[PointType.Ecology]);
        Assert.Equal(-2f, penalty[PointType.Science]);
    }

    /// <summary>
    /// Filters far beyond the bioload give the best water, not more.
    /// </summary>
    [Fact]
    public void WaterQualityIsAtMostAHundred()
    {
        // With 1 as the first argument and 100 for each of the others, the result is held at 100.
        Assert.Equal(100, SystemPool.CalculateWQFour(1, 100, 100, 100, 100));
    }

    // The UI kit's widgets on a canvas.

    [Fact]
    public void AFlatTextButtonCallsItsActionWhenClicked()
    {
        Harness.StartToMainMenu();
        int clicks = 0;
        FlatTextButton button = UIKit.uiCanvas.Add<FlatTextButton>();
        // Text, OnClick and Finish are chained. The click finds the button by its label, as a
        // player would.
        button.Text("Press").OnClick(() => clicks++).Finish();
        Harness.Click(Harness.Button(button.gameObject, "Press"));
        Assert.Equal(1, clicks);
        // Once the button is not interactable, a click on the same object leaves the count at 1.
        button.Interactable(false);
        Harness.Click(button.gameObject);
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void TogglesInOneGroupLeaveExactlyOneOn()
    {
        Harness.StartToMainMenu();
        Layout layout = UIKit.uiCanvas.Add<Layout>();
        ToggleGroup group = layout.gameObject.AddComponent<ToggleGroup>();
        var toggles = new List<FlatTextToggleButton>();
        foreach (string text in new[] { "a", "b", "c" })
        {
            // Each toggle joins the group before Finish is called.
            layout.Add<FlatTextToggleButton>(out var t).SetToggleGroup(group);
            t.Text(text).Finish();
            toggles.Add(t);
        }
        // Clicking c twice checks that a second click on the toggle already on leaves it on,
        // instead of leaving the group with none.
        foreach (string text in new[] { "b", "c", "c" })
        {
            Harness.Click(Harness.Button(layout.gameObject, text));
            // After each click, exactly the clicked toggle is on.
            Assert.Equal(new[] { text }, toggles.Where(t => t.isOn).Select(t => t.textWrapper.text.text));
        }
    }

    [Fact]
    public void ADropdownReportsTheChosenItem()
    {
        Harness.StartToMainMenu();
        DropdownData chosen = null;
        // The callback is set before Finish, and it receives the chosen DropdownData object
        // itself.
        DropdownWrapper dropdown = UIKit.uiCanvas.Add<DropdownWrapper>().SetOnSelected(d => chosen = d);
        dropdown.Finish();
        var options = new List<DropdownData> { new DropdownData("low", "Low"), new DropdownData("high", "High") };
        dropdown.SetOptions(options);
        dropdown.SetCurrentDropdownData(options[0]);
        // Only active texts are read, so the item labels drop out of this list when the dropdown
        // closes.
        Func<string> shown = () => string.Join(",", dropdown.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text));
        // Clicking the caption opens the list. The caption plus both items give Low,Low,High.
        Harness.Click(Harness.Button(dropdown.gameObject, "Low"));
        Assert.Equal("Low,Low,High", shown());
        Harness.Click(Harness.Button(dropdown.gameObject, "High"));
        // Choosing High passes the very options[1] instance and closes the list, leaving only the
        // caption.
        Assert.Same(options[1], chosen);
        Assert.Equal("High", shown());
    }
}
