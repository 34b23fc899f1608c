using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Owns the water-system graph. Nodes are objects, and pools are groups of nodes that share water.
/// </summary>
public class SystemManager
{
	Model m;

	public List<SystemNode> nodes = new List<SystemNode>();
	public List<SystemPool> pools = new List<SystemPool>();

	[JsonIgnore]
	public Dictionary<int, SystemPool> poolFromId = new();
	[JsonIgnore]
	public Dictionary<int, SystemNode> nodeFromId = new();

	[JsonIgnore]
	public HashSet<SystemPool> poolNeedsUpdating = new HashSet<SystemPool>();

	public SystemManager()
	{
	}

	/// <summary>
	/// Order matters: the lookups must exist before the pools resolve node ids and the nodes
	/// resolve pool ids. Chemistry is computed last, after unresolved nodes have been dropped.
	/// </summary>
	public void Init(Model m)
	{
		this.m = m;

		// set up the quick look-ups for the pools and nodes by ID
		foreach (var p in pools)
		{
			poolFromId[p.uid] = p;
		}

		foreach (var g in nodes)
		{
			nodeFromId[g.uid] = g;
		}

		// init all the system pools
		foreach (var c in pools)
		{
			c.Init(m);
		}

		// init all the nodes. it is possible for nodes to not find their object and have to be removed, but in those cases their system pool should have already been removed
		var toRemove = new List<SystemNode>();
		foreach (var b in nodes)
		{
			if (!b.Init(m))
			{
				toRemove.Add(b);
			}
		}

		// remove any nodes that couldn't find host objects
		foreach (var n in toRemove)
		{
			RemoveSystemNode(n);
		}

		// calculate the chemistry data of each node
		foreach (var pt in nodes)
		{
			pt.UpdateChemistryData();
		}
	}

	/// <summary>
	/// Pools marked dirty during the frame are recalculated once each here, instead of once per
	/// node change.
	/// </summary>
	public void Update()
	{
		foreach (var d in poolNeedsUpdating)
		{
			d.NodeUpdated();
		}

		poolNeedsUpdating.Clear();
	}

	internal SystemNode GetNode(ObjectData o)
	{
		return nodeFromId[o.uid];
	}

	/// <summary>
	/// Only a tank starts with its own pool. Any other node stays pool-less until it is connected.
	/// </summary>
	public void CreateSystemNode(ObjectData o)
	{
		var newNode = new SystemNode(o);

		nodes.Add(newNode);
		nodeFromId[newNode.uid] = newNode;
		newNode.Init(m);
		newNode.UpdateChemistryData();

		if (o.tank != null)
		{
			CreateNewPool(o);
		}
	}

	private SystemPool CreateNewPool(ObjectData o)
	{
		var node = nodeFromId[o.uid];

		var newPool = new SystemPool(m.GetNextUID());

		newPool.Init(m);

		node.AssignNewSystemPool(newPool);

		pools.Add(newPool);
		poolFromId[newPool.uid] = newPool;

		return newPool;
	}

	public void RemoveSystemNode(ObjectData o)
	{
		var node = nodeFromId[o.uid];
		RemoveSystemNode(node);
	}

	public void RemoveSystemNode(SystemNode node)
	{
		// remove the node from its system pool. if it is the last node in the pool, the pool is also removed
		node.Remove();

		// don't need to remove the system pool, because it removes itself when it's empty
		nodes.Remove(node);
		nodeFromId.Remove(node.uid);
	}

	/// <summary>
	/// Called by a pool once its last node leaves it.
	/// </summary>
	public void RemoveSystemPool(SystemPool pool)
	{
		pools.Remove(pool);
		poolFromId.Remove(pool.uid);
	}

	public void AddPumpToTankPool(ObjectData pump, ObjectData tank)
	{
		var pumpNode = nodeFromId[pump.uid];

		var tankNode = nodeFromId[tank.uid];
		var tankPool = tankNode.systemPool;

		// depending on the ordering of connecting (i.e. the order of (P)ump and (T)ank in the array of ID's being trawled through to determine the order in which
		// things are issued (PT, PTT, TT, TTP), a pump can potentially connect to a tank that belongs to a different pool. This is normal and valid,
		// so in this case move the pump over to the existing pool, and discard the potentially empty one.
		// Example: 
		// - water from the pump arrives first. no water tank exists yet. the pump is automatically assigned its own pool.
		// - now the aquarium exists and also has its own pool due to the old behaviour.
		// - now the pump is told the aquarium exists. if the two systems are kept separate the pump system would no longer do anything.
		// - so basically, water should always pool together.
		pumpNode.AssignNewSystemPool(tankPool);
	}

	public void AddExtraTankToPumpPool(ObjectData pump, ObjectData tank)
	{
		var pumpNode = nodeFromId[pump.uid];
		var tankNode = nodeFromId[tank.uid];

		// depending on the ordering of connecting (i.e. the order of (P)ump and (T)ank in the array of ID's being trawled through to determine the order in which
		// things are issued (PT, PTT, TT, TTP), a pump can potentially connect to a tank that belongs to a different pool. This is normal and valid,
		// so in this case move the pump over to the existing pool, and discard the potentially empty one.
		// Example: 
		// - water from the pump arrives first. no water tank exists yet. the pump is automatically assigned its own pool.
		// - now the aquarium exists and also has its own pool due to the old behaviour.
		// - now the pump is told the aquarium exists. if the two systems are kept separate the pump system would no longer do anything.
		// - so basically, water should always pool together.
		CombinePools(pumpNode.systemPool, tankNode.systemPool);
	}

	/// <summary>
	/// Moves every node of pool 2 into pool 1. Iterates over a copy because each move removes the
	/// node from pool 2, and pool 2 removes itself when it empties.
	/// </summary>
	private void CombinePools(SystemPool systemPool1, SystemPool systemPool2)
	{
		foreach (var n in new List<SystemNode>(systemPool2.nodeObjects))
		{
			// reassign this node (pool 2) to pool1
			n.AssignNewSystemPool(systemPool1);

			// should have eventually added all the nodes from the pool and removed it on the last one
		}
	}

	/// <summary>
	/// A lone pump is left without a pool. Otherwise the first node gets a new pool and the rest
	/// join it. That first node is expected to have a tank node.
	/// </summary>
	private void SplitOffNewPool(SystemPool originalPool, HashSet<SystemNode> connectedNodes)
	{
		if (connectedNodes.Count == 1)
		{
			bool isPump = false;
			foreach (SystemNode n in connectedNodes)
			{
				if (n.mainObject.pump != null)
				{
					isPump = true;
				}
			}
			if (isPump)
			{
				foreach (SystemNode n in connectedNodes)
				{
					n.UnassignFromSystemPool();
				}
				Debug.LogWarning("Wait, it's just a pump. Just unassign it from current pool and move on.");

				return;
			}
		}

		SystemPool newPool = null;
		foreach (SystemNode n in connectedNodes)
		{
			if (newPool == null)
			{
				newPool = CreateNewPool(n.mainObject);
			}
			else
			{
				n.AssignNewSystemPool(newPool);
			}
		}
		Debug.LogWarning("Formed new pool (" + newPool.uid + ") with " + connectedNodes.Count + " nodes");

	}

	/// <summary>
	/// If the nodes reachable from the pump are fewer than the pool holds, the reachable part is
	/// split off into its own pool.
	/// </summary>
	public void CheckLimbStillPartOfPool(ObjectData startPump)
	{
		var node = nodeFromId[startPump.uid];

		if (node == null)
		{
			Debug.LogException(new Exception("System Node is null"));
			return;
		}
		var pool = node.systemPool;
		if (pool == null)
		{
			Debug.LogException(new Exception("System Pool is null"));
			return;
		}

		var connectedNodes = GenerateSpiderWeb(startPump);

		if (connectedNodes.Count == pool.nodeObjects.Count)
		{
		}
		else
		{
			SplitOffNewPool(pool, connectedNodes);
		}
	}

	/// <summary>
	/// Breadth-first walk over the pump links. A pump reaches the tanks it connects to, and a tank
	/// reaches the pumps in its pool that point at it. The visited set stops cycles from looping.
	/// </summary>
	private HashSet<SystemNode> GenerateSpiderWeb(ObjectData startPump)
	{
		// Initialize a visited set to keep track of visited nodes
		HashSet<SystemNode> visited = new();

		// Initialize a queue to store nodes to visit
		Queue<SystemNode> toVisit = new();

		// Start with the object
		toVisit.Enqueue(nodeFromId[startPump.uid]);

		// Continue until there are no more nodes to visit
		while (toVisit.Count > 0)
		{
			// Get the next node to visit
			var currentNode = toVisit.Dequeue();

			// Check if the current node has already been visited
			if (visited.Add(currentNode))
			{
				// if it's a pump
				if (currentNode.mainObject.pump != null)
				{
					// Add all the nodes that the current node is connected to the queue to be visited
					foreach (var target in currentNode.mainObject.pump.connectedToUID)
					{
						toVisit.Enqueue(nodeFromId[target]);
					}
				}
				else
				{
					// not a pump: search the current system pool for all pumps that connect to this node
					foreach (var node in currentNode.systemPool.nodeObjects)
					{
						if (node.mainObject.pump != null && node.mainObject.pump.connectedToUID.Contains(currentNode.uid))
						{
							toVisit.Enqueue(node);
						}
					}
				}
			}
		}

		return visited;
	}

	internal void UpdateSystemNode(ObjectData o)
	{
		var node = nodeFromId[o.uid];
		// just update this tank's chemistry. don't bother with the connected tank/filter/pump chemistry. that will get caught on the next cycle.
		node.UpdateChemistryData();
	}

	public void SystemNodeDisconnectedFromEverything(ObjectData o)
	{
		if (o.tank != null)
		{
			var pool = nodeFromId[o.uid].systemPool;

			// Iterates over a copy, since disconnecting can change the pool's node set.
			foreach (var node in new HashSet<SystemNode>(pool.nodeObjects))
			{
				if (node.mainObject.pump != null && node.mainObject.pump.connectedToUID.Contains(o.uid))
				{
					node.mainObject.pump.DisconnectTankFromPump(o);
				}
			}
		}
	}

	public void DisconnectPumpFromPool(ObjectData o)
	{
		nodeFromId[o.uid].UnassignFromSystemPool();
	}

	public void RemoveLines(ObjectData o)
	{
		if (this.m.assignedToGameUI)
		{
			Backbone.instance.gameUI.RemovePoolPipesModelThread(nodeFromId[o.uid]);
		}
	}

	internal int GetWaterQualityOfTank(ObjectData host)
	{
		return Mathf.RoundToInt(nodeFromId[host.uid].systemPool.currentWaterQuality);
	}

	internal SystemPool GetPoolByNodeObject(ObjectData objectData)
	{
		return nodeFromId[objectData.uid].systemPool;
	}
}
