/*
 * Sets bar defaults and attaches bar data to objects that lack it.
 */
using UnityEngine;

public class BarSpec : AbstractObjectSpec {
	public int defaultValue;

	public override void Load(ObjectSpec spec) {
		// Zero counts as unset, so an explicit 0 also becomes 55.
		if (defaultValue == 0) {
			defaultValue = 55;
		}
	}

	public override void CreateData(ObjectData o) {
		if (o.bar == null) {
			o.bar = new BarData();
		}
	}
}
