/*
 * Computes the interior bounds of a container object and recalculates them when the object is
 * added to the game world or loaded. Immobile containers get bounds rotated by their angle, plus
 * rotated extra compartments that GetRandomBounds can choose from.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class ContainerData : ObjectDataChild
{
	private ContainerSpec spec;

	[JsonIgnore]
	public Bounds bounds;

	[JsonIgnore]
	public List<ContainerSpec.ExtraContainer> extra;

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Init, Init);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.Load, Load);
	}

	private void Init()
	{
		spec = o.GetSpec().container;
	}

	private void AddedToGameWorld()
	{
		CalculateBounds();
	}

	private void Load()
	{
		CalculateBounds();
	}

	private void CalculateBounds()
	{
		bounds = default(Bounds);
		if (o.immobile != null)
		{
			Quaternion quaternion = Quaternion.Euler(0f, o.Get<int>(Events.GetAngle), 0f);
			// Rotating both corners and then taking componentwise min and max keeps min below max;
			// e.g. a 180° turn maps min (0,0,0) and max (2,1,4) to (0,0,0) and (-2,1,-4), giving
			// bounds from (-2,0,-4) to (0,1,0).
			Vector3 rotatedMin = quaternion * (Vector3)spec.min;
			Vector3 rotatedMax = quaternion * (Vector3)spec.max;
			bounds.min = Utility.MinVector3(rotatedMin, rotatedMax);
			bounds.max = Utility.MaxVector3(rotatedMin, rotatedMax);
			if (spec.extra != null)
			{
				extra = new List<ContainerSpec.ExtraContainer>();
				for (int i = 0; i < spec.extra.Length; i++)
				{
					ContainerSpec.ExtraContainer item = new ContainerSpec.ExtraContainer(spec.extra[i], quaternion);
					extra.Add(item);
				}
			}
		}
		else
		{
			bounds.min = spec.min;
			bounds.max = spec.max;
		}
	}

	internal bool GetAddBobToHeld()
	{
		return spec.addBobToHeld;
	}

	public Bounds GetRandomBounds()
	{
		if (extra != null)
		{
			// An index equal to extra.Count falls through to the main bounds, so the main space is
			// one of the choices.
			int index = o.model.RandomRange(0, extra.Count + 1);
			if (index < extra.Count)
			{
				return extra[index].bounds;
			}
		}
		return bounds;
	}

	public float GetFloorHeight()
	{
		return bounds.min.y;
	}

	public float GetTopHeight()
	{
		return bounds.max.y;
	}
}
