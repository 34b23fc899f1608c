/*
 * Lets the player drag out a rectangle of grid cells to carve into floor. A left press stores
 * startCarve, hover and drag redraw the preview, and a left click sends the cells to the model's
 * CreateTilesAtCoords. The preview sorts each cell on the model thread into walls to remove, new
 * tiles or existing tiles, adds the ring of non-floor cells around the selection as new walls,
 * then draws highlights, fades walls and shows the cost on the render thread. Carves made while
 * locked is set wait in carves and are issued one at a time by FinishedPlace, which clears locked
 * once the queue is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using static FadeManager;

public class CarveTool : MouseTool {

    #region singleton
    private static CarveTool _instance;
    private CarveTool() { }
    public static CarveTool instance
    {
        get
        {
            if (_instance == null) { _instance = new CarveTool(); }
            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// A zero offset, so the mouse is projected at height 0 and nothing is subtracted.
    /// </summary>
    private static Vector3 TopOfWallOffset = new Vector3(0, 0, 0);
    private static string CARVE_TOOL = "CARVE_TOOL";
    /// <summary>
    /// The drag end is clamped to 25 cells from the start on each axis; for example a start at m 10
    /// allows m from -15 to 35.
    /// </summary>
    private static int maxSize = 25;
    private Coord startCarve;

    /// <summary>
    /// Highlight VOs of the current preview, recycled at each redraw.
    /// </summary>
    private HashSet<VisualObject> tileHighlights = new HashSet<VisualObject>();
    /// <summary>
    /// Queue of carve selections made while an earlier carve was still locked.
    /// </summary>
    private List<ICollection<Coord>> carves = new List<ICollection<Coord>>();
    private HashSet <VisualObject> fadedWalls = new HashSet<VisualObject>();
    /// <summary>
    /// Material copies made for fading, destroyed whenever the faded set changes.
    /// </summary>
    private HashSet<MaterialValue> fadeMaterials = new HashSet<MaterialValue>();

    public override void WhileHovering(Vector2 mousePos) {
        DoHighlight(mousePos);
    }

    public override void WhileDragging(PointerEventData eventData) {
        base.WhileDragging(eventData);
        if (eventData == null) {
            return;
        }

        DoHighlight(eventData.position);
    }

    /// <summary>
    /// With a carve started it previews the clamped rectangle; otherwise it previews the single
    /// cell under the mouse.
    /// </summary>
    public void DoHighlight(Vector2 mousePos) {
        if (startCarve != null) {
            AscertainCarveHighlightsAtCoords(GetAdjustedCoordsBetween(startCarve, GetClampedEndCoord(mousePos)));
        } else {
            HashSet<Coord> currentCoord = new HashSet<Coord>();
            currentCoord.Add(GetCoordForMousePos(mousePos));
            AscertainCarveHighlightsAtCoords(currentCoord);
        }
    }

    /// <summary>
    /// Gets the coords between the start carve and current point, but only if they are over minX.
    /// </summary>
    private ICollection<Coord> GetAdjustedCoordsBetween(Coord startCarve, Coord coord) {
        // Only cells with m greater than the model's minX.m are kept, or greater than -14 when no
        // model is loaded.
        HashSet<Coord> allTiles = new HashSet<Coord>();
        foreach (Coord c in Coord.Between(startCarve, coord)) {
            if (c.m > (ModelThread.model != null ? ModelThread.model.minX.m : -14)) {
                allTiles.Add(c);
            }
        }
        return allTiles;
    }
    
    public override void OnPointerDown(PointerEventData eventData) {
        if (SingletonPrefab<Backbone>.instance.control.IsToolLocked()) {
            return;
        }

        if (eventData.button == PointerEventData.InputButton.Left) {
            // Only the left button starts a selection.
            startCarve = GetCoordForMousePos(eventData.position);
        }
    }

    public override void OnClick(PointerEventData eventData) {
        if (SingletonPrefab<Backbone>.instance.control.IsToolLocked()) {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Right) {
            // A right click with a selection in progress cancels it; without one it deselects
            // every build tool.
            if (startCarve != null) {
                startCarve = null;
                DoHighlight(eventData.position);
            } else {
                leftDrag = false;
                SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
                SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("deselect_tool"));
            }
        } else if (eventData.button == PointerEventData.InputButton.Left) {
            if (startCarve == null) {
                return;
            }
            ICollection<Coord> allTiles = GetAdjustedCoordsBetween(startCarve, GetClampedEndCoord(eventData.position));

            // If a carve is already being applied, the new selection waits in the queue instead.
            if (!locked) {
                locked = true;
                DoCarve(allTiles);
            } else {
                carves.Add(allTiles);
            }
            startCarve = null;
        }
    }

    private void DoCarve(ICollection<Coord> allTiles) {
        ModelThread.Do(() => {
            ModelThread.model.CreateTilesAtCoords(allTiles, true);
        });
    }

    private Coord GetClampedEndCoord(Vector2 position) {
        Coord currentPointCoord = GetCoordForMousePos(position);

        // Each axis is clamped separately, so the selection can be up to 51 cells across.
        currentPointCoord.m = Mathf.Clamp(currentPointCoord.m, startCarve.m - maxSize, startCarve.m + maxSize);
        currentPointCoord.n = Mathf.Clamp(currentPointCoord.n, startCarve.n - maxSize, startCarve.n + maxSize);

        return currentPointCoord;
    }

    public void ResetHighlight() {
        foreach (VisualObject VO in tileHighlights) {
            VO.Recycle();
        }
        tileHighlights.Clear();
        // Clearing the highlights also clears the game bar's cost text.
        SingletonPrefab<Backbone>.instance.gameUI.gameBar.Context(string.Empty);
    }

    public void AscertainCarveHighlightsAtCoords(ICollection<Coord> coords) {

        // Find non deletable BOUNDARY!
        HashSet<Coord> annulusCoords = new HashSet<Coord>();

        // Collects cells adjacent to the selection but outside it; those that turn out not to be
        // floor are shown as new walls.
        foreach(Coord carveCoord in coords)
        {
            foreach(Coord adjacent in carveCoord.Adjacents())
            {
                if(!coords.Contains(adjacent))
                {
                    annulusCoords.Add(adjacent);
                }
            }
        }

        ModelThread.Do(CARVE_TOOL, () => {
            List<Coord> wallsList = new List<Coord>();
            List<Coord> tileCoords = new List<Coord>();
            List<Coord> emptyCoords = new List<Coord>();
            HashSet<VisualObject> wallVOs = new HashSet<VisualObject>();

            foreach (Coord coord in coords) {
                // Non-floor cells become new tiles, floor cells holding a wall are walls to
                // remove, and other floor cells are existing tiles.
                if (!ModelThread.model.IsFloor(coord)) {
                    emptyCoords.Add(coord);
                } else {
                    ObjectData floorData = ModelThread.model.GetImmobileObjectAtCoord(coord);
                    if (floorData != null && floorData.wall != null) {
                        wallsList.Add(coord);
                        wallVOs.Add(floorData.Get<VisualObject>(Events.GetVisualObject));
                    } else {
                        tileCoords.Add(coord);
                    }
                }
            }

            List<Coord> newWallsList = new List<Coord>();

            foreach (Coord coord in annulusCoords)
            {
                if (!ModelThread.model.IsFloor(coord))
                {
                    newWallsList.Add(coord);
                }
            }

            // The lists are drawn on the render thread under the same key as the model job.
            RenderThread.Do(CARVE_TOOL, () => {
                DrawCarveHighlightsAtCoords(wallsList, tileCoords, emptyCoords, wallVOs, newWallsList);
            });
        });
    }

    public void DrawCarveHighlightsAtCoords(List<Coord> wallCoords, List<Coord> tileCoords, List<Coord> emptyCoords, HashSet<VisualObject> wallVOs, List<Coord> newWallsList) {
        // Check that the current tool is the carve tool
        if (SingletonPrefab<Backbone>.instance.control.currentTool != instance) {
            return;
        }
        ResetHighlight();

        // The cost counts walls removed and empty cells filled; existing tiles are highlighted but
        // not counted. For example, 3 walls and 2 empty cells give a cost of 5.
        int cost = 0;
        ObjectSpec wToDeleteHighlightSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["wallToDeleteHighlight"];
        foreach (Coord wallCoord in wallCoords) {
            VisualObject highlight = MouseTool.CreateVOAt(wToDeleteHighlightSpec, wallCoord);
            highlight.transform.position = wallCoord.ToVector();
            tileHighlights.Add(highlight);
            cost++;
        }

        SetFadedWalls(wallVOs);

        ObjectSpec nTileHighlightSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["newTileHighlight"];
        foreach (Coord emptyCoord in emptyCoords) {
            VisualObject highlight = MouseTool.CreateVOAt(nTileHighlightSpec, emptyCoord);
            highlight.transform.position = emptyCoord.ToVector();
            tileHighlights.Add(highlight);
            cost++;
        }

        foreach (Coord hollowTile in tileCoords) {
            VisualObject highlight = MouseTool.CreateVOAt(nTileHighlightSpec, hollowTile);
            highlight.transform.position = hollowTile.ToVector();
            tileHighlights.Add(highlight);
        }

        ObjectSpec nWallHighlightSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["newWallHighlight"];
        foreach (Coord wallCoord in newWallsList)
        {
            VisualObject highlight = MouseTool.CreateVOAt(nWallHighlightSpec, wallCoord);
            highlight.transform.position = wallCoord.ToVector();
            tileHighlights.Add(highlight);
        }

        if (cost > 0) {
            // The bar shows the unit expansion cost, the cell count and their product.
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.Context(SS.Get("carving", Utility.GetMoneyString(ModelThread.model.costData.GetCostOfExpanding(), 1.0f), cost,
                Utility.GetMoneyString(ModelThread.model.costData.GetCostOfExpanding() * cost, 1.0f)));
        }
    }

    private void SetFadedWalls(HashSet<VisualObject> wallVOs) {
        // An unchanged wall set keeps its faded materials instead of rebuilding them.
        if (wallVOs.SetEquals(fadedWalls))
        {
            return;
        }

        foreach (VisualObject vo in fadedWalls) {
            vo.SwitchToDefaultMaterials();
        }
        // The old copies are destroyed only after the previous walls are switched back to default
        // materials.
        ClearUpFadedMaterials();
        
        foreach (VisualObject vo in wallVOs) {
            vo.SwitchToFadeMaterials(fadeMaterials);
        }
        // Every material gathered by the switch is set to alpha 0.3.
        foreach (MaterialValue mv in fadeMaterials) {
            mv.m.color = mv.m.color.SetAlpha(0.3f);
        }

        fadedWalls = wallVOs;
    }

    private Coord GetCoordForMousePos(Vector3 mousePos) {
        return new Coord(SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos, TopOfWallOffset.y) - TopOfWallOffset);
    }

    private void ClearUpFadedMaterials() {
        foreach(MaterialValue mv in fadeMaterials) {
            // The copies are Unity objects, so they are destroyed explicitly rather than just
            // dropped from the set.
            Object.Destroy(mv.m);
        }
        fadeMaterials.Clear();
    }

    /// <summary>
    /// Issues at most one queued carve per call, oldest first, and unlocks the tool once none
    /// remain.
    /// </summary>
    public void FinishedPlace() {
        if(fadeMaterials.Count > 0){
            ClearUpFadedMaterials();
        }

        if (carves.Count > 0)
        {
            DoCarve(carves[0]);
            carves.RemoveAt(0);
        } else
        {
            locked = false;
        }
    }

    public override void OnDeselectTool() {
        ResetHighlight();
        startCarve = null;
        foreach (VisualObject vo in fadedWalls) {
            vo.SwitchToDefaultMaterials();
        }
        // Leaves plan mode, which OnSelectTool turned on.
        SingletonPrefab<Backbone>.instance.worldCamera.SetPlanMode(false);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(true);
    }

    public override void OnSelectTool() {
        Debug.Log("Carve Selected");
        SingletonPrefab<Backbone>.instance.worldCamera.SetPlanMode(true);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(false);
    }
}
