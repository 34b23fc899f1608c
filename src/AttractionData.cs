/*
 * Turns a placed object into an attraction that listens on a set of floor cells and calls over
 * attractable objects that enter them and are attracted by it. AttractionSpec builds the cell set
 * by flooding outward from the footprint and 'v' cells up to range. AttractionData registers a
 * listener on each of those cells on load or placement and drops them on removal. It rebuilds them
 * a random number of ticks after the floor grid changes.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class AttractionData : ObjectDataChild
{   private AttractionSpec spec;
    private HashSet<Coord> attractionCoords;
    private int gridUpdated;
    private bool skipFirstUpdate;

    public AttractionData()
    {   
    }
    public override void RegisterCallbacks()
    {   o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo<ObjectData>(this, Events.ObjectEntered, ObjectEntered);
        o.RegisterDo(this, Events.FloorGridUpdated, FloorGridUpdated);
        this.spec = o.GetSpec().attraction;
    }

    private void Load()
    {   if (o.inGameWorld)
        {   SetUpAttractionAura();
            // The aura was just built from loaded state, so the next floor-grid notification is
            // ignored instead of scheduling a second rebuild.
            skipFirstUpdate = true;
        }
    }

    void AddedToGameWorld()
    {   SetUpAttractionAura();
    }

    void Update()
    {   if (!o.inGameWorld) return;
        // gridUpdated 0 means no rebuild is pending; otherwise it is the tick to rebuild on, e.g.
        // scheduled for 1025, the rebuild happens on the first Update at tick 1025 or later.
        if (gridUpdated >= 1 && o.model.tickNumber >= gridUpdated)
        {   SetUpAttractionAura();
            gridUpdated = 0;
        }
    }

    /// <summary>
    /// Old listeners are removed first so a rebuild never leaves cells registered twice or stale
    /// cells still listening; the HashSet registers each cell once.
    /// </summary>
    private void SetUpAttractionAura()
    {   UnregisterListenersIfAny();
        Coord location = o.Get<Coord>(Events.GetPositionCoord);
        attractionCoords = new HashSet<Coord>(spec.GetAttractionCoordsInternal(location, o.Get<int>(Events.GetAngle), o.model, o));
        foreach (Coord coord in attractionCoords)
        {   o.model.interaction.RegisterListenerAtCoord(coord, o);
        }
    }

    private void FloorGridUpdated()
    {   if (skipFirstUpdate)
        {   skipFirstUpdate = false;
            return;
        }
        // Only the first change while nothing is pending schedules a rebuild; further changes
        // before that tick are covered by the same rebuild.
        if (gridUpdated == 0)
        {   gridUpdated = o.model.RandomRange(1, 60) + o.model.tickNumber;
        }
    }

    private void ObjectEntered(ObjectData enteringObject)
    {   Coord coord = enteringObject.Get<Coord>(Events.GetPositionCoord);
        // Only cells of the current aura count; objects default to not attractable, and both
        // checks must pass before the object is called over.
        if (attractionCoords.Contains(coord))
        {   if (!enteringObject.GetWithDefault(Events.IsAttractable, false) || !o.Get<ObjectData, bool>(Events.IsAttractedByMe, enteringObject))
            {   return;
            }
            enteringObject.Do(Events.CalledToAttraction, o);
        }
    }

    private void RemovedFromGameWorld()
    {   UnregisterListenersIfAny();
    }

    private void UnregisterListenersIfAny()
    {   if (attractionCoords != null)
        {   foreach (Coord coord in attractionCoords)
            {   o.model.interaction.UnregisterListenerAtCoord(coord, o);
            }
            attractionCoords = null;
        }
    }
}

public class AttractionSpec : AbstractObjectSpec
{      //store info in the spec
    private ObjectSpec spec;

    public AttractionSpec()
    {
    }
    public override void Load(ObjectSpec spec)
    {   spec.RegisterGet<Coord, int, Model, IEnumerable<Coord>>(this, Events.GetHighlightCoords, GetAttractionCoords);
        this.spec = spec;
    }
    public override void CreateData(ObjectData o)
    {   if (o.attraction == null)
        {   o.attraction = new AttractionData();
        }
    }

    internal IEnumerable<Coord> GetAttractionCoordsInternal(Coord pos, int angle, Model m, ObjectData self = null)
    {   IEnumerable<Coord> baseCoords = spec.map.GetCoords(angle, 'x', pos);
        IEnumerable<Coord> additionalCoords = spec.map.GetCoordsWithAngle(angle, 'v', pos);
        return Coord.GetCoordsWithinRangeFlood(m, baseCoords, additionalCoords, range, self);
    }
    public bool limit1Visit = false;
    public bool manualReservation = false;
    public int range = 1;

    IEnumerable<Coord> GetAttractionCoords(Coord pos, int angle, Model m)
    {   return GetAttractionCoordsInternal(pos, angle, m);
    }
}
