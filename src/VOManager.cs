using System;
using System.Collections.Generic;
using ZalsaRix.Fbx;
using UnityEngine;

/** The VO Manager is a resource manager for VisualObjects. When creating VisualObjects directly
instead of through the Manager, collections are built every time a new VisualObject is created.
By grabbing a list of VisualObjects from the manager, the collections are only rebuilt in the 
event that the VO doesn't already exist within the list and must be recycled and placed at the end of the list.

To use the manager, create a new one and simply use the GetVO or PlaceVO commands,
then call Finish.
 */
public class VOManager {

    /// <summary>
    /// Number of list entries handed out since the last Finish or Clear; entries past it are
    /// recycled by Finish.
    /// </summary>
    private int voCount = 0;
    private bool desaturate = false;

    public VOManager(bool desaturate=false){
        this.desaturate = desaturate;
    }

    /* A pool of VisualObjects. Super-arrays are created in memory by simply accessing any
    indices past Count, although objects may be created at those indices with ObjectManager
    functions as the VisualObjects were visual and now may have components attached to them
    and thus must be disposed of properly. When called with either ObjectData or position and spec and angle,
    a new VO is either accessed from the list or created. When Finish is called, VisualObjects that were not
    accessed are recycled and removed from the list. */
    private List<VisualObject> vos = new List<VisualObject>();

    /* Moves unneeded VOs to the recycler and resizes the list of VOs to the VO count. */
    public void Finish(){
        // Recycles from the end, so the entries handed out in this pass stay in order.
        while(vos.Count > voCount){
            int end = vos.Count - 1;
            vos[end].Recycle();
            vos.RemoveAt(end);
        }
        voCount = 0;
    }

    public VisualObject GetVO(ObjectData o){
        return GetVO(o.GetSpec(), o, null, 0);
    }


    public VisualObject GetVO(ObjectSpec spec){
        return GetVO(spec, null, null, 0);
    }


    private VisualObject GetVO(ObjectSpec spec, ObjectData o, Coord c, int angle){
        VisualObject newVO;
        if(vos.Count > voCount){
            // A recycled entry at the same position is reused only when its spec matches;
            // otherwise it is recycled and replaced.
            if(vos[voCount].Matches(spec)){
                newVO = vos[voCount];
                if(newVO == null){
                    //This occurred because the same VO was used in two coroutines yield returned before being placed.
                    //It could also be that the VO spec didn't match, but this should only occur in the case of a yield.
                    Debug.LogException(new Exception("VO is somehow null"));
                }
                if(c != null){
                    newVO.transform.position = c.ToVector();
                }
                // The angle is always reset, to 0 when none was given, while the position changes
                // only when a Coord is given.
                newVO.transform.localEulerAngles = new Vector3(0.0f, angle, 0.0f);
            } else{
                vos[voCount].Recycle();
                newVO = CreateVO(spec, o, c, angle);
                DesaturateIfApplicable(newVO);
                vos[voCount] = newVO;
            }
        } else{
            newVO = CreateVO(spec, o, c, angle);
            DesaturateIfApplicable(newVO);
            vos.Add(newVO);
        }

        voCount++;
        return newVO;
    }

    private void DesaturateIfApplicable(VisualObject vo){
        if (desaturate){
            vo.SwitchToDesaturatedMaterials();
            // Desaturated objects also lose their collider.
            vo.boxCollider.enabled = false;
        }
    }

    public VisualObject PlaceVO(ObjectSpec spec, Coord coord, int angle=0){
        return GetVO(spec, null, coord, angle);
    }

    public VisualObject PlaceVO(ObjectSpec spec, Vector3 v, int angle=0){
        // A placeholder Coord takes the create-at path, and the exact position is then set
        // directly.
        VisualObject vo = GetVO(spec, null, new Coord(0, 0), angle);
        vo.transform.position = v;
        return vo;
    }

    private VisualObject CreateVO(ObjectSpec spec, ObjectData o, Coord coord, int angle){
        VisualObject vo;
        if(coord == null){
            vo = VisualObject.CreateVO(spec);
        } else{
            vo = VisualObject.CreateVOAt(spec, coord, angle);
        }

        if(o != null){
            // Edit events come from the object data when given, and otherwise from the spec.
            o.Do(Events.EditVisualObject, vo);
        } else {
            spec.Do(EventsSpec.EditVisualObject, vo);
        }
        return vo;
    }

    /** Removes all visual objects from this VOManager and starts over. */
    public void Clear(){
        foreach(VisualObject vo in vos){
            vo.Recycle();
        }
        vos.Clear();
        voCount = 0;
    }

}
