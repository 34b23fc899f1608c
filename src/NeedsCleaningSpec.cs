/*
 * Sets views before an attraction needs cleaning and the cleaning difficulty, and attaches
 * NeedsCleaningData.
 */
using UnityEngine;

public class NeedsCleaningSpec : AbstractObjectSpec {

	public int usesBeforeDirty = 0;
	public int cleaningDifficulty = 20;

	public NeedsCleaningSpec() {
	}

	public override void Load(ObjectSpec spec) {
	}

	public override void CreateData(ObjectData o) {
		if (o.needsCleaning == null) {
			o.needsCleaning = new NeedsCleaningData();
		}
	}
}
