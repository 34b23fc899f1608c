/*
 * Moves an eel between free swimming and resting in a cave object that shares its host.
 * HostUpdated finds the cave's uid, and DoMovement counts currentlyInCave down by game speed each
 * call. When the count runs out, DoMovement sends the eel swimming to the cave, with SitInCave as
 * the arrival event. SitInCave poses the eel in the cave, restarts the count at 5000 and pauses
 * its movement data. When the object's spec has no eel movement, the component removes itself
 * instead of registering.
 */
using System;

public class EelMovementData : ObjectDataChild
{
    public int currentlyInCave = 0;
    private EelMovementSpec spec;
    private int caveUID;

    public override void RegisterCallbacks()
    {
        // Returns before any callback is registered, because CheckForSpec has just detached this
        // component.
        if (CheckForSpec()) return;
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo(this, Events.AfterBeingDetached, AfterBeingDetached);
        o.RegisterDo(this, Events.DoMovement, DoMovement);
        o.RegisterDo(this, Events.HostUpdated, HostUpdated);
        o.RegisterDo<int>(this, Events.SitInCave, SitInCave);
        spec = o.GetSpec().contained.eelMovement;
    }
    void AfterBeingDetached(){
        currentlyInCave = 0;
        caveUID = 0;
    }
    void PostLoad(){
        CheckForSpec();
    }
    bool CheckForSpec(){
        if (o.GetSpec().contained.eelMovement == null){
            o.contained.eelMovement = null;
            return true;
        }
        return false;
    }
    void PostAssignToGameScene(){
        // Restores the in-cave pose for an eel loaded while resting, since the pose is purely
        // visual.
        if (currentlyInCave > 0 && caveUID > 0){
            SetInCaveVisual();
        }
    }
    void HostUpdated() {
        CheckForCave();
    }
    void CheckForCave(){
        // Resets first so that a host without a cave leaves caveUID at 0. When several hosted
        // objects are caves, the last one wins.
        caveUID = 0;
        if (o.hosting.hostObject != null){
            foreach (ObjectData objectHostedOnMe in o.hosting.hostObject.hosting.GetObjectsHostedOnMe()){
                AnimalStats animalStats = objectHostedOnMe.Get<AnimalStats>(Events.GetAnimalStats);
                if (animalStats != null && animalStats.isCave != null){
                    caveUID = objectHostedOnMe.uid;
                }
            }
        }

    }
    void DoMovement(){
        if (!IsThereCave()){
            currentlyInCave = 0;
            return;
        }
        if (currentlyInCave > 0){
            // For example, at game speed 2 a count of 5000 lasts 2500 calls.
            currentlyInCave -= ModelThread.GetGameSpeed();
        }else if (currentlyInCave <= 0){
            o.contained.advancedSpotMovement.SwimToPosition(GetCavePosition(), Events.SitInCave);
            // The count of 1000 stops the swim order from being reissued every call while the eel
            // travels. If the eel has not arrived when the count runs out, the order is issued
            // again.
            currentlyInCave = 1000;
        }
    }

    UnityEngine.Vector3 GetCavePosition(){
        return o.model.GetObjectByUID(caveUID).aquascaping.GetInteractionPosition() + (UnityEngine.Vector3)spec.caveOffset;
    }
    bool IsThereCave(){
        return caveUID > 0;
    }
    void SetInCaveVisual(){
        ObjectData caveObject = o.model.GetObjectByUID(caveUID);
        if (caveObject != null){
            o.Do<UnityEngine.Quaternion>(Events.ViewRotationUpdated, UnityEngine.Quaternion.Euler(0, caveObject.aquascaping.GetInteractionAngle(), 0));
            o.Do<UnityEngine.Vector3>(Events.ViewPositionUpdated, GetCavePosition());
            o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("mill").UseBlendedTime());
            o.contained.advancedSpotMovement.SetWobbleAmplitude(0);
        }else{
            UnityEngine.Debug.LogException(new Exception("Cave object does not exist"));
        }
    }
    void SitInCave(int i){
        SetInCaveVisual();
        currentlyInCave = 5000;
        // The movement pause of 4400 is shorter than the 5000 count, so the eel resumes normal
        // movement before it heads for the cave again.
        o.contained.advancedSpotMovement.GetData(i).SetPaused(4400);
    }
}
