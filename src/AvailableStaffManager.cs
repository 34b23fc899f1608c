using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The pool of staff candidates the player can hire, kept on the model and saved with it (the
/// candidates are staff objects outside the game world, saved by uid). Once a day the pool is
/// topped up to Parameters.minAvailableStaff, and every staffGenerationFrequency days one more joins
/// while there are fewer than roughMaxAvailableStaff. Candidates come from the designed staff
/// (StaffDesign) or, in a sandbox, are made up from the staff-generation parameters. Scenarios add
/// named designs, and fired staff come back once their fire period is over.
/// </summary>
public class AvailableStaffManager
{
    /// <summary>
    /// The object spec every staff member is made from.
    /// </summary>
    public const string StaffSpecId = "staff";
    /// <summary>
    /// Appearance numbers are drawn below this; SelectMeshes wraps them onto the choices a model has.
    /// </summary>
    private const int AppearanceChoices = 16;

    public List<int> availableStaffUIDs = new List<int>();
    /// <summary>
    /// Set for sandbox games: candidates are made up rather than taken from the staff designs.
    /// </summary>
    public bool randomised;
    public int nextCheckDay;
    public int nextGenerationDay;

    [JsonIgnore] private Model model;
    [JsonIgnore] private List<ObjectData> availableStaff = new List<ObjectData>();

    public void SetModel(Model m)
    {
        model = m;
    }

    /// <summary>
    /// Looks the saved candidates up again; any that is gone or has since entered the world is
    /// dropped.
    /// </summary>
    public void Init(Model m)
    {
        SetModel(m);
        availableStaff.Clear();
        foreach (int uid in new List<int>(availableStaffUIDs))
        {
            ObjectData o = m.GetObjectByUID(uid);
            if (o != null && o.staff != null && !o.inGameWorld)
            {
                availableStaff.Add(o);
            }
            else
            {
                availableStaffUIDs.Remove(uid);
            }
        }
    }

    public void SetRandomisedStaff()
    {
        randomised = true;
    }

    public List<ObjectData> GetAvailableStaff()
    {
        return new List<ObjectData>(availableStaff);
    }

    /// <summary>
    /// Runs every tick; the pool is only looked at once a day.
    /// </summary>
    public void Update()
    {
        int day = model.dayTick.dayNumber;
        if (day < nextCheckDay)
        {
            return;
        }
        nextCheckDay = day + 1;

        int count = availableStaff.Count;
        int wanted = count;
        if (count < Parameters.values.minAvailableStaff)
        {
            wanted = Parameters.values.minAvailableStaff;
        }
        else if (day >= nextGenerationDay && count < Parameters.values.roughMaxAvailableStaff)
        {
            wanted = count + 1;
        }
        if (wanted > count)
        {
            for (int i = count; i < wanted; i++)
            {
                if (CreateCandidate(null) == null)
                {
                    break;
                }
            }
            nextGenerationDay = day + Mathf.Max(1, Parameters.values.staffGenerationFrequency);
        }
    }

    /// <summary>
    /// Adds the named staff designs to the pool (a scenario's newStaff).
    /// </summary>
    public void GenerateSpecificStaffs(string[] staffIds)
    {
        foreach (string staffId in staffIds)
        {
            CreateCandidate(staffId);
        }
    }

    /// <summary>
    /// The candidate leaves the pool and walks in through the entrance as staff; the salary is
    /// paid daily from then on. Refused once StaffDesign.MaxStaff are employed.
    /// </summary>
    public void HireStaff(ObjectData o)
    {
        if (!availableStaff.Contains(o))
        {
            return;
        }
        if (model.playerData.staffManager.staffObjects.Count >= StaffDesign.MaxStaff)
        {
            RenderThread.Do(() =>
            {
                SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("maxStaffReached", StaffDesign.MaxStaff));
            });
            return;
        }
        availableStaff.Remove(o);
        availableStaffUIDs.Remove(o.uid);
        model.playerData.staffManager.AddStaff(o);
        RenderThread.Do(() =>
        {
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("hire_staff"));
        });
    }

    /// <summary>
    /// A fired staff member whose fire period is over joins the pool again.
    /// </summary>
    public void MakeStaffAvailableAgain(ObjectData o)
    {
        if (!availableStaff.Contains(o))
        {
            availableStaff.Add(o);
            availableStaffUIDs.Add(o.uid);
        }
    }

    /// <summary>
    /// Makes one candidate outside the game world: from the named design, from a random unused
    /// design, or (sandbox, no name) made up. Returns null when the data has no way to make one.
    /// </summary>
    private ObjectData CreateCandidate(string staffId)
    {
        Store store = SingletonPrefab<Backbone>.instance.store;
        if (!store.allObjectSpecs.ContainsKey(StaffSpecId) || (staffId == null && !randomised && store.staffList.Count == 0))
        {
            Debug.LogError("Error: cannot make staff candidates without a '" + StaffSpecId + "' spec and staff designs.");
            return null;
        }
        ObjectData o = model.CreateObjectDataOnly(StaffSpecId);
        if (staffId == null && randomised)
        {
            Randomise(o);
        }
        else
        {
            o.staff.ManualCreate(staffId);
        }
        availableStaff.Add(o);
        availableStaffUIDs.Add(o.uid);
        return o;
    }

    /// <summary>
    /// A made-up person: random looks, each talent between staffMinTalents and staffMaxTalents, and
    /// one or more of the skills the staff spec can work at, picked by randomSkillWeights. Each skill
    /// starts at 1 plus up to staffMaxStartingSkillAddon, low values made likelier by
    /// staffSkillPower. The description is the first of staffDescriptionFitter's that fits.
    /// </summary>
    private void Randomise(ObjectData o)
    {
        Parameters p = Parameters.values;
        StaffData staff = o.staff;
        staff.appearance = new StaffDesign.Model
        {
            gender = model.RandomRange(0, 2),
            skin = model.RandomRange(0, AppearanceChoices),
            cap = model.RandomRange(0, AppearanceChoices),
            hair = model.RandomRange(0, AppearanceChoices),
            hairTex = model.RandomRange(0, AppearanceChoices),
            head = model.RandomRange(0, AppearanceChoices),
            upper = model.RandomRange(0, AppearanceChoices),
            lower = model.RandomRange(0, AppearanceChoices),
        };

        foreach (string talent in StaffDesign.TalentsInOrder)
        {
            staff.talents[talent] = model.RandomRange(p.staffMinTalents, Mathf.Max(p.staffMinTalents, p.staffMaxTalents) + 1);
        }

        List<string> skillPool = new List<string>();
        foreach (string skill in StaffDesign.SkillsInOrder)
        {
            bool weighted = p.randomSkillWeights == null || (p.randomSkillWeights.ContainsKey(skill) && p.randomSkillWeights[skill] > 0);
            bool workable = o.GetSpec().taskfinder == null || System.Array.IndexOf(o.GetSpec().taskfinder.tags, skill) >= 0;
            if (weighted && workable)
            {
                skillPool.Add(skill);
            }
        }
        int skillCount = model.RandomRange(1, skillPool.Count + 1);
        int total = 0;
        for (int i = 0; i < skillCount && skillPool.Count > 0; i++)
        {
            string skill = PickWeighted(skillPool, p.randomSkillWeights);
            skillPool.Remove(skill);
            int value = 1 + Mathf.FloorToInt(Mathf.Pow(model.RandomRange(0f, 1f), p.staffSkillPower) * (p.staffMaxStartingSkillAddon + 1));
            value = Mathf.Min(Mathf.Min(value, (int)StaffDesign.MaxSkill), StaffDesign.MaxSkillsTotal - total);
            if (value <= 0)
            {
                break;
            }
            total += value;
            staff.skills[skill] = value;
            staff.priorities[skill] = 1;
        }

        staff.ManualCreatePostProcess();
        if (p.staffDescriptionFitter != null)
        {
            staff.desc = p.staffDescriptionFitter.GetDescriptionCode(staff, model.RandomRange);
        }
    }

    private string PickWeighted(List<string> skills, Dictionary<string, int> weights)
    {
        int sum = 0;
        foreach (string skill in skills)
        {
            sum += weights != null ? weights[skill] : 1;
        }
        int r = model.RandomRange(0, sum);
        foreach (string skill in skills)
        {
            r -= weights != null ? weights[skill] : 1;
            if (r < 0)
            {
                return skill;
            }
        }
        return skills[skills.Count - 1];
    }
}
