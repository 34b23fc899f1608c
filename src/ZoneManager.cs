/*
 * Keeps the player's zones, sets of map coords keyed by UID, plus a non-editable default zone
 * named everywhere that Init creates when there are none. totalZoneSquares counts coords in
 * editable zones and caps additions at MaxZonesSquares. Coords must therefore change through
 * AddCoordsToZone, RemoveCoordsFromZone, RemoveCoordsFromAllZones and RemoveZone to keep that
 * count right. Zones get increasing zone numbers, which pick their colour. The coord-difference
 * helpers compare the other zones' coords with a set already highlighted.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Newtonsoft.Json;

public class ZoneManager
{
    /// <summary>
    /// Cap on coords across the zones counted in totalZoneSquares.
    /// </summary>
    private const int MaxZonesSquares = 16383;

    public int                                  defaultZoneUID;
    public Dictionary<int, Zone>                zones = new Dictionary<int, Zone>();
    /// <summary>
    /// Last zone number given out; each new or unnumbered zone takes the next one.
    /// </summary>
    public int                                  zoneNumber;

    private int                                 totalZoneSquares;
    private Model                               model;

    public ZoneManager() { }

    /// <summary>
    /// Rebuilds derived state. Creates the default zone when there are none; otherwise renames the
    /// default zone and recounts totalZoneSquares from editable zones only. Then numbers zones that
    /// have number 0 and recalculates every colour.
    /// </summary>
    public void Init(Model m)
    {
        model = m;
        if (zones.Count == 0)
        {
            defaultZoneUID = model.GetNextUID();
            Zone defaultZone = new Zone(defaultZoneUID);
            zones[defaultZone.uid] = defaultZone;
            defaultZone.name = SS.Get("everywhere");
            defaultZone.isEditable = false;
        }
        else
        {
            foreach(Zone z in zones.Values)
            {
                if(!z.isEditable)
                {
                    z.name = SS.Get("everywhere");
                }
                else
                {
                    totalZoneSquares += z.coords.Count;
                }
            }
        } 
        foreach(var z in zones.Values)
        {
            if(z.zoneNumber == 0)
            {
                z.zoneNumber = ++zoneNumber;
            }
            z.CalculateColor();
        }
    }

    public bool IsCoordInZone(int uid, Coord c)
    {
        return zones[uid].ContainsCoord(c);
    }

    public Zone CreateZone()
    {
        Zone newZone = new Zone(model.GetNextUID());
        newZone.name = model.playerData.GetNewName("zone");
        newZone.zoneNumber = ++zoneNumber;
		newZone.CalculateColor();
		zones[newZone.uid] = newZone;
        return newZone;
    }

    public List<Zone> GetZones()
    {
        List<Zone> ret = new List<Zone>();
        foreach(Zone z in zones.Values.OrderBy(z => z.uid))
        {
            ret.Add(z);
        }
        return ret;
    }

    /// <summary>
    /// Returns null instead of throwing when the UID is not a zone.
    /// </summary>
    public Zone GetZone(int currentZoneUID)
    {
        try
        {
            return zones[currentZoneUID];
        }
        catch (Exception)
        {
            return null;
        }
    }

    public Zone GetDefaultZone()
    {
        return zones[defaultZoneUID];
    }

    /// <summary>
    /// Union of every other zone's coords, the default zone included.
    /// </summary>
    internal ICollection<Coord> GetAllZoneCoordsExcept(Zone currentZone)
    {
        HashSet<Coord> union = new HashSet<Coord>();
        
        foreach(var zone in zones.Values)
        {
            if(zone != currentZone)
            {
                union.UnionWith(zone.coords);
            }
		}
        return union;
    }

    /// <summary>
    /// Staff working in the zone go back to the default zone first. zoneId must exist, or the
    /// indexer throws.
    /// </summary>
    internal void RemoveZone(int zoneId)
    {
        foreach(var o in model.GetObjectsByHasSpec("staff"))
        {
            if (o.staff.currentZone == zoneId)
            {
                o.staff.SetZoneToDefault();
            }
        }
        Zone removing = zones[zoneId];
        totalZoneSquares -= removing.coords.Count;
        zones.Remove(zoneId);
    }

    internal Dictionary<int, Zone> GetAllZonesExcept(Zone currentZone)
    {
        var d = zones.CloneDictionary();
        d.Remove(currentZone.uid);
        return d;
    }

    internal List<ObjectData> GetStaffAssignedToZone(int zoneId)
    {
        List<ObjectData> ret = new List<ObjectData>();
        foreach (var o in model.playerData.staffManager.GetStaffCopy())
        {
            if (o.staff.currentZone == zoneId)
            {
                ret.Add(o);
            }
        }
        return ret;
    }

    /// <summary>
    /// Coords now in other zones but not yet highlighted.
    /// </summary>
    internal HashSet<Coord> GetNewCoordsExcept(ICollection<Coord> otherZoneHighlightCoords, Zone currentZone)
    {
        HashSet<Coord> newCoords = new HashSet<Coord>();
        var allZonesCoords = GetAllZoneCoordsExcept(currentZone);
        foreach(var c in allZonesCoords)
        {
            if(!otherZoneHighlightCoords.Contains(c))
            {
                newCoords.Add(c);
            }
        }
        return newCoords;
    }

    /// <summary>
    /// Highlighted coords that are no longer in any other zone.
    /// </summary>
    internal HashSet<Coord> GetRemovedCoordsExcept(ICollection<Coord> otherZoneHighlightCoords, Zone currentZone)
    {
        HashSet<Coord> removedCoords = new HashSet<Coord>();
        var allZonesCoords = GetAllZoneCoordsExcept(currentZone);
        foreach (var c in otherZoneHighlightCoords)
        {
            if (!allZonesCoords.Contains(c))
            {
                removedCoords.Add(c);
            }
        }
        return removedCoords;
    }

    internal void RemoveCoordsFromAllZones(ICollection<Coord> removeCoords)
    {
        foreach(Zone z in zones.Values)
        {
            totalZoneSquares -= z.RemoveCoords(removeCoords);
        }
    }

    internal int GetNumbersOfZones()
    {
        return zones.Count;
    }

    /// <summary>
    /// Counts every zone, the default zone included, so the result can differ from
    /// totalZoneSquares.
    /// </summary>
    internal int GetTotalSquares()
    {
        int total = 0;
        foreach (Zone z in zones.Values)
        {
            total += z.coords.Count;
        }
        return total;
    }

    internal string[] GetZoneNames()
    {
        return zones.Values.OrderBy(z => z.uid).Select(z => z.name).ToArray();
    }

    /// <summary>
    /// Allows only the room left under the cap: with 16300 counted, at most 83 new coords.
    /// </summary>
    internal void AddCoordsToZone(Zone currentZone, ICollection<Coord> addCoords)
    {
        int maxToAdd = MaxZonesSquares - totalZoneSquares;
        totalZoneSquares += currentZone.AddCoords(addCoords, maxToAdd);
    }

    internal void RemoveCoordsFromZone(Zone currentZone, ICollection<Coord> removeCoords)
    {
        totalZoneSquares -= currentZone.RemoveCoords(removeCoords);
    }
}

/// <summary>
/// A named set of coords. An empty set means the zone covers everywhere in Contains.
/// </summary>
public class Zone
{
    public int                                  uid;
    public string                               name;

    public HashSet<Coord>                       coords = new HashSet<Coord>();
    public bool                                 isEditable;
    public int                                  zoneNumber;
    /// <summary>
    /// Private, so Json.NET does not save it by default. CalculateColor must run after loading, as
    /// ZoneManager.Init does.
    /// </summary>
    private Color                               color;
    [JsonIgnore] public int                     lastZoneOrder;

    public Zone() { }

    public Zone(int uid)
    {
        this.uid = uid;
        isEditable = true;
    }

    /// <summary>
    /// Objects without a map use their position coord. Others are inside if any coord they hold
    /// ('x') or any accessible coord ('c') is in the zone.
    /// </summary>
    public bool Contains(ObjectData o)
    {
        if (o == null || !o.inGameWorld)
        {
            return false;
        }
        if (coords.Count == 0)
        {
            return true;
        }
        if(o.map == null)
        {
            Coord offsetcoord = o.Get<Coord>(Events.GetPositionCoord);
            if (offsetcoord != null)
            {
                return coords.Contains(offsetcoord);
            }
            return false;
        }
        HashSet<Coord> coordsHeld = o.map.GetWorldCoords('x');
        if (coordsHeld != null)
        {
            foreach(var coord in coordsHeld)
            {
                if(coords.Contains(coord))
                {
                    return true;
                }
            }
        }
        HashSet<CoordAngle> accessible = o.map.GetAccessibleCoords('c', true);
        if (accessible != null)
        {
            foreach (CoordAngle coordangle in accessible)
            {
                if (coords.Contains(coordangle.coord))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool ContainsCoordStrict(Coord c)
    {
        return coords.Contains(c);
    }

    /// <summary>
    /// If every coord fits under max, all are added and the full count is returned, even if some
    /// were already present. Otherwise coords are added in enumeration order until max is reached,
    /// so max 83 with 100 offered adds 83.
    /// </summary>
    internal int AddCoords(ICollection<Coord> addCoords, int max)
    {
        if (addCoords.Count < max)
        { 
            coords.UnionWith(addCoords);
            return addCoords.Count;
        }
        int total = 0;
        foreach (Coord c in addCoords)
        {
            if (total < max)
            {
                coords.Add(c);
                total++;
            }
            else
            {
                break;
            }
        }
        return total;
    }

    internal ICollection<Coord> GetCopyOfCoords()
    {
        return new HashSet<Coord>(coords);
    }

    /// <summary>
    /// Returns how many coords were actually removed, measured by the change in size.
    /// </summary>
    internal int RemoveCoords(ICollection<Coord> removeCoords)
    {
        int before = coords.Count;
        coords.ExceptWith(removeCoords);
        return before - coords.Count;
    }

    /// <summary>
    /// Zone coords not yet highlighted; GetRemovedCoords gives the opposite.
    /// </summary>
    internal HashSet<Coord> GetNewCoords(ICollection<Coord> currentZoneHighlightsCoords)
    {
        HashSet<Coord> newHighlights = new HashSet<Coord>();
        foreach(var coord in coords)
        {
            if(!currentZoneHighlightsCoords.Contains(coord))
            {
                newHighlights.Add(coord);
            }
        }
        return newHighlights;
    }

    internal HashSet<Coord> GetRemovedCoords(ICollection<Coord> currentZoneHighlightsCoords)
    {
        HashSet<Coord> removedHighlights = new HashSet<Coord>();
        foreach (var coord in currentZoneHighlightsCoords)
        {
            if (!coords.Contains(coord))
            {
                removedHighlights.Add(coord);
            }
        }
        return removedHighlights;
    }

    /// <summary>
    /// Version of ContainsCoordStrict that returns false for a null coord.
    /// </summary>
    internal bool ContainsCoord(Coord c)
    {
        if(c == null)
        {
            return false;
        }
        return coords.Contains(c);
    }

    public Color GetColor()
    {
        return color;
    }

    public void CalculateColor()
    {
        color = Parameters.values.GetZoneColor(zoneNumber);
    }
}
