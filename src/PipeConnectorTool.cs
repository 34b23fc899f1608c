using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Connects a just-placed pump to tanks (or an adjacently hosted object, such as a filter, to its
/// host). The squares in the object's range are shown and what it can connect to is highlighted; a
/// left click on one connects it through the object's own ConnectTo, which joins the water systems.
/// The tool hands back to the tool it came from once the pump's tank limit is reached, nothing in
/// range is left, or on a right click. It also keeps the pipe lines drawn between connected
/// objects, which GameUI asks for while a pump or tank is highlighted.
/// </summary>
public class PipeConnectorTool : MouseTool {

    #region singleton
    private static PipeConnectorTool _instance;
    private PipeConnectorTool() { }
    public static PipeConnectorTool instance
    {
        get
        {
            if (_instance == null) { _instance = new PipeConnectorTool(); }
            return _instance;
        }
    }
    #endregion

    private static string PIPE_TOOL = "PIPE_TOOL";
    private static Color PipeColor = new Color(0.3f, 0.65f, 0.9f, 1f);
    private static Color PreviewPipeColor = new Color(0.3f, 0.65f, 0.9f, 0.5f);
    /// <summary>
    /// Lines run between points this high above the objects' origins.
    /// </summary>
    private static Vector3 PipeHeight = new Vector3(0, 1f, 0);

    public ObjectData currentObject;
    private MouseTool returnTool = NoTool.instance;
    private VOManager rangeSquares = new VOManager(false);
    private HashSet<VisualObject> highlighted = new HashSet<VisualObject>();
    private List<PipeLine> lines = new List<PipeLine>();

    class PipeLine {
        public ObjectData from;
        public ObjectData to;
        public Line line;
        public bool preview;
    }

    /// <summary>
    /// Sets the object to connect from and the tool to go back to; the caller then makes this the
    /// current tool.
    /// </summary>
    public void SetStartObjectAndTool(ObjectData o, MouseTool returnTool) {
        currentObject = o;
        this.returnTool = returnTool == this || returnTool == null ? NoTool.instance : returnTool;
        if (SingletonPrefab<Backbone>.instance.control.currentTool == this) {
            ShowRange();
        }
    }

    /// <summary>
    /// Runs on the model thread: the cells within range of the object's footprint.
    /// </summary>
    ICollection<Coord> GetRangeCoords(ObjectData o) {
        int range = o.Get<int>(Events.GetPumpRange);
        HashSet<Coord> footprint = o.map != null ? o.map.GetCoords('x') : new HashSet<Coord> { new Coord(0, 0) };
        return Coord.GetCoordsWithinRange(footprint, o.Get<Coord>(Events.GetPositionCoord), range);
    }

    /// <summary>
    /// Runs on the model thread: the objects in range that the object can still connect to.
    /// </summary>
    HashSet<ObjectData> GetConnectable(ObjectData o, ICollection<Coord> rangeCoords) {
        HashSet<ObjectData> connectable = new HashSet<ObjectData>();
        foreach (Coord c in rangeCoords) {
            ObjectData other = ModelThread.model.GetImmobileObjectAtCoord(c);
            if (other != null && other != o && o.Get<ObjectData, bool>(Events.CanConnectTo, other) && (o.pump == null || !o.pump.IsConnectedTo(other))) {
                connectable.Add(other);
            }
        }
        return connectable;
    }

    void ShowRange() {
        ObjectData o = currentObject;
        if (o == null) {
            return;
        }
        ModelThread.Do(PIPE_TOOL, () => {
            if (!o.isAlive) {
                return;
            }
            ICollection<Coord> rangeCoords = GetRangeCoords(o);
            List<VisualObject> connectableVOs = new List<VisualObject>();
            foreach (ObjectData other in GetConnectable(o, rangeCoords)) {
                connectableVOs.Add(other.GetVisualObject());
            }
            List<ObjectData> connected = o.pump != null ? new List<ObjectData>(o.pump.GetConnectedTanks()) : new List<ObjectData>();
            RenderThread.Do(PIPE_TOOL, () => {
                if (SingletonPrefab<Backbone>.instance.control.currentTool != this || currentObject != o) {
                    return;
                }
                ObjectSpec rangeSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs["rangeSquare"];
                foreach (Coord c in rangeCoords) {
                    rangeSquares.PlaceVO(rangeSpec, c, 0);
                }
                rangeSquares.Finish();
                RemoveHighlights();
                foreach (VisualObject vo in connectableVOs) {
                    if (vo != null && highlighted.Add(vo)) {
                        SingletonPrefab<Backbone>.instance.gameUI.highlightManager.AddHighlight(vo, 1);
                    }
                }
                foreach (ObjectData tank in connected) {
                    DrawLineBetween(o, tank, false);
                }
            });
        });
    }

    public override void WhileHovering(Vector2 mousePos) {
        ObjectData o = currentObject;
        VisualObject hoverVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(mousePos);
        if (o == null || hoverVO == null) {
            RemovePreviewLine();
            return;
        }
        ModelThread.Do(PIPE_TOOL + "hover", () => {
            ObjectData target = hoverVO.GetAssignedObjectData();
            bool valid = target != null && o.isAlive && GetConnectable(o, GetRangeCoords(o)).Contains(target);
            RenderThread.Do(PIPE_TOOL + "hover", () => {
                if (valid && SingletonPrefab<Backbone>.instance.control.currentTool == this) {
                    DrawLineBetween(o, target, true);
                } else {
                    RemovePreviewLine();
                }
            });
        });
    }

    public override void OnClick(PointerEventData eventData) {
        if (eventData.button == PointerEventData.InputButton.Right) {
            Finish();
            return;
        }
        if (eventData.button != PointerEventData.InputButton.Left || currentObject == null) {
            return;
        }
        ObjectData o = currentObject;
        VisualObject targetVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(eventData.position);
        if (targetVO == null) {
            return;
        }
        ModelThread.Do(() => {
            ObjectData target = targetVO.GetAssignedObjectData();
            if (target == null || target == o || !o.isAlive) {
                return;
            }
            ICollection<Coord> rangeCoords = GetRangeCoords(o);
            if (!GetConnectable(o, rangeCoords).Contains(target)) {
                RenderThread.Do(() => {
                    SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("cannotConnect"));
                });
                return;
            }
            o.Do(Events.ConnectTo, target);
            // A pump stays on until its limit is reached or nothing in range is left; anything else
            // has a single host and is done.
            bool done = o.pump == null || o.pump.connectedToUID.Count >= o.pump.GetTankLimit() || GetConnectable(o, rangeCoords).Count == 0;
            RenderThread.Do(() => {
                SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("pipe_connect"));
                RemovePreviewLine();
                DrawLineBetween(o, target, false);
                if (done) {
                    Finish();
                } else {
                    ShowRange();
                }
            });
        });
    }

    void Finish() {
        if (SingletonPrefab<Backbone>.instance.control.currentTool == this) {
            MouseTool back = returnTool;
            returnTool = NoTool.instance;
            SingletonPrefab<Backbone>.instance.control.currentTool = back;
        }
    }

    /// <summary>
    /// Draws a pipe between two objects, once per pair; a preview line (the connection under the
    /// mouse) replaces the previous preview.
    /// </summary>
    public void DrawLineBetween(ObjectData from, ObjectData to, bool preview) {
        if (from == null || to == null) {
            return;
        }
        if (preview) {
            RemovePreviewLine();
        } else {
            foreach (PipeLine p in lines) {
                if (!p.preview && ((p.from == from && p.to == to) || (p.from == to && p.to == from))) {
                    return;
                }
            }
        }
        VisualObject fromVO = from.GetVisualObject();
        VisualObject toVO = to.GetVisualObject();
        if (fromVO == null || toVO == null) {
            return;
        }
        Line line = SingletonPrefab<Backbone>.instance.worldCamera.lineManager.AddLine(fromVO.transform.position + PipeHeight, toVO.transform.position + PipeHeight, preview ? PreviewPipeColor : PipeColor);
        lines.Add(new PipeLine { from = from, to = to, line = line, preview = preview });
    }

    public void RemoveLineAssociatedWith(ObjectData o) {
        RemoveLinesWhere(p => p.from == o || p.to == o);
    }

    public void RemoveAllLines() {
        RemoveLinesWhere(p => true);
    }

    void RemovePreviewLine() {
        RemoveLinesWhere(p => p.preview);
    }

    void RemoveLinesWhere(System.Predicate<PipeLine> match) {
        foreach (PipeLine p in lines) {
            if (match(p)) {
                SingletonPrefab<Backbone>.instance.worldCamera.lineManager.RemoveLine(p.line);
            }
        }
        lines.RemoveAll(match);
    }

    /// <summary>
    /// Keeps the lines on their objects as they move, and drops lines whose object is gone.
    /// </summary>
    public void UpdateLines() {
        RemoveLinesWhere(p => !p.from.isAlive || !p.to.isAlive || p.from.GetVisualObject() == null || p.to.GetVisualObject() == null);
        foreach (PipeLine p in lines) {
            p.line.start = p.from.GetVisualObject().transform.position + PipeHeight;
            p.line.end = p.to.GetVisualObject().transform.position + PipeHeight;
        }
    }

    void RemoveHighlights() {
        foreach (VisualObject vo in highlighted) {
            if (vo != null) {
                SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(vo);
            }
        }
        highlighted.Clear();
    }

    public override void OnSelectTool() {
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(false);
        ShowRange();
    }

    public override void OnDeselectTool() {
        rangeSquares.Clear();
        RemoveHighlights();
        RemovePreviewLine();
        if (currentObject != null) {
            RemoveLineAssociatedWith(currentObject);
        }
        currentObject = null;
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(true);
    }
}
