/*
 * Tracks when a piece of equipment breaks down and gets it fixed. breakdownOnTick holds the
 * absolute tick of the next breakdown, and once the model's tick passes it, a fixing task is
 * registered. Finishing that task draws a new breakdown tick and fires JustFixed. Periodic checks
 * run only for hosted objects in the game world, and are hooked up only when reliability passes
 * IsBetween(0, 100, false).
 */
using System.Collections.Generic;

public class BreakdownData : ObjectDataChild     //whether it's currently broken and has yet to break 
{   private BreakdownSpec spec;
    private int nextCheck;
    public int breakdownOnTick;

    public BreakdownData()
    {
    }
    public override void RegisterCallbacks()
    {   o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo<ObjectData>(this, Events.FixEquipment, FixEquipment);
        o.RegisterGet(this, Events.GetStickers, GetStickers);
        o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);
        o.RegisterGet(this, Events.IsBrokenDown, IsBrokenDown);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        this.spec = o.GetSpec().breakdown;
        if (spec.reliability.IsBetween(0, 100, false))
        {   o.OnUpdate += Update;
            o.model.AddUpdateObject(o);
        }
    }

    private int ticksToBreakdownCalculated
    {   get { return breakdownOnTick - o.model.tickNumber; }
    }

    private void Create()
    {   SetTicksToBreakdown();
    }

    private void AddedToGameWorld()
    {   UpdateTask();
    }

    /// <summary>
    /// 0 means no breakdown tick yet, as in a save without one, so one is drawn now.
    /// </summary>
    private void PostLoad()
    {   if (breakdownOnTick == 0)
        {   SetTicksToBreakdown();
        }
        UpdateTask();
    }

    void Update()
    {   if (!o.inGameWorld || o.hosting.hostObject == null || nextCheck > o.model.tickNumber) return;
        // Throttled, so the task check runs once every checkEveryXTicksLong ticks.
        nextCheck = o.model.tickNumber + GraphicsOptions.checkEveryXTicksLong;
        UpdateTask();
    }

    /// <summary>
    /// 0 counts as never broken; e.g. breakdownOnTick 1500 is not broken at tick 1500 (0 left) but
    /// is broken at tick 1501 (-1 left).
    /// </summary>
    public bool IsBrokenDown()
    {   return breakdownOnTick != 0 && ticksToBreakdownCalculated < 0;
    }

    private void UpdateTask()
    {   if (IsBrokenDown())
        {   o.model.tasking.RegisterTask(new Tasking.Task(this.o, Events.FixEquipment, "fixing", Events.FixEquipment, "15_toolbox", this.spec.GetSkillNumber(), 1));
        }
    }

    /// <summary>
    /// The task length passed is 30 * 15 = 450, together with the spec's difficulty.
    /// </summary>
    void FixEquipment(ObjectData taskfinder)
    {   taskfinder.Do(Events.StartTask, Events.FixEquipment, 30 * 15, spec.difficulty, "fixing");
    }

    void TaskFinished(string taskId, ObjectData taskfinder)
    {   SetTicksToBreakdown();
        o.model.tasking.MarkTaskComplete(o, taskId);
        o.Do(Events.JustFixed);
    }

    void SetTicksToBreakdown()
    {   this.breakdownOnTick = ChemistryData.GetBreakdownOnTick(this.spec.reliability, this.o.model);
    }

    List<StickerData> GetStickers()
    {   List<StickerData> stickers = new List<StickerData>();
        StickerData skillSticker = spec.GetSkillSticker();
        if (skillSticker != null)
        {   stickers.Add(skillSticker);
        }
        if (spec.reliability != 0)
        {   stickers.Add(new StickerData("reliability", spec.reliability, SS.Get("reliabilitySticker"), 13));
        }
        return stickers;
    }

    void RemovedFromGameWorld()
    {   o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
    }
}
