/*
 * Holds an object's unlock settings, prices the unlock through game parameters by availableLevel,
 * and creates an empty UnlockableData.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class UnlockableSpec : AbstractObjectSpec {
	public PointType type;
	public string unlockedBy;
	public HashSet<string> unlockTags;
	public int availableLevel;
	public bool autoUnlock;
	public int howRare;
	public bool unlockedAtStartOfRank;

	public UnlockableSpec () {}

	public override void CreateData (ObjectData o) {
		if (o.unlockable == null) {
			o.unlockable = new UnlockableData();
		}
	}

	internal int GetCost(Model m) {
		return m.gameParameters.GetUnlockCost(availableLevel);
	}

	internal void AddUnlockTag(string v) {
		// The tag set is created on first use, so unlockTags stays null until a tag is added;
		// adding an existing tag has no effect.
		if (unlockTags == null) {
			unlockTags = new HashSet<string>();
		}
		unlockTags.Add(v);
	}
}
