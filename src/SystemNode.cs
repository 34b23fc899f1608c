/*
 * Links one model object, by uid, to the pool it shares with connected objects, and caches
 * chemistry totals summed from the objects hosted on it. Only uid and systemPoolId are serialized.
 * Init rebuilds mainObject, the pool and the manager reference, so it must run after the manager
 * has filled poolFromId. AssignNewSystemPool, UnassignFromSystemPool and Remove keep this node's
 * pool field and the pool's member sets in step.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

public class SystemNode
{
	public int uid;

	/// <summary>
	/// 0 means no pool: Init skips the lookup, and UnassignFromSystemPool resets the id to 0.
	/// </summary>
	public int systemPoolId;

	[JsonIgnore]
	private SystemManager manager;
	[JsonIgnore]
	public SystemPool systemPool;

	[JsonIgnore]
	public int volume;
	[JsonIgnore]
	public int mechanical = 0;
	[JsonIgnore]
	public int skimming = 0;
	[JsonIgnore]
	public int nitrateReacting = 0;
	[JsonIgnore]
	public int uvSterilising = 0;
	[JsonIgnore]
	public int bioload = 0;
	[JsonIgnore]
	public int biosize = 0;
	[JsonIgnore]
	public int heatChill = 0;
	[JsonIgnore]
	public int light = 0;

	[JsonIgnore]
	public ObjectData mainObject;

	public SystemNode()
	{
	}

	public SystemNode(ObjectData pt)
	{
		this.uid = pt.uid;
	}

	/// <summary>
	/// Returns false only when no object has this uid. A missing pool id is logged and leaves
	/// systemPool null, while still returning true.
	/// </summary>
	public bool Init(Model m)
	{
		this.mainObject = m.GetObjectByUID(this.uid);

		if (systemPoolId != 0)
		{
			try
			{
				this.systemPool = m.systemManager.poolFromId[this.systemPoolId];
			}
			catch (System.Exception)
			{
				Debug.LogException(new System.Exception("Could not find a systemPool with id: " + systemPoolId));
			}
		}

		this.manager = m.systemManager;

		return (mainObject != null);
	}

	public void UpdateChemistryData()
	{
		volume = mainObject.Get<int>(Events.GetVolume);

		mechanical = 0;
		skimming = 0;
		nitrateReacting = 0;
		uvSterilising = 0;
		heatChill = 0;
		bioload = 0;
		biosize = 0;
		light = 0;

		foreach (var o in mainObject.hosting.GetObjectsHostedOnMe())
		{
			if (o.animal != null)
			{
				bioload += o.animal.GetBioload();
				biosize += o.animal.size;
			}

			if (o.chemistry != null)
			{
				mechanical += o.chemistry.GetMechanical();
				skimming += o.chemistry.GetSkimming();
				nitrateReacting += o.chemistry.GetNitrateReacting();
				uvSterilising += o.chemistry.GetUVSterilising();
				heatChill += o.chemistry.GetHeating();
				// heatChill is a net value: a heater giving 3 and a chiller giving 5 leave -2.
				heatChill -= o.chemistry.GetChilling();
				light += o.chemistry.GetLight();
			}
		}

		// The pool is only marked here. SystemManager.Update re-aggregates each marked pool once,
		// so several node changes in a frame cost one recalculation.
		if (systemPool != null)
		{
			manager.poolNeedsUpdating.Add(systemPool);
		}
	}

	public void AssignNewSystemPool(SystemPool pool)
	{
		if (this.systemPool == pool)
		{
			Debug.LogWarning("Node assigned the pool it already has assigned. No damage but suggests incorrect logic somewhere.");
			return;
		}

		// Leaving the old pool first matters: if that pool empties, it deletes itself from the
		// manager before this node joins the new one.
		if (this.systemPool != null)
		{
			this.systemPool.RemoveNode(this);
		}

		this.systemPool = pool;
		this.systemPoolId = pool.uid;
		this.systemPool.AddNode(this);
	}

	public void UnassignFromSystemPool()
	{
		if (this.systemPool != null)
		{
			this.systemPool.RemoveNode(this);
			this.systemPool = null;
			this.systemPoolId = 0;
		}
	}

	internal void Remove()
	{
		if (this.systemPool != null)
		{
			this.systemPool.RemoveNode(this);
		}
	}
}
