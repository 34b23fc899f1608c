using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Fill-in tool, the reverse of CarveTool: a rectangle dragged over the floor is walled in, and
/// floor left enclosed by walls goes back to rock (Model.CreateWallsAtCoords). Like carving, only
/// one fill runs at a time; later ones queue until FinishedPlace.
/// </summary>
public class WallTool : MouseTool {

    #region singleton
    private static WallTool _instance;
    private WallTool() { }
    public static WallTool instance
    {
        get
        {
            if (_instance == null) { _instance = new WallTool(); }
            return _instance;
        }
    }
    #endregion

    /// <summary>
    /// Price of each wall added or tile filled, from the model's capital cost.
    /// </summary>
    public static int CostOfWalling
    {
        get { return ModelThread.model.costData.GetCostOfWalling(); }
    }

    private static string WALL_TOOL = "WALL_TOOL";
    /// <summary>
    /// A drag reaches at most 25 tiles from its start on each axis, as with carving.
    /// </summary>
    private static int maxSize = 25;
    private Coord startWall;
    private List<ICollection<Coord>> fills = new List<ICollection<Coord>>();
    private VOManager highlights = new VOManager(false);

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

    public override void OnPointerDown(PointerEventData eventData) {
        if (SingletonPrefab<Backbone>.instance.control.IsToolLocked()) {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Left) {
            startWall = GetCoordForMousePos(eventData.position);
        }
    }

    public override void OnClick(PointerEventData eventData) {
        if (SingletonPrefab<Backbone>.instance.control.IsToolLocked()) {
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Right) {
            if (startWall != null) {
                startWall = null;
                DoHighlight(eventData.position);
            } else {
                leftDrag = false;
                SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
                SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("deselect_tool"));
            }
        } else if (eventData.button == PointerEventData.InputButton.Left && startWall != null) {
            ICollection<Coord> coords = GetCoordsBetween(startWall, GetClampedEndCoord(eventData.position));
            if (!locked) {
                locked = true;
                DoWall(coords);
            } else {
                fills.Add(coords);
            }
            startWall = null;
        }
    }

    private void DoWall(ICollection<Coord> coords) {
        ModelThread.Do(() => {
            ModelThread.model.CreateWallsAtCoords(coords, true);
        });
    }

    /// <summary>
    /// Called when a fill's animation ends (or when it changed nothing or could not be paid for):
    /// starts the next queued fill, or releases the lock.
    /// </summary>
    public void FinishedPlace() {
        if (fills.Count > 0) {
            ICollection<Coord> next = fills[0];
            fills.RemoveAt(0);
            DoWall(next);
        } else {
            locked = false;
        }
    }

    void DoHighlight(Vector2 mousePos) {
        Coord end = startWall != null ? GetClampedEndCoord(mousePos) : GetCoordForMousePos(mousePos);
        ICollection<Coord> coords = GetCoordsBetween(startWall ?? end, end);
        ModelThread.Do(WALL_TOOL, () => {
            // Empty floor gets a new wall; floor holding anything but a wall is left alone.
            List<Coord> newWalls = new List<Coord>();
            foreach (Coord c in coords) {
                if (ModelThread.model.IsFloor(c) && ModelThread.model.GetImmobileObjectAtCoord(c) == null) {
                    newWalls.Add(c);
                }
            }
            int unit = CostOfWalling;
            int cost = newWalls.Count * unit;
            RenderThread.Do(WALL_TOOL, () => {
                if (SingletonPrefab<Backbone>.instance.control.currentTool != instance) {
                    return;
                }
                ObjectSpec wallHighlight = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["newWallHighlight"];
                foreach (Coord c in newWalls) {
                    highlights.PlaceVO(wallHighlight, c, 0);
                }
                highlights.Finish();
                SingletonPrefab<Backbone>.instance.gameUI.gameBar.Context(cost > 0 ? SS.Get("walling", Utility.GetMoneyString(unit, 1.0f), newWalls.Count, Utility.GetMoneyString(cost, 1.0f)) : string.Empty);
            });
        });
    }

    private ICollection<Coord> GetCoordsBetween(Coord a, Coord b) {
        return new HashSet<Coord>(Coord.Between(a, b));
    }

    private Coord GetClampedEndCoord(Vector2 position) {
        Coord c = GetCoordForMousePos(position);
        return new Coord(Mathf.Clamp(c.m, startWall.m - maxSize, startWall.m + maxSize), Mathf.Clamp(c.n, startWall.n - maxSize, startWall.n + maxSize));
    }

    private Coord GetCoordForMousePos(Vector2 mousePos) {
        return new Coord(SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos, 0));
    }

    public override void OnSelectTool() {
        SingletonPrefab<Backbone>.instance.worldCamera.SetPlanMode(true);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(false);
    }

    public override void OnDeselectTool() {
        highlights.Clear();
        startWall = null;
        SingletonPrefab<Backbone>.instance.gameUI.gameBar.Context(string.Empty);
        SingletonPrefab<Backbone>.instance.worldCamera.SetPlanMode(false);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(true);
    }
}
