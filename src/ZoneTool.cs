using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Edits the squares of staff work zones with ZoneUI open beside it. The current zone is shown in
/// its colour and the other zones faintly; a rectangle dragged with the left button is added to the
/// current zone through ZoneManager, or cleared from it when the drag starts on one of its squares.
/// Only floor without a wall can be zoned; the "everywhere" zone is not editable.
/// </summary>
public class ZoneTool : MouseTool {

    #region singleton
    private static ZoneTool _instance;
    private ZoneTool() { }
    public static ZoneTool instance
    {
        get
        {
            if (_instance == null) { _instance = new ZoneTool(); }
            return _instance;
        }
    }
    #endregion

    private static string ZONE_TOOL = "ZONE_TOOL";
    private static string ZONE_TOOL_DRAW = "ZONE_TOOL_DRAW";
    private static float OtherZoneAlpha = 0.2f;
    private static float CurrentZoneAlpha = 0.5f;
    private static float HoverZoneAlpha = 0.8f;
    /// <summary>
    /// A drag reaches at most 25 squares from its start on each axis, as with carving.
    /// </summary>
    private static int maxSize = 25;

    private Zone currentZone;
    private Coord startPaint;
    private ZoneHighlight currentZoneSquares = new ZoneHighlight();
    private ZoneHighlight otherZoneSquares = new ZoneHighlight();
    private ZoneHighlight hoverZoneSquares = new ZoneHighlight();
    private ZoneHighlight singleZoneSquares = new ZoneHighlight();
    private VOManager dragSquares = new VOManager(false);

    public void SetCurrentZone(Zone zone) {
        currentZone = zone;
        Redraw();
    }

    public bool IsCurrentZone(int uid) {
        return currentZone != null && currentZone.uid == uid;
    }

    /// <summary>
    /// Shows one zone's squares while the tool is not in use (hovering a staff member's zone
    /// button); HideSingleZone takes them away.
    /// </summary>
    public void HighlightSingleZone(Zone zone) {
        DrawZone(zone, singleZoneSquares, CurrentZoneAlpha);
    }

    public void HideSingleZone(Zone zone) {
        singleZoneSquares.shown = null;
        singleZoneSquares.Clear();
    }

    /// <summary>
    /// Brings out one zone's squares while its toggle in ZoneUI is hovered.
    /// </summary>
    public void HighlightCurrentZone(Zone zone) {
        DrawZone(zone, hoverZoneSquares, HoverZoneAlpha);
    }

    public void UnhighlightCurrentZone(Zone zone) {
        hoverZoneSquares.shown = null;
        hoverZoneSquares.Clear();
    }

    /// <summary>
    /// Copies the zone's squares on the model thread and draws them on the render thread, unless
    /// the highlight was taken away in between.
    /// </summary>
    void DrawZone(Zone zone, ZoneHighlight squares, float alpha) {
        if (zone == null || !zone.isEditable) {
            return;
        }
        squares.shown = zone;
        ModelThread.Do(() => {
            ICollection<Coord> coords = zone.GetCopyOfCoords();
            Color color = zone.GetColor();
            RenderThread.Do(() => {
                if (squares.shown == zone) {
                    squares.Draw(coords, color.SetAlpha(alpha));
                }
            });
        });
    }

    /// <summary>
    /// Redraws the current zone and, faintly, the squares of all the others.
    /// </summary>
    void Redraw() {
        Zone zone = currentZone;
        ModelThread.Do(ZONE_TOOL_DRAW, () => {
            ICollection<Coord> coords = zone != null ? zone.GetCopyOfCoords() : new HashSet<Coord>();
            Color color = zone != null ? zone.GetColor() : Color.white;
            ICollection<Coord> others = ModelThread.model.playerData.zoneManager.GetAllZoneCoordsExcept(zone);
            RenderThread.Do(ZONE_TOOL_DRAW, () => {
                if (SingletonPrefab<Backbone>.instance.control.currentTool != instance) {
                    return;
                }
                currentZoneSquares.Draw(coords, color.SetAlpha(CurrentZoneAlpha));
                otherZoneSquares.Draw(others, Color.white.SetAlpha(OtherZoneAlpha));
            });
        });
    }

    public override void WhileHovering(Vector2 mousePos) {
        DrawDrag(mousePos);
    }

    public override void WhileDragging(PointerEventData eventData) {
        base.WhileDragging(eventData);
        if (eventData != null) {
            DrawDrag(eventData.position);
        }
    }

    /// <summary>
    /// Marks the squares the drag would change: new-tile squares where it adds, wall-to-delete
    /// squares where it clears.
    /// </summary>
    void DrawDrag(Vector2 mousePos) {
        Zone zone = currentZone;
        if (zone == null) {
            return;
        }
        Coord end = GetEndCoord(mousePos);
        Coord start = startPaint ?? end;
        ICollection<Coord> coords = GetCoordsBetween(start, end);
        ModelThread.Do(ZONE_TOOL, () => {
            bool clearing = zone.ContainsCoordStrict(start);
            List<Coord> zonable = GetZonableCoords(coords);
            RenderThread.Do(ZONE_TOOL, () => {
                if (SingletonPrefab<Backbone>.instance.control.currentTool != instance) {
                    return;
                }
                ObjectSpec spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[clearing ? "wallToDeleteHighlight" : "newTileHighlight"];
                foreach (Coord c in zonable) {
                    dragSquares.PlaceVO(spec, c, 0);
                }
                dragSquares.Finish();
            });
        });
    }

    public override void OnPointerDown(PointerEventData eventData) {
        if (eventData.button == PointerEventData.InputButton.Left) {
            startPaint = GetCoordForMousePos(eventData.position);
        }
    }

    public override void OnClick(PointerEventData eventData) {
        if (eventData.button == PointerEventData.InputButton.Right) {
            if (startPaint != null) {
                startPaint = null;
            } else {
                SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
                SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("deselect_tool"));
            }
            return;
        }
        if (eventData.button != PointerEventData.InputButton.Left || startPaint == null) {
            return;
        }
        Zone zone = currentZone;
        Coord start = startPaint;
        ICollection<Coord> coords = GetCoordsBetween(start, GetEndCoord(eventData.position));
        startPaint = null;
        if (zone == null) {
            return;
        }
        ModelThread.Do(() => {
            if (!zone.isEditable) {
                RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("everywhereNotEditable")));
                return;
            }
            ZoneManager zoneManager = ModelThread.model.playerData.zoneManager;
            if (zone.ContainsCoordStrict(start)) {
                zoneManager.RemoveCoordsFromZone(zone, coords);
            } else {
                zoneManager.AddCoordsToZone(zone, GetZonableCoords(coords));
            }
            RenderThread.Do(() => {
                SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("tile_place"));
                Redraw();
            });
        });
    }

    /// <summary>
    /// Runs on the model thread: the squares of the set that are floor without a wall on them.
    /// </summary>
    static List<Coord> GetZonableCoords(ICollection<Coord> coords) {
        List<Coord> zonable = new List<Coord>();
        foreach (Coord c in coords) {
            if (ModelThread.model.IsFloor(c)) {
                ObjectData immobile = ModelThread.model.GetImmobileObjectAtCoord(c);
                if (immobile == null || immobile.wall == null) {
                    zonable.Add(c);
                }
            }
        }
        return zonable;
    }

    static ICollection<Coord> GetCoordsBetween(Coord a, Coord b) {
        HashSet<Coord> coords = new HashSet<Coord>();
        for (int m = Mathf.Min(a.m, b.m); m <= Mathf.Max(a.m, b.m); m++) {
            for (int n = Mathf.Min(a.n, b.n); n <= Mathf.Max(a.n, b.n); n++) {
                coords.Add(new Coord(m, n));
            }
        }
        return coords;
    }

    Coord GetEndCoord(Vector2 mousePos) {
        Coord c = GetCoordForMousePos(mousePos);
        if (startPaint == null) {
            return c;
        }
        return new Coord(Mathf.Clamp(c.m, startPaint.m - maxSize, startPaint.m + maxSize), Mathf.Clamp(c.n, startPaint.n - maxSize, startPaint.n + maxSize));
    }

    Coord GetCoordForMousePos(Vector2 mousePos) {
        return new Coord(SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos, 0));
    }

    public override void OnSelectTool() {
        startPaint = null;
        singleZoneSquares.Clear();
        SingletonPrefab<Backbone>.instance.gameUI.zoneUI.gameObject.SetActive(true);
        SingletonPrefab<Backbone>.instance.gameUI.zoneUI.Populate();
        SingletonPrefab<Backbone>.instance.worldCamera.SetPlanMode(true);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(false);
        Redraw();
    }

    public override void OnDeselectTool() {
        startPaint = null;
        currentZoneSquares.Clear();
        otherZoneSquares.Clear();
        hoverZoneSquares.shown = null;
        hoverZoneSquares.Clear();
        dragSquares.Clear();
        SingletonPrefab<Backbone>.instance.gameUI.zoneUI.gameObject.SetActive(false);
        SingletonPrefab<Backbone>.instance.worldCamera.SetPlanMode(false);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(true);
    }

    /// <summary>
    /// A set of square highlights in one colour: tile highlights switched to fade materials that are
    /// tinted, and destroyed again with the squares.
    /// </summary>
    class ZoneHighlight {
        public Zone shown;
        List<VisualObject> squares = new List<VisualObject>();
        HashSet<FadeManager.MaterialValue> materials = new HashSet<FadeManager.MaterialValue>();

        public void Draw(ICollection<Coord> coords, Color color) {
            Clear();
            ObjectSpec spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["newTileHighlight"];
            foreach (Coord c in coords) {
                VisualObject vo = MouseTool.CreateVOAt(spec, c);
                vo.transform.position = c.ToVector();
                vo.SwitchToFadeMaterials(materials);
                squares.Add(vo);
            }
            foreach (FadeManager.MaterialValue mv in materials) {
                mv.m.color = color;
            }
        }

        /// <summary>
        /// The squares go back to their own materials before the tinted ones are destroyed.
        /// </summary>
        public void Clear() {
            foreach (VisualObject vo in squares) {
                vo.SwitchToDefaultMaterials();
                vo.Recycle();
            }
            squares.Clear();
            foreach (FadeManager.MaterialValue mv in materials) {
                Object.Destroy(mv.m);
            }
            materials.Clear();
        }
    }
}
