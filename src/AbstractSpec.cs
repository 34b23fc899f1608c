/*
 * Spec and data pairs for prefab, pump and rubbish objects. Each spec registers getters on an
 * ObjectSpec in Load, and in CreateData attaches its data child to an ObjectData only when that
 * child is missing. Each data child registers its event handlers on its owning object in
 * RegisterCallbacks and reads its spec there. Pump data keeps the UIDs of its connected tanks and
 * keeps the system manager's pools in step with them, stashing that list when it leaves the world
 * and reconnecting from it when returned. Rubbish data registers a sweeping task and listens at
 * its map coordinates so that guests who enter them encounter litter.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// Answers spec-level queries from stored fields; GetVOID and GetVO read the spec captured in Load,
/// so they work only once Load has run.
/// </summary>
public class PrefabSpec : AbstractObjectSpec
{
	ObjectSpec spec;
	public string name;
	public SerializableVector3 center;
	public UnityEngine.Vector3 guiOffset;
	public float guiScale = 1f;
	public UnityEngine.Vector3 guiRotation = new UnityEngine.Vector3(30, 125, 325);

	public PrefabSpec() { }

	public override void Load(ObjectSpec spec)
	{
		spec.RegisterGet<string>(this, EventsSpec.GetVOID, GetVOID);
		spec.RegisterGet<VisualObject>(this, EventsSpec.CreateVO, GetVO);
		spec.RegisterGet<UnityEngine.Vector3>(this, EventsSpec.GetCenter, GetCenter);
		spec.RegisterGet<float>(this, EventsSpec.GetGUIScale, GetGUIScale);
		spec.RegisterGet<UnityEngine.Vector3>(this, EventsSpec.GetGUIRotation, GetGUIRotation);
		spec.RegisterGet<UnityEngine.Vector3>(this, EventsSpec.GetGUIOffset, GetGUIOffset);
		// The spec is stored after registration, but the registered getters only run later, so
		// they always see it set.
		this.spec = spec;
	}

	public override void CreateData(ObjectData o)
	{
		// Existing PrefabData, such as data already loaded onto the object, is kept rather than
		// replaced.
		if (o.prefab == null)
			o.prefab = new PrefabData();
	}

	string GetVOID()
	{
		return spec.id;
	}

	VisualObject GetVO()
	{
		// Looks up this spec's visual instance in the current game scene instead of building a new
		// one.
		return Backbone.instance.gameScene.GetInstance(spec);
	}

	public UnityEngine.Vector3 GetCenter()
	{
		return center;
	}

	UnityEngine.Vector3 GetGUIOffset()
	{
		return guiOffset;
	}

	UnityEngine.Vector3 GetGUIRotation()
	{
		return guiRotation;
	}

	float GetGUIScale()
	{
		return guiScale;
	}
}

public class PumpData : ObjectDataChild
{
	/// <summary>
	/// Tank UIDs in connection order; index 0 is the tank whose pool the pump first joined.
	/// </summary>
	public List<int> connectedToUID = new List<int>();

	PumpSpec spec;
	/// <summary>
	/// Copy of connectedToUID taken on removal from the world; AddedToGameWorld replays it only
	/// after a return to a previous position.
	/// </summary>
	List<int> tempConnectedToUID;
	/// <summary>
	/// Set by ReturnedToPreviousPosition; it makes the next AddedToGameWorld reconnect instead of
	/// starting the pipe tool.
	/// </summary>
	bool returned = false;

	public PumpData() { }

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterDo(this, Events.Load, Load);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);

		o.RegisterDo<ObjectData>(this, Events.ConnectTo, ConnectTo);
		o.RegisterGet<ObjectData, bool>(this, Events.CanConnectTo, CanConnectTo);
		o.RegisterGet<int>(this, Events.GetPumpRange, GetPumpRange);
        o.RegisterGet<int>(this, Events.GetConnectedTo, GetConnectedTo);
        o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMe, ObjectAttachedToMe);
		o.RegisterDo<ObjectData>(this, Events.ObjectDetachedFromMe, ObjectDetachedFromMe);
		o.RegisterDo(this, Events.ReturnedToPreviousPosition, ReturnedToPreviousPosition);

		o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo(this, Events.Remove, Remove);

		spec = o.GetSpec().pump;
	}

	void Create()
	{
		o.model.systemManager.CreateSystemNode(o);
	}

	void Load()
	{
		//Check connectedToUID to see that the items still exist (they might have been deleted when they weren't in the game world anymore
		for (int i = 0; i < connectedToUID.Count; ++i)
		{
			ObjectData connectedTo = o.model.GetObjectByUID(connectedToUID[i]);
			// When the pump itself is outside the game world, every entry is dropped, not only
			// those whose object no longer exists.
			if (connectedTo == null || (! o.inGameWorld))
			{
				connectedToUID.RemoveAt(i);
				// With UIDs [4, 7] and 4 gone, removing index 0 shifts 7 into it, and stepping
				// back keeps it from being skipped.
				i--; //Decrement i as we've just deleted an item
			}
		}
	}

	void ReturnedToPreviousPosition()
	{
		returned = true;
	}

	void AddedToGameWorld()
	{
		//If we have connected things, then retrieve them.
		if (returned && tempConnectedToUID != null)
		{
			foreach (var uid in tempConnectedToUID) {
				ConnectToUID (uid);
			}
		}
		else
		{
			RenderThread.Do(() => {
				PipeConnectorTool.instance.SetStartObjectAndTool(o, Backbone.instance.control.currentTool);
				Backbone.instance.control.currentTool = PipeConnectorTool.instance;
			});
		}

		// Reset so the next addition is not mistaken for a return.
		returned = false;
		tempConnectedToUID = null;
	}

	bool CanConnectTo(ObjectData other)
	{
		// With tankLimit 2, one connection gives 1 < 2 and allows another; two connections refuse
		// it.
		return other.tank != null && connectedToUID.Count < spec.tankLimit;
	}

	int GetPumpRange()
	{
		return spec.range;
	}

    int GetConnectedTo()
    {
        // 0 is returned when nothing is connected.
        if (connectedToUID.Count == 0)
            return 0;
        return connectedToUID[0];
    }

	void ConnectToUID(int uid)
	{
		var o = this.o.model.GetObjectByUID(uid);
		ConnectTo(o);
	}

	void ConnectTo(ObjectData connectedTo)
	{
		// The count is checked before the Add below: the first tank joins the pump to that tank's
		// pool, and later tanks are added to the pump's pool as extras.
		if (connectedToUID.Count == 0)
			o.model.systemManager.AddPumpToTankPool(o, connectedTo);
		else
			o.model.systemManager.AddExtraTankToPumpPool(o, connectedTo);

		connectedToUID.Add(connectedTo.uid);
	}

	void RemovedFromGameWorld()
	{
		o.model.systemManager.RemoveLines(o);

		// Copied before Clear so the disconnect sees no connections while the UIDs survive for the
		// limb checks and a later return.
		tempConnectedToUID = new List<int>(connectedToUID);
		connectedToUID.Clear();

		o.model.systemManager.DisconnectPumpFromPool (o);
		foreach (var item in tempConnectedToUID) {
			// Each tank that was connected is re-checked to see whether it still belongs to a
			// pool.
			o.model.systemManager.CheckLimbStillPartOfPool(o.model.GetObjectByUID(item));
		}
	}

	void Remove()
	{
		o.model.systemManager.RemoveSystemNode(o);
	}

	internal void DisconnectTankFromPump(ObjectData tank)
	{
		if (tank == null)
			return;

		// A null tank is ignored, but a tank that is not connected throws.
		if (! connectedToUID.Contains(tank.uid))
			throw new Exception ("Error: Trying to disconnect tank from pump, but it is not connected");

		connectedToUID.Remove (tank.uid);
		// After the tank is removed, this pump's own membership in a pool is checked again.
		o.model.systemManager.CheckLimbStillPartOfPool (o);
	}

	List<StickerData> GetStickers()
	{
		SystemNode n = o.model.systemManager.GetNode(o);
		SystemPool p = n.systemPool;
		List<StickerData> stickers = new List<StickerData>();
		stickers.Add(new StickerData("range", spec.range, SS.Get("rangeSticker", spec.range), 10));
		stickers.Add(new StickerData("tankLimit", spec.tankLimit, SS.Get("tankLimitSticker", spec.tankLimit), 11));

		// Volume and water quality of the pool are shown only when more than one tank is
		// connected.
		if (connectedToUID.Count > 1)
		{
			ChemistrySpec.FilterSticker(stickers, "volume", p.volume, 3);
			stickers.Add(new StickerData("water", p.currentWaterQuality.ToString("0") + "%", TankData.GetWaterQualityTooltip(p), 5, false));
		}

		// Treatment values come from the pool when the pump is in one, otherwise from the pump's
		// own node; a positive heatChill shows heating, and otherwise chilling is shown with the
		// sign flipped, so -3 appears as chilling 3.
		if (p != null)
		{
			ChemistrySpec.FilterSticker(stickers, "mechanical", p.mechanical, 7);
			ChemistrySpec.FilterSticker(stickers, "skimming", p.skimming, 8);
			ChemistrySpec.FilterSticker(stickers, "nitrateReacting", p.nitrateReacting, 9);
			ChemistrySpec.FilterSticker(stickers, "uvSterilising", p.uvSterilising, 10);
			if (p.heatChill > 0)
				ChemistrySpec.FilterSticker(stickers, "heating", p.heatChill, 11);
			else
				ChemistrySpec.FilterSticker(stickers, "chilling", -p.heatChill, 12);
		}
		else
		{
			ChemistrySpec.FilterSticker(stickers, "mechanical", n.mechanical, 7);
			ChemistrySpec.FilterSticker(stickers, "skimming", n.skimming, 8);
			ChemistrySpec.FilterSticker(stickers, "nitrateReacting", n.nitrateReacting, 9);
			ChemistrySpec.FilterSticker(stickers, "uvSterilising", n.uvSterilising, 10);
			if (n.heatChill > 0)
				ChemistrySpec.FilterSticker(stickers, "heating", n.heatChill, 11);
			else
				ChemistrySpec.FilterSticker(stickers, "chilling", -n.heatChill, 12);
		}
		return stickers;
	}

	void ObjectAttachedToMe(ObjectData child)
	{
		// Only children that report affecting system chemistry cause the node to be recalculated.
		if (child.Get<bool>(Events.AffectsSystemChemistry))
			o.model.systemManager.UpdateSystemNode(o);
	}

	void ObjectDetachedFromMe(ObjectData child)
	{
		if (child.Get<bool>(Events.AffectsSystemChemistry))
			o.model.systemManager.UpdateSystemNode(o);
	}

	internal OrderedSet<ObjectData> GetConnectedTanks()
	{
		// A fresh set is built on each call and keeps the connection order.
		OrderedSet<ObjectData> connectedTanks = new OrderedSet<ObjectData> ();

		foreach (var uid in connectedToUID) {
			connectedTanks.Add(o.model.GetObjectByUID(uid));
		}

		return connectedTanks;
	}

	internal int GetTankLimit ()
	{
		return spec.tankLimit;
	}

	internal bool IsConnectedTo(ObjectData o)
	{
		return connectedToUID.Contains(o.uid);
	}
}

public class PumpSpec : AbstractObjectSpec
{
	public int range;
	public int tankLimit;

	public PumpSpec() { }

	public override void Load(ObjectSpec spec)
	{
		// Spec-level stickers show only range and tank limit, because there is no pool to read.
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		spec.RegisterGet<int>(this, EventsSpec.GetPumpRange, GetPumpRange);
		spec.RegisterGet<ObjectData, bool>(this, EventsSpec.CanConnectTo, CanConnectTo);
	}

	public override void CreateData(ObjectData o)
	{
		if (o.pump == null)
			o.pump = new PumpData();
	}

	List<StickerData> GetStickers(Model m)
	{
		List<StickerData> stickers = new List<StickerData>();
		stickers.Add(new StickerData("range", range, SS.Get("rangeSticker", range), 10));
		stickers.Add(new StickerData("tankLimit", tankLimit, SS.Get("tankLimitSticker", tankLimit), 11));

		return stickers;
	}

	int GetPumpRange()
	{
		return range;
	}

	bool CanConnectTo(ObjectData o)
	{
		// Unlike the data-level check, this one ignores the tank limit.
		return o.tank != null;
	}
}

public class RubbishData : ObjectDataChild
{
	RubbishSpec spec;
	/// <summary>
	/// Coordinates where listeners were registered, kept so the same ones can be unregistered on
	/// removal.
	/// </summary>
	HashSet<Coord> negativeCoords;

	public RubbishData() { }

	public override void RegisterCallbacks()
	{
		o.RegisterDo (this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo<ObjectData>(this, Events.Sweep, Sweep);
		o.RegisterDo<string,ObjectData>(this, Events.TaskFinished, TaskFinished);
		o.RegisterDo<ObjectData>(this, Events.ObjectEntered, ObjectEntered);
		o.RegisterGet<bool>(this, Events.GetIgnoreHeight, GetIgnoreHeight);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

		spec = o.GetSpec().rubbish;
	}

	void AddedToGameWorld()
	{
		UpdateTask();
		SetUpNegativeAura();
	}

	/// <summary>
	/// After load, only rubbish already in the world sets up its task and aura; later additions go
	/// through AddedToGameWorld.
	/// </summary>
	void PostLoad()
	{
		if (o.inGameWorld)
		{
			UpdateTask();
			SetUpNegativeAura();
		}
	}

	void SetUpNegativeAura()
	{
		// World coordinates of the map cells marked 'r'.
		negativeCoords = o.map.GetWorldCoords('r');

		foreach (var coord in negativeCoords)
		{
			o.model.interaction.RegisterListenerAtCoord(coord, o);
		}
	}

	void ObjectEntered(ObjectData enteringObject)
	{
		// Only objects with guest data react to entering a litter cell.
		if (enteringObject.guest != null)
			enteringObject.guest.EncounteredLitter(o);
	}

	void UpdateTask()
	{
		// When a worker takes this task, Events.Sweep invokes Sweep with that worker.
		o.model.tasking.RegisterTask(new Tasking.Task(o, Events.Sweep, "cleaning", Events.Sweep, "26_broom"));
	}

	void Sweep(ObjectData taskfinder)
	{
		// Starts the work on the finder with the sweep id, the fixed 150, the spec's difficulty
		// and the cleaning category.
		taskfinder.Do<string,int,int,string>(Events.StartTask, Events.Sweep, 150, spec.cleaningDifficulty, "cleaning"); //Hard-coded 150 does not require sweeping equipment
	}

	void TaskFinished(string taskId, ObjectData taskfinder)
	{
		// Any finished task removes the rubbish from the model, which leads into
		// RemovedFromGameWorld cleanup.
		o.model.RemoveObject(o);
	}

	void RemovedFromGameWorld()
	{
		// Undoes AddedToGameWorld by dropping the object's tasks and its coordinate listeners.
		o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
		UnregisterNegCoords();
	}

	bool GetIgnoreHeight()
	{
		return true;
	}

	void UnregisterNegCoords()
	{
		foreach (var coord in negativeCoords)
		{
			o.model.interaction.UnregisterListenerAtCoord(coord, o);
		}
	}
}


public class RubbishSpec : AbstractObjectSpec
{
	/// <summary>
	/// Default difficulty passed to StartTask when a worker sweeps.
	/// </summary>
	public int cleaningDifficulty = 20;

	public RubbishSpec() { }

	/// <summary>
	/// Rubbish registers no spec-level getters.
	/// </summary>
	public override void Load(ObjectSpec spec) { }

	public override void CreateData(ObjectData o)
	{
		if(o.rubbish == null)
			o.rubbish = new RubbishData ();
	}
}
