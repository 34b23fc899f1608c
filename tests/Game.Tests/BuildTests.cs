/*
 * Tests the build jobs end to end through the game's own UI. Each test starts a sandbox and picks
 * a tool or a build-menu card. ClickAt then turns world points into screen points through the
 * world camera, sets the mouse state and sends press, optional drag and release events to the base
 * UI layer, stepping frames in between. Model results show up only after frames pass, so they are
 * awaited with StepUntil and, where they are made on the model thread, read through OnModel. Put
 * and the fish set-ups create objects straight on the model thread, so only the action under test
 * goes through the UI.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Harness;
using Button = UnityEngine.EventSystems.PointerEventData.InputButton;

/// <summary>
/// The build jobs in a sandbox game, driven as a player does: a build-menu button or tool toggle
/// clicked, the stand-in's mouse put over a world cell through the camera, pressed and released on
/// the full-screen layer that hands pointer events to the current tool.
/// </summary>
public class BuildTests
{
    /// <summary>
    /// The property reads the model field on every use, so after StartSandbox it gives the current
    /// sandbox's model.
    /// </summary>
    static Model M => ModelThread.model;

    /// <summary>
    /// The world point is projected through the same camera the player sees, so a click lands on
    /// the pixel that shows that point.
    /// </summary>
    static Vector2 ScreenAt(Vector3 world) => Backbone.instance.worldCamera.cameraInstance.WorldToScreenPoint(world);

    /// <summary>
    /// A fresh event is made for each call, with only the button and position set; handlers reading
    /// any other field see its default.
    /// </summary>
    static PointerEventData Pointer(Vector2 p, Button button) => new PointerEventData(EventSystem.current) { button = button, position = p };

    /// <summary>
    /// Mouse over the start point, press, drag to the end point (if any), release.
    /// </summary>
    static void ClickAt(Vector3 world, Button button = Button.Left, Vector3? dragTo = null)
    {
        // Every event goes to the base layer, not to whatever is under the mouse, because that
        // layer passes pointer input on to the current tool.
        GameObject layer = Backbone.instance.uiBaseLayer.gameObject;
        Vector2 p = ScreenAt(world);
        // The mouse is moved and two frames run before the press, so per-frame code sees the hover
        // position before the button goes down.
        Input.SetMousePosition(p);
        Step(2);
        // The held button is set before the pointer-down event, so code polling Input and code
        // handling the event agree that the button is pressed.
        Input.SetMouseButton((int)button, true);
        ExecuteEvents.Execute(layer, Pointer(p, button), ExecuteEvents.pointerDownHandler);
        // One frame runs between press and drag or release, so the press is handled on a frame of
        // its own.
        Step(1);
        if (dragTo != null)
        {
            // p is overwritten with the drag end, so the release below is sent at the end point,
            // not the start.
            p = ScreenAt(dragTo.Value);
            Input.SetMousePosition(p);
            ExecuteEvents.Execute(layer, Pointer(p, button), ExecuteEvents.dragHandler);
            Step(1);
            ExecuteEvents.Execute(layer, Pointer(p, button), ExecuteEvents.endDragHandler);
        }
        // The held state is cleared before pointer-up, mirroring the order used for the press.
        Input.SetMouseButton((int)button, false);
        ExecuteEvents.Execute(layer, Pointer(p, button), ExecuteEvents.pointerUpHandler);
        // Two frames after release give the tool time to act before the caller checks the result.
        Step(2);
    }

    /// <summary>
    /// Inactive children are included and the text must match exactly, so hidden labels count too.
    /// </summary>
    static bool Shows(Component root, string text) => root.GetComponentsInChildren<TMP_Text>(true).Any(t => t.text == text);

    /// <summary>
    /// Opens a build-menu category (its place in the button column) and returns the spec's card.
    /// </summary>
    static ObjectInfoButton Card(int category, string id)
    {
        BuildWindow w = Backbone.instance.gameUI.buildWindow;
        // category is a child index in the button column; for example, Card(1, ...) clicks the
        // second category button.
        Click(w.placeButtonLayout.transform.GetChild(category).gameObject);
        ObjectInfoButton card = null;
        // The grid fills over frames, so the card is searched for each step; the assignment inside
        // the lambda keeps the match for the return.
        Assert.True(StepUntil(() => (card = w.placeButtonGrid.infoButtons.Find(c => c.id == id)) != null), "no card " + id);
        return card;
    }

    /// <summary>
    /// The top middle of the object's collider, where a pick ray meets it before the floor.
    /// </summary>
    static Vector3 Top(ObjectData o)
    {
        BoxCollider box = null;
        // The visual object and its collider exist only once the view has built them; ?. keeps the
        // condition false until then.
        Assert.True(StepUntil(() => (box = o.Get<VisualObject>(Events.GetVisualObject)?.GetComponent<BoxCollider>()) != null));
        // Centre plus half the height gives the middle of the top face; a box centred at y 0.5
        // with extents y 0.5 gives y 1.
        return box.bounds.center + Vector3.up * box.bounds.extents.y;
    }

    /// <summary>
    /// Set-up: an object put straight into the world on the model thread.
    /// </summary>
    static ObjectData Put(string id, int m, int n)
    {
        ObjectData o = null;
        // The object is made on the model thread, so o stays null until that work runs, which the
        // wait below covers.
        ModelThread.Do(() => o = M.CreateObjectInternal(id, new Coord(m, n), 0, true));
        Assert.True(StepUntil(() => o != null));
        return o;
    }

    static ObjectData Placed(string id)
    {
        ObjectData o = null;
        // The object must be in the game world, not merely exist; the lookup runs on the model
        // thread each step.
        Assert.True(StepUntil(() => (o = OnModel(() => M.GetObjectBySpecId(id))) != null && o.inGameWorld), id + " not placed");
        return o;
    }

    [Fact]
    public void BuildMenuPlacesTankThenAnimalInIt()
    {
        Backbone b = StartSandbox();
        // Money is read before placing, so the exact cost can be checked afterwards.
        int money = M.playerData.resources.money;
        ObjectInfoButton card = Card(1, "tank_2_2");
        Assert.True(Shows(card, SS.Get("tank_2_2")));
        Click(card.gameObject);
        Assert.Same(PlaceTool.instance, b.control.currentTool);

        // This first click is expected to be refused, with a notification and no tank created.
        ClickAt(new Vector3(11, 0, 11));
        Assert.True(StepUntil(() => Shows(b.gameUI.notificationBox, SS.Get("invalidLocation"))));
        Assert.Null(M.GetObjectBySpecId("tank_2_2"));

        // One scroll-up before placing; the tank is then expected at angle 90, so a single scroll
        // step turns the placement by 90 degrees.
        ExecuteEvents.Execute(b.uiBaseLayer.gameObject, new PointerEventData(EventSystem.current) { scrollDelta = Vector2.up }, ExecuteEvents.scrollHandler);
        ClickAt(new Vector3(4, 0, 4));
        ObjectData tank = Placed("tank_2_2");
        Assert.Equal(90, tank.immobile.angle);
        // The spec's cost is taken exactly once.
        Assert.Equal(money - M.costData.GetCost(tank.GetSpec()), M.playerData.resources.money);

        // A floating text must appear after placement before the next card is opened.
        Assert.True(StepUntil(() => b.worldUI.floatTextManager.currentFloats > 0));
        Click(Card(3, "fish1").gameObject);
        // The fish card is clicked on the tank's top so the ray hits the tank, which must then
        // host a fish1.
        ClickAt(Top(tank));
        Assert.True(StepUntil(() => OnModel(() => tank.hosting.GetObjectsHostedOnMe().Any(o => o.specId == "fish1"))));
    }

    [Fact]
    public void SearchFindsSpecsByNameAndTag()
    {
        Backbone b = StartSandbox();
        BuildWindow w = b.gameUI.buildWindow;
        Click(w.searchButton.gameObject);
        TMP_InputField input = w.placeButtonGrid.GetComponentInChildren<TMP_InputField>();
        // The text is set directly and results update over frames; "pump" brings in pump1 and
        // leaves fish1 out.
        input.text = "pump";
        Assert.True(StepUntil(() => w.placeButtonGrid.infoButtons.Any(c => c.id == "pump1")));
        Assert.DoesNotContain(w.placeButtonGrid.infoButtons, c => c.id == "fish1");
        // The localised word for fish is used as the search term, so search by name or tag is
        // tested alongside search by id.
        input.text = SS.Get("fish");
        Assert.True(StepUntil(() => w.placeButtonGrid.infoButtons.Any(c => c.id == "fish1")));
        Assert.DoesNotContain(w.placeButtonGrid.infoButtons, c => c.id == "pump1");
        // A filter that nothing passes empties the result, the second time as the first.
        for (int i = 0; i < 2; i++)
        {
            // The lowercased size keyword with >999 is a size filter that no spec passes, even
            // when combined with the fish term.
            input.text = SS.Get("searchSize").ToLowerInvariant() + ">999 " + SS.Get("fish");
            Assert.True(StepUntil(() => w.placeButtonGrid.infoButtons.Count == 0));
            input.text = SS.Get("fish");
            Assert.True(StepUntil(() => w.placeButtonGrid.infoButtons.Any(c => c.id == "fish1")));
        }
    }

    [Fact]
    public void CarveThenFillIn()
    {
        Backbone b = StartSandbox();
        BuildWindow w = b.gameUI.buildWindow;
        int money = M.playerData.resources.money;
        // The expand button selects CarveTool.
        Click(w.expandTool.gameObject);
        Assert.Same(CarveTool.instance, b.control.currentTool);
        // A drag from (13, 4) to (14, 5) carves a rectangle; both corners must become floor.
        ClickAt(new Vector3(13, 0, 4), Button.Left, new Vector3(14, 0, 5));
        // Waiting for the tool to unlock as well makes sure the carve has finished before fill-in
        // starts.
        Assert.True(StepUntil(() => M.IsFloor(new Coord(14, 5)) && M.IsFloor(new Coord(13, 4)) && !CarveTool.instance.locked));
        // Only a drop in money is checked, not an amount.
        Assert.True(M.playerData.resources.money < money);

        // The fill-in button selects WallTool; a single click at (2, 8) must leave a wall on that
        // cell.
        Click(w.fillInTool.gameObject);
        Assert.Same(WallTool.instance, b.control.currentTool);
        ClickAt(new Vector3(2, 0, 8));
        Assert.True(StepUntil(() => M.GetImmobileObjectAtCoord(new Coord(2, 8))?.wall != null));
    }

    [Fact]
    public void PartitionPlatformStairsAndPaint()
    {
        Backbone b = StartSandbox();
        BuildWindow w = b.gameUI.buildWindow;
        // The wall button selects PartitionTool.
        Click(w.wallTool.gameObject);
        Assert.Same(PartitionTool.instance, b.control.currentTool);
        ClickAt(new Vector3(3, 0, 3));
        ObjectData partition = Placed("partition");

        Click(w.platformTool.gameObject);
        ClickAt(new Vector3(6, 0, 3));
        Placed("platform1");

        Click(w.stairsTool.gameObject);
        ClickAt(new Vector3(8, 0, 6));
        Placed("stairs1");

        // Choosing a paint card in category 4 switches to PaintTool; clicking the partition's top
        // sets its theme.
        Click(Card(4, "paintStone").gameObject);
        Assert.Same(PaintTool.instance, b.control.currentTool);
        ClickAt(Top(partition));
        Assert.True(StepUntil(() => partition.paintable.theme == "stone"));
    }

    [Fact]
    public void ZoneToolAddsDraggedFloorToNewZone()
    {
        Backbone b = StartSandbox();
        // The tool is set directly rather than through a button.
        b.control.currentTool = ZoneTool.instance;
        GameObject zoneUI = b.gameUI.zoneUI.gameObject;
        // Without the inactive flag, only active text counts, so the zone UI must be showing the
        // create button.
        Assert.True(StepUntil(() => zoneUI.GetComponentsInChildren<TMP_Text>().Any(t => t.text == SS.Get("createNewZone"))));
        Click(Harness.Button(zoneUI, SS.Get("createNewZone")));
        Zone zone = null;
        // The new zone is taken to be the first editable one.
        Assert.True(StepUntil(() => (zone = OnModel(() => M.playerData.zoneManager.GetZones().FirstOrDefault(z => z.isEditable))) != null));
        // The drag must not start until the tool's current zone is the new one, or the cells would
        // go elsewhere.
        Assert.True(StepUntil(() => ZoneTool.instance.IsCurrentZone(zone.uid)));
        ClickAt(new Vector3(2, 0, 2), Button.Left, new Vector3(3, 0, 3));
        // Both drag corners must be inside the zone.
        Assert.True(StepUntil(() => zone.ContainsCoordStrict(new Coord(3, 3)) && zone.ContainsCoordStrict(new Coord(2, 2))));
    }

    [Fact]
    public void PumpPipesToTankInRangeOnly()
    {
        Backbone b = StartSandbox();
        // The near tank is at (2, 5) and the far one at (8, 8), with the pump placed at (2, 3).
        ObjectData near = Put("tank_2_2", 2, 5);
        ObjectData far = Put("tank_2_2", 8, 8);
        Click(Card(2, "pump1").gameObject);
        ClickAt(new Vector3(2, 0, 3));
        ObjectData pump = Placed("pump1");
        // Placing a pump switches to the pipe connector by itself.
        Assert.True(StepUntil(() => b.control.currentTool == PipeConnectorTool.instance));

        // The far tank is refused with a notification and gets no connection.
        ClickAt(Top(far));
        Assert.True(StepUntil(() => Shows(b.gameUI.notificationBox, SS.Get("cannotConnect"))));
        ClickAt(Top(near));
        Assert.True(StepUntil(() => pump.pump.connectedToUID.Contains(near.uid)));
        Assert.DoesNotContain(far.uid, pump.pump.connectedToUID);
        // After a successful connection the tool changes away from the pipe connector.
        Assert.True(StepUntil(() => b.control.currentTool != PipeConnectorTool.instance));
    }

    [Fact]
    public void MoveCarriesAndSellAsksThenRefunds()
    {
        Backbone b = StartSandbox();
        BuildWindow w = b.gameUI.buildWindow;
        ObjectData tank = Put("tank_2_2", 3, 3);
        Click(w.moveTool.gameObject);
        // Clicking with the move tool picks the tank up: CarryTool becomes current and the tank
        // leaves the world.
        ClickAt(Top(tank));
        Assert.True(StepUntil(() => b.control.currentTool == CarryTool.instance && !tank.inGameWorld));
        // A left click drops the tank at a new cell and returns to MoveTool.
        ClickAt(new Vector3(7, 0, 7));
        Assert.True(StepUntil(() => tank.inGameWorld && !tank.immobile.coord.Equals(new Coord(3, 3)) && b.control.currentTool == MoveTool.instance));
        Coord moved = tank.immobile.coord;
        ClickAt(Top(tank));
        Assert.True(StepUntil(() => b.control.currentTool == CarryTool.instance && !tank.inGameWorld));
        // A right click cancels the carry: the tank goes back to where it was picked up, not to
        // (2, 8).
        ClickAt(new Vector3(2, 0, 8), Button.Right);
        Assert.True(StepUntil(() => tank.inGameWorld && tank.immobile.coord.Equals(moved) && b.control.currentTool == MoveTool.instance));

        ObjectData fish = null;
        // The fish is made with the tank as the last argument; the tank's refund below includes
        // the fish's cost.
        ModelThread.Do(() => fish = M.CreateObjectInternal("fish1", null, 0, true, true, null, tank));
        Assert.True(StepUntil(() => fish != null));
        ObjectData bin = Put("bin1", 6, 3);
        int money = M.playerData.resources.money;
        Click(w.deleteTool.gameObject);
        ClickAt(Top(bin));
        // The bin sells at once, with no dialog, for its own cost.
        Assert.True(StepUntil(() => M.playerData.resources.money == money + M.costData.GetCost(bin)));
        Assert.False(bin.isAlive);

        money = M.playerData.resources.money;
        // Selling the tank asks first; confirming refunds the tank and its fish together.
        int refund = M.costData.GetCost(tank) + M.costData.GetCost(fish);
        ClickAt(Top(tank));
        Assert.True(StepUntil(() => b.gameUI.dialog != null));
        Click(Harness.Button(b.gameUI.dialog.gameObject, SS.Get("confirmSell")));
        Assert.True(StepUntil(() => M.playerData.resources.money == money + refund));
        Assert.False(tank.isAlive);
    }

    [Fact]
    public void ClickOpensObjectWindowWithSectionsAndRename()
    {
        Backbone b = StartSandbox();
        ObjectData tank = Put("tank_2_2", 3, 3);
        ClickAt(Top(tank));
        ObjectWindow window = null;
        Assert.True(StepUntil(() => (window = b.gameUI.windowManager.GetObjectWindowAssociatedWithObject(tank)) != null));
        // The window must show a volume line, in the form label, colon, space, value.
        Assert.True(StepUntil(() => Shows(window, SS.Get("volume") + ": " + tank.tank.GetVolume())));

        // A double click (clickCount 2) on the drag button opens the name input.
        ExecuteEvents.Execute(window.GetComponentInChildren<DragButton>().gameObject, new PointerEventData(EventSystem.current) { clickCount = 2 }, ExecuteEvents.pointerClickHandler);
        TMP_InputField nameInput = window.GetComponentInChildren<TMP_InputField>();
        Assert.NotNull(nameInput);
        nameInput.text = "big blue";
        // Setting text does not fire onEndEdit, so it is invoked by hand; "big blue" is expected
        // to be stored and shown as "Big Blue".
        nameInput.onEndEdit.Invoke(nameInput.text);
        Assert.True(StepUntil(() => tank.name == "Big Blue" && Shows(window, "Big Blue")));

        ObjectData bin = Put("bin1", 6, 3);
        ObjectData fish = null;
        ModelThread.Do(() => fish = M.CreateObjectInternal("fish1", null, 0, true, true, null, tank));
        Assert.True(StepUntil(() => fish != null));
        // Clicking an object with no tool active opens a window for a floor object and for a
        // hosted fish alike.
        foreach (ObjectData o in new[] { bin, fish })
        {
            ClickAt(Top(o));
            Assert.True(StepUntil(() => b.gameUI.windowManager.GetObjectWindowAssociatedWithObject(o) != null), "no window for " + o.specId);
        }
    }

    /// <summary>
    /// The autofeeder bought from the build menu into a tank; a click on it opens its window,
    /// whose food choice feeds the tank's unfed fish.
    /// </summary>
    [Fact]
    public void AFoodChosenInTheFeedersWindowFeedsTheFishInItsTank()
    {
        Backbone b = StartSandbox();
        ObjectData tank = Put("tank_2_2", 3, 3);
        ObjectData fish = null;
        ModelThread.Do(() => fish = M.CreateObjectInternal("fish1", null, 0, true, true, null, tank));
        Assert.True(StepUntil(() => fish != null));
        Click(Card(2, "88_auto_feeder").gameObject);
        // The feeder is placed on the tank's own cell, (3, 3), and must end up hosted by that
        // tank.
        ClickAt(new Vector3(3, 0, 3));
        ObjectData feeder = Placed("88_auto_feeder");
        Assert.Same(tank, feeder.hosting.hostObject);

        // With no tool active, the click opens the feeder's window instead of placing anything.
        b.control.currentTool = NoTool.instance;
        ClickAt(Top(feeder));
        ObjectWindow window = null;
        Assert.True(StepUntil(() => (window = b.gameUI.windowManager.GetObjectWindowAssociatedWithObject(feeder)) != null), "no window for the feeder");
        // The dropdown is searched inside the Autofeeder part of the window, hidden parts
        // included.
        DropdownWrapper choice = window.GetComponentInChildren<WindowComponents.Autofeeder>(true).GetComponentInChildren<DropdownWrapper>(true);
        Assert.True(StepUntil(() => Shows(choice, SS.Get("food1"))), "no food to choose");
        Assert.False(fish.animal.fed);
        // nothing is picked before food1, so food1 is the last choice made and must end up as the
        // feeder's food type.
        Click(Harness.Button(choice.gameObject, SS.Get("nothing")));
        Click(Harness.Button(choice.gameObject, SS.Get("food1")));
        Assert.True(StepUntil(() => OnModel(() => fish.animal.fed)), "the fish was not fed");
        Assert.Equal("food1", feeder.autofeeder.foodType);
    }

    [Fact]
    public void StaffCandidatesArriveEachDayAndHiringAddsStaff()
    {
        Backbone b = StartSandbox();
        AvailableStaffManager pool = M.staffManager;
        // The clock is set one tick before the end of the day, so the next tick begins day 1.
        ModelThread.Do(() => M.dateAndTimeData.dayTick.timeTickNumber = DateAndTimeData.TicksInDay - 1);
        GameObject clock = b.gameUI.gameBar.dateAndTimeControls.gameObject;
        // Clicking the clock control lets time run; the entrance opening shows that the model is
        // advancing.
        Click(clock);
        Assert.True(StepUntil(() => OnModel(() => M.GetObjectByTag("entrance").entrance.open)));
        // A second click is sent only if the game is still paused.
        if (M.isPaused) Click(clock);
        // On day 1 the candidate pool must hold exactly minAvailableStaff.
        Assert.True(StepUntil(() => OnModel(() => M.dayTick.dayNumber == 1 && pool.GetAvailableStaff().Count == Parameters.values.minAvailableStaff)));

        WindowManager windows = b.gameUI.windowManager;
        windows.OpenWindow(windows.staffWindow);
        // Hiring takes one candidate out of the pool and adds one staff object.
        Click(Harness.Button(windows.staffWindow.GetComponentInChildren<HireStaffTab>().gameObject, SS.Get("hire")));
        Assert.True(StepUntil(() => M.playerData.staffManager.staffObjects.Count == 1));
        Assert.Equal(Parameters.values.minAvailableStaff - 1, OnModel(() => pool.GetAvailableStaff().Count));
    }
}
