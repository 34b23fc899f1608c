/*
 * Expands one resizable object spec into a cloned spec for every size from minSize up to baseSize.
 * It trims map rows and columns, shifts the model centre and registers each clone under an id
 * ending in its two size numbers. GetClosestSize later turns a drag into a registered size and a
 * new anchor coord. Load must run first, because it sets cachedSpec, which both GetClosestSize and
 * GetMaxSpec read. ReplaceId, GetSpecId, GetMFromId and GetNFromId all rely on the last two
 * underscore-separated id segments being m then n.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

public class MultisizeSpec : AbstractObjectSpec {

	ObjectSpec cachedSpec;

	[JsonIgnore]
	public ObjectSpec originalMultiSpec;

	/// <summary>
	/// Largest and smallest sizes, with m counting columns and n counting rows, as the removal
	/// arrays show.
	/// </summary>
	public Coord baseSize;
	public Coord minSize;
	public int removeRow;
	public int[] removeRows;
	public int removeColumn;
	public int[] removeColumns;

	public string menuTag;

	public MultisizeSpec() {
	}

	public override void Load(ObjectSpec spec) {

		// Default row list counts down from removeRow and the column list counts up, e.g.
		// removeRow 4 with n going from 5 to 3 gives [4, 3].
		if (removeRows == null) {
			removeRows = new int[baseSize.n - minSize.n];
			for (int i = 0; i < removeRows.Length; i++) {
				removeRows [i] = removeRow - i;
			}
		}
		if (removeColumns == null) {
			removeColumns = new int[baseSize.m - minSize.m];
			for (int i = 0; i < removeColumns.Length; i++) {
				removeColumns [i] = removeColumn + i;
			}
		}

		// Every m,n combination except the base size gets a clone; the base size only has its
		// sound distance set.
		for (int m = baseSize.m; m >= minSize.m; m--) {
			for (int n = baseSize.n; n >= minSize.n; n--) {
				
				if (m != baseSize.m || n != baseSize.n) {

					ObjectSpec spec2 = spec.CloneSpec ();
					spec2.id = GetId (spec.id, m, n);

					// A size n smaller than base uses the first baseSize.n - n row indices,
					// applied highest first, while columns are applied lowest first.
					spec2.map.RemoveRowsAt (removeRows.Select (x => x).Take (baseSize.n - n).OrderBy (x => -x).ToArray());
					spec2.map.RemoveColumnsAt (removeColumns.Select (x => x).Take (baseSize.m - m).OrderBy (x => x).ToArray());
					// The centre moves half a cell per removed column or row, e.g. two fewer
					// columns shift x by 1.
					spec2.fbx.center = new SerializableVector3 (spec.fbx.center.x - (baseSize.m - m) / 2F, 0F, spec.fbx.center.z - (baseSize.n - n) / 2F);

					spec2.container.SetMax (baseSize.m - m, baseSize.n - n);

					// The GUI scale grows by the smaller of the two shrink ratios, e.g. base 6x4
					// shown at 3x2 scales by 2.
					spec2.fbx.guiScale = spec.fbx.guiScale * Mathf.Min ((float)baseSize.m / (float)m, (float)baseSize.n / (float)n);
					spec2.fbx.name = spec2.id;
					spec2.sound.minDistance = (m + n) / 2F;

					spec2.multisize = null;

					// Only the smallest size carries the menu tag and the unlockable, and
					// originalMultiSpec points to it.
					if (m == minSize.m && n == minSize.n) {
						spec2.tags.Add (menuTag);
						spec2.unlockable = spec.unlockable;
						originalMultiSpec = spec2;
					} else {
						spec2.unlockable = null;
					}
					SingletonPrefab<Backbone>.instance.store.PostProcessSingle (spec2);
					SingletonPrefab<Backbone>.instance.store.allObjectSpecs [spec2.id] = spec2;
					spec2.multisize = this;
					spec2.RegisterGet<ObjectSpec, string> (this, EventsSpec.GetSpecId, GetSpecId);
				} else {
					spec.sound.minDistance = (m + n) / 2F;
				}
			}
		}


		// The base spec is re-keyed under its own size-suffixed id.
		SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Remove (spec.id);
		spec.id = GetId (spec.id, baseSize.m, baseSize.n);
		SingletonPrefab<Backbone>.instance.store.allObjectSpecs [spec.id] = spec;


		// With a single size, the base spec itself is the one shown in the menu.
		if (baseSize.m > minSize.m || baseSize.n > minSize.n) {
			spec.unlockable = null; // Parent object will be originalMultiSpec
		} else {
			spec.tags.Add (menuTag);
			originalMultiSpec = spec;
		}

		cachedSpec = spec;
		spec.RegisterGet<ObjectSpec, string> (this, EventsSpec.GetSpecId, GetSpecId);
	}

	public override void CreateData(ObjectData o) {
		if (o.multisize == null) {
			o.multisize = new MultisizeData ();
		}
	}

	/// <summary>
	/// Builds the box spanned by the press coord and the drag coord, at least minSize in the
	/// rotated orientation. Any angle other than 0, 90 or 180 is treated as 270. At 90 and 270 the
	/// size is swapped back to spec orientation, then clamped between minSize and baseSize. The
	/// anchor offset is clamped so the object grows toward the drag side. Throws if no spec exists
	/// for the chosen size.
	/// </summary>
	internal Tuple<ObjectSpec, Coord> GetClosestSize(Coord downCoord, int angle, Coord dragTo) {
		Coord bl, tr;

		if (angle == 0) {
			bl = Coord.Min (dragTo, downCoord);
			tr = Coord.Max (dragTo + new Coord (1, 1), downCoord + minSize);
		} else if (angle == 90) {
			bl = Coord.Min (dragTo - new Coord (0, 1), new Coord (downCoord.m, downCoord.n - minSize.m));
			tr = Coord.Max (dragTo + new Coord (1, 0), new Coord (downCoord.m + minSize.n, downCoord.n));
		} else if (angle == 180) {
			bl = Coord.Min (dragTo - new Coord (1, 1), downCoord - minSize);
			tr = Coord.Max (dragTo, downCoord);
		} else {
			bl = Coord.Min (dragTo - new Coord (1, 0), new Coord (downCoord.m - minSize.n, downCoord.n));
			tr = Coord.Max (dragTo + new Coord (0, 1), new Coord (downCoord.m, downCoord.n + minSize.m));
		}
			
		Coord size = tr - bl;
		if (angle == 90 || angle == 270) {
			size = new Coord (size.n, size.m);
		}
		size = Coord.Clamp (size, minSize, baseSize);

		Coord offsetBL;
		if (angle == 0) {
			offsetBL = Coord.Clamp (dragTo - downCoord, minSize - baseSize, new Coord (0, 0));
		} else if (angle == 90) {
			offsetBL = new Coord (Mathf.Clamp(dragTo.m - downCoord.m, minSize.n - baseSize.n, 0), Mathf.Clamp(dragTo.n - downCoord.n, 0, baseSize.m - minSize.m));
		} else if (angle == 180) {
			offsetBL = Coord.Clamp (dragTo - downCoord, new Coord (0, 0), baseSize-minSize);
		} else {
			offsetBL = new Coord (Mathf.Clamp(dragTo.m - downCoord.m, 0, baseSize.n - minSize.n), Mathf.Clamp(dragTo.n - downCoord.n, minSize.m - baseSize.m, 0));
		}
		Coord newBL = downCoord + offsetBL;
		try {
			
			return new Tuple<ObjectSpec, Coord>(SingletonPrefab<Backbone>.instance.store.allObjectSpecs [ReplaceId (cachedSpec.id, size.m, size.n)], newBL);
		} catch (KeyNotFoundException) {
			throw new Exception("Could not find spec with name: {0}, when choosing size of multisize object.".Insert(ReplaceId (cachedSpec.id, size.m, size.n)));
		}
	}

	string GetId (string id, int i, int j) {
		return id + "_{0}_{1}".Insert (i, j);
	}

	/// <summary>
	/// Keeps every segment but the last two and appends the new size, so an id "a_b_3_2" becomes
	/// "a_b_" plus the new m and n.
	/// </summary>
	string ReplaceId (string id, int i, int j) {
		string[] split = id.Split ('_');
		string result = string.Empty;
		for (int k = 0; k < split.Length-2; k++) {
			result += split [k] + "_";
		}
		result += "{0}_{1}".Insert (i, j);
		return result;
	}

	/// <summary>
	/// Trims the size suffix, whose length is both numbers plus two underscores, e.g. 4 characters
	/// for "_3_2".
	/// </summary>
	string GetSpecId(ObjectSpec spec) {
		string[] split = spec.id.Split ('_');
		return spec.id.TrimEnd(split[split.Length - 1].Length + split[split.Length - 2].Length + 2);
	}

	internal static int GetMFromId(string id) {
		string[] split = id.Split ('_');
		return int.Parse(split [split.Length - 2]);
	}

	internal static int GetNFromId(string id) {
		string[] split = id.Split ('_');
		return int.Parse(split [split.Length - 1]);
	}

	internal ObjectSpec GetMaxSpec() {
		return SingletonPrefab<Backbone>.instance.store.allObjectSpecs [ReplaceId (cachedSpec.id, baseSize.m, baseSize.n)];
	}
}
