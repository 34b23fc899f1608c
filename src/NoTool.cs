/*
 * Default tool with nothing selected: hovering highlights a selectable object, and a left click
 * opens that object's window. Object data is read in work queued to the model thread. Highlight
 * and window changes are then queued to the render thread. Objects tagged "unselectable" are
 * ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class NoTool : MouseTool
{
    public static NoTool instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NoTool();
            }
            return _instance;
        }
    }

    private static NoTool _instance;

    private NoTool() { }

    private VisualObject currentlyHovering;
    private static string NO_TOOL = "NO_TOOL";

    public override void WhileHovering(Vector2 mousePos)
    {
        VisualObject selectVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(mousePos, true);
        if (selectVO != null)
        {
            System.Action A = () =>
            {
                ObjectData dataRC = selectVO.GetAssignedObjectData();
                System.Action B_RENDER = () =>
                {
                    // The check runs inside the render work, so it sees the current tool at that
                    // moment. If the check fails, any existing highlight is removed.
                    if (dataRC != null && !dataRC.HasTag("unselectable") && SingletonPrefab<Backbone>.instance.control.currentTool == this)
                    {
                        SwitchToSelectMaterial(selectVO);
                        return;
                    }
                    else
                    {
                        HideHighlight();
                    }
                };
                RenderThread.Do(NO_TOOL, B_RENDER);
            };
            ModelThread.Do(NO_TOOL, A);
        }
        else
        {
            HideHighlight();
        }
    }

    public void SwitchToSelectMaterial(VisualObject selectVO)
    {
        if (SingletonPrefab<Backbone>.instance.control.currentTool != NoTool.instance)
        {
            // no longer the current tool
            return;
        }
        // Hovering calls this on each pass, so returning here keeps an existing highlight in place
        // instead of removing and re-adding it.
        if (currentlyHovering == selectVO)
        {
            // no need to switch
            return;
        }

        // Removes the previous object's highlight before recording the new one, so at most one
        // object is highlighted by this tool at a time.
        HideHighlight();

        currentlyHovering = selectVO;
        SingletonPrefab<Backbone>.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, 0);
    }

    public void HideHighlight()
    {
        if (currentlyHovering != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering);
            currentlyHovering = null;
        }
    }

    public override void OnClick(PointerEventData eventData)
    {
        // Every click first deselects all tools, whatever the button. Only a left click on a
        // selectable object goes on to open a window.
        SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();

        VisualObject selectVO = SingletonPrefab<Backbone>.instance.control.RayCastForVisualObject(eventData.position, true);
        if (selectVO != null)
        {
            System.Action A = () =>
            {
                ObjectData dataOC = selectVO.GetAssignedObjectData();
                if (dataOC != null && !dataOC.HasTag("unselectable"))
                {
                    System.Action B_RENDER = () =>
                    {
                        // The button is checked inside the render work, so other buttons pass the
                        // data check but open nothing.
                        if (eventData.button == PointerEventData.InputButton.Left)
                        {
                            SingletonPrefab<Backbone>.instance.gameUI.windowManager.OpenWindow(dataOC);
                        }
                    };
                    RenderThread.Do(B_RENDER);
                }
            };
            ModelThread.Do(A);
        }
    }

    private Coord GetCoordForMousePos(Vector3 mousePos)
    {
        return new Coord(SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition((Vector2)mousePos, 0));
    }

    public override void OnDeselectTool()
    {
        // Leaving this tool removes any highlight it added. OnSelectTool has nothing to set up.
        HideHighlight();
    }

    public override void OnSelectTool()
    {
    }
}
