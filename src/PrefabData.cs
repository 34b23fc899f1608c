/*
 * Keeps the visual object of a prefab-drawn object in step with it. Creation, position and angle
 * updates and recycling are all queued to RenderThread. The shared vo field is read and written
 * only under VOLock. View updates that arrive before the visual object exists are dropped, not
 * replayed later.
 */
using UnityEngine;

/// <summary>
/// The visual object of an object drawn from a Resources prefab (PrefabSpec) instead of a model:
/// made from the spec when the object is assigned to the scene, moved with the object, and handed
/// back to the scene when it is unassigned. Holds no saved state.
/// </summary>
public class PrefabData : ObjectDataChild
{
    private VisualObject vo;
    /// <summary>
    /// Every read and write of vo goes through this lock.
    /// </summary>
    private object VOLock = new object();

    public PrefabData()
    {
    }

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.AssignToGameScene, AssignToGameScene);
        o.RegisterDo(this, Events.UnassignToGameScene, UnassignToGameScene);
        o.RegisterDo<VisualObject>(this, Events.AssignVisualObject, AssignVisualObject);
        o.RegisterGet<VisualObject>(this, Events.GetVisualObject, GetVisualObject);
        o.RegisterDo<Vector3, int>(this, Events.ViewPositionAngleUpdated, ViewPositionAngleUpdated);
        o.RegisterDo<Vector3>(this, Events.ViewPositionUpdated, ViewPositionUpdated);
        o.RegisterDo<int>(this, Events.ViewAngleUpdated, ViewAngleUpdated);
    }

    private void AssignToGameScene()
    {
        RenderThread.Do(() =>
        {
            VisualObject made = o.GetSpec().Get<VisualObject>(EventsSpec.CreateVO);
            // Other components of the object get to edit the new visual object before it is
            // assigned.
            o.Do<VisualObject>(Events.EditVisualObject, made);
            AssignVisualObject(made);
        });
    }

    private void AssignVisualObject(VisualObject newVO)
    {
        lock (VOLock)
        {
            vo = newVO;
        }
        newVO.AssignObjectData(o);
        // Queued from inside a render action, the collider update runs in a later batch, not at
        // once.
        RenderThread.Do(() => newVO.UpdateColliderBounds());
    }

    private void UnassignToGameScene()
    {
        RenderThread.Do(() =>
        {
            lock (VOLock)
            {
                // An unassign that comes before the creating action has run, or a second unassign,
                // does nothing.
                if (vo != null)
                {
                    Backbone.instance.gameScene.RecycleMono(vo);
                    vo = null;
                }
            }
        });
    }

    public VisualObject GetVisualObject()
    {
        lock (VOLock)
        {
            return vo;
        }
    }

    private void ViewPositionUpdated(Vector3 position)
    {
        RenderThread.Do(() =>
        {
            VisualObject current = GetVisualObject();
            if (current != null)
            {
                current.transform.position = position;
                current.PositionUpdated();
            }
        });
    }

    private void ViewPositionAngleUpdated(Vector3 position, int angle)
    {
        // Both updates are queued, the position first and then the angle.
        ViewPositionUpdated(position);
        ViewAngleUpdated(angle);
    }

    private void ViewAngleUpdated(int angle)
    {
        RenderThread.Do(() =>
        {
            VisualObject current = GetVisualObject();
            if (current != null)
            {
                // Only the yaw is set, in whole degrees.
                current.transform.eulerAngles = new Vector3(0, angle, 0);
            }
        });
    }
}
