/*
 * Links one game object to its visual objects, one per instance, and forwards position, angle,
 * rotation, animation, sound, size, mesh selection and shadow events to them. AssignToGameScene
 * builds the array from the spec. AssignVisualObject adopts a visual object made elsewhere.
 * UnassignToGameScene recycles the array and clears it. The array is shared state guarded by
 * VOLock. Work that touches the visual objects is handed to RenderThread.Do, and each action looks
 * its target up again through GetVisualObjectByIndex when it runs, so a cleared array makes it do
 * nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class FBXData : ObjectDataChild
{
    /// <summary>
    /// The fbx part of this object's spec, taken in Init; every handler below reads it, so Init has
    /// to run before any of them.
    /// </summary>
    private FBXSpec spec;
    /// <summary>
    /// One visual object per instance, sized from GetNumberOfInstances with 0 treated as 1; null
    /// while the object is out of the game scene.
    /// </summary>
    private VisualObject[] vos;

    /// <summary>
    /// Guards every read and write of vos, which is replaced or cleared inside render-thread
    /// actions while the getters can be called by any caller.
    /// </summary>
    private object VOLock = new object();
    
    public FBXData()
    {
        
    }

    /// <summary>
    /// Handlers without an index in their name address instance 0 by calling their ByIndex
    /// counterpart, or by reading index 0 directly.
    /// </summary>
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.AssignToGameScene, AssignToGameScene);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo(this, Events.UnassignToGameScene, UnassignToGameScene);
        o.RegisterDo<VisualObject>(this, Events.AssignVisualObject, AssignVisualObject);
        o.RegisterGet<VisualObject>(this, Events.GetVisualObject, GetVisualObject);
        o.RegisterGet<int, VisualObject>(this, Events.GetVisualObjectByIndex, GetVisualObjectByIndex);
        o.RegisterDo<Vector3, int>(this, Events.ViewPositionAngleUpdated, ViewPositionAngleUpdated);
        o.RegisterDo<Vector3>(this, Events.ViewPositionUpdated, ViewPositionUpdated);
        o.RegisterDo<Vector3, int>(this, Events.ViewPositionUpdatedByIndex, ViewPositionUpdatedByIndex);
        o.RegisterDo<int>(this, Events.ViewAngleUpdated, ViewAngleUpdated);
        o.RegisterDo<int, int>(this, Events.ViewAngleUpdatedByIndex, ViewAngleUpdatedByIndex);
        o.RegisterDo<Quaternion>(this, Events.ViewRotationUpdated, ViewRotationUpdated);
        o.RegisterDo<Quaternion, int>(this, Events.ViewRotationUpdatedByIndex, ViewRotationUpdatedByIndex);
        o.RegisterDo<AnimationData>(this, Events.SetAnimation, SetAnimation);
        o.RegisterDo<AnimationData, int>(this, Events.SetAnimationByIndex, SetAnimationByIndex);
        o.RegisterDo<SoundData>(this, Events.PlaySoundInternal, PlaySound);
        o.RegisterDo<SoundData, int>(this, Events.PlaySoundByIndexInternal, PlaySoundByIndex);
        o.RegisterDo<float, int>(this, Events.SetSizeByIndex, SetSizeByIndex);
        o.RegisterDo<List<int>, List<int>>(this, Events.SelectMeshes, SelectMeshes);
        o.RegisterDo<float>(this, Events.SetDirtyness, SetDirtyness);
        o.RegisterDo(this, Events.ShadowSettingUpdate, ShadowSettingUpdate);

        o.RegisterGet(this, Events.GetCenter, GetCenter);
    }

    private void Init()
    {
        spec = o.GetSpec().fbx;
    }

    /// <summary>
    /// Stores the given visual object in slot 0 and allocates the array first if none exists. The
    /// count is read before the lock is taken, and the array is allocated inside the lock only if
    /// it is still null, so an array created in between is kept. Collider bounds and audio are set
    /// up afterwards in a render-thread action, outside the lock.
    /// </summary>
    private void AssignVisualObject(VisualObject vo)
    {
        int index = 0;
        int NUMBER = 1;
        if (vos == null)
        {
            NUMBER = o.Get<int>(Events.GetNumberOfInstances);
            if (NUMBER == 0)
            {
                NUMBER = 1;
            }
        }
        lock (VOLock)
        {
            if(vos == null)
            {
                vos = new VisualObject[NUMBER];
            }
            vos[index] = vo;
            vo.AssignObjectData(o);
            vo.AddToVisualObjectManagerIfAppropriate(
                o.Get<bool?>(Events.VONeedsOnScreenCheck));
        }

        RenderThread.Do(()=> {
            vo.UpdateColliderBounds();
            o.Do<VisualObject>(Events.SetupAudio, vo);
        });
    }

    private void AssignToGameScene()
    {
        // A count of 0 still yields one visual object.
        int NUMBER = o.Get<int>(Events.GetNumberOfInstances);
        if (NUMBER == 0)
        {
            NUMBER = 1;
        }
        // The array is rebuilt on the render thread in this order for each instance: create it
        // from the spec, raise EditVisualObject (where floor objects choose mesh variants), bind
        // this object's data, register with the manager, update colliders, set up audio, and raise
        // PostEditVisualObject last so its handlers see a fully prepared object.
        RenderThread.Do(()=>
        {
            lock (VOLock)
            {
                vos = new VisualObject[NUMBER];
                for (int i = 0; i < vos.Length; i++)
                {
                    vos[i] = spec.GetVO();
                    o.Do<VisualObject>(Events.EditVisualObject, vos[i]);
                    vos[i].AssignObjectData(o);
                    vos[i].AddToVisualObjectManagerIfAppropriate(o.Get<bool?>(Events.VONeedsOnScreenCheck));
                    vos[i].UpdateColliderBounds();
                    o.Do<VisualObject>(Events.SetupAudio, vos[i]);
                    o.Do<VisualObject>(Events.PostEditVisualObject, vos[i]);
                }
            }
        });
    }

    private void PostAssignToGameScene()
    {
        // The default clip plays unless the spec says not to; SetAnimation targets instance 0.
        if(spec.defaultAnimation != null && !spec.dontPlayDefaultAnimationAutomatically)
        {
            SetAnimation(AnimationData.Create(spec.defaultAnimation));
        }
    }

    private void UnassignToGameScene()
    {
        // Each visual object leaves the manager and is recycled; vos is then set to null, so later
        // lookups return null and pending view updates are skipped.
        RenderThread.Do(()=>
        {
            lock (VOLock)
            {
                for (int i = 0; i < vos.Length; i++)
                {
                    vos[i].RemoveFromVisualObjectManagerIfAppropriate(
                            o.Get<bool?>(Events.VONeedsOnScreenCheck));
                    Backbone.instance.gameScene.RecycleMono(vos[i]);
                }
                vos = null;
            }
        });
    }

    public VisualObject GetVisualObject()
    {
        return GetVisualObjectByIndex(0);
    }

    /// <summary>
    /// Returns null when there is no array or the index is past its end; with one instance, index 1
    /// gives null.
    /// </summary>
    public VisualObject GetVisualObjectByIndex(int index)
    {
        lock (VOLock)
        {
            if(vos == null || index >= vos.Length)
            {
                return null;
            }
            return vos[index];
        }
    }

    private void ViewPositionUpdated(Vector3 position)
    {
        ViewPositionUpdatedByIndex(position, 0);
    }

    private void ViewPositionAngleUpdated(Vector3 position, int angle)
    {
        // Sets both position and a yaw of angle degrees about Y on instance 0; for example, an
        // angle of 90 gives Euler angles (0, 90, 0).
        RenderThread.Do(()=>
        {
            VisualObject vo = GetVisualObjectByIndex(0);
            if (vo != null)
            {
                vo.transform.position = position;
                vo.transform.eulerAngles = new Vector3(0, angle, 0);
                vo.PositionUpdated();
            }
        });
    }

    private void ViewPositionUpdatedByIndex(Vector3 position, int index)
    {
        RenderThread.Do(()=>
        {
            VisualObject vo = GetVisualObjectByIndex(index);
            if (vo != null)
            {
                vo.transform.position = position;
                vo.PositionUpdated();
            }
        });
    }

    private void ViewAngleUpdated(int angle)
    {
        ViewAngleUpdatedByIndex(angle, 0);
    }

    private void ViewAngleUpdatedByIndex(int angle, int index)
    {
        RenderThread.Do(()=>
        {
            VisualObject vo = GetVisualObjectByIndex(index);
            if (vo != null)
            {
                vo.transform.eulerAngles = new Vector3(0, angle, 0);
                vo.PositionUpdated();
            }
        });
    }

    private void ViewRotationUpdated(Quaternion rotation)
    {
        ViewRotationUpdatedByIndex(rotation, 0);
    }

    private void ViewRotationUpdatedByIndex(Quaternion rotation, int index)
    {
        RenderThread.Do(()=>
        {
            VisualObject vo = GetVisualObjectByIndex(index);
            if (vo != null)
            {
                // Only the rotation is set here; PositionUpdated is not called.
                vo.transform.transform.rotation = rotation;
            }
        });
    }
    
    private void SetAnimation(AnimationData animationData)
    {
        SetAnimationByIndex(animationData, 0);
    }

    /// <summary>
    /// The AnimationData is changed in place before the render action runs. A movement animation's
    /// speed is divided by the spec's animationMovementSpeed, so speed 2 with a movement speed of 4
    /// becomes 0.5. The id, blend id and return id are replaced by clip names from GetAnimation,
    /// and unknown ids become defaultAnimation. Only DoAnimation runs on the render thread.
    /// </summary>
    private void SetAnimationByIndex(AnimationData animationData, int index)
    {
        if (animationData.isMovementAnimation)
        {
            animationData.speed /= spec.animationMovementSpeed;
        }
        animationData.fbxAnimationId = spec.GetAnimation(animationData.id);
        if (animationData.blendId != null)
        {
            animationData.blendFbxId = spec.GetAnimation(animationData.blendId);
        }
        if (animationData.returnTo != null)
        {
            animationData.returnTo = spec.GetAnimation(animationData.returnTo);
        }
        RenderThread.Do(()=>
        {
            VisualObject vo = GetVisualObjectByIndex(index);
            if (vo != null)
            {
                vo.DoAnimation(animationData);
            }
        });
    }

    private void PlaySound(SoundData data)
    {
        PlaySoundByIndex(data, 0);
    }

    private void PlaySoundByIndex(SoundData data, int index)
    {
        RenderThread.Do(()=>
        {
            VisualObject vo = GetVisualObjectByIndex(index);
            if (vo != null)
            {
                vo.PlaySound(data);
            }
        });
    }

    private void SetSizeByIndex(float size, int index)
    {
        RenderThread.Do(()=>
        {
            VisualObject vo = GetVisualObjectByIndex(index);
            if (vo != null)
            {
                // The spec's mesh list and ScaleTransform tell the visual object which parts to
                // scale and how.
                vo.SetSize(size, spec.scaleTheseMeshes, spec.scaleTransform);
            }
        });
    }

    private void SetDirtyness(float dirtyness)
    {
        RenderThread.Do(() =>
        {
            VisualObject vo = GetVisualObjectByIndex(0);
            if (vo != null)
            {
                vo.SetDirtyness(dirtyness);
            }
        });
    }

    private void SelectMeshes(List<int> parameterNumbers, List<int> randomNumbers)
    {
        RenderThread.Do(() =>
        {
            VisualObject vo = GetVisualObjectByIndex(0);
            if (vo != null)
            {
                // Mesh selection always applies to instance 0.
                spec.selectMesh.SelectMeshes(vo, parameterNumbers, randomNumbers);
            }
        });
    }

    
    private Vector3 GetCenter()
    {
        // Rotates the spec's center about Y by the object's current angle; a center of (1, 0, 0)
        // at angle 90 becomes (0, 0, -1).
        return Quaternion.Euler(0, o.Get<int>(Events.GetAngle), 0) * spec.GetCenter();
    }

    /// <summary>
    /// Reapplies shadow settings after the global level changes: shadows are switched on, then the
    /// spec's listed meshes are turned off again, then all shadows go off if the level is too low.
    /// Objects with a voCollection are left alone.
    /// </summary>
    public void ShadowSettingUpdate()
    {
        if (spec.voCollection != null)
        {
            return;
        }

        if(vos != null)
        {
            for(int i = 0; i < vos.Length; i++)
            {
                VisualObject vo = GetVisualObjectByIndex(i);
                vo.SetShadowsActive(true);
                if(spec.disableShadowMeshes != null)
                {
                    for(int j = 0; j < spec.disableShadowMeshes.Length; j++)
                    {
                        vo.DisableShadow(spec.disableShadowMeshes[j]);
                    } 
                }
                // This uses the same threshold as FBXSpec.GetVO. A global level of 2 gives 0,
                // which never exceeds a spec level of 0 or more; a global level of 0 gives 2,
                // which turns shadows off for spec levels 0 and 1.
                if(2 - GlobalSave.instance.shadowDetailLevel > spec.shadowDetailLevel)
                {
                    vo.DisableAllShadows();
                }
            }
        }
    }
}
