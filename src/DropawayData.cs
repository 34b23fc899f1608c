/*
 * Decides whether an object shrinks (or hides) from view, based on which of its eight neighbouring
 * tiles count as floor and which camera quarters are active. Neighbour results are cached per
 * offset: PreFloorGridUpdated marks them stale and FloorGridUpdated recomputes them. It then reads
 * the camera's last quarters on the render thread and applies them on the model thread through
 * CameraUpdated. In manual mode, set by the spec or by first-person mode, the camera path is
 * skipped and SetDropped decides the state. currentlyDropped ensures that a state change schedules
 * render work only once.
 */
using System.Collections.Generic;
using UnityEngine;

public class DropawayData : ObjectDataChild
{
    /// <summary>
    /// A missing or false entry means that offset's isFloor value must be recomputed before use.
    /// </summary>
    Dictionary<Coord, bool> hasCalculated = new Dictionary<Coord, bool>();
    Dictionary<Coord, bool> isFloor = new Dictionary<Coord, bool>();
    bool debug = false;
    DropawaySpec spec;
    /// <summary>
    /// Set on the model thread before the render work runs; the render lambda reverts it when no
    /// visual object exists yet.
    /// </summary>
    bool currentlyDropped;

    static Coord PositiveX = new Coord(1, 0);
    static Coord PositiveXZ = new Coord(1, 1);
    static Coord PositiveZ = new Coord(0, 1);
    static Coord PositiveZNegativeX = new Coord(-1, 1);
    static Coord NegativeX = new Coord(-1, 0);
    static Coord NegativeXZ = new Coord(-1, -1);
    static Coord NegativeZ = new Coord(0, -1);
    static Coord NegativeZPositiveX = new Coord(1, -1);
    /// <summary>
    /// Offsets turn from +X toward +Z. CameraUpdated pairs each straight offset with one quarter
    /// and each diagonal with the two quarters on either side of it.
    /// </summary>
    static List<Coord> CheckCoords = new List<Coord>
    {
    PositiveX,
    PositiveXZ,
    PositiveZ,
    PositiveZNegativeX,
    NegativeX,
    NegativeXZ,
    NegativeZ,
    NegativeZPositiveX
    };
    private FadeManager.FadeSet fs;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo<bool[]>(this, Events.CameraUpdated, CameraUpdated);
        o.RegisterDo(this, Events.FloorGridUpdated, FloorGridUpdated);
        o.RegisterDo(this, Events.PreFloorGridUpdated, PreFloorGridUpdated);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        spec = o.GetSpec().dropaway;
    }
    private void PostAssignToGameScene()
    {
        // The dropdown value is read on the render thread but applied on the model thread, where
        // SetDropped acts only in manual mode.
        RenderThread.Do(() => {
            bool current = Backbone.instance.gameUI.topRightBar.currentDropdownValue;
            ModelThread.Do(() =>
            {
                SetDropped(current);
            });
            GetLatestQuartersAndUpdate();
        });
    }

    void PreFloorGridUpdated()
    {
        if (spec.manual) return;
        foreach (Coord c in CheckCoords){
            // Entries are marked stale rather than removed, so a neighbour calling GetIsFloor
            // during the update recomputes them lazily.
            hasCalculated[c] = false;
        }
    }
    void FloorGridUpdated()
    {
        if (spec.manual) return;
        UpdateFloorChecks();
    }
    void UpdateFloorChecks()
    {
        foreach (Coord c in CheckCoords)
        {
            UpdateFloorCheck(c);
        }
        RenderThread.Do(() =>
        {
            GetLatestQuartersAndUpdate();
        });
    }
    void GetLatestQuartersAndUpdate()
    {
        // Without stored quarters there is nothing to apply, and the drop state stays as it is.
        bool[] quarters = Backbone.instance.worldCamera.GetOldQuarters();
        if (quarters != null)
        {
            ModelThread.Do(() =>
            {
                CameraUpdated(quarters);
            });
        }
    }
    void UpdateFloorCheck(Coord check)
    {
        bool calculated;
        if (hasCalculated.TryGetValue(check, out calculated) && calculated)
        {
            return;
        }
        Coord myCoord = o.Get<Coord>(Events.GetPositionCoord);
        // For example, an object at (3,4) checking PositiveZ (0,1) tests tile (3,5).
        Coord floorCheckCoord = check + myCoord;
        
        // The rules are: no floor gives false, an empty floor tile gives true, an entrance gives
        // false, another dropaway defers to that object, and any other immobile object gives true.
        // The debug string is shown only for the PositiveZ check.
        if (!o.model.IsFloor(floorCheckCoord)){
            isFloor[check] = false;
            o.VisualObjectDebugString("HardFalseNothing", check == PositiveZ);
        } else {
            ObjectData immobileObjectAtCoord = o.model.GetImmobileObjectAtCoord(floorCheckCoord);
            if (immobileObjectAtCoord == null){
                isFloor[check] = true;
                o.VisualObjectDebugString("HardTrueTile", check == PositiveZ);
            } else if (immobileObjectAtCoord.entrance != null){
                isFloor[check] = false;
                o.VisualObjectDebugString("HardFalseEntrance", check == PositiveZ);
            } else {
                if (immobileObjectAtCoord.dropaway != null){
                    // The neighbour is asked about the same offset. It may in turn ask its own
                    // neighbour, so a row of dropaways resolves along that direction until it
                    // reaches a non-dropaway tile.
                    isFloor[check] = immobileObjectAtCoord.dropaway.GetIsFloor(check);
                    o.VisualObjectDebugString("Soft" + isFloor[check] + "Wall", check == PositiveZ);
                } else {
                    isFloor[check] = true;
                    o.VisualObjectDebugString("HardTrueSomething", check == PositiveZ);
                }
            }
        }
        hasCalculated[check] = true;
    }

    public void FirstPersonMode(bool value){
        if (value){//firstpersonmode on
            // Entering first-person mode switches to manual and restores the object to full size.
            // Leaving it only drops manual, so the next camera update decides the state again.
            manual = true;
            SetDropped(false);
        }else{//firstpersonmode off
            manual = false;
        }
    }
    internal void SetDropped(bool value)
    {
        // Outside manual mode, the call is ignored and camera updates drive the state.
        if (spec.manual || manual)//manual mode, setting drop objects behaviours
        {
            if (value){
                Dropaway();
            }else{
                Return();
            }
        }
    }
    bool GetIsFloor(Coord check)
    {
        bool calculated;
        if (!(hasCalculated.TryGetValue(check, out calculated) && calculated))
        {
            UpdateFloorCheck(check);
        }
        // The entry is present here, because UpdateFloorCheck writes isFloor for every path it
        // takes.
        return isFloor[check];
    }
    void CameraUpdated(bool[] quarters){
        if (spec.manual || manual) return;//manual mode censor custom setting
        // UpdateFloorChecks fills all eight offsets together, so the presence of PositiveX means
        // the full set is available.
        if (isFloor.ContainsKey(PositiveX)){
            // For example, with only quarters[3] true and isFloor[PositiveZ] true, the object
            // drops. With isFloor[PositiveXZ] true, the object drops only when quarters[0] and
            // quarters[3] are both true.
            if ((isFloor[PositiveX] && quarters[0]) || 
                (isFloor[PositiveXZ] && quarters[0] && quarters[3]) ||
                (isFloor[PositiveZ] && quarters[3]) ||
                (isFloor[PositiveZNegativeX] && quarters[3] && quarters[2]) ||
                (isFloor[NegativeX] && quarters[2]) ||
                (isFloor[NegativeXZ] && quarters[2] && quarters[1]) ||
                (isFloor[NegativeZ] && quarters[1]) ||
                (isFloor[NegativeZPositiveX] && quarters[1] && quarters[0])){
                Dropaway();
            }else{
                Return();
            }
        }
    }
    void Dropaway()
    {
        if (!currentlyDropped)
        {
            currentlyDropped = true;
            RenderThread.Do(() => {
                VisualObject fbx1 = o.fbx.GetVisualObject();
                if (fbx1 != null) {
                    if (spec.disappear)
                    {
                        fbx1.Hide();
                    }
                    else
                    {
                        TransformationManager transformationManager = Backbone.instance.gameScene.transformationManager;
                        List<VisualObject> visualObjects = new List<VisualObject> { fbx1 };
                        // Shrinks from scale 1 down to spec.scaleTo. Return runs the same call in
                        // reverse.
                        transformationManager.ShrinkFromTo(visualObjects, 0.1f, 1f, spec.scaleTo);
                    }
                } else {
                    // No visual exists yet, so the flag is cleared to let a later call try again.
                    currentlyDropped = false;
                }
            });
        }
    }

    void Return()
    {
        
        if (currentlyDropped)
        {
            currentlyDropped = false;
            RenderThread.Do(() => {
                VisualObject fbx1 = o.fbx.GetVisualObject();
                if (fbx1 != null) {
                    if (spec.disappear)
                    {
                        fbx1.Show();
                    }
                    else
                    {
                        TransformationManager transformationManager = Backbone.instance.gameScene.transformationManager;
                        List<VisualObject> visualObjects = new List<VisualObject> { fbx1 };
                        transformationManager.ShrinkFromTo(visualObjects, 0.1f, spec.scaleTo, 1f);
                    }
                } else {
                    // Same reasoning as in Dropaway: the flag is restored so a later Return can
                    // retry.
                    currentlyDropped = true;
                }
            });
        }
    }

    void RemovedFromGameWorld()
    {
        // Clearing isFloor makes CameraUpdated skip until a later floor update refills all eight
        // offsets.
        isFloor.Clear();
        hasCalculated.Clear();
    }

    bool manual = false;
}
