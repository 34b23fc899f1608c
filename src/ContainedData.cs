/*
 * Places and moves objects that live inside a host container, where one object can stand for a
 * shoal of several instances. Init sizes the per-instance offset, angle and tilt arrays from the
 * spec's shoalSize. After scene assignment, each instance gets a starting offset inside a randomly
 * picked bounds of the host's container and a random angle, and both are pushed to the view.
 * Update triggers movement only while the visual is on screen, and position queries resolve
 * through the host's coordinate.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class ContainedData : ObjectDataChild
{
	public AdvancedSpotMovementData advancedSpotMovement;

	public HeldData held;

	public EelMovementData eelMovement;

	/// <summary>
	/// Not serialised; indexed by shoal instance and sized in Init.
	/// </summary>
	[JsonIgnore]
	public Vector3[] offset;

	[JsonIgnore]
	public int[] angle;

	[JsonIgnore]
	public int[] tilt;

	private ContainedSpec spec;

	[JsonIgnore]
	private Bounds myBounds;

	private bool onScreen;

	private float scale = 2.2f;

	private float mag = 0.1f;

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Init, Init);
		o.OnUpdate += Update;
		o.model.AddUpdateObject(o);
		o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
		o.RegisterGet(this, Events.GetNumberOfInstances, GetNumberOfInstances);
		o.RegisterGet(this, Events.GetPositionCoord, GetPositionCoord);
		o.RegisterGet(this, Events.VONeedsOnScreenCheck, VONeedsOnScreenCheck);
		// Free objects keep their own position getter; only non-free ones resolve position through
		// the host.
		if (o.free == null)
		{
			o.RegisterGet(this, Events.GetPosition, GetPosition);
		}
		// Each sub-component present on this object is attached to the same ObjectData.
		foreach (ObjectDataChild objectDataChild in new ObjectDataChild[] { held, advancedSpotMovement, eelMovement })
		{
			if (objectDataChild != null)
			{
				objectDataChild.Setup(o);
			}
		}
		spec = o.GetSpec().contained;
	}

	private void Init()
	{
		offset = new Vector3[spec.shoalSize];
		angle = new int[spec.shoalSize];
		tilt = new int[spec.shoalSize];
	}

	private void PostAssignToGameScene()
	{
		if (o.hosting.hostObject != null)
		{
			myBounds = o.hosting.hostObject.container.GetRandomBounds();
			for (int i = 0; i < spec.shoalSize; i++)
			{
				offset[i] = o.Get<Bounds, Vector3, Vector3>(Events.ContainedGetStarting, myBounds, o.Get<Coord>(Events.GetPositionCoord).ToVector());
				angle[i] = o.model.RandomRange(0, 360);
				o.Do(Events.ViewPositionUpdatedByIndex, o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + offset[i], i);
				o.Do(Events.ViewAngleUpdatedByIndex, angle[i], i);
			}
		}
	}

	private void Update()
	{
		if (!o.assignedToScene || o.hosting.hostObject == null)
		{
			return;
		}
		VisualObject visualObject = o.GetVisualObject();
		// Movement runs only while the visual exists and reports itself on screen.
		if (visualObject != null && visualObject.IsOnScreen())
		{
			o.Do(Events.DoMovement);
		}
	}

	private bool? VONeedsOnScreenCheck()
	{
		return !spec.alwaysUpdatePosition;
	}

	public Bounds GetBounds()
	{
		return myBounds;
	}

	public void MoveToBounds(Bounds bounds)
	{
		if (o.hosting.hostObject != null)
		{
			myBounds = bounds;
			for (int i = 0; i < spec.shoalSize; i++)
			{
				offset[i] = o.Get<Bounds, Vector3, Vector3>(Events.ContainedGetStarting, myBounds, o.Get<Coord>(Events.GetPositionCoord).ToVector());
				angle[i] = o.model.RandomRange(0, 360);
				o.Do(Events.ViewPositionUpdatedByIndex, o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + offset[i], i);
				o.Do(Events.ViewAngleUpdatedByIndex, angle[i], i);
			}
			// After re-scattering, size and movement state are refreshed so they follow the new
			// bounds.
			o.Do(Events.SizeUpdated);
			o.Do(Events.ResetMovement);
		}
	}

	private int GetNumberOfInstances()
	{
		return spec.shoalSize;
	}

	private Coord GetPositionCoord()
	{
		if (o.hosting.hostObject != null)
		{
			Coord result = o.hosting.hostObject.Get<Coord>(Events.GetPositionCoord);
			if (result == null)
			{
				Debug.LogException(new Exception("ContainedData.GetPositionCoord: host object was not null, but its coord was. I am a " + o.GetModifiedId() + ", host is a " + o.hosting.hostObject.GetModifiedId()));
			}
			return result;
		}
		Debug.LogException(new Exception("ContainedData.GetPositionCoord called on Contained object but hostObject is null"));
		return null;
	}

	private Vector3 GetPosition()
	{
		try
		{
			// Uses the first instance's offset; a null coord throws here, is logged, and
			// Vector3.zero is returned.
			return GetPositionCoord().ToVector() + offset[0];
		}
		catch (Exception)
		{
			Debug.LogException(new Exception("ContainedData.GetPositionCoord returned null."));
			return Vector3.zero;
		}
	}

	internal float GetHeightOfSand(Vector3 offset)
	{
		Vector3 worldPosition = offset + o.hosting.hostObject.Get<Vector3>(Events.GetPosition);
		Vector3 scaled = worldPosition * scale;
		// (sin x + sin z + 2)/4 lies in 0..1, and multiplying by mag 0.1 gives 0..0.1; the
		// constants add 0.003, so the height ranges from min.y + 0.003 to min.y + 0.103, with
		// scale 2.2 setting the wave frequency.
		return (Mathf.Sin(scaled.x) + Mathf.Sin(scaled.z) + 2f) / 4f * mag + 0.1f + GetBounds().min.y - 0.3f + 0.203f;
	}
}
