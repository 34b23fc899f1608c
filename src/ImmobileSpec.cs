using Newtonsoft.Json;

/// <summary>
/// Placement rules for fixed objects, read from data.
/// </summary>
public class ImmobileSpec : AbstractObjectSpec {

	/// <summary>
	/// True iff this object can be rotated in-game.
	/// </summary>
	public bool rotatable;

	/// <summary>
	/// The maximum allowable angle which can be selected for this immobile.
	/// This number is actually a cap: if it is 0 or less it is treated as infinity, and maxAngle=270 means 360 is also allowed.
	/// </summary>
	public int maxAngle;

	/// <summary>
	/// True iff this immobile occupies floor squares and serves as a surface.
	/// </summary>
	public bool isFloor;

	/// <summary>
	/// True iff this object can be walked on as if it were floor.
	/// </summary>
	public bool staffPassable;

	/// <summary>
	/// True iff this object does not occupy any space on the map.
	/// </summary>
	public bool doesNotOccupy;

	/// <summary>
	/// True iff this object only occupies edges and not the squares that it appears to intersect.
	/// </summary>
	public bool occupiesEdgeOnly;

	/// <summary>
	/// Determines the wrapping of the object's angle selector, name attached, and base models.
	///
	/// Not serialized.  Initialized automatically.
	/// </summary>
	[JsonIgnore]
	public int cachedWrapAngle;

	/// <summary>
	/// Wrap angle is one step past the highest allowed angle. Examples: maxAngle 0 gives 360, 135
	/// gives 180, 270 gives 360.
	/// </summary>
	public override void Load (ObjectSpec spec) {

		//Precalculate the wrapping angle to cache this calculation.
		if (maxAngle <= 0) {
			cachedWrapAngle = 360; //other infinity representations
		} else if (maxAngle%90 != 0) {
			cachedWrapAngle = maxAngle - (maxAngle%90);
			cachedWrapAngle += 90;
		} else {
			cachedWrapAngle = maxAngle + 90;
		}
		// A shadow detail of 0 is taken as unset and raised to MidRes.
		if (spec.fbx != null && spec.fbx.shadowDetailLevel == 0) {
			spec.fbx.shadowDetailLevel = ShadowDetailLevel.MidRes;
		}
	}
		
	public override void CreateData(ObjectData o) {
		if (o.immobile == null) {
			o.immobile = new ImmobileData();
		}
	}
}
