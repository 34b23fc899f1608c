/*
 * Lets the player carry a held object around the scene, draw a preview of where it would land, and
 * place it with a left click. Model queries run inside ModelThread.Do, and their results are drawn
 * inside RenderThread.Do, so each preview update crosses threads twice. Held objects that have
 * hosting, have no immobile data and cannot sit on the floor take one path: they float as a single
 * animated ghost and land on a host under the cursor. All other objects snap to a grid coord, turn
 * by angle, and are drawn through voManager with their hosted objects, footprint squares, access
 * arrows and pump range. The angle, hidden floor tiles and pump highlights persist between updates
 * and are undone in OnDeselectTool.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using static Model;

public class CarryTool : MouseTool {

    /// <summary>
    /// Key passed with the queued model and render jobs of the hover preview; the placement jobs
    /// are queued without it.
    /// </summary>
    private static string CarryToolId = "CarryTool";
    #region singleton
    private static CarryTool _instance;
    /// <summary>
    /// The private constructor means the only instance is the one the instance getter creates on
    /// first access.
    /// </summary>
    private CarryTool() { }
    public static CarryTool instance
    {
        get
        {
            if (_instance == null) { _instance = new CarryTool(); }
            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// Highlight buildings that can be connected to when carrying a pipe or other thing.
    /// </summary>
    HashSet<VisualObject> currentlyHighlighting = new HashSet<VisualObject>();

    /// <summary>
    /// The ghost, which is a reference to the VO that follows the mouse wherever it goes
    /// when a building is being moved.
    /// </summary>
    private VisualObject ghost;
    /// <summary>
    /// The object in hand; null means the hand is empty, and hover or left click then hands control
    /// back to returnTool.
    /// </summary>
    public ObjectData currentObject;
    /// <summary>
    /// Rotation in degrees, stepped by 90 and wrapped by the spec's wrap angle, or forced to 0 for
    /// non-rotatable specs.
    /// </summary>
    private int angle;
    private int currentPlaces;
    /// <summary>
    /// Scale given to a ghost VO whose PlaceInfo is invalid.
    /// </summary>
    private static Vector3 InvalidGhostShrink = new Vector3(1.01f, 1.01f, 1.01f);
    /// <summary>
    /// The host VO highlighted while a hosted mobile hovers over something that can host it.
    /// </summary>
    private VisualObject currentlyHovering;
    /// <summary>
    /// Floor tile VOs hidden under a tile-hiding footprint; tilesToShow is scratch space for
    /// working out which of them to reveal again.
    /// </summary>
    private HashSet<VisualObject> hiddenTileVOs = new HashSet<VisualObject>();
    private HashSet<VisualObject> tilesToShow = new HashSet<VisualObject>();
    /// <summary>
    /// Tool restored when carrying ends; it is reset to NoTool after each use, so a second restore
    /// selects NoTool.
    /// </summary>
    public MouseTool returnTool;
    /// <summary>
    /// Pool of preview VOs refilled on each update and closed with Finish, or emptied by
    /// ResetGhost.
    /// </summary>
    private VOManager voManager = new VOManager(false);

    /// <summary>
    /// Records the tool to fall back to, then queues the object change; the overload below keeps
    /// whatever returnTool is already set.
    /// </summary>
    internal void SetCurrentObjectModelThread(ObjectData o, MouseTool returnTool)
    {
        this.returnTool = returnTool;
        SetCurrentObjectModelInternal(o);
    }

    internal void SetCurrentObjectModelThread(ObjectData o) {
        SetCurrentObjectModelInternal(o);
    }

    void SetCurrentObjectModelInternal(ObjectData o) {
        // The state and tool changes run on the render thread, even though the callers run on the
        // model thread.
        RenderThread.Do(() => {
            currentObject = o;
            if (o != null) {
                // Carrying starts from the object's current angle, so rotation continues from how
                // it was placed.
                angle = o.Get<int>(Events.GetAngle);
            }

            // While the pipe connector tool is active, only currentObject and angle change, and
            // the current tool is left alone.
            if (SingletonPrefab<Backbone>.instance.control.currentTool != PipeConnectorTool.instance)
            {
                // If the ObjectData is null, we've tried to grab the thing!
                if (o == null)
                {
                    // A null object means the hand was emptied, so control goes back to the tool
                    // that started the carry.
                    SingletonPrefab<Backbone>.instance.control.currentTool = returnTool;
                    returnTool = NoTool.instance;
                }
                else
                {
                    // Else, we're carrying a floor or wall type item.
                    SingletonPrefab<Backbone>.instance.control.currentTool = this;
                }
            }
        });
    }

    /// <summary>
    /// Runs on each hover update; it either hands control back or refreshes the preview for the
    /// held object.
    /// </summary>
    public override void WhileHovering(Vector2 mousePos) {    
        if (currentObject == null) {
            SingletonPrefab<Backbone>.instance.control.currentTool = returnTool;
            returnTool = NoTool.instance;
            return;
        }

        // Testing if this is a hosted mobile character thing.
        if (currentObject.immobile == null && currentObject.hosting != null && !currentObject.GetSpec().hosting.CanBeHostedOnFloor())
        {
            // The branch is taken for objects that have hosting, have no immobile data and cannot
            // be hosted on the floor; they follow the mouse freely instead of snapping.
            UpdateGhostForHostedMobile(mousePos);
        }
        else
        {
            // Rotation keys are read first because GetCoordForMousePos uses angle to offset the
            // spec's center.
            DoRotation();
            UpdateGhostForEverythingElse(GetCoordForMousePos(mousePos), angle);
        }
    }

    public override void WhileDragging(PointerEventData eventData) {
        // The base drag handling runs even for a null event; only the preview update is skipped.
        base.WhileDragging(eventData);
        if (eventData == null) {
            return;
        }
        if (currentObject != null) {

            // Testing if this is a hosted mobile character thing.
            if (currentObject.immobile == null && currentObject.hosting != null && !currentObject.GetSpec().hosting.CanBeHostedOnFloor())
            {
                UpdateGhostForHostedMobile(eventData.position);
            }
            else
            {
                DoRotation();
                UpdateGhostForEverythingElse(GetCoordForMousePos(eventData.position), angle);
            }
        }
    }

    public override void OnClick(PointerEventData eventData) {
        // A locked tool ignores both placing and cancelling.
        if (SingletonPrefab<Backbone>.instance.control.IsToolLocked()) {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Left) {
            if (currentObject == null) {
                SingletonPrefab<Backbone>.instance.control.currentTool = returnTool;
                returnTool = NoTool.instance;
                return;
            }

            // Testing if this is a hosted mobile character thing.
            if (currentObject.immobile == null && currentObject.hosting != null && !currentObject.GetSpec().hosting.CanBeHostedOnFloor())
            {
                // The same three-part test as in hovering picks the placement path, so the click
                // matches the preview.
                PlaceHostedMobile(eventData.position);
            }
            else
            {
                PlaceEverythingElse(eventData.position);
            }
        } else if (eventData.button == PointerEventData.InputButton.Right)
        {
            // A right click gives up carrying by switching back to returnTool.
            SingletonPrefab<Backbone>.instance.control.currentTool = returnTool;
            returnTool = NoTool.instance;
            Debug.Log("CarryTool - right click, return all.");
        }
    }

    private void UpdateGhostForHostedMobile(Vector2 mousePos)
    {
        // Reset the ghost
        ResetGhost(false);
        // ResetGhost(false) keeps the floating ghost and only clears voManager; UpdateGhost
        // rebuilds the ghost only when the VO id changed.
        UpdateGhost(currentObject);
        ghost.SetScale(Vector3.one);
        // The ghost sits at the mouse world position moved 30 units along the camera's own
        // negative z axis, and its yaw grows by 0.2 degrees on each call, so it turns slowly while
        // hovering.
        ghost.SetPositionAndAngles(SingletonPrefab<Backbone>.instance.worldCamera.mouseWorldPos + (SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance).transform.rotation * new Vector3(0, 0, -30),
                                  (ghost.transform.eulerAngles + new Vector3(0, 0.2f, 0)));
        // The spec's move animation is played with IgnorePause.
        ghost.DoAnimation(AnimationData.Create(currentObject.GetSpec().fbx.GetAnimation("move")).IgnorePause());
        VisualObject selectVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(mousePos);

        // The held object is captured here so the queued checks test the object that was in hand
        // when hovering began.
        ObjectData objectInHand = currentObject;
        if (selectVO != null)
        {
            // The assigned ObjectData is read on the model thread, and the CanBeHostedOn test and
            // highlight run back on the render thread.
            ModelThread.Do(CarryToolId, () =>
            {
                ObjectData hoverObject = selectVO.GetAssignedObjectData();
                RenderThread.Do(CarryToolId, () =>
                {
                    if(hoverObject != null && objectInHand.hosting.CanBeHostedOn(hoverObject))
                    {
                        ShowHostedMobileHover(hoverObject, objectInHand, selectVO);
                    } else
                    {
                        HideHostedMobileHover();
                    }
                });
            });
        } else {
            HideHostedMobileHover();
        }
    }

    public void ShowHostedMobileHover(ObjectData hoverObject, ObjectData objectInHand, VisualObject selectVO)
    {
        // A late result arriving after the tool changed only clears the highlight.
        if(SingletonPrefab<Backbone>.instance.control.currentTool != CarryTool.instance)
        {
            HideHostedMobileHover();
            return;
        }

        // Hovering the same VO again is a no-op, so the highlight is not removed and re-added on
        // every update.
        if(currentlyHovering == selectVO)
        {
            return;
        }

        HideHostedMobileHover();

        currentlyHovering = selectVO;
        SingletonPrefab<Backbone>.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, 0);
    }

    private void HideHostedMobileHover()
    {
        if (currentlyHovering != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering);
            currentlyHovering = null;
        }
    }

    /// <summary>
    /// Places the held mobile onto whatever object the raycast hits; a click on empty space does
    /// nothing.
    /// </summary>
    private void PlaceHostedMobile(Vector2 mousePos)
    {
        VisualObject selectVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(mousePos);
        if (selectVO != null)
        {
            ObjectData objectInHand = currentObject;
            ModelThread.Do(() => {
                ObjectData hoverObject = selectVO.GetAssignedObjectData();
                if (hoverObject != null)
                {
                    // No CanBeHostedOn test is made here; the model call receives the host and the
                    // held object as they are.
                    ModelThread.model.PlaceFromHandOnHost(hoverObject, objectInHand);
                }
            });
        }
    }

    /// <summary>
    /// The coord is taken from the click position, not from the last preview.
    /// </summary>
    private void PlaceEverythingElse(Vector2 mousePos)
    {
        // The ghost has non-zero anchor so there's actually no need to remove half an offset.
        Coord placeCoord = GetCoordForMousePos(mousePos);
        ObjectData objectInHand = currentObject;
        // The angle is copied into a local so rotation after the click cannot change the queued
        // placement.
        int angle = this.angle;
        ModelThread.Do(() => {
            // The placement is skipped if the object stopped being alive before the model job ran.
            if (objectInHand.isAlive) {
                ModelThread.model.PlaceFromHand(placeCoord, objectInHand, angle);
            }
        });
    }

    /// <summary>
    /// With resetMobile false the floating ghost survives; voManager is cleared in both cases.
    /// </summary>
    public void ResetGhost(bool resetMobile = true)
    {
        // destroys the ghost!
        if (resetMobile && ghost != null) {
            ghost.Recycle();
            ghost = null;
        }
        voManager.Clear();
    }

    /// <summary>
    /// Builds one PlaceInfo for the held object and one for each immobile object hosted on it, then
    /// draws them all on the render thread.
    /// </summary>
    public void UpdateGhostForEverythingElse(Coord coord, int a) {
        ObjectData cachedObject = currentObject;
        ModelThread.Do(CarryToolId, () => {
            if (cachedObject.isAlive) {
                List<PlaceInfo> placeInfos = new List<PlaceInfo>();

                placeInfos.Add(ModelThread.model.IsPlaceValid(coord, cachedObject.GetSpec(), a, false, false, cachedObject));
                if (cachedObject.hosting != null) {
                    // Each hosted object's local coord is turned by a and added to coord, and its
                    // angle becomes its own angle plus a; for example a local angle of 90 with a
                    // at 90 is checked at 180.
                    foreach (ObjectData objData in cachedObject.hosting.GetObjectsHostedOnMe()) {
                        if (objData.immobile != null) {
                            ObjectSpec ourSpec = objData.GetSpec();
                            // Hosted objects that are not externally hosted are tested as floored,
                            // and their height comes from the held object's scenery height at
                            // their local coord.
                            bool floored = !objData.hosting.IsExternallyHosted();
                            placeInfos.Add(ModelThread.model.IsPlaceValid(objData.immobile.coord.Rotate(a) + coord,
                                                                          ourSpec, objData.immobile.angle + a, true, floored, objData));
                            if (floored) {
                                placeInfos[placeInfos.Count - 1].floorHeight = cachedObject.Get<Coord, float>(Events.GetSceneryHeight, objData.immobile.coord);
                            }
                        }
                    }
                }

                // highlight the coords?
                IEnumerable<Coord> attractionCoords = cachedObject.GetSpec().Get<Coord, int, Model, IEnumerable<Coord>>(Events.GetHighlightCoords, coord, angle, ModelThread.model);

                // The index passed with each PlaceInfo lets only the first one, the held object,
                // draw range squares.
                RenderThread.Do(CarryToolId, () => {
                    // Check that the current tool is the carry tool
                    if (SingletonPrefab<Backbone>.instance.control.currentTool != instance) {
                        // Results queued before a tool change are dropped, so no preview VOs
                        // appear after deselection.
                        return;
                    }
                    int i = 0;
                    foreach (PlaceInfo placeInfo in placeInfos) {
                        DrawPlaceableGhostAtCoord(placeInfo, i);
                        i++;
                    }

                    if(attractionCoords != null)
                    {
                        // attractions
                        DrawAttractionCoords(attractionCoords);
                    }

                    // Chuck voManager now we are done.
                    voManager.Finish();
                });
            }
        });
    }

    /// <summary>
    /// Draws attraction coords.
    /// </summary>
    /// <param name="attractionCoords"></param>
    private void DrawAttractionCoords(IEnumerable<Coord> attractionCoords)
    {
        // One attractionSquare VO is placed at angle 0 on each coord given.
        ObjectSpec coordsGraphicSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["attractionSquare"];

        foreach (Coord coord in attractionCoords)
        {
            voManager.PlaceVO(coordsGraphicSpec, coord, 0);
        }
    }

    /// <summary>
    /// Draw the placeable ghost at a particular coord.
    /// </summary>
    /// <param name="placeInfo"></param>
    /// <param name="ghostCount"></param>
    public void DrawPlaceableGhostAtCoord(PlaceInfo placeInfo, int ghostCount) {
        // Gets the pooled VO for the PlaceInfo's object, so each object in the list has its own
        // ghost.
        VisualObject VO = voManager.GetVO(placeInfo.o);

        // For attaching children.
        Vector3 offsetToUse = Vector3.zero;

        // If something is hosted onto a child thing and not on the floor.
        if (!placeInfo.spec.hosting.CanBeHostedOnFloor()) {
            // Non-floor hosted objects are shifted by HalfOffset, matching the negative HalfOffset
            // used when picking their coord from the mouse.
            offsetToUse = ImmobileData.HalfOffset;
        }

        // Make minor adjustments for height - check for hosted items (i.e. table).
        if (placeInfo.valid) {
            VO.SwitchToDefaultMaterials();
            // Height is floorHeight minus the spec center's y; for example a floorHeight of 2 with
            // a center y of 0.5 puts the ghost at y 1.5.
            VO.SetPositionAndAngles(placeInfo.coord.ToVector() + new Vector3(0, placeInfo.floorHeight - placeInfo.spec.Get<Vector3>(EventsSpec.GetCenter).y, 0) + offsetToUse, new Vector3(0, placeInfo.angle, 0));
        } else {
            // Invalid spots show desaturated and rescaled; the position math is the same as in the
            // valid branch.
            VO.SwitchToDesaturatedMaterials();
            VO.transform.localScale = InvalidGhostShrink;
            VO.SetPositionAndAngles(placeInfo.coord.ToVector() + new Vector3(0, placeInfo.floorHeight - placeInfo.spec.Get<Vector3>(EventsSpec.GetCenter).y, 0) + offsetToUse, new Vector3(0, placeInfo.angle, 0));
        }

        if (placeInfo.spec.immobile != null) {
            // Map cells marked 'c', turned to the ghost's angle, each get an access arrow at their
            // own angle.
            HashSet<CoordAngle> accessCoordAngles = placeInfo.spec.map.GetCoordsWithAngle(placeInfo.angle, new char[] { 'c' });
            if (accessCoordAngles != null && accessCoordAngles.Count > 0) {
                ObjectSpec arrowSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["accessArrow"];
                foreach (CoordAngle coordAngle in accessCoordAngles) {
                    voManager.PlaceVO(arrowSpec, placeInfo.coord + coordAngle.coord, coordAngle.angle);
                }
            }

            // Footprint squares are skipped for edge-only immobiles, and cells marked 'x' or 's'
            // get one square each.
            if (!placeInfo.spec.immobile.occupiesEdgeOnly) {
                HashSet<Coord> occupiedCoords = placeInfo.spec.map.GetCoords(placeInfo.angle, new char[] { 'x', 's' });
                if (occupiedCoords != null && occupiedCoords.Count > 0) {
                    ObjectSpec occupiedSpec;
                    if (placeInfo.valid) {
                        occupiedSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["footprintSquareValid"];
                    } else {
                        occupiedSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["footprintSquareInvalid"];
                    }
                    foreach (Coord coord in occupiedCoords) {
                        voManager.PlaceVO(occupiedSpec, (placeInfo.coord + coord).ToVector() + new Vector3(0, placeInfo.floorHeight - placeInfo.spec.Get<Vector3>(EventsSpec.GetCenter).y, 0), 0);
                    }

                    // All currently hidden tiles start as candidates to show; tiles still under
                    // the footprint are removed from that set and new ones are hidden. For
                    // example, hidden {A,B} with a footprint now over B and C hides C, keeps B and
                    // shows A.
                    if (placeInfo.spec.Get<bool>(EventsSpec.IsTileHider)) {
                        tilesToShow.UnionWith(hiddenTileVOs);
                        foreach (Coord coord in occupiedCoords) {
                            // Need to work out what which floor objects are below me and hide them (and add them to a list).
                            ObjectData floorOD;
                            if (ModelThread.model.floorObjectByCoord.TryGetValue(placeInfo.coord + coord, out floorOD)) { // pretty much always true for rooms and certain paths?
                                VisualObject floorVO = floorOD.GetVisualObject();
                                if (!hiddenTileVOs.Contains(floorVO)) {
                                    floorVO.Hide();
                                    hiddenTileVOs.Add(floorVO);
                                } else {
                                    tilesToShow.Remove(floorVO);
                                }
                            }
                        }
                        foreach (VisualObject VOToShow in tilesToShow) {
                            // ShowSunkenTile may still keep a tile hidden if a tile-hiding
                            // building already stands there.
                            ShowSunkenTile(VOToShow);
                            hiddenTileVOs.Remove(VOToShow);
                        }
                        tilesToShow.Clear();
                    }
                }
            }
        }

        // Early return if it isn't the first ghost.
        if (ghostCount > 0) {
            // Only the held object, at index 0, draws the pump range and tank highlights.
            return;
        }

        int range = placeInfo.spec.Get<int>(EventsSpec.GetPumpRange);
        // Early exit case - show range placement!
        if (range != 0) {
            ObjectSpec rangeSquareSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["rangeSquare"];
            // Range is measured from the footprint's 'x' cells at the current angle and coord.
            ICollection<Coord> pumpRangeCoords = Coord.GetCoordsWithinRange(placeInfo.spec.map.GetCoords(placeInfo.angle, 'x'), placeInfo.coord, range);
            foreach (Coord coord in pumpRangeCoords) {
                voManager.PlaceVO(rangeSquareSpec, coord, 0);
            }

            // Pipe tank / pump highlight
            HighlightTanksAndPumps(pumpRangeCoords);
        } else {
            // Held objects with no pump range clear any highlights left from an earlier object.
            RemoveTankAndPumpHighlights();
        }
    }

    /// <summary>
    /// Reveals every tile hidden by the preview and forgets them; used when the tool is deselected.
    /// </summary>
    private void ShowSunkenTiles() {
        foreach (VisualObject VO in hiddenTileVOs) {
            ShowSunkenTile(VO);
        }
        hiddenTileVOs.Clear();
    }

    /// <summary>
    /// Shows the sunken tile asuming the recorded building can be seen through.
    /// </summary>
    /// <param name="vo"></param>
    private void ShowSunkenTile(VisualObject vo) {
        // The tile's own position coord is used to find the immobile object standing there; only a
        // missing object or a non-tile-hider lets the tile show.
        ObjectData buildingData = ModelThread.model.GetImmobileObjectAtCoord(vo.GetAssignedObjectData().Get<Coord>(Events.GetPositionCoord));
        if (buildingData == null || !buildingData.GetSpec().Get<bool>(EventsSpec.IsTileHider)) {
            vo.Show();
        }
    }

    private void HighlightTanksAndPumps(ICollection<Coord> rangeCoords)
    {
        // Buildings in range that the held object can connect to are gathered on the model thread;
        // currentObject is read there, so a cleared hand skips the work.
        ModelThread.Do(() => {
            if (currentObject != null)
            {
                HashSet<VisualObject> tanksAndPumpsHighlight = new HashSet<VisualObject>();
                foreach (Coord coord in rangeCoords)
                {
                    ObjectData building = ModelThread.model.GetImmobileObjectAtCoord(coord);
                    if (building != null && currentObject.Get<ObjectData, bool>(Events.CanConnectTo, building))
                    {
                        tanksAndPumpsHighlight.Add(building.GetVisualObject());
                    }
                }
                RenderThread.Do(() => {
                    // The highlight set is swapped only while this tool is active and the set
                    // actually changed, so the same highlights are not re-added every frame.
                    if (SingletonPrefab<Backbone>.instance.control.currentTool == this && !tanksAndPumpsHighlight.SetEquals(currentlyHighlighting))
                    {
                        foreach (VisualObject vo in currentlyHighlighting)
                        {
                            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(vo);
                        }
                        currentlyHighlighting = tanksAndPumpsHighlight;
                        foreach (VisualObject vo in currentlyHighlighting)
                        {
                            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.AddHighlight(vo, 1);
                        }
                    }
                });
            }
        });
    }

    private void UpdateGhost(ObjectData o) {
        // The ghost is rebuilt only when none exists or the spec's VO id differs from the current
        // ghost's.
        if (ghost == null || ghost.voId != o.GetSpec().Get<string>(EventsSpec.GetVOID)) {
            ResetGhost();
            ghost = MouseTool.CreateVOAt(o.GetSpec(), new Coord(0, 0));
            ghost.SetIsGhost();
            // Disabling the box collider keeps Unity physics queries from hitting the ghost
            // itself.
            ghost.boxCollider.enabled = false;
            // Lets the held object apply its own changes to the new ghost VO.
            currentObject.Do<VisualObject>(Events.EditVisualObject, ghost);
        }
    }

    private Coord GetCoordForMousePos(Vector3 mousePos) {
        Vector3 offsetToUse = Vector3.zero;
        // If something is hosted onto a child thing and not on the floor.
        if (!currentObject.hosting.CanBeHostedOnFloor()) {
            offsetToUse = -ImmobileData.HalfOffset;
        }
        // Subtracts the spec center turned by angle, so the coord is the object's origin rather
        // than its center; for example a mouse at (5,0,5) with center (1,0,1) at angle 0 gives
        // (4,0,4) before conversion.
        return new Coord(SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos, 0) - Quaternion.Euler(0, angle, 0) * currentObject.GetSpec().Get<Vector3>(EventsSpec.GetCenter) + offsetToUse);
    }

    public override void OnDeselectTool() {
        // The ghost and held object are cleared before the model check, so they are dropped even
        // when no model exists.
        ResetGhost();
        currentObject = null;
        if (ModelThread.model == null) {
            return;
        }
        // Items still in hand are returned to the model.
        ModelThread.model.playerData.handData.ReturnAll();
        RemoveTankAndPumpHighlights();
        ShowSunkenTiles();
        Cursor.SetCursor(null, new Vector2(6, 1), CursorMode.Auto);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(true);
    }

    private void RemoveTankAndPumpHighlights() {
        foreach (VisualObject vo in currentlyHighlighting) {
            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(vo);
        }
        currentlyHighlighting.Clear();
    }

    /// <summary>
    /// Clears the ghost and held object only, without returning hand items, restoring tiles or
    /// clearing highlights.
    /// </summary>
    public void DeselectToolExternal() {
        ResetGhost();
        currentObject = null;
    }

    public override void OnSelectTool() {
        // Grab
        Cursor.SetCursor(SingletonPrefab<Backbone>.instance.resourceManager.GetCursor("cursor_move"), new Vector2(6, 1), CursorMode.Auto);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(false);
    }

    /// <summary>
    /// Rotates a rotatable held object by 90 degrees per scroll step; otherwise the scroll goes to
    /// the base handling.
    /// </summary>
    public override void OnScroll(PointerEventData eventData) {
        if (eventData == null) {
            base.OnScroll(eventData);
            return;
        }

        if (currentObject == null) {
            return;
        }
        // Non-rotatable specs reset angle to 0 and let the base class use the scroll.
        if(currentObject.GetSpec().immobile == null || !currentObject.GetSpec().immobile.rotatable)
        {
            angle = 0;
            base.OnScroll(eventData);
            return;
        }

        // The wrap angle is capped at 360; for example with a wrap of 180, scrolling up at 90
        // gives Mod(180, 180) = 0.
        int wrapAngle = Mathf.Min(currentObject.GetSpec().immobile.cachedWrapAngle, 360);
        
        if (eventData.scrollDelta.y < 0) {
            angle = Utility.Mod(angle - 90, wrapAngle);
            PlaceTool.instance.PlayRotateSound();
        } else if (eventData.scrollDelta.y > 0) {
            angle = Utility.Mod(angle + 90, wrapAngle);
            PlaceTool.instance.PlayRotateSound();
        }
    }

    /// <summary>
    /// The keyboard version of the scroll rotation, checked each hover or drag update;
    /// anticlockwise subtracts 90.
    /// </summary>
    void DoRotation()
    {
        if (currentObject.GetSpec().immobile == null || !currentObject.GetSpec().immobile.rotatable)
        {
            angle = 0;
            return;
        }

        int wrapAngle = Mathf.Min(currentObject.GetSpec().immobile.cachedWrapAngle, 360);

        if (SingletonPrefab<Backbone>.instance.control.IsKeyDown(Control.Key.ROTATE_ANTICLOCKWISE)) {
            PlaceTool.instance.PlayRotateSound();
            angle = Utility.Mod(angle - 90, wrapAngle);
        } else if (SingletonPrefab<Backbone>.instance.control.IsKeyDown(Control.Key.ROTATE_CLOCKWISE)) {
            PlaceTool.instance.PlayRotateSound();
            angle = Utility.Mod(angle + 90, wrapAngle);
        }
    }

    /// <summary>
    /// False when the hand is empty, otherwise whether the held object has the named spec.
    /// </summary>
    internal bool CurrentSpecHasSpec(string specName)
    {
        return currentObject != null && currentObject.HasSpec(specName);
    }
}
