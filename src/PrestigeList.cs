/*
 * A set of prestige thoughts that keeps a running sum of their values plus four indexes: by tick
 * bucket, guest, thought name and point generator. Every entry added to the set must also pass
 * through Cache, and removal goes through RemoveThought, so the sum and indexes stay in step with
 * the set. Init must run before Update or a bubble-creating AddThought, since both use the stored
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PrestigeList : HashSet<PrestigeData>
{
	private Model model;
	private int sum;

	private AutoDictionary<int, HashSet<PrestigeData>> byTickBucket = new AutoDictionary<int, HashSet<PrestigeData>>();
	private AutoDictionary<int, HashSet<PrestigeData>> byGuest = new AutoDictionary<int, HashSet<PrestigeData>>();
	private AutoDictionary<string, HashSet<PrestigeData>> byThought = new AutoDictionary<string, HashSet<PrestigeData>>();
	private AutoDictionary<int, HashSet<PrestigeData>> byPointGenerator = new AutoDictionary<int, HashSet<PrestigeData>>();

	private int lastTickBucket;

	/// <summary>
	/// Rebuilds the sum and indexes from entries already in the set, then records the current
	/// bucket so the first Update does not clear anything.
	/// </summary>
	internal void Init(Model model)
	{
		this.model = model;

		foreach (PrestigeData pd in this)
		{
			Cache(pd);
		}

		lastTickBucket = model.dateAndTimeData.GetTickBucket();
	}
	
	/// <summary>
	/// Thoughts are dropped a whole tick bucket at a time. When the bucket number changes, every
	/// thought filed under the newly entered bucket is removed, and calls within one bucket do
	/// nothing.
	/// </summary>
	public void Update()
	{
		int currentBucket = model.dateAndTimeData.GetTickBucket();
		if (currentBucket != lastTickBucket)
		{
			RemoveThoughtsAssociatedWithTickBucket(currentBucket);
			lastTickBucket = currentBucket;
		}
	}

	public void AddThought(PrestigeData pd, bool createPointBubble)
	{
		// A thought equal to one already held collapses into it and is not counted again.
		if (Add(pd))
			Cache(pd);

		if (createPointBubble && pd.value != 0)
		{
			PointValueSet values = new PointValueSet();
			// Positive values go to Prestige, and negative ones go to NegPrestige as a positive
			// amount. For example, value -3 gives NegPrestige 3 and a last argument of 60. The
			// bubble is made even when the thought was a duplicate.
			if (pd.value > 0)
			{
				values[PointType.Prestige] = pd.value;
			}
			else
			{
				values[PointType.NegPrestige] = -pd.value;
			}
			
			model.playerData.resources
				.ChangePointsAt(values, model.GetObjectByUID(pd.guestUID).Get<Vector3>(Events.GetPosition), 0, 20 * Mathf.Abs(pd.value));
		}
	}

	private void RemoveThought(PrestigeData pd)
	{
		base.Remove(pd);
		sum -= pd.value;
		byTickBucket[pd.tickBucket].Remove(pd);
		byGuest[pd.guestUID].Remove(pd);
		byPointGenerator[pd.pointGeneratorUID].Remove(pd);
		byThought[pd.thought].Remove(pd);

		if (byThought[pd.thought].Count == 0)
		{
			byThought.Remove(pd.thought);
		}
		if (byPointGenerator[pd.pointGeneratorUID].Count == 0)
		{
			byPointGenerator.Remove(pd.pointGeneratorUID);
		}
	}

	public void Cache(PrestigeData pd)
	{
		sum += pd.value;
		byTickBucket[pd.tickBucket].Add(pd);
		byGuest[pd.guestUID].Add(pd);
		byPointGenerator[pd.pointGeneratorUID].Add(pd);
		byThought[pd.thought].Add(pd);
	}
	
	internal IEnumerable<PrestigeData> GetThoughtsAssociatedWithGuest(ObjectData o)
	{
		return byGuest[o.uid];
    }

	public void RemoveThoughtsAssociatedWithGuest(ObjectData guest)
    {
		// Iterates a copy because RemoveThought removes from this same set, and changing a HashSet
		// during foreach throws.
		foreach (PrestigeData pd in new List<PrestigeData>(byGuest[guest.uid]))
		{
			RemoveThought(pd);
		}
		byGuest.Remove(guest.uid);

    }

	public void RemoveThoughtsAssociatedWithTickBucket(int tickBucket)
    {
		foreach (PrestigeData pd in new List<PrestigeData>(byTickBucket[tickBucket]))
		{
			RemoveThought(pd);
		}	

    }
	
	internal int GetTargetPrestige()
	{
		return sum;
	}
	
	internal Dictionary<string, HashSet<PrestigeData>> GetGroupedThoughts()
	{
		return byThought;
    }
	
	public int GetCurrentViewRate(ObjectData viewed)
    {
		HashSet<int> peopleViewing = new HashSet<int>();
		foreach (PrestigeData pd in byPointGenerator[viewed.uid])
        {
			peopleViewing.Add(pd.guestUID);
        }
		
		// Counts distinct guests with a thought from this generator as a percentage of the guest
		// keys in byGuest, so 3 of 12 gives 25. Guest keys leave byGuest only through
		// RemoveThoughtsAssociatedWithGuest.
		return Mathf.RoundToInt(100 * peopleViewing.Count / (float)byGuest.Count);
	}
}
