/*
 * Tracks when an equipment object breaks down and scales its output while it is broken. Each
 * object gets an absolute breakdown tick when it is created or repaired. A throttled Update
 * notices when that tick has passed, registers a fix task and asks the system manager to refresh
 * the host's system node. Output getters multiply spec values by GetBrokenFactor, so stickers,
 * sell price and host chemistry all read the same broken state. TaskFinished schedules a new
 * breakdown once a worker completes the repair.
 */
using System;
using UnityEngine;

public class ChemistryData : ObjectDataChild
{
	/// <summary>
	/// Relative countdown read on Load: a nonzero value is converted to breakdownOnTick and then
	/// zeroed, so runtime logic only uses the absolute tick.
	/// </summary>
	public int ticksToBreakdown;

	/// <summary>
	/// Absolute model tick at which the object breaks; 0 means no breakdown is scheduled, which
	/// BrokenDown and BrokenAndAffected treat as never broken.
	/// </summary>
	public int breakdownOnTick;

	private ChemistrySpec spec;

	private int lastUpdatedSystemNodeOn;

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.Load, Load);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo<ObjectData>(this, Events.FixEquipment, FixEquipment);
		o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterGet(this, Events.GetStickers, GetStickers);
		o.RegisterGet(this, Events.AffectsSystemChemistry, AffectsSystemChemistry);
		o.RegisterGet(this, Events.GetSellFactor, GetSellFactor);
		spec = o.GetSpec().chemistry;
		// Only objects whose reliability passes IsBetween(0, 100) join the update loop; for others
		// GetBreakdownOnTick returns 0, so they never break.
		if (spec.reliability.IsBetween(0, 100))
		{
			o.OnUpdate += Update;
			o.model.AddUpdateObject(o);
		}
	}

	/// <summary>
	/// Positive while time remains and negative once overdue; e.g. breakdownOnTick 500 at tick 620
	/// gives -120.
	/// </summary>
	private int ticksToBreakdownCalculated => breakdownOnTick - o.model.tickNumber;

	private void Create()
	{
		SetTicksToBreakdown();
	}

	private void AddedToGameWorld()
	{
		UpdateTask();
	}

	private bool CanConnectTo(ObjectData other)
	{
		return spec.CanConnectTo(other);
	}

	private void Load()
	{
		if (ticksToBreakdown != 0)
		{
			breakdownOnTick = o.model.tickNumber + ticksToBreakdown;
			ticksToBreakdown = 0;
		}
		// Backdates the last check by a random amount up to the check interval, so objects loaded
		// together spread their periodic checks across ticks.
		lastUpdatedSystemNodeOn = o.model.tickNumber - o.model.RandomRange(0, GraphicsOptions.checkEveryXTicks);
	}

	private void PostLoad()
	{
		UpdateTask();
	}

	private void Update()
	{
		if (!o.inGameWorld || o.hosting.hostObject == null)
		{
			return;
		}
		// Throttles the breakdown check to once every checkEveryXTicks ticks, measured from
		// lastUpdatedSystemNodeOn.
		if (spec.reliability.IsBetween(0, 100) && o.model.tickNumber - lastUpdatedSystemNodeOn >= GraphicsOptions.checkEveryXTicks)
		{
			lastUpdatedSystemNodeOn = o.model.tickNumber;
			if (BrokenDown())
			{
				// Passes alreadyCheckedBroken so UpdateTask skips a second BrokenDown call, then
				// refreshes the host's system node so it reads the reduced output.
				UpdateTask(alreadyCheckedBroken: true);
				o.model.systemManager.UpdateSystemNode(o.hosting.hostObject);
			}
		}
	}

	private void UpdateTask(bool alreadyCheckedBroken = false)
	{
		if (alreadyCheckedBroken || BrokenDown())
		{
			// The task routes back through Events.FixEquipment, and its skill number comes from
			// the spec difficulty.
			o.model.tasking.RegisterTask(new Tasking.Task(o, Events.FixEquipment, "fixing", Events.FixEquipment, "15_toolbox", spec.GetSkillNumber()));
		}
	}

	internal int GetMechanical()
	{
		return Mathf.RoundToInt((float)spec.mechanical * GetBrokenFactor());
	}

	internal int GetSkimming()
	{
		return Mathf.RoundToInt((float)spec.skimming * GetBrokenFactor());
	}

	internal int GetNitrateReacting()
	{
		return Mathf.RoundToInt((float)spec.nitrateReacting * GetBrokenFactor());
	}

	internal int GetUVSterilising()
	{
		return Mathf.RoundToInt((float)spec.uvSterilising * GetBrokenFactor());
	}

	private void FixEquipment(ObjectData taskfinder)
	{
		// Called when a worker takes the fix task; the worker is told to start it with the spec
		// difficulty.
		taskfinder.Do(Events.StartTask, Events.FixEquipment, 350, spec.difficulty, "fixing");
	}

	private void TaskFinished(string taskId, ObjectData taskfinder)
	{
		// Schedules a fresh breakdown tick before the host node is refreshed, so the refresh
		// already sees the object as working.
		SetTicksToBreakdown();
		if (o.hosting.hostObject != null)
		{
			o.model.systemManager.UpdateSystemNode(o.hosting.hostObject);
		}
		o.model.tasking.MarkTaskComplete(o, taskId);
	}

	private void SetTicksToBreakdown()
	{
		this.breakdownOnTick = GetBreakdownOnTick(spec.reliability, o.model);
	}

	public static int GetBreakdownOnTick(int reliability, Model model)
	{
		if (reliability.IsBetween(0, 100))
		{
			float reliabilityFactor = GetReliabilityFactor(reliability);
			// E.g. reliability 80 gives factor 0.5; with 10000 max break ticks and a random roll
			// of 0.8, the breakdown lands 4000 ticks after the current tick. Out-of-range
			// reliability yields 0, the no-breakdown marker.
			return model.tickNumber + Mathf.RoundToInt(model.gameParameters.GetMaxBreakTicks() * reliabilityFactor * model.RandomRange(0.5f, 1f));
		}
		return 0;
	}

	public static float GetReliabilityFactor(int reliability)
	{
		return 10f / (float)(100 - reliability);
	}

	private float GetBrokenFactor()
	{
		// While broken, adds brokenModifier × (ticks overdue beyond the grace period) ÷
		// ticksToFullBreak, held between GetMaxBreakModifier and 0. E.g. modifier -0.5, grace 100,
		// full break 1000 and 600 ticks overdue: -0.5 × 500 / 1000 = -0.25, giving 0.75 unless the
		// clamp bound is higher. Within the grace period the factor stays 1.
		return 1f + (BrokenDown() ? Mathf.Clamp(o.model.gameParameters.GetBrokenModifier() * Mathf.Max(0, -ticksToBreakdownCalculated - o.model.gameParameters.GetTicksBeforeBreakAffects()) / o.model.gameParameters.GetTicksToFullBreak(), o.model.gameParameters.GetMaxBreakModifier(), 0f) : 0f);
	}

	public string GetState()
	{
		if (BrokenDown())
		{
			// Shows the configured broken modifier as a whole percentage, not the current factor
			// from GetBrokenFactor.
			return SS.Get("brokenDown", Math.Round(o.model.gameParameters.GetBrokenModifier() * 100f).ToString("0"));
		}
		return string.Empty;
	}

	public bool BrokenDown()
	{
		return breakdownOnTick != 0 && ticksToBreakdownCalculated < 0;
	}

	public bool BrokenAndAffected()
	{
		// Like BrokenDown, but true only once the overdue ticks exceed the
		// GetTicksBeforeBreakAffects grace period, which is when GetBrokenFactor starts to change.
		return breakdownOnTick != 0 && ticksToBreakdownCalculated < -o.model.gameParameters.GetTicksBeforeBreakAffects();
	}

	internal int GetHeating()
	{
		return Mathf.RoundToInt((float)spec.heating * GetBrokenFactor() * o.model.gameParameters.heatingMultiplier);
	}

	internal int GetChilling()
	{
		return Mathf.RoundToInt((float)spec.chilling * GetBrokenFactor() * o.model.gameParameters.chillingMultiplier);
	}

	private void RemovedFromGameWorld()
	{
		o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
	}

	private System.Collections.Generic.List<StickerData> GetStickers()
	{
		System.Collections.Generic.List<StickerData> list = new System.Collections.Generic.List<StickerData>();
		FilterSticker(list, "mechanical", GetMechanical(), 7);
		FilterSticker(list, "skimming", GetSkimming(), 8);
		FilterSticker(list, "nitrateReacting", GetNitrateReacting(), 9);
		FilterSticker(list, "uvSterilising", GetUVSterilising(), 10);
		FilterSticker(list, "heating", GetHeating(), 11);
		FilterSticker(list, "chilling", GetChilling(), 12);
		if (spec.reliability != 0)
		{
			list.Add(new StickerData("reliability", spec.reliability, SS.Get("reliabilitySticker"), 13));
		}
		StickerData skillSticker = spec.GetSkillSticker();
		if (skillSticker != null)
		{
			list.Add(skillSticker);
		}
		return list;
	}

	private bool AffectsSystemChemistry()
	{
		return true;
	}

	internal int GetLight()
	{
		return Mathf.RoundToInt((float)spec.light * GetBrokenFactor());
	}

	public void FilterSticker(System.Collections.Generic.List<StickerData> list, string type, int value, int order)
	{
		if (value != 0)
		{
			if (BrokenDown())
			{
				// Broken equipment shows its value coloured and appends the current broken factor
				// as a percentage; e.g. a factor of 0.75 shows 75.
				list.Add(new StickerData(type, value.ToString().ColoriseText(AnimalStats.negColor), SS.Get(type + "Sticker") + "\n" + SS.Get("brokenDown", Mathf.RoundToInt(GetBrokenFactor() * 100f).ToString()).ColoriseText(AnimalStats.negColor), order));
			}
			else
			{
				list.Add(new StickerData(type, value, SS.Get(type + "Sticker"), order));
			}
		}
	}

	private float GetSellFactor()
	{
		if (!BrokenDown())
		{
			return 1f;
		}
		return 0.75f;
	}
}
