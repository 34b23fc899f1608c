using UnityEngine;

/// <summary>
/// Subjects a podium talk can be on; chosen per podium.
/// </summary>
public enum TalkType
{
    Animals,
    Conservation,
    Science
}

public static class TalkTypeExtensions
{
    /// <summary>
    /// The translated name of the subject: text key "talkType.&lt;name&gt;", or "talkType.&lt;name&gt;.plural".
    /// </summary>
    public static string GetDisplayString(this TalkType talkType, bool plural)
    {
        return SS.Get("talkType." + talkType.ToString().ToLowerInvariant() + (plural ? ".plural" : string.Empty));
    }
}

/// <summary>
/// A podium where staff with the talking skill give one talk a day. While it stands in the game
/// world it posts a talking task each day; when the talk is finished every guest within spec.range
/// of the podium thinks spec.prestige well of it.
/// </summary>
public class PodiumData : ObjectDataChild
{
    public TalkType talkType;
    /// <summary>
    /// Day of the last talk given, so a reload does not post a second talk that day.
    /// </summary>
    public int lastTalkDay = -1;

    private PodiumSpec spec;

    public PodiumData()
    {
    }

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.AddedToGameWorld, UpdateTask);
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo(this, Events.NewDay, NewDay);
        o.RegisterDo<ObjectData>(this, Events.GiveTalk, GiveTalk);
        o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        spec = o.GetSpec().podium;
    }

    private void PostLoad()
    {
        if (o.inGameWorld)
        {
            UpdateTask();
        }
    }

    private void NewDay()
    {
        if (o.inGameWorld)
        {
            UpdateTask();
        }
    }

    private void UpdateTask()
    {
        if (lastTalkDay != o.model.dateAndTimeData.dayTick.dayNumber)
        {
            o.model.tasking.RegisterTask(new Tasking.Task(o, Events.GiveTalk, ObjectGameObjectSpec.skill.talking, Events.GiveTalk, spec.item, spec.skillNumber));
        }
    }

    private void GiveTalk(ObjectData taskfinder)
    {
        taskfinder.Do(Events.StartTask, Events.GiveTalk, spec.talkTime, spec.difficulty, ObjectGameObjectSpec.skill.talking);
    }

    private void TaskFinished(string taskId, ObjectData taskfinder)
    {
        if (taskId != Events.GiveTalk)
        {
            return;
        }
        o.model.tasking.MarkTaskComplete(o, taskId);
        lastTalkDay = o.model.dateAndTimeData.dayTick.dayNumber;

        Vector3 position = o.Get<Vector3>(Events.GetPosition);
        string thought = SS.Get("attendedTalk", talkType.GetDisplayString(false));
        foreach (var guest in o.model.GetObjectsByHasSpec(Specs.guest))
        {
            if (guest.inGameWorld && (guest.Get<Vector3>(Events.GetPosition) - position).magnitude <= spec.range)
            {
                guest.guest.AddThought(spec.prestige, thought);
            }
        }
    }

    private void RemovedFromGameWorld()
    {
        o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
    }
}

/// <summary>
/// A podium: talkTime and difficulty of a talk (as StartTask takes them), the skill level it
/// needs, the item the speaker fetches for it, the range in tiles of its audience and the prestige
/// each listener thinks of it.
/// </summary>
public class PodiumSpec : AbstractObjectSpec
{
    public string item = "microphone1";
    public int talkTime = 30 * 15;
    public int difficulty;
    public int skillNumber;
    public float range = 5f;
    public int prestige = 1;

    public PodiumSpec()
    {
    }

    public override void CreateData(ObjectData o)
    {
        if (o.podium == null)
        {
            o.podium = new PodiumData();
        }
    }
}
