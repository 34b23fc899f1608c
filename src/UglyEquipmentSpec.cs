/*
 * Spec with no settings of its own; it only creates UglyEquipmentData when the object has none.
 */
using UnityEngine;


[System.Serializable]
public class UglyEquipmentSpec : AbstractObjectSpec {

	public UglyEquipmentSpec () {}
	
	public override void Load (ObjectSpec spec) {
	}
	
	public override void CreateData (ObjectData o) {
		if (o.uglyEquipment == null) {
			o.uglyEquipment = new UglyEquipmentData();
		}
	}
	
}
