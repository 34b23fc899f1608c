using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// One test of a scenario objective, trigger or message button, saved with the scenario. Exactly one
/// of its parts is set; a condition with none set counts as met.
/// </summary>
public class Condition
{
    public HaveMoney haveMoney;
    public HavePoints havePoints;
    public Tank tank;
    public Timer timer;

    public Condition()
    {
    }

    public void Load(ScenarioSection section)
    {
        if (timer != null)
        {
            timer.section = section;
        }
    }

    public bool IsComplete(Model model)
    {
        if (haveMoney != null && !haveMoney.IsComplete(model)) return false;
        if (havePoints != null && !havePoints.IsComplete(model)) return false;
        if (tank != null && !tank.IsComplete(model)) return false;
        if (timer != null && !timer.IsComplete(model)) return false;
        return true;
    }

    /// <summary>
    /// True when the objective text takes inserts from this condition; changed is set when they
    /// differ from the last ones given (a running timer), so the text is fetched again.
    /// </summary>
    public bool HasInserts(ref bool changed)
    {
        if (timer != null && timer.insert)
        {
            changed |= timer.HasChanged();
            return true;
        }
        return tank != null && tank.insert;
    }

    public void AddInserts(List<string> inserts, Model model)
    {
        if (tank != null && tank.insert)
        {
            tank.AddInserts(inserts);
        }
        if (timer != null && timer.insert)
        {
            inserts.Add(timer.GetRemainingString(model));
        }
    }

    public class HaveMoney
    {
        public int quantity;

        public bool IsComplete(Model model)
        {
            return model.playerData.resources.HasMoney(quantity);
        }
    }

    /// <summary>
    /// Prestige is compared with the prestige rating; other kinds with the points held.
    /// </summary>
    public class HavePoints
    {
        public PointType id;
        public int quantity;

        public bool IsComplete(Model model)
        {
            var resources = model.playerData.resources;
            int have = id == PointType.Prestige ? resources.GetCurrentPrestigeRating() : resources.GetPoints(id);
            return have >= quantity;
        }
    }

    /// <summary>
    /// Met when one tank in the game world of at least volume (0: any) hosts at least quantity
    /// objects of every listed spec id. Inserts are quantity and the translated name for each entry.
    /// </summary>
    public class Tank
    {
        public HostData[] hostsMany;
        public bool insert;
        public int volume;

        public bool IsComplete(Model model)
        {
            foreach (var o in model.objects)
            {
                if (o.tank != null && o.inGameWorld && o.hosting != null && o.tank.GetVolume() >= volume && Hosts(o))
                {
                    return true;
                }
            }
            return false;
        }

        bool Hosts(ObjectData tankObject)
        {
            if (hostsMany == null)
            {
                return true;
            }
            var counts = new Dictionary<string, int>();
            foreach (var child in tankObject.hosting.GetObjectsHostedOnMe())
            {
                string id = child.GetModifiedId();
                counts.TryGetValue(id, out int n);
                counts[id] = n + 1;
            }
            foreach (var h in hostsMany)
            {
                counts.TryGetValue(h.id, out int n);
                if (n < h.quantity)
                {
                    return false;
                }
            }
            return true;
        }

        public void AddInserts(List<string> inserts)
        {
            if (hostsMany != null)
            {
                foreach (var h in hostsMany)
                {
                    inserts.Add(h.quantity.ToString());
                    inserts.Add(SS.Get(h.id));
                }
            }
        }

        public class HostData
        {
            public string id;
            public int quantity;
        }
    }

    /// <summary>
    /// Met once ticksRemaining game ticks have passed since its section started (or, outside a
    /// section, since it was first checked). The insert is the time left in days and hours.
    /// </summary>
    public class Timer
    {
        public int ticksRemaining;
        public bool insert;
        public int startTick = -1;

        [JsonIgnore]
        public ScenarioSection section;
        string lastInsert;
        string currentInsert;

        int GetRemaining(Model model)
        {
            int now = model.dateAndTimeData.dayTick.ToTicks();
            if (section != null)
            {
                startTick = section.startedOnTick;
            }
            else if (startTick < 0)
            {
                startTick = now;
            }
            return ticksRemaining - (now - startTick);
        }

        public bool IsComplete(Model model)
        {
            int remaining = GetRemaining(model);
            currentInsert = new DayTick(0, System.Math.Max(0, remaining)).ToDaysAndHours();
            return remaining <= 0;
        }

        public bool HasChanged()
        {
            return currentInsert != lastInsert;
        }

        public string GetRemainingString(Model model)
        {
            lastInsert = new DayTick(0, System.Math.Max(0, GetRemaining(model))).ToDaysAndHours();
            currentInsert = lastInsert;
            return lastInsert;
        }
    }
}
