/*
 * Removes objects of one spec id that enter a zone around this object. The zone's coords are
 * offset by the object's position and registered as interaction listeners when the object is added
 * or loaded into the game world. They are unregistered when it is removed.
 */
using System.Collections.Generic;

public class DestroyerData : ObjectDataChild
{
	private DestroyerSpec spec;

	private HashSet<Coord> destroyCoords;

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Load, Load);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo<ObjectData>(this, Events.ObjectEntered, ObjectEntered);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		spec = o.GetSpec().destroyer;
	}

	private void Load()
	{
		if (o.inGameWorld)
		{
			SetUpDestroyCoords();
		}
	}

	private void AddedToGameWorld()
	{
		SetUpDestroyCoords();
	}

	private void SetUpDestroyCoords()
	{
		Coord coord = o.Get<Coord>(Events.GetPositionCoord);
		destroyCoords = new HashSet<Coord>();
		foreach (Coord zoneCoord in o.map.GetCoords(spec.destroyZone))
		{
			// The HashSet drops zone coords that land on the same cell, so each coord registers
			// only once.
			destroyCoords.Add(zoneCoord + coord);
		}
		foreach (Coord destroyCoord in destroyCoords)
		{
			o.model.interaction.RegisterListenerAtCoord(destroyCoord, o);
		}
	}

	private void ObjectEntered(ObjectData enteringObject)
	{
		// Both the entry coord and the spec id must match before the object is removed.
		if (destroyCoords.Contains(enteringObject.Get<Coord>(Events.GetPositionCoord)) && enteringObject.specId == spec.destroys)
		{
			enteringObject.model.RemoveObject(enteringObject);
		}
	}

	private void RemovedFromGameWorld()
	{
		foreach (Coord destroyCoord in destroyCoords)
		{
			o.model.interaction.UnregisterListenerAtCoord(destroyCoord, o);
		}
	}
}
