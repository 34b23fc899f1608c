/*
 * Describes a staff member: an id, an appearance Model, speeds, and talent and skill values keyed
 * by name. Static tables fix the display order of the five talents and five skills. A second table
 * lists which talents boost each skill and by how much. GetSkillLevel combines a skill's value
 * with those talent boosts, and the tooltip builders show the same arithmetic step by step with
 * localized text. Other static helpers turn fitness, memory and skill count into speed factors.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * These can't contain ObjectStrings because they are looked up by id.
 */
public class StaffDesign : ISpec
{
  public static int MaxStaff = 42;

  [Newtonsoft.Json.JsonIgnore]
  public const string Fitness = "fitness";
  private const string Precision = "precision";
  private const string Empathy = "empathy";
  [Newtonsoft.Json.JsonIgnore]
  public const string Memory = "memory";
  private const string Charisma = "charisma";
  /// <summary>
  /// The values give display order, read through TalentsInOrder.
  /// </summary>
  public static Dictionary<string, int> OrderOfTalents = new Dictionary<string, int> {
    {Fitness, 0},
    {Precision, 1},
    {Empathy, 2},
    {Memory, 3},
    {Charisma, 4}
  };

  public static Dictionary<string, int> OrderOfSkills = new Dictionary<string, int> {
    {"feeding", 0},
    {"fixing", 1},
    {"talking", 2},
    {"cleaning", 3},
    {"giftShop", 4},
  };
  private static List<string> _SkillsInOrder;
  private static List<string> _TalentsInOrder;
  /// <summary>
  /// The list is built on first access by sorting the keys by their order value. Changes to
  /// OrderOfSkills made after that are not reflected.
  /// </summary>
  public static List<string> SkillsInOrder
  {
    get
    {
      if (_SkillsInOrder == null)
      {
        _SkillsInOrder = OrderOfSkills.Keys.OrderBy(s => OrderOfSkills[s]).ToList();
      }
      return _SkillsInOrder;
    }
  }
  public static List<string> TalentsInOrder
  {
    get
    {
      if (_TalentsInOrder == null)
      {
        _TalentsInOrder = OrderOfTalents.Keys.OrderBy(t => OrderOfTalents[t]).ToList();
      }
      return _TalentsInOrder;
    }
  }

  public StaffDesign()
  {
  }

  public string id;
  public Model model;
  public int walkSpeed;
  public int learnSpeed;
  public Dictionary<string, int> talents = new Dictionary<string, int>();
  public Dictionary<string, int> skills = new Dictionary<string, int>();

  public string GetId()
  {
    return id;
  }

  public void Load()
  {
  }

  const float BoostMultiplier = 0.125f;
  const float TotalBoost = 1.6f;
  const float BigBoost = BoostMultiplier * 8;
  const float SlightBoost = BoostMultiplier * 4.8f;
  /// <summary>
  /// Maps each skill to the talents that boost it and their weights. Every skill has two entries,
  /// except cleaning, which relies on fitness alone at the larger TotalBoost.
  /// </summary>
  static Dictionary<string, Dictionary<string, float>> skillBoosts = new Dictionary<string, Dictionary<string, float>>
  {
    {"feeding", new Dictionary<string, float> { {"empathy", BigBoost}, {"precision", SlightBoost } } },
    {"fixing", new Dictionary<string, float> { {"precision", BigBoost }, {"memory", SlightBoost } } },
    {"talking", new Dictionary<string, float> { {"charisma", BigBoost }, {"memory", SlightBoost } } },
    {"cleaning", new Dictionary<string, float> { {"fitness", TotalBoost } } },
    {"giftShop", new Dictionary<string, float> { {"fitness", BigBoost }, {"empathy", SlightBoost } } }
  };
  /// <summary>
  /// For each boosting talent, the result adds weight × (talent − 3) × 0.125 × skill × 10, rounded
  /// per talent. A talent of 3 adds nothing and a lower one subtracts. For feeding with empathy 5,
  /// precision 3 and skill 2, this gives 1.0×2×0.125×2×10 = 5 plus 0, so 5. Each listed talent must
  /// be present in talents, or the indexer throws.
  /// </summary>
  internal static int GetBoostFromTalents(string taskfinderTag, Dictionary<string, int> talents, int skillValue)
  {
    int boost = 0;
    if (skillBoosts.ContainsKey(taskfinderTag))
      foreach (var talent in skillBoosts[taskfinderTag].Keys)
        boost += Mathf.RoundToInt(skillBoosts[taskfinderTag][talent] * (talents[talent] - 3) * BoostMultiplier * skillValue * 10);
    return boost;
  }

  internal const float MaxSkill = 10f;
  internal const int SkillBlock = 10;
  public static float MaxSkillLevel = MaxSkill * 24;
  public const float TalentCap = 10;
  public const int MaxSkillsTotal = 15;
  public const float ProgressionSpeed = 1.4349e-05f;
  /// <summary>
  /// A skill the staff member lacks scores 0. Otherwise the level is skill × 10 plus the talent
  /// boost, e.g. 2 × 10 + 5 = 25 for the feeding example above.
  /// </summary>
  public static int GetSkillLevel(string taskfinderTag, Dictionary<string, int> skills, Dictionary<string, int> talents)
  {
    int s = 0;
    if (skills.TryGetValue(taskfinderTag, out s))
      return Mathf.RoundToInt(s * SkillBlock) + GetBoostFromTalents(taskfinderTag, talents, s);
    return 0;
  }

  /// <summary>
  /// This is the single-talent term of GetBoostFromTalents, so the tooltips add up to the same
  /// value as GetSkillLevel.
  /// </summary>
  internal static int GetBoostFromTalent(string taskfinderTag, string talent, Dictionary<string, int> talents, int skillValue)
  {
    float boost = skillBoosts[taskfinderTag][talent] * (talents[talent] - 3) * BoostMultiplier;
    return Mathf.RoundToInt(boost * skillValue * 10);
  }

  internal static float CalculateFitnessSpeed(int fitness)
  {
    // Each fitness point multiplies the base speed by the per-fitness factor again.
    return Mathf.Pow(Parameters.values.staffSpeedIncreasePerFitness, fitness) * Parameters.values.staffSpeedBase;
  }

  internal static float GetLearnSpeedFromMemory(int memory)
  {
    // The result is below 1 for memory 3 and lower, and above 1 from memory 4, since (4 + 1.24) /
    // 5 = 1.048.
    return Mathf.Pow((memory + 1.24f) / 5f, 0.855f);
  }

  private static float SkillLearnSpeedFromCountAddOn = MaxSkill / 2;
  internal static float GetSpeedFromSkillCount(int skillCount)
  {
    // With the add-on of 5, one skill gives 6 / 6 = 1 and three skills give 6 / 8 = 0.75, so
    // learning slows as skills accumulate.
    return (1 + SkillLearnSpeedFromCountAddOn) / (skillCount + SkillLearnSpeedFromCountAddOn);
  }

  /// <summary>
  /// Starts from skill × 10 and adds one coloured line per boosting talent, with zero or more shown
  /// in the positive colour. It ends with the running total, which equals GetSkillLevel.
  /// </summary>
  internal static string GetSkillTooltip(string skillName, Dictionary<string, int> skillValues, Dictionary<string, int> talentValues)
  {
    var skillValue = Mathf.RoundToInt(skillValues[skillName] * SkillBlock);
    string text = SS.Get("skillTooltip", skillValue, SS.Get(skillName));
    foreach (var boost in skillBoosts[skillName])
    {
      var changeInSkill = GetBoostFromTalent(skillName, boost.Key, talentValues, skillValues[skillName]);
      skillValue += changeInSkill;
      text += "\n" + SS.Get("talentBonus", changeInSkill.ToStringWithSign(), SS.Get(boost.Key)).ColoriseText(changeInSkill >= 0 ? AnimalStats.posColor : AnimalStats.negColor);
    }
    return text +
        "\n" + SS.Get("finalSkillValue", skillValue);
  }

  /// <summary>
  /// Previews the next level by using skillValue + 1 for both the base and the talent boosts. The
  /// "nothing" entry has no tooltip.
  /// </summary>
  internal static string GetLevelUpTooltip(string skillName, int skillValue, Dictionary<string, int> talentValues)
  {
    if (skillName == "nothing") return null;
    var newSkillValue = Mathf.RoundToInt((skillValue + 1) * SkillBlock);
    string text = SS.Get("skillTooltip", ((int)newSkillValue).ToString().ColoriseText(AnimalStats.posColor), SS.Get(skillName));
    foreach (var boost in skillBoosts[skillName])
    {
      var changeInSkill = GetBoostFromTalent(skillName, boost.Key, talentValues, skillValue + 1);
      newSkillValue += changeInSkill;
      text += "\n" + SS.Get("talentBonus", changeInSkill.ToStringWithSign(), SS.Get(boost.Key)).ColoriseText(changeInSkill > 0 ? AnimalStats.posColor : AnimalStats.negColor);
    }
    return text +
        "\n" + SS.Get("finalSkillValue", newSkillValue);
  }

  public class Model
  {
    public int gender;
    public int skin;
    public int cap;
    public int hair;
    public int hairTex;
    public int head;
    public int upper;
    public int lower;

    public Model()
    {
    }
  }
}
