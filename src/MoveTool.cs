/*
 * Move tool, held as one lazily created instance: hovering highlights a movable object, and a left
 * click asks the player's hand to pick it up. The raycast runs on the calling thread. The object
 * data check is queued to the model thread, and the highlight change is then queued to the render
 * thread. Objects with a floor, wall or entrance part are never treated as movable. A right click
 * leaves the tool.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class MoveTool : MouseTool
{
    /// <summary>
    /// The instance is created on first access, and the private constructor prevents any other
    /// instance. SwitchToMoveMaterial compares the current tool against this instance.
    /// </summary>
    public static MoveTool instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MoveTool();
            }
            return _instance;
        }
    }

    private static MoveTool _instance;

    private MoveTool() { }

    public override void OnDeselectTool()
    {
        HideHighlight();

        // Restores the default cursor with a null texture and re-enables world UI bubbles, undoing
        // OnSelectTool.
        Cursor.SetCursor((Texture2D)null, new Vector2(6f, 1f), CursorMode.Auto);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(true);
    }

    public override void OnSelectTool()
    {
        // Uses the same hotspot (6,1) as the restore in OnDeselectTool. Bubbles cannot be
        // interacted with while this tool is active.
        Cursor.SetCursor(SingletonPrefab<Backbone>.instance.resourceManager.GetCursor("cursor_move"), new Vector2(6f, 1f), CursorMode.Auto);
        SingletonPrefab<Backbone>.instance.worldUI.SetBubblesInteractable(false);
    }

    /// <summary>
    /// Holds the object highlighted by this tool, or null. SwitchToMoveMaterial sets it, and
    /// HideHighlight clears it after removing the highlight.
    /// </summary>
    private VisualObject currentlyHovering;
    private static string MOVE_TOOL = "MOVE_TOOL";

    public override void WhileHovering(Vector2 mousePos)
    {
        VisualObject moveVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(mousePos);
        if (moveVO != null)
        {
            System.Action A = () =>
            {
                ObjectData dataMOVE = moveVO.GetAssignedObjectData();
                // Only objects that have data and no floor, wall or entrance part can be
                // highlighted. Any other object clears the current highlight.
                if (dataMOVE != null && dataMOVE.floor == null && dataMOVE.wall == null && dataMOVE.entrance == null)
                {
                    // If the object is already highlighted, no render work is queued, so a steady
                    // hover does not remove and re-add the highlight every frame.
                    if (moveVO != currentlyHovering)
                    {
                        System.Action B_RENDER = () =>
                        {
                            HideHighlight();
                            SwitchToMoveMaterial(moveVO);
                        };
                        RenderThread.Do(MOVE_TOOL, B_RENDER);
                    }
                }
                else
                {
                    System.Action B_RENDER = () =>
                    {
                        HideHighlight();
                    };
                    RenderThread.Do(MOVE_TOOL, B_RENDER);
                }
            };
            ModelThread.Do(MOVE_TOOL, A);
        }
        else
        {
            // When nothing is under the cursor, the highlight is cleared directly on the calling
            // thread.
            HideHighlight();
        }
    }

    public void SwitchToMoveMaterial(VisualObject moveVO)
    {
        if (SingletonPrefab<Backbone>.instance.control.currentTool != MoveTool.instance)
        {
            // no longer the move tool
            return;
        }

        // Recorded before the highlight is added, so HideHighlight can later remove exactly this
        // one.
        currentlyHovering = moveVO;

        SingletonPrefab<Backbone>.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, 0);
    }

    private void HideHighlight()
    {
        if (currentlyHovering != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering);
            currentlyHovering = null;
        }
    }

    public override void OnClick(PointerEventData eventData)
    {
        // A right click drops the tool and plays the deselect sound instead of picking anything
        // up.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("deselect_tool"));
        }
        else
        {
            VisualObject selectVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(eventData.position);
            if (selectVO != null)
            {
                System.Action A = () =>
                {
                    ObjectData dataE = selectVO.GetAssignedObjectData();
                    // Applies the same movability rule as hovering, and passes this tool to the
                    // pick-up request along with the data.
                    if (dataE != null && dataE.floor == null && dataE.wall == null && dataE.entrance == null)
                    {
                        ModelThread.model.playerData.handData.AttemptPickUp(dataE, this);
                    }
                };
                ModelThread.Do(A);
            }
        }
    }

    private Coord GetCoordForMousePos(Vector3 mousePos)
    {
        return new Coord(SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition((Vector2)mousePos, 0));
    }
}
