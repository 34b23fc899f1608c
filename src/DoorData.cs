/*
 * Registers the door as an edge listener at its own position and angle while it is in the game
 * world, and removes that registration when it leaves. When an object crosses the edge, the door
 * plays a single swing whose direction follows the crossing direction. DoorSpec attaches the door
 * data to an object only when none is present.
 */
using UnityEngine;


public class DoorData : ObjectDataChild
{
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

        o.RegisterDo<ObjectData, bool>(this, Events.ObjectCrossed, ObjectCrossed);
    }
    void Load()
    {
        // Only objects already in the world register on load; objects added later register through
        // AddedToGameWorld instead.
        if (o.inGameWorld)
        {
            SetupListener();
        }
    }
    void AddedToGameWorld()
    {
        SetupListener();
    }
    void SetupListener()
    {
        CoordAngle ca = new CoordAngle(o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle));
        o.model.interaction.RegisterListenerAtEdge(ca, o);
    }
    void RemovedFromGameWorld()
    {
        // The coord and angle are rebuilt the same way as in SetupListener, so the unregister call
        // matches the edge used at registration.
        CoordAngle ca = new CoordAngle(o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle));
        o.model.interaction.UnregisterListenerAtEdge(ca, o);
    }
    void ObjectCrossed(ObjectData enteringObject, bool forward)
    {
        // Plays the "forward" or "backward" clip at speed 2.5 for one cycle, forward and then
        // reversed, with a 1.6 pause between.
        o.Do<AnimationData>(Events.SetAnimation,
            AnimationData.Create(forward ? "forward" : "backward").Speed(2.5f).Cycles(1).ForwardAndReverse().PauseOnCycle(1.6f));
    }
}

public class DoorSpec : AbstractObjectSpec
{
    public override void CreateData(ObjectData o)
    {
        // Existing door data is kept, so this never replaces it.
        if (o.door == null)
        {
            o.door = new DoorData();
        }
    }
}
