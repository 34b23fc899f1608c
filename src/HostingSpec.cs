using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Spec for hosting objects on top of another.
/// 
/// Ex: Items hosted on an item box
/// </summary>
public class HostingSpec : AbstractObjectSpec {

	/// <summary>
	/// The tags which can host objects.
	/// Ex: "shelf" for an item box.
	/// </summary>
	public HashSet<string> hostTags;

	/// <summary>
	/// The object tags for which this object can be hosted on.
	/// Ex: "floor" for an item box.
	/// </summary>
	public HashSet<string> hostedOn;

	/// <summary>
	/// Advanced version of "hostedOn" to compare with map characters instead of tags.
	/// Any object where at least one tag and the corresponding map character match that rule must apply.
	/// </summary>
	public HostedOn[] hostedOnAdvanced;

	/// <summary>
	/// What objects with this spec need to be next to in order to be hosted.
	/// </summary>
	public HashSet<string> hostedAdjacent;

	/// <summary>
	/// If true, this object must be hosted next to the floor rather than another object.
	/// </summary>
	public bool hostedAdjacentToFloor;

	/// <summary>
	/// If true, this object offsets itself vertically and CAN be hosted on another object.
	/// </summary>
	public bool hostedOnTop;

	/// <summary>
	/// If greater than zero, limits the number of objects this object can host.
	/// </summary>
	public int limitPerHost;

	private ObjectSpec spec;
	private Dictionary<string,char> requiredChars = new Dictionary<string, char>();

	/// <summary>
	/// Externally hosted objects answer pump-range and connection queries for the spec; advanced
	/// rules are folded into hostedOn so the tag intersection below also sees them.
	/// </summary>
	public override void Load(ObjectSpec spec) {
		if (IsExternallyHosted()) {
			spec.RegisterGet(this, EventsSpec.GetPumpRange, GetPumpRange);
			spec.RegisterGet<ObjectData, bool>(this, EventsSpec.CanConnectTo, CanConnectTo);
		}
		if (hostedOnAdvanced != null) {
			// hostedOn may be absent when only advanced rules are given, so it is created before
			// their tags are added.
			if (hostedOn == null) {
				hostedOn = new HashSet<string>();
			}
			for (int i = 0; i < hostedOnAdvanced.Length; i++) {
				hostedOn.Add(hostedOnAdvanced[i].tag);
				// A repeated tag keeps the map character of its last rule.
				requiredChars[hostedOnAdvanced[i].tag] = hostedOnAdvanced[i].mapChar;
			}
		}
		this.spec = spec;
	}

	public override void CreateData(ObjectData o) {
		if (o.hosting == null) {
			o.hosting = new HostingData();
		}
	}

	public bool CanBeHostedOn(ObjectData parent, Coord globalCoord) {
		string whyInvalid = string.Empty;
		return CanBeHostedOn(parent, null, globalCoord, ref whyInvalid);
	}

	/// <summary>
	/// Checks run in order: host spec, occupied cell, host-defined checks (the first non-null
	/// message wins), then tag overlap. globalCoord and child may be null, which skips the cell
	/// checks.
	/// </summary>
	public bool CanBeHostedOn(ObjectData parent, ObjectData child, Coord globalCoord, ref string whyInvalid) {
		Coord localCoord = null;
		if (globalCoord != null) {
			localCoord = globalCoord - parent.Get<Coord>(Events.GetPositionCoord);
		}
		// A parent without hostTags can never host, whatever the child's tags are.
		if (parent.GetSpec().hosting == null || parent.GetSpec().hosting.hostTags == null || (localCoord != null && parent.hosting.IsOccupied(localCoord))) {
			return false;
		}
		if (parent.hosting.OtherHostingChecks != null) {
			foreach (Func<ObjectSpec, ObjectData, string> check in parent.hosting.OtherHostingChecks.GetInvocationList()) {
				string result = check.Invoke(spec, child);
				if (result != null) {
					whyInvalid = result;
					return false;
				}
			}
		}
		// Only the first overlapping tag is judged. With a required map character, the local cell
		// must carry that character in the parent's map.
		IEnumerable<string> overlap = parent.GetSpec().hosting.hostTags.Intersect(hostedOn);
		foreach (string tag in overlap) {
			char mapChar;
			return !requiredChars.TryGetValue(tag, out mapChar) || localCoord == null || parent.map.GetCoords(mapChar, null).Contains(localCoord);
		}
		return false;
	}

	/// <summary>
	/// Throws if hostedOn was never set, which happens when neither hostedOn nor hostedOnAdvanced
	/// is given.
	/// </summary>
	internal bool CanBeHostedOnFloor() {
		return hostedOn.Contains("floor");
	}

	internal bool CanBeHostedAdjacent(ObjectData parent) {
		// A null parent stands for the floor here, so floor-adjacent objects reject any real
		// parent.
		if (hostedAdjacentToFloor) {
			return parent == null;
		}
		return parent.GetSpec().hosting != null && parent.GetSpec().hosting.hostTags != null && parent.GetSpec().hosting.hostTags.Overlaps(hostedAdjacent);
	}

	/// <summary>
	/// Range is 1 for adjacently hosted objects, otherwise 0.
	/// </summary>
	public int GetPumpRange() {
		return hostedAdjacent == null ? 0 : 1;
	}

	public bool CanConnectTo(ObjectData other) {
		return other.HasOneOfTags(hostedAdjacent);
	}

	public bool IsExternallyHosted() {
		return hostedAdjacent != null;
	}

	public class HostedOn {
		public string tag;
		public char mapChar;
		public bool faceOpenTile;
	}
}
