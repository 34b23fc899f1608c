using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using static Model;

/// <summary>
/// Places new objects of the chosen spec. A ghost follows the mouse's grid cell at the current
/// angle, drawn valid or desaturated from the model's own IsPlaceValid; a left click asks the model
/// to create it (CreatePlaceableAtCoord, or CreatePlaceableOnHost for things hosted inside another
/// object such as animals in a tank), which checks the rules again and takes the money. The tool
/// stays on the spec so more can be placed. Subclasses place a fixed spec over a dragged area.
/// </summary>
public class PlaceTool : MouseTool {

    #region singleton
    private static PlaceTool _instance;
    protected PlaceTool() { }
    public static PlaceTool instance
    {
        get
        {
            if (_instance == null) { _instance = new PlaceTool(); }
            return _instance;
        }
    }
    #endregion

    private static string PLACE_TOOL = "PLACE_TOOL";
    private static Vector3 InvalidGhostShrink = new Vector3(1.01f, 1.01f, 1.01f);
    /// <summary>
    /// A drag reaches at most this many cells from its start on each axis, as with carving.
    /// </summary>
    protected static int maxDrag = 25;

    public ObjectSpec currentSpec;
    protected int angle;
    protected Coord startDrag;
    private VOManager voManager = new VOManager(false);
    private VisualObject currentlyHovering;

    public void SetCurrentSpec(ObjectSpec spec) {
        currentSpec = spec;
        angle = 0;
        startDrag = null;
        voManager.Clear();
        HideHostHover();
    }

    internal bool CurrentSpecHasSpec(string specName) {
        return currentSpec != null && currentSpec.HasSpec(specName);
    }

    public void PlayRotateSound() {
        SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("rotate_object"));
    }

    /// <summary>
    /// The cells and angles one release places at. A plain place tool places one object where the
    /// mouse is, whatever the drag.
    /// </summary>
    protected virtual List<CoordAngle> GetPlacements(Coord start, Coord end) {
        return new List<CoordAngle> { new CoordAngle(end, angle) };
    }

    /// <summary>
    /// Specs hosted inside another object (not on the floor, not immobile) are placed on a host
    /// picked by ray instead of on a cell.
    /// </summary>
    bool IsHostedMobile() {
        return currentSpec.immobile == null && currentSpec.hosting != null && !currentSpec.hosting.CanBeHostedOnFloor();
    }

    public override void WhileHovering(Vector2 mousePos) {
        UpdateGhost(mousePos);
    }

    public override void WhileDragging(PointerEventData eventData) {
        base.WhileDragging(eventData);
        if (eventData == null) {
            return;
        }
        UpdateGhost(eventData.position);
    }

    void UpdateGhost(Vector2 mousePos) {
        if (currentSpec == null) {
            return;
        }
        if (IsHostedMobile()) {
            UpdateHostHover(mousePos);
            return;
        }
        DoRotation();
        Coord end = ClampToDrag(GetCoordForMousePos(mousePos));
        List<CoordAngle> placements = GetPlacements(startDrag ?? end, end);
        ObjectSpec spec = currentSpec;
        ModelThread.Do(PLACE_TOOL, () => {
            List<PlaceInfo> placeInfos = new List<PlaceInfo>();
            int cost = 0;
            foreach (CoordAngle p in placements) {
                PlaceInfo info = ModelThread.model.IsPlaceValid(p.coord, spec, p.angle);
                placeInfos.Add(info);
                if (info.valid) {
                    cost += ModelThread.model.costData.GetCost(spec, info.hostObject);
                }
            }
            RenderThread.Do(PLACE_TOOL, () => {
                if (SingletonPrefab<Backbone>.instance.control.currentTool != this || currentSpec != spec) {
                    return;
                }
                foreach (PlaceInfo info in placeInfos) {
                    DrawGhost(info);
                }
                voManager.Finish();
                SingletonPrefab<Backbone>.instance.gameUI.gameBar.Context(cost > 0 && !spec.HasSpec("item") ? Utility.GetMoneyString(cost) : string.Empty);
            });
        });
    }

    /// <summary>
    /// The ghost itself, its footprint squares, access arrows and, for pumps, the squares in range.
    /// </summary>
    void DrawGhost(PlaceInfo info) {
        ObjectSpec spec = info.spec;
        Vector3 offset = spec.hosting != null && !spec.hosting.CanBeHostedOnFloor() ? ImmobileData.HalfOffset : Vector3.zero;
        Vector3 lift = new Vector3(0, info.floorHeight - spec.Get<Vector3>(EventsSpec.GetCenter).y, 0);

        VisualObject ghost = voManager.PlaceVO(spec, info.coord, info.angle);
        ghost.SetIsGhost();
        ghost.boxCollider.enabled = false;
        if (info.valid) {
            ghost.SwitchToDefaultMaterials();
            ghost.SetScale(Vector3.one);
        } else {
            ghost.SwitchToDesaturatedMaterials();
            ghost.SetScale(InvalidGhostShrink);
        }
        ghost.SetPositionAndAngles(info.coord.ToVector() + lift + offset, new Vector3(0, info.angle, 0));

        if (spec.map == null) {
            return;
        }
        Store store = SingletonPrefab<Backbone>.instance.store;
        if (spec.immobile != null && !spec.immobile.occupiesEdgeOnly) {
            ObjectSpec squareSpec = store.allObjectSpecs[info.valid ? "footprintSquareValid" : "footprintSquareInvalid"];
            foreach (Coord c in spec.map.GetCoords(info.angle, new char[] { 'x', 's' })) {
                voManager.PlaceVO(squareSpec, (info.coord + c).ToVector() + lift, 0);
            }
        }
        foreach (CoordAngle access in spec.map.GetCoordsWithAngle(info.angle, new char[] { 'c' })) {
            voManager.PlaceVO(store.allObjectSpecs["accessArrow"], info.coord + access.coord, access.angle);
        }
        int range = spec.Get<int>(EventsSpec.GetPumpRange);
        if (range > 0) {
            foreach (Coord c in Coord.GetCoordsWithinRange(spec.map.GetCoords(info.angle, 'x'), info.coord, range)) {
                voManager.PlaceVO(store.allObjectSpecs["rangeSquare"], c, 0);
            }
        }
    }

    void UpdateHostHover(Vector2 mousePos) {
        VisualObject hoverVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(mousePos);
        if (hoverVO == null) {
            HideHostHover();
            return;
        }
        ObjectSpec spec = currentSpec;
        ModelThread.Do(PLACE_TOOL, () => {
            ObjectData host = hoverVO.GetAssignedObjectData();
            bool canHost = host != null && spec.hosting.CanBeHostedOn(host, (Coord)null);
            RenderThread.Do(PLACE_TOOL, () => {
                if (!canHost || SingletonPrefab<Backbone>.instance.control.currentTool != this) {
                    HideHostHover();
                } else if (currentlyHovering != hoverVO) {
                    HideHostHover();
                    currentlyHovering = hoverVO;
                    SingletonPrefab<Backbone>.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, 0);
                }
            });
        });
    }

    void HideHostHover() {
        if (currentlyHovering != null) {
            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering);
            currentlyHovering = null;
        }
    }

    public override void OnPointerDown(PointerEventData eventData) {
        if (SingletonPrefab<Backbone>.instance.control.IsToolLocked() || currentSpec == null) {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Left && !IsHostedMobile()) {
            startDrag = GetCoordForMousePos(eventData.position);
        }
    }

    public override void OnClick(PointerEventData eventData) {
        if (SingletonPrefab<Backbone>.instance.control.IsToolLocked()) {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Right) {
            // A right click first cancels a drag; with none it leaves the tool.
            if (startDrag != null) {
                startDrag = null;
                UpdateGhost(eventData.position);
            } else {
                SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
                SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
                SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("deselect_tool"));
            }
            return;
        }
        if (eventData.button != PointerEventData.InputButton.Left || currentSpec == null) {
            return;
        }
        ObjectSpec spec = currentSpec;
        if (IsHostedMobile()) {
            VisualObject hostVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(eventData.position);
            if (hostVO != null) {
                ModelThread.Do(() => {
                    ObjectData host = hostVO.GetAssignedObjectData();
                    if (host != null) {
                        ModelThread.model.CreatePlaceableOnHost(host, spec);
                    }
                });
            }
            return;
        }
        Coord end = ClampToDrag(GetCoordForMousePos(eventData.position));
        List<CoordAngle> placements = GetPlacements(startDrag ?? end, end);
        startDrag = null;
        ModelThread.Do(() => Place(spec, placements));
    }

    /// <summary>
    /// Runs on the model thread. One placement goes straight to the model so an invalid one tells
    /// the player why; of several, only the cells still valid are placed, each charged by the
    /// model, and the first is sent anyway when none is valid to give the reason.
    /// </summary>
    static void Place(ObjectSpec spec, List<CoordAngle> placements) {
        Model model = ModelThread.model;
        if (placements.Count == 1) {
            model.CreatePlaceableAtCoord(placements[0].coord, spec, placements[0].angle);
            return;
        }
        bool placedAny = false;
        foreach (CoordAngle p in placements) {
            if (model.IsPlaceValid(p.coord, spec, p.angle).valid) {
                model.CreatePlaceableAtCoord(p.coord, spec, p.angle);
                placedAny = true;
            }
        }
        if (!placedAny && placements.Count > 0) {
            model.CreatePlaceableAtCoord(placements[0].coord, spec, placements[0].angle);
        }
    }

    Coord ClampToDrag(Coord end) {
        if (startDrag == null) {
            return end;
        }
        return new Coord(Mathf.Clamp(end.m, startDrag.m - maxDrag, startDrag.m + maxDrag), Mathf.Clamp(end.n, startDrag.n - maxDrag, startDrag.n + maxDrag));
    }

    protected Coord GetCoordForMousePos(Vector2 mousePos) {
        Vector3 offset = currentSpec.hosting != null && !currentSpec.hosting.CanBeHostedOnFloor() ? -ImmobileData.HalfOffset : Vector3.zero;
        // The rotated spec centre is taken off so the object's centre, not its origin, is under the
        // cursor.
        return new Coord(SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos, 0) - Quaternion.Euler(0, angle, 0) * currentSpec.Get<Vector3>(EventsSpec.GetCenter) + offset);
    }

    int GetWrapAngle() {
        if (currentSpec.immobile == null || !currentSpec.immobile.rotatable) {
            return 0;
        }
        return Mathf.Min(currentSpec.immobile.cachedWrapAngle, 360);
    }

    void DoRotation() {
        int wrapAngle = GetWrapAngle();
        if (wrapAngle == 0) {
            angle = 0;
            return;
        }
        if (SingletonPrefab<Backbone>.instance.control.IsKeyDown(Control.Key.ROTATE_ANTICLOCKWISE)) {
            PlayRotateSound();
            angle = Utility.Mod(angle - 90, wrapAngle);
        } else if (SingletonPrefab<Backbone>.instance.control.IsKeyDown(Control.Key.ROTATE_CLOCKWISE)) {
            PlayRotateSound();
            angle = Utility.Mod(angle + 90, wrapAngle);
        }
    }

    public override void OnScroll(PointerEventData eventData) {
        if (eventData == null || currentSpec == null || GetWrapAngle() == 0) {
            base.OnScroll(eventData);
            return;
        }
        if (eventData.scrollDelta.y < 0) {
            angle = Utility.Mod(angle - 90, GetWrapAngle());
            PlayRotateSound();
        } else if (eventData.scrollDelta.y > 0) {
            angle = Utility.Mod(angle + 90, GetWrapAngle());
            PlayRotateSound();
        }
    }

    public override void OnSelectTool() {
        startDrag = null;
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(false);
    }

    public override void OnDeselectTool() {
        voManager.Clear();
        HideHostHover();
        startDrag = null;
        SingletonPrefab<Backbone>.instance.gameUI.gameBar.Context(string.Empty);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(true);
    }

    /// <summary>
    /// The first spec, in store order, that passes the test; the fixed-spec tools use it to find
    /// what they build.
    /// </summary>
    protected static ObjectSpec FindSpec(string what, System.Func<ObjectSpec, bool> test) {
        foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values) {
            if (test(spec)) {
                return spec;
            }
        }
        Debug.LogError("Error: no " + what + " spec in the store.");
        return null;
    }
}
