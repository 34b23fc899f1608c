/*
 * Groups connected nodes, serializing their uids and the water quality. Init resolves the uids
 * through the manager's nodeFromId, so nodes must be indexed first. AddNode and RemoveNode keep
 * both member sets in step and re-aggregate at once; an emptied pool removes itself from the
 * manager. NodeUpdated sums the node totals, scores them with CalculateWQFour and raises
 * SystemUpdated on each member object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SystemPool
{
	private Model model;

	public int uid;
	public HashSet<int> nodes = new();
	[JsonIgnore]
	public HashSet<SystemNode> nodeObjects = new();

	public float currentWaterQuality;

	[JsonIgnore]
	public float filterPower;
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
	public int heatChill = 0;
	[JsonIgnore]
	public int bioload = 0;

	public SystemPool()
	{
	}

	public SystemPool(int uid)
	{
		this.uid = uid;
		currentWaterQuality = 100;
	}

	public void Init(Model m)
	{
		model = m;
		foreach (var id in nodes)
		{
			var n = m.systemManager.nodeFromId[id];
			nodeObjects.Add(n);
		}
	}

	public void AddNode(SystemNode node)
	{
		nodes.Add(node.uid);
		nodeObjects.Add(node);

		// update/recalculate the chemistry
		NodeUpdated();
	}

	public void RemoveNode(SystemNode node)
	{
		nodes.Remove(node.uid);
		nodeObjects.Remove(node);

		if (nodes.Count == 0)
		{
			model.systemManager.RemoveSystemPool(this);
		}
		else
		{
			// update/recalculate the chemistry
			NodeUpdated();
		}
	}

	internal void NodeUpdated()
	{
		volume = 0;
		mechanical = 0;
		skimming = 0;
		nitrateReacting = 0;
		uvSterilising = 0;
		heatChill = 0;
		bioload = 0;

		foreach (var node in nodeObjects)
		{
			volume += node.volume;
			mechanical += node.mechanical;
			skimming += node.skimming;
			nitrateReacting += node.nitrateReacting;
			uvSterilising += node.uvSterilising;
			heatChill += node.heatChill;
			bioload += node.bioload;
		}

		currentWaterQuality = CalculateWQFour(bioload, mechanical, skimming, nitrateReacting, uvSterilising);

		foreach (var node in nodeObjects)
		{
			node.mainObject.Do(Events.SystemUpdated);
		}
	}

	internal int GetWaterQualityWithValues(float mechAdd, float bioAdd)
	{
		// Uses a local filterPower, leaving the field untouched. Example: mechanical 0,
		// nitrateReacting + skimming + bioAdd = 10, mechAdd 10 and volume 100 give filterPower 10
		// and WQPower 0, so sqrt(10)/10*65 rounds to 21.
		float filterPower = Mathf.Min(nitrateReacting + skimming + bioAdd, mechAdd);
		float WQPower = CurveConversion(mechanical + mechAdd - filterPower, 30) + CurveConversion(nitrateReacting + skimming + bioAdd - filterPower, 30);
		float rawWQ = filterPower + WQPower / 2;
		var wq = (int)System.Math.Round(System.Math.Sqrt(rawWQ) / System.Math.Sqrt(volume) * 65);

		return wq;
	}

	public static float CalculateFilterPowerThree(int mechanical, int biological, float volumeSkimming)
	{
		float filterPower = Mathf.Min(new float[] { mechanical, biological, volumeSkimming });
		float WQPower = CurveConversion(mechanical - filterPower, 30) + CurveConversion(biological - filterPower, 30) + CurveConversion(volumeSkimming - filterPower, 30);
		float rawWQ = filterPower + (WQPower / 3);

		return rawWQ;
	}


	/// <summary>
	/// Each filter strength is divided by bioload, curved with factor 2 and weighted by a quarter.
	/// Example: bioload 10 with mechanical 10 and the rest 0 gives ratio 1, then 2/3/4 ≈ 0.167,
	/// then 0.167*1.13-0.13 ≈ 0.058, whose fourth root times 100 is 49. A bioload of 0 returns 100
	/// even with no filtering.
	/// </summary>
	public static int CalculateWQFour(int bioload, int mechanical, int skimming, int nitrateReacting, int uvSterilising)
	{
		var filterPowers = new float[] {mechanical, skimming, nitrateReacting, uvSterilising};

		float score = 0;

		if (bioload == 0)
		{
			return 100;
		}

		if (mechanical + skimming + nitrateReacting + uvSterilising == 0)
		{
			return 0;
		}

		for (int i = 0; i < filterPowers.Length; i++)
		{
			score += CurveConversion(filterPowers[i] / bioload, 2) / 4;
		}

		// Scores below about 0.115 clamp to 0, and four ratios of 2 each reach exactly 100.
		score = 100 * Mathf.Pow(Mathf.Clamp((score * 1.130f) - 0.13f, 0f, 1f), 0.25f);

		return Mathf.RoundToInt(score);
	}

	public static float CalculateFilterPowerTwo(float filterPowerA, float filterPowerB)
	{
		float filterPower = Mathf.Min(filterPowerB, filterPowerA);
		float WQPower = CurveConversion(filterPowerA - filterPower, 30) + CurveConversion(filterPowerB - filterPower, 30);
		float rawWQ = filterPower + (WQPower / 2);

		return rawWQ;
	}

	/// <summary>
	/// Gives 0 at 0 and half the factor when value equals the factor, and it approaches the factor
	/// as value grows.
	/// </summary>
	private static float CurveConversion(float value, float curveFactor)
	{
		return value * curveFactor / (value + curveFactor);
	}
}
