/*
 * Runs an aquarium entrance. While open, it spawns a guest at an interval set by the player's
 * rank-based entrance rate and charges the entrance price for each guest. Objects that cannot be
 * placed are queued and retried no more than once per 60 updates. objectUIDsTryingToEnter mirrors
 * the object queue by uid and is dequeued in step with it, and Load rebuilds the object queue from
 * it. Closing the entrance sends every guest to the exit, and reopening clears their current
 * paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EntranceData : ObjectDataChild
{
    private const float Slowdown = 1000f;
    private const float GuestNumberUpscaler = 1.35f;
    public int ticksUntilNextGuest;
    public bool open;
    public Queue<int> objectUIDsTryingToEnter = new Queue<int>();
    private EntranceSpec spec;
    private Queue<ObjectData> objectsTryingToEnter = new Queue<ObjectData>();
    public int queueCounter;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.Load, Load);
        o.OnUpdate += Update;
        // Adds the object to the model's update list so that Update runs.
        o.model.AddUpdateObject(o);
        o.RegisterDo<ObjectData>(this, Events.ObjectLeavingAquarium, ObjectLeavingAquarium);
        o.RegisterDo<ObjectData>(this, Events.StaffLeavingAquarium, StaffLeavingAquarium);
        spec = o.GetSpec().entrance;
    }
    void Create(){
        o.name = "Entrance";
    }
    void Load(){
        // Rebuilds the object queue in the saved uid order, keeping both queues aligned for the
        // paired dequeue in Update.
        for (int i = 0; i < objectUIDsTryingToEnter.Count; i++)
        {
            objectsTryingToEnter.Enqueue(o.model.GetObjectByUID(objectUIDsTryingToEnter.ElementAt(i)));
        }
        o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("static"));
    }
    void Update(){
        if (open){
            ticksUntilNextGuest -= ModelThread.GetGameSpeed();
            // When no enter coord is found, the counter stays at or below zero and spawning is
            // retried on the next update.
            if (ticksUntilNextGuest <= 0 && CreateObject()){
                // Adding the interval, rather than assigning it, carries over any overshoot. For
                // example, a rate of 4 gives a quarter of TicksInHour between guests.
                ticksUntilNextGuest += GetTicksBetweenGuests();
            }
        }
        // This counts updates and is not scaled by game speed, unlike the guest timer.
        queueCounter -= 1;
        if (queueCounter <= 0 && objectsTryingToEnter.Count > 0){
            Coord enterCoord = GetFirstEnterZoneCoord();
            if (enterCoord != null){
                ObjectData objectData = objectsTryingToEnter.Dequeue();
                o.model.PlaceObjectAtCoordWithAngle(objectData, enterCoord, o.Get<int>(Events.GetAngle));
                this.objectUIDsTryingToEnter.Dequeue();
            }
            // The counter is reset even when nothing was placed, so retries wait another 60
            // updates.
            queueCounter = 60;
        }
    }

    int GetTicksBetweenGuests(){
        return Mathf.RoundToInt(DateAndTimeData.TicksInHour / GetEntranceRate());
    }
    float GetEntranceRate(){
        return o.model.gameParameters.GetEntranceRate(o.model.playerData.resources.GetFractionalRankNumber());
    }
    internal void SetOpen(){
        open = true;
    }
    int GetEntrancePrice(){
        return o.model.playerData.resources.GetEntrancePrice();
    }
    bool CreateObject(){
        Coord enterCoord = GetFirstEnterZoneCoord();
        if (enterCoord != null){
            o.model.CreateFree(spec.creates, enterCoord, o.Get<int>(Events.GetAngle));
            o.Do<string>(Events.PlaySound, "create");
            // The money popup appears 2 units above the enter tile.
            o.model.playerData.resources.ChangeMoneyAt(GetEntrancePrice(), enterCoord.ToVector() + new Vector3(0f, 2f, 0f), ResourceData.MoneyType.EntranceTickets);
            RenderThread.Do(() =>
            {
                GlobalSave.instance.AddValue("guests");
            });
            return true;
        }
        return false;
    }
    public Coord GetFirstEnterZoneCoord(){
        Coord myCoord = o.Get<Coord>(Events.GetPositionCoord);
        // Only the first enter-zone coord is used, offset by the entrance's position. The method
        // returns null when the zone has no coords.
        foreach (Coord zoneCoord in o.map.GetCoords(spec.enterZone))
        {
            return zoneCoord + myCoord;
        }
        return null;
    }
    void ObjectLeavingAquarium(ObjectData leavingObject){
        o.model.RemoveObject(leavingObject);
    }
    void StaffLeavingAquarium(ObjectData leavingObject){
        leavingObject.RemoveFromGameWorld();
    }
    internal CoordAngle GetRandomLeaveCoordAngle(){
        HashSet<CoordAngle> worldCoordsWithAngle = o.map.GetWorldCoordsWithAngle(spec.leaveZone);
        int randomRange = o.model.RandomRange(0, worldCoordsWithAngle.Count);
        // Walks the set and returns the element at the randomly chosen position.
        foreach (CoordAngle leaveCoordAngle in worldCoordsWithAngle)
        {
            if (randomRange <= 0)
            {
                return leaveCoordAngle;
            }
            --randomRange;
        }
        Debug.LogWarning("Warning: No leave coords in object's map. " + o.ToString());
        return null;
    }
    internal IEnumerable<Coord> GetAllWalkableCoords()
    {
        List<Coord> retVal = new List<Coord>();
        Coord myCoord = o.Get<Coord>(Events.GetPositionCoord);
        foreach (Coord enterCoord in o.map.GetCoords(spec.enterZone))
        {
            retVal.Add(enterCoord + myCoord);
        }
        foreach (Coord leaveCoord in o.map.GetCoords(spec.leaveZone))
        {
            retVal.Add(leaveCoord + myCoord);
        }
        return retVal;
    }
    internal void AddToEnterQueue(ObjectData enteringObject){
        Coord enterCoord = GetFirstEnterZoneCoord();
        if (enterCoord != null)
        {
            // Places the object immediately when an enter coord exists, and queues it only
            // otherwise.
            o.model.PlaceObjectAtCoordWithAngle(enteringObject, enterCoord, o.Get<int>(Events.GetAngle));
        }
        else
        {
            objectsTryingToEnter.Enqueue(enteringObject);
            objectUIDsTryingToEnter.Enqueue(enteringObject.uid);
        }
    }

    internal void ToggleOpen()
    {
        open = !open;
        // Closing sends each guest to the exit, while reopening clears its current pathfind.
        foreach (ObjectData objectData in o.model.GetObjectsByHasSpec("guest"))
        {
            if (!open)
            {
                objectData.guest.HeadToExit();
            }else{
                objectData.free.move.currentPathfind = null;
            }
        }
    }
}
