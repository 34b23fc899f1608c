/*
 * Pushes a flow direction into the pathfinding sector map for every cell near an object. The spec
 * takes the object's map cells marked '.', rotated by the object's angle and placed at its
 * position, and floods outward by range. The data child re-applies the direction to each of those
 * sectors whenever the sector map is updated and once after loading. The spec also answers
 * highlight-coordinate requests with the same cell set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SectorMapInfluencerData : ObjectDataChild
{
  SectorMapInfluencerSpec spec;

  public SectorMapInfluencerData()
  {
  }

  public override void RegisterCallbacks()
  {
    o.RegisterDo(this, Events.SectorMapUpdated, SectorMapUpdated);
    o.RegisterDo(this, Events.PostLoad, PostLoad);
    spec = o.GetSpec().sectorMapInfluencer;
  }

  private void PostLoad()
  {
    SectorMapUpdated();
  }

  private void SectorMapUpdated()
  {
    var angle = o.Get<int>(Events.GetAngle);
    foreach (var coord in spec.GetInfluenceCoords(o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle), o.model))
    {
      try
      {
        // The direction is rotated with the object and wrapped, e.g. direction 270 with angle 180
        // gives Mod(450, 360) = 90.
        o.model.pathfinding.sectorMap.GetSectorForCoord(coord).AddInfluenceDirection(Utility.Mod(spec.direction + angle, 360));
      }
      catch (Exception e)
      {
        // A coordinate with no sector is logged and skipped, and the remaining coordinates are
        // still processed.
        Debug.LogError("Could not find sector for coord for SectoMap Influencer.");
      }
    }
  }
}
public class SectorMapInfluencerSpec : AbstractObjectSpec
{
  ObjectSpec spec;
  public int direction;
  public int range;

  public SectorMapInfluencerSpec()
  {
  }

  public override void Load(ObjectSpec spec)
  {
    // Highlighting uses the same function as influence, so the highlighted cells match the cells
    // that receive a direction.
    spec.RegisterGet<Coord, int, Model, IEnumerable<Coord>>(this, Events.GetHighlightCoords, GetInfluenceCoords);
    this.spec = spec;
  }

  public override void CreateData(ObjectData o)
  {
    // An existing data child is kept, so calling this again does not replace its state.
    if (o.sectorMapInfluencer == null)
      o.sectorMapInfluencer = new SectorMapInfluencerData();
  }
  public IEnumerable<Coord> GetInfluenceCoords(Coord pos, int angle, Model m)
  {
    return Coord.GetCoordsWithinRangeFlood(m, spec.map.GetCoords(angle, '.', pos), range);
  }
}
