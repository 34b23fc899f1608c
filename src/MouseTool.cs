/*
 * Base class for mouse tools: it turns pointer events and per-frame polling into hover, click,
 * drag, scroll and camera actions. The non-virtual entry points update shared static flags and
 * then call virtual hooks, which concrete tools override. The flags are static, so drag, modifier
 * and enter state stay the same when the current tool changes. Hovering and modifier-driven orbit
 * and zoom are driven only from Update.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public abstract class MouseTool
{
    /// <summary>
    /// Set by OnPointerEnter and OnPointerExit, and required by Update before any hover call.
    /// </summary>
    public static bool entered = false;
    /// <summary>
    /// There is one flag per button, set in OnDrag and cleared in OnEndDrag. While any flag is set,
    /// Update skips hovering.
    /// </summary>
    public static bool leftDrag = false;
    public static bool rightDrag = false;
    public static bool middleDrag = false;

    public static bool orbitModifier = false;
    /// <summary>
    /// Holds the mouse position at the previous orbit step. WhileDragging subtracts it from the
    /// current position to get the delta, then stores the new position; zoomLast works the same way
    /// for zooming.
    /// </summary>
    public static Vector2 orbitLast;

    public static bool zoomModifier = false;
    public static Vector2 zoomLast;

    /// <summary>
    /// The setter stores the value and then reports it, with this tool, to the control.
    /// </summary>
    public bool locked
    {
        get
        {
            return _locked;
        }
        set
        {
            _locked = value;
            SingletonPrefab<Backbone>.instance.control.SetToolLocked(this, value);
        }
    }
    private bool _locked = false;

    public void Update()
    {
        // The start position is captured on the frame the key goes down, so the first delta is
        // measured from the press point rather than from a stale position.
        if (SingletonPrefab<Backbone>.instance.control.IsKeyDown(Control.Key.ORBIT_MODIFIER))
        {
            orbitModifier = true;
            orbitLast = Input.mousePosition;
        }
        if (SingletonPrefab<Backbone>.instance.control.IsKeyUp(Control.Key.ORBIT_MODIFIER))
        {
            orbitModifier = false;
        }
        if (SingletonPrefab<Backbone>.instance.control.IsKeyDown(Control.Key.ZOOM_MODIFIER))
        {
            zoomModifier = true;
            zoomLast = Input.mousePosition;
        }
        if (SingletonPrefab<Backbone>.instance.control.IsKeyUp(Control.Key.ZOOM_MODIFIER))
        {
            zoomModifier = false;
        }

        // Zoom takes priority over orbit, which takes priority over hover. Null event data is
        // enough because OnScroll and WhileDragging read only Input.mousePosition while their
        // modifier flag is set.
        if(zoomModifier)
        {
            OnScroll(null);
        }
        else if (orbitModifier)
        {
            WhileDragging(null);
        }
        else if (entered && !leftDrag && !rightDrag && !middleDrag)
        {
            WhileHovering(Input.mousePosition);
        }
    }

    public virtual void WhileHovering(Vector2 mousePos)
    {

    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // OnDrag has set these flags, so releasing after a right or middle drag is not treated as
        // a click. A left drag does not block OnClick.
        if(rightDrag || middleDrag)
        {
            // drag release
            return;
        }
        OnClick(eventData);
    }

    public virtual void OnClick(PointerEventData eventData)
    {

    }

    public void OnDrag(PointerEventData eventData)
    {
        if(eventData.button == PointerEventData.InputButton.Left)
        {
            leftDrag = true;
        }
        else if(eventData.button == PointerEventData.InputButton.Right)
        {
            rightDrag = true;
        }
        else if(eventData.button == PointerEventData.InputButton.Middle)
        {
            middleDrag = true;
        }

        WhileDragging(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            leftDrag = false;
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            rightDrag = false;
        }
        else if (eventData.button == PointerEventData.InputButton.Middle)
        {
            middleDrag = false;
        }

        OnDragEnded(eventData);
    }

    public virtual void OnDragEnded(PointerEventData eventData)
    {

    }

    /// <summary>
    /// The orbit modifier uses the polled mouse delta and returns before eventData is read, since
    /// Update passes null. A right drag pans and a middle drag orbits around the world position
    /// under the pointer. A left drag does nothing here.
    /// </summary>
    public virtual void WhileDragging(PointerEventData eventData)
    {
        if(orbitModifier)
        {
            Vector2 mousePos = Input.mousePosition;
            Vector2 mouseDelta = mousePos - orbitLast;
            SingletonPrefab<Backbone>.instance.worldCamera.Orbit(mouseDelta, SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos, 0));
            orbitLast = mousePos;
            return;
        }
        else if(rightDrag)
        {
            SingletonPrefab<Backbone>.instance.worldCamera.Pan(eventData.delta);
        }
        else if (middleDrag)
        {
            SingletonPrefab<Backbone>.instance.worldCamera.Orbit(eventData.delta, SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(eventData.position, 0));
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        entered = true;
        OnEnter(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        entered = false;
        OnExit(eventData);
    }

    public virtual void OnEnter(PointerEventData eventData)
    {

    }

    public virtual void OnExit(PointerEventData eventData)
    {
        
    }

    public virtual void OnScroll(PointerEventData eventData)
    {
        if(zoomModifier)
        {
            Vector2 mousePos = Input.mousePosition;
            Vector2 mouseDelta = mousePos - zoomLast;
            // Only vertical motion zooms, scaled by 25/1000. For example, moving the mouse up 40
            // pixels gives 40 * 0.025 = 1.0 as the zoom amount.
            SingletonPrefab<Backbone>.instance.worldCamera.Zoom(SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(mousePos, 0), mouseDelta.y * 25f / 1000f);
            zoomLast = mousePos;
            return;
        }
        // Without the modifier this is a real scroll event, so eventData must be non-null. Its
        // vertical scroll delta is used unscaled.
        SingletonPrefab<Backbone>.instance.worldCamera.Zoom(SingletonPrefab<Backbone>.instance.control.CalculateWorldPosition(eventData.position, 0), eventData.scrollDelta.y);
    }

    public static VisualObject CreateVOAt(ObjectSpec spec, Coord c, int angle = 0)
    {
        return VisualObject.CreateVOAt(spec, c, angle);
    }

    public abstract void OnDeselectTool();
    public abstract void OnSelectTool();

}
