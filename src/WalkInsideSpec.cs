/*
 * Settings for walk-in objects: time inside, the moodlet fixed, the entry offset from the object
 * and the prestige granted; creates WalkInsideData when the object has none.
 */
using UnityEngine;


[System.Serializable]
public class WalkInsideSpec : AbstractObjectSpec {
	public int insideTime;
	public GuestData.Moodlet fixesMoodlet;	
	public Coord walkToCoord;   
	public string soundId;
	public int prestige;
	
	public WalkInsideSpec () {}
	
	public override void Load (ObjectSpec spec) {
	}
	
	public override void CreateData (ObjectData o) {
		if (o.walkInside == null) {
			o.walkInside = new WalkInsideData();
		}
	}
}
