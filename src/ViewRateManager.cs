/*
 * Keeps recent guest visit records and computes, for each attraction UID, the percentage of those
 * records that include it. Each record is also indexed by tick bucket and by every UID it names,
 * and sum counts the records. Init rebuilds these indexes from the set's contents, AddView adds
 * through both, and Update drops the records stored under a tick bucket as soon as time moves into
 * it again.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class ViewRateManager : HashSet<ViewData>    
{
    private Model                                        model;
    private int                                          lastTickBucket;
    private AutoDictionary<int, HashSet<ViewData>>       byTickBucket = new AutoDictionary<int, HashSet<ViewData>>();
    private AutoDictionary<int, HashSet<ViewData>>       byTank       = new AutoDictionary<int, HashSet<ViewData>>();
    private int sum;

    public ViewRateManager()
    {
    }

    internal void Init(Model model)
    {
        this.model = model;
        foreach(ViewData vd in this)
        {
            Cache(vd);
		}
        lastTickBucket = model.dateAndTimeData.GetTickBucket();
    }

    private void Cache(ViewData vd)
    {
        sum++;
        byTickBucket[vd.tickBucket].Add(vd);
        foreach(var uid in vd.viewedUIDs)
        {
            byTank[uid].Add(vd);
        }

    }

    public void AddView(ObjectData guest)
    {
        // A leave reason of None or fun is stored as null.
        var moodletName = GuestData.nameByMoodlet[guest.guest.currentMoodlet];
        if(moodletName == "None" || moodletName == "fun")
        {
            moodletName = null;
        }
        ViewData vd = new ViewData()
        {
			tickBucket = model.dateAndTimeData.GetTickBucket(),
            viewedUIDs = guest.guest.attractionsVisitedUID, 
            specIds = new HashSet<string>(guest.guest.seen.unique.Keys),
            leaveReason = moodletName
        };
        AddViewData(vd);
    }

    private void AddViewData(ViewData vd)
    {
        base.Add(vd);
        Cache(vd);
    }

    public void Update()
    {
		int tickBucket = model.dateAndTimeData.GetTickBucket();
		// Records under the new bucket value are cleared before new views fill it.
		if (tickBucket != lastTickBucket)
		{
			RemoveDataAssociatedWithTickBucket(tickBucket);
			lastTickBucket = tickBucket;
		}
    }

	private void RemoveDataAssociatedWithTickBucket(int tickBucket)
	{
        // Copied because RemoveViewData changes this set.
        foreach(ViewData vd in new List<ViewData>(byTickBucket[tickBucket]))
        {
            RemoveViewData(vd);
		}
	}

	private void RemoveViewData(ViewData vd)
	{
        base.Remove(vd);
        sum--;
		byTickBucket[vd.tickBucket].Remove(vd);
        foreach (var uid in vd.viewedUIDs)
		{
			byTank[uid].Remove(vd);
            // Empty UID entries are dropped so that GetViewRate's ContainsKey check means the UID
            // has views.
            if(byTank[uid].Count == 0)
            {
                byTank.Remove(uid);
            }
		}
	}

    public int GetViewRate(ObjectData o)
    {
        int viewRate;
        if (!byTank.ContainsKey(o.uid) || sum == 0)
        {
            viewRate = 0;
        }
        else
        {
            // Rounded percentage: 40 of 150 records gives 27. The prestige rate wins if it is
            // higher.
            viewRate = Mathf.RoundToInt((float)(100 * byTank[o.uid].Count) / (float)sum);
        }
        
        var prestigeRate = model.playerData.prestigeList.GetCurrentViewRate(o);
        return Mathf.Max(viewRate, prestigeRate);
    }
}

public class ViewData
{
    public int tickBucket;
    public HashSet<int> viewedUIDs;
    public HashSet<string> specIds;
    public string leaveReason;
}
