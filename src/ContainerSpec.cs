/*
 * Describes a container's interior as a main box plus optional extra boxes. ProcessSpec turns min
 * and max into Bounds at load. SetMax shrinks or shifts the boxes along X and Z, and CycleBounds
 * lists the main box followed by each extra one.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class ContainerSpec : AbstractObjectSpec
{
	public bool useContainersForColliders;

	public SerializableVector3 min;

	public SerializableVector3 max;

	public bool dontScaleZ;

	public bool dontScaleX;

	public bool moveOriginZ;

	public bool moveOriginX;

	public bool addBobToHeld;

	public ExtraContainer[] extra;

	[JsonIgnore]
	public Bounds bounds;

	public override void Load(ObjectSpec spec)
	{
		ProcessSpec();
	}

	public override void CreateData(ObjectData o)
	{
		if (o.container == null)
		{
			o.container = new ContainerData();
		}
	}

	private void ProcessSpec()
	{
		bounds = default(Bounds);
		bounds.min = min;
		bounds.max = max;
		if (extra != null)
		{
			for (int i = 0; i < extra.Length; i++)
			{
				extra[i].bounds = default(Bounds);
				extra[i].bounds.min = extra[i].min;
				extra[i].bounds.max = extra[i].max;
			}
		}
	}

	internal void SetMax(int changeX, int changeZ)
	{
		// E.g. max.x 10 with changeX 2 becomes 8 unless dontScaleX is set, and min.x also drops by
		// changeX when moveOriginX is set. bounds is not touched here; it reflects the new values
		// only after ProcessSpec runs.
		max = new Vector3(dontScaleX ? max.x : max.x - changeX, max.y, dontScaleZ ? max.z : max.z - changeZ);
		min = new Vector3(moveOriginX ? min.x - changeX : min.x, min.y, moveOriginZ ? min.z - changeZ : min.z);
		if (extra != null)
		{
			foreach (ExtraContainer extraContainer in extra)
			{
				extraContainer.SetMax(changeX, changeZ);
			}
		}
	}

	internal IEnumerable<Bounds> CycleBounds()
	{
		yield return bounds;
		if (extra != null)
		{
			for (int i = 0; i < extra.Length; i++)
			{
				yield return extra[i].bounds;
			}
		}
	}

	public class ExtraContainer
	{
		public SerializableVector3 min;

		public SerializableVector3 max;

		public bool dontScaleZ;

		public bool dontScaleX;

		public bool moveOriginZ;

		public bool moveOriginX;

		[JsonIgnore]
		public Bounds bounds;

		public ExtraContainer()
		{
		}

		/// <summary>
		/// Builds a rotated copy that holds only bounds; min, max and the scaling flags stay at
		/// their defaults.
		/// </summary>
		public ExtraContainer(ExtraContainer e, Quaternion q)
		{
			bounds = default(Bounds);
			Vector3 rotatedMin = q * (Vector3)e.min;
			Vector3 rotatedMax = q * (Vector3)e.max;
			bounds.min = Utility.MinVector3(rotatedMin, rotatedMax);
			bounds.max = Utility.MaxVector3(rotatedMin, rotatedMax);
		}

		internal void SetMax(int changeX, int changeZ)
		{
			max = new Vector3(dontScaleX ? max.x : max.x - changeX, max.y, dontScaleZ ? max.z : max.z - changeZ);
			min = new Vector3(moveOriginX ? min.x - changeX : min.x, min.y, moveOriginZ ? min.z - changeZ : min.z);
		}

		public void ProcessSpec()
		{
			bounds = default(Bounds);
			bounds.min = min;
			bounds.max = max;
		}
	}
}
