/*
 * Painting runs in two steps on two threads. A hover raycasts for a visual object, checks on the
 * model thread whether its ObjectData has paintable data, then changes the highlight on the render
 * thread. A left click or each left-drag event calls PaintAt, which hands the theme to
 * PaintableData.SetTheme on the model thread and plays a sound back on the render thread. SetTheme
 * must be called first, since PaintAt does nothing while theme is null; a right click drops the
 * tool for NoTool.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Paints the theme of the chosen paint card onto paintable objects (walls, floors and the like):
/// hovering highlights what can take paint, a left click, or a left drag across several, paints
/// them on the model thread through their PaintableData.
/// </summary>
public class PaintTool : MouseTool {

    #region singleton
    private static PaintTool _instance;
    private PaintTool() { }
    public static PaintTool instance
    {
        get
        {
            // Created on first use; the constructor is private, so this is the only instance.
            if (_instance == null) { _instance = new PaintTool(); }
            return _instance;
        }
    }
    #endregion

    private static string PAINT_TOOL = "PAINT_TOOL";
    private string theme;
    /// <summary>
    /// The one object now highlighted, or null; HideHighlight removes its highlight and clears it.
    /// </summary>
    private VisualObject currentlyHovering;

    public void SetTheme(string theme) {
        this.theme = theme;
    }

    public override void WhileHovering(Vector2 mousePos) {
        VisualObject hoverVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(mousePos);
        if (hoverVO == null) {
            HideHighlight();
            return;
        }
        ModelThread.Do(PAINT_TOOL, () => {
            ObjectData o = hoverVO.GetAssignedObjectData();
            bool paintable = o != null && o.paintable != null;
            RenderThread.Do(PAINT_TOOL, () => {
                // The tool may have been switched between the hover and this callback, so the
                // current tool is checked again and the highlight removed if it is no longer this
                // one.
                if (!paintable || SingletonPrefab<Backbone>.instance.control.currentTool != instance) {
                    HideHighlight();
                } else if (currentlyHovering != hoverVO) {
                    HideHighlight();
                    currentlyHovering = hoverVO;
                    SingletonPrefab<Backbone>.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, 0);
                }
            });
        });
    }

    public override void WhileDragging(PointerEventData eventData) {
        base.WhileDragging(eventData);
        // Only left drags paint, each event painting whatever is under the pointer.
        if (eventData != null && leftDrag) {
            PaintAt(eventData.position);
        }
    }

    public override void OnClick(PointerEventData eventData) {
        if (eventData.button == PointerEventData.InputButton.Right) {
            SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
            SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("deselect_tool"));
        } else if (eventData.button == PointerEventData.InputButton.Left) {
            PaintAt(eventData.position);
        }
    }

    /// <summary>
    /// Objects already in the theme are skipped, so dragging over one paints it once.
    /// </summary>
    void PaintAt(Vector2 mousePos) {
        VisualObject vo = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(mousePos);
        if (vo == null || theme == null) {
            return;
        }
        // Copied so the queued action paints the theme chosen at click time, even if SetTheme runs
        // before it does.
        string paintTheme = theme;
        ModelThread.Do(() => {
            ObjectData o = vo.GetAssignedObjectData();
            // The sound plays only when a theme actually changed.
            if (o != null && o.paintable != null && o.paintable.theme != paintTheme) {
                o.paintable.SetTheme(paintTheme);
                RenderThread.Do(() => {
                    SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("paint"));
                });
            }
        });
    }

    void HideHighlight() {
        if (currentlyHovering != null) {
            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering);
            currentlyHovering = null;
        }
    }

    public override void OnSelectTool() {
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(false);
    }

    /// <summary>
    /// Clears any highlight so none stays after the tool is gone, and makes the bubbles clickable
    /// again.
    /// </summary>
    public override void OnDeselectTool() {
        HideHighlight();
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(true);
    }
}
