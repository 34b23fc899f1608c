/*
 * Lets guests sit on furniture to reset a moodlet, using parallel per-seat arrays indexed by slot.
 * IsAttractedByMe offers the seat and also reserves a free slot. GetAttractionCoordAngles then
 * gives the cells next to that slot, and AttractionViewedBy attaches the guest and starts its
 * timer. Update eases the guest into the seat, applies the moodlet once, eases the guest back out
 * and frees the slot, while reservations that are never sat in run out.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class SeatData : ObjectDataChild     //seat for sitting on that resets a guest's moodlet
{   public int[] timers;    //-1 or below while not seated, 0+ ticks since the sitter arrived
    public bool[] resetMoodlet; //has Moodlet been applied yet for seat to this sitter
    public int[] objectsUIDs; //stores the UIDs of the object in the seat, 0 if unoccupied
    public Coord[] originalPositions;   //positions of the objects before they entered the seat
    private SeatSpec spec;
    private Coord[] rotatedSeats;   //where objects sit, relative to the furnitures' main coords
    private ObjectData[] objects;    //objects being sat on the seat
    private const float SitDuration = 30;

    public SeatData()
    {
    }
    public override void RegisterCallbacks()
    {   o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.Load, Load);
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
        o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
        o.RegisterGet<ObjectData, System.Collections.Generic.ICollection<CoordAngle>>(this, Events.GetAttractionCoordAngles, GetAttractionCoordAngles);
        o.RegisterGet<int>(this, Events.GetAddToFaceAngle, GetAddToFaceAngle);
        spec = o.GetSpec().seat;
    }

    void Create()
    {   timers = new int[spec.seats.Length];
        for (int i = 0; i < timers.Length; i++)
        {   timers[i] = -1;
        }
        resetMoodlet = new bool[spec.seats.Length];
        objectsUIDs = new int[spec.seats.Length];
        originalPositions = new Coord[spec.seats.Length];
    }

    void AddedToGameWorld()
    {   CacheSeatPositions();
    }

    /// <summary>
    /// objects holds live references and is rebuilt here; Load fills it from the saved UIDs, so
    /// Init has to run before Load.
    /// </summary>
    void Init()
    {   objects = new ObjectData[spec.seats.Length];
    }

    /// <summary>
    /// resetMoodlet can be missing from loaded data and is then recreated as all false.
    /// </summary>
    void Load()
    {   if (resetMoodlet == null)
        {   resetMoodlet = new bool[spec.seats.Length];
        }
        if (o.inGameWorld)
        {   CacheSeatPositions();
        }
        for (int i = 0; i < objectsUIDs.Length; i++)
        {  objects[i] = o.model.GetObjectByUID(objectsUIDs[i]);
            // A sitter that no longer exists frees its slot.
            if (objects[i] == null)
            {   objectsUIDs[i] = 0;
            }
        }
    }

    private void CacheSeatPositions()
    {   rotatedSeats = new Coord[spec.seats.Length];
        // Seat offsets are rotated by the object's angle once and cached; timers has one entry per
        // seat because Create builds both from spec.seats.
        for (int i = 0; i < timers.Length; i++)
        {   rotatedSeats[i] = spec.seats[i].Rotate(o.Get<int>(Events.GetAngle));
        }
    }

    void Update()
    {   for (int i = 0; i < objectsUIDs.Length; i++)
        {   if (objectsUIDs[i] != 0 && timers[i] > -1)
            {   timers[i] += ModelThread.GetGameSpeed();
                // The ease-out blend runs back from 1 to 0, e.g. with sitTime 300, timer 271 gives
                // |(-29 % 30) / 30| ≈ 0.97 and 299 gives ≈ 0.03.
                if (timers[i] > 0 && timers[i] < SitDuration)
                {   DoSit(i, timers[i] / SitDuration);
                }
                else if (timers[i] >= spec.sitTime)
                {   GetUp(i);
                }
                else if (timers[i] > spec.sitTime - SitDuration)
                {   DoSit(i, Mathf.Abs((timers[i] - spec.sitTime) % SitDuration / SitDuration));
                }
                else if (timers[i] >= SitDuration && objects[i] != null && !resetMoodlet[i])
                {   objects[i].guest.ResetMoodlet(spec.moodlet, spec.moodResetMultiplier);
                    if (spec.prestige > 0)
                    {   objects[i].guest.AddThought(spec.prestige, SS.Get("unique", new object[] { SS.Get(o.specId) }));
                    }
                    DoSit(i, 1);
                    resetMoodlet[i] = true;
                }
            }
            else if (objectsUIDs[i] != 0 && timers[i] <= -1)
            {   timers[i] -= ModelThread.GetGameSpeed();
                if (timers[i] <= -1200)
                {   objectsUIDs[i] = 0;
                    objects[i] = null;
                    timers[i] = -1;
                    resetMoodlet[i] = false;
                }
            }
        }
    }

    void DoSit(int i, float blend)
    {   if (objects[i] != null)
        {   Vector3 target = Vector3.Lerp(originalPositions[i].ToVector(), o.Get<Vector3>(Events.GetPosition) + rotatedSeats[i].ToVector(), GoEaseQuadratic.EaseInOut(blend));
            objects[i].free.SetPosition(target);
            objects[i].Do(Events.SetAnimation, AnimationData.Create("static").ManualBlend(spec.sitAnimation, GoEaseQuadratic.EaseInOut(blend)));
        }
    }

    /// <summary>
    /// Checking this reserves a slot as a side effect, and it fails when no slot is free.
    /// </summary>
    bool IsAttractedByMe(ObjectData sitter)
    {   return sitter.HasSpec("guest") && sitter.guest.IsMoodletIssue(spec.moodlet) && ReserveSeatPosition(sitter) >= 0;
    }

    System.Collections.Generic.ICollection<CoordAngle> GetAttractionCoordAngles(ObjectData sitter)
    {   int sitPosIndex = GetSeatPosition(sitter);
        HashSet<CoordAngle> attCoords = new HashSet<CoordAngle>();
        if (sitPosIndex >= 0)
        {   Coord center = rotatedSeats[sitPosIndex] + o.Get<Coord>(Events.GetPositionCoord);
            // Only view cells exactly one step from the reserved seat are offered.
            foreach (CoordAngle coord in o.map.GetViewCoords())
            {   if ((coord.coord - center).magnitude == 1)
                {   attCoords.Add(coord);
                }
            }
            return attCoords;
        }
        Debug.LogException(new System.Exception("Error: No seat reserved for this sitter"));
        return attCoords;
    }
    void AttractionViewedBy(ObjectData sitter)
    {   int person = GetSeatPosition(sitter);
        if (person >= 0)
        {   sitter.Do(Events.AttachToHost, o);
            sitter.free.move.LiftOutOfWalkSpaceTemporarily();
            originalPositions[person] = sitter.Get<Coord>(Events.GetPositionCoord);
            timers[person] = 0;
        }
    }

    /// <summary>
    /// The parameter o hides the field o, so o.uid and o.model here belong to the sitter.
    /// </summary>
    private int ReserveSeatPosition(ObjectData o)
    {   for (int i = 0; i < objectsUIDs.Length; i++)
        {   if (objectsUIDs[i] == 0)
            {   objectsUIDs[i] = o.uid;
                objects[i] = o.model.GetObjectByUID(o.uid);
                return i;
            }
        }
        return -1;
    }

    private int GetSeatPosition(ObjectData o)
    {   for (int i = 0; i < objectsUIDs.Length; i++)
        {   if (objectsUIDs[i] == o.uid)
            {   return i;
            }
        }
        return -1;
    }

    private void GetUp(int i)
    {   ObjectData guest = o.model.GetObjectByUID(this.objectsUIDs[i]);
        objectsUIDs[i] = 0;
        objects[i] = null;
        timers[i] = -1;
        resetMoodlet[i] = false;
        // The slot is cleared first, and a guest that still exists is detached and put back on its
        // original cell.
        if (guest != null)
        {   guest.hosting.DetachFromHost();
            guest.free.SetPosition(originalPositions[i].ToVector());
        }
    }

    /// <summary>
    /// Guests already seated are stood up, then every slot, reserved or not, is cleared.
    /// </summary>
    void RemovedFromGameWorld()
    {   for (int i = 0; i < timers.Length; i++)
        {   if (objectsUIDs[i] != 0 && timers[i] > -1)
            {   GetUp(i);
            }
            objectsUIDs[i] = 0;
            objects[i] = null;
            timers[i] = -1;
            resetMoodlet[i] = false;
        }
    }

    int GetAddToFaceAngle()
    {   return 180;
    }
}

public class SeatSpec : AbstractObjectSpec    //specs for the seat
{   public Coord[] seats;   //visiting guests can sit here
    public int sitTime;     //for how long an object can sit once they've viewed the seat
    public string sitAnimation; //animation to play while seated
    public GuestData.Moodlet moodlet = GuestData.Moodlet.energy; //which moodlet must reach min in order to view this object
    public int prestige;    //how much prestige can guests get points off after they've used me once
    public float moodResetMultiplier;

    public SeatSpec()
    {
    }
    /// <summary>
    /// Defaults are filled when the spec data leaves them out: sit animation "sit" and mood reset
    /// multiplier 1.
    /// </summary>
    public override void Load(ObjectSpec spec)
    {   if (sitAnimation == null)
        {   sitAnimation = "sit";
        }
        if (moodResetMultiplier == 0)
        {   moodResetMultiplier = 1;
        }
    }
    public override void CreateData(ObjectData o)
    {   if (o.seat == null)
        {   o.seat = new SeatData();
        }
    }
}
