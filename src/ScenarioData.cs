/*
 * Runs a scenario as a set of sections and global triggers read from JSON, and for sandbox games
 * generates those triggers itself. Init indexes the sections by id and loads their conditions.
 * Each Update starts the pending start section once, fires any global trigger whose conditions
 * hold, then updates every running section. ScenarioSection checks one objective and one trigger
 * every few updates and posts UI changes through RenderThread. Triggers and button clicks hand
 * ScenarioAction lists to ScenarioData.Do, which applies them to the model. SetForSandbox fills
 * globalTriggers with merchant, trader and side-objective events gated by prestige thresholds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScenarioData
{
  public string campaign;
  public int campaignNumber;
  public string startSection;
  public List<string> currentSections;

  /// <summary>
  /// Init iterates this list without a null check, so it must be present before Init runs.
  /// </summary>
  public List<ScenarioSection> sections;

  /// <summary>
  /// Rebuilt by Init from sections and never saved; looking up an id that is not a key throws
  /// KeyNotFoundException.
  /// </summary>
  [Newtonsoft.Json.JsonIgnore]
  public Dictionary<string, ScenarioSection> sectionById = new Dictionary<string, ScenarioSection>();

  /// <summary>
  /// May be null in scenario data; Init and Update both skip it in that case.
  /// </summary>
  public List<Trigger> globalTriggers;

  public bool didHover;
  public bool didPan;
  public bool didOrbit;
  public bool didZoom;
  public bool didHome;
  public bool didMove;

  private Model model;
  private int counter;
  bool initialised;

  [Newtonsoft.Json.JsonIgnore]
  public bool objectivesAnimating;

  static Dictionary<int, float> offsetByDifferentTypes = new Dictionary<int, float>
  {
    {0, 0f},
    {1, 0},
    {2, 0.5f},
    {3, 0.33f},
  };

  /// <summary>
  /// GenerateSideObjective picks one of these at random, so each id needs an entry in both
  /// dictionaries below or the lookup throws.
  /// </summary>
  static string[] objectiveMessageIds = new string[] {
    "observe",
    "observe_3",
    "wealthy_benefactor",
    "wealthy_benefactor_2",
    "sponsored_exhibit"
  };

  /// <summary>
  /// Maps a message variant to the section title it shares, e.g. both "observe" and "observe_3" use
  /// the "observe" title.
  /// </summary>
  static Dictionary<string, string> objectiveTitleByMessageId = new Dictionary<string, string>
  {
    { "observe", "observe"},
    { "observe_3", "observe"},
    { "wealthy_benefactor", "wealthy_benefactor"},
    { "wealthy_benefactor_2", "wealthy_benefactor"},
    { "sponsored_exhibit", "sponsored_exhibit"},
  };

  /// <summary>
  /// Prefix of the first section insert; GenerateSideObjective appends a random number from
  /// model.RandomRange(1, 5) to it.
  /// </summary>
  static Dictionary<string, string> objectiveInsertByMessageId = new Dictionary<string, string>
  {
    { "observe", "objGroup"},
    { "observe_3", "objGroup"},
    { "wealthy_benefactor", "objPerson"},
    { "wealthy_benefactor_2", "objPerson"},
    { "sponsored_exhibit", "objGroup"},
  };

  /// <summary>
  /// Money rewards are rounded to multiples of this and prestige rewards to multiples of
  /// roundPrestigeTo.
  /// </summary>
  const int roundMoneyTo = 100;
  const int roundPrestigeTo = 5;

  /// <summary>
  /// Each section is registered in sectionById before its own Init, so every id is indexed once the
  /// loop ends. Global triggers are loaded with a null section, so their conditions have no owning
  /// section.
  /// </summary>
  internal void Init(Model model)
  {
    this.model = model;
    foreach (var section in sections)
    {
      sectionById[section.sectionId] = section;
      section.Init(model, this);
    }
    if (globalTriggers == null)
    {
      return;
    }
    foreach (var trigger in globalTriggers)
    {
      trigger.Load(null);
    }
  }

  /// <summary>
  /// Per-tick driver: start section first, then global triggers, then running sections.
  /// </summary>
  internal void Update()
  {
    // Clearing startSection after starting it means the start section runs only once, and because
    // the field is serialized a saved game keeps it cleared.
    if (startSection != null)
    {
      sectionById[startSection].Start();
      startSection = null;
    }

    if (globalTriggers != null)
    {
      // Iterates a copy so that changes to globalTriggers made while actions run cannot break the
      // enumeration.
      foreach (var trigger in new List<Trigger>(globalTriggers))
      {
        if (!trigger.inactive && trigger.IsComplete(model))
        {
          Do(trigger.doOnTrigger, null);
          // Set after the actions run, so later updates skip this trigger.
          trigger.inactive = true;
        }
      }
    }

    if (currentSections.Count == 0) { return; }
    // A copy is needed because section updates can start sections (adding ids to currentSections)
    // while this loop runs.
    foreach (var sectionId in new List<string>(currentSections))
    {
      sectionById[sectionId].Update();
    }
  }

  private void StartSection(string sectionId)
  {
    sectionById[sectionId].Start();
  }

  /// <summary>
  /// True while any running section has openLock set, which the setOpenLock action controls.
  /// </summary>
  internal bool IsOpenLocked()
  {
    foreach (var sectionId in currentSections)
    {
      var section = sectionById[sectionId];
      if (section.openLock)
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// A null list does nothing; actions run in array order.
  /// </summary>
  public void Do(ScenarioAction[] doList, ScenarioSection section = null)
  {
    if (doList == null) { return; }
    foreach (var action in doList)
    {
      Do(action, section);
    }
  }

  /// <summary>
  /// Only the first populated field in this else-if chain takes effect. For example, an action with
  /// both money and unlock set only changes money. Zero and false count as unset for the numeric
  /// and bool fields.
  /// </summary>
  public void Do(ScenarioAction e, ScenarioSection section)
  {
    Debug.Log("e = " + e.ToString());
    if (e.popupMessage != null)
    {
      // popupMessage is only an id; the message built from it always forces a pause.
      model.playerData.logManager.LogMessage(new MessageData { id = e.popupMessage, forcePause = true });
    }
    else if (e.message != null)
    {
      // Messages that do not force a pause are flagged new. The flag is written onto the action's
      // own MessageData, so the same object is changed if the action runs again.
      if (!e.message.forcePause)
      {
        e.message.isNew = true;
      }
      model.playerData.logManager.LogMessage(e.message);
    }
    else if (e.moveOnToSection != null)
    {
      // Starts the named section without finishing the current one, so both can be running at
      // once.
      sectionById[e.moveOnToSection].Start();
    }
    else if (e.money != 0)
    {
      // Negative amounts are allowed; the merchant purchase button uses -totalCost to charge the
      // player. The sound is queued on the render thread.
      model.playerData.resources.ChangeMoneyAtMouse(e.money, ResourceData.MoneyType.Gift);
      RenderThread.Do(() =>
      {
        SingletonPrefab<Backbone>.instance.PlaySound("rewardMoney");
      });
    }
    else if (e.setOpenLock != null)
    {
      // Section-scoped actions need the owning section. Global triggers pass null, so these
      // actions only log an error when used there.
      if (section == null)
      {
        Debug.LogError("Error: setOpenLock action done with no section supplied");
        return;
      }
      section.openLock = e.setOpenLock.value;
    }
    else if (e.activateTrigger != null)
    {
      if (section == null)
      {
        Debug.LogError("Error: activateTrigger action done with no section supplied");
        return;
      }
      // Passing true clears the trigger's inactive flag, letting it fire again.
      section.ActivateTrigger(e.activateTrigger, true);
    }
    else if (e.deactivateTrigger != null)
    {
      if (section == null)
      {
        Debug.LogError("Error: deactivateTrigger action done with no section supplied");
        return;
      }
      section.ActivateTrigger(e.deactivateTrigger, false);
    }
    else if (e.sideObjectiveAvailable != null)
    {
      // Logs the section's offer message; clicking its button runs a sideObjectiveStart action for
      // that section.
      model.playerData.logManager.LogMessage(sectionById[e.sideObjectiveAvailable].GenerateMessage());
    }
    else if (e.sideObjectiveStart != null)
    {
      var section_ = sectionById[e.sideObjectiveStart];
      section_.Start();
    }
    else if (e.maxRank != 0)
    {
      // Zero means unset, so maxRank can never be set to 0 through this path.
      model.gameParameters.maxRank = e.maxRank;
    }
    else if (e.returnToCampaignScreen)
    {
      RenderThread.Do(() =>
      {
        SingletonPrefab<Backbone>.instance.ExitGameAndReturnToMenu(campaign);
      });
    }
    else if (e.unpause)
    {
      // The pause button handler is only invoked while the model is paused.
      if (model.isPaused)
      {
        RenderThread.Do(() =>
        {
          SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.ButtonClicked();
        });
      }
    }
    else if (e.unlock != null)
    {
      model.playerData.unlockableManager.SetUnlocked(e.unlock);
    }
    else if (e.unlockMany != null)
    {
      for (int i = 0; i < e.unlockMany.Length; i++)
      {
        model.playerData.unlockableManager.SetUnlocked(e.unlockMany[i]);
      }
    }
    else if (e.basePrestige != 0)
    {
      model.playerData.resources.AddBasePrestige(e.basePrestige);
    }
    else if (e.completeLevel)
    {
      // Saves campaign progress and level stats on the render thread, passing the day number plus
      // one.
      RenderThread.Do(() =>
      {
        GlobalSave.instance.UpdateCampaignProgress(campaign, campaignNumber);
        GlobalSave.instance.SaveLevelStats(model.mapName, model.gameParameters.difficulty, model.dateAndTimeData.dayTick.dayNumber + 1);
      });

    }
    else if (e.merchant != null)
    {
      model.playerData.logManager.LogMessage(GenerateMerchant(e.merchant));
    }
    else if (e.newStaff != null)
    {
      model.staffManager.GenerateSpecificStaffs(e.newStaff);
    }
    else if (e.available != null)
    {
      model.playerData.unlockableManager.SetAvailable(e.available);
    }
    else if (e.makeAGuest != null)
    {
      // Finds the object with spec id "guest" and sets the named moodlet on it to -1. An unknown
      // moodlet name throws from the dictionary lookup.
      model.GetObjectBySpecId("guest").guest.moodlets[GuestData.moodletByName[e.makeAGuest]] = -1;
    }
    else if (e.enableMoodletAtRank != null)
    {
      model.gameParameters.SetMoodletAppearsAtRank(GuestData.moodletByName[e.enableMoodletAtRank.moodlet], e.enableMoodletAtRank.rank);
    }
    else if (e.whaleSharkCutscene)
    {
      SingletonPrefab<Backbone>.instance.worldCamera.DoWhaleSharkCutscene();
    }
  }

  /// <summary>
  /// Builds a "merchant" message with one button, usable only while the player has totalCost money,
  /// that charges totalCost when clicked. enclosedCreateOne lists one id per animal delivered. With
  /// id "x" and quantity 3 this gives [x, x, x] and inserts [x, *x, 3, cost].
  /// </summary>
  private MessageData GenerateMerchant(MerchantData merchant)
  {
    var totalCost = GetMerchantCost(merchant);

    var data = new MessageData
    {
      id = "merchant",
      enclosedCreateOne = new List<string>(),
      buttons = new List<MessageButton> {
        new MessageButton
        {
          req = new Objective
          {
            conditions = new Condition[1]{
              new Condition
              {
                haveMoney = new Condition.HaveMoney
                {
                  quantity = totalCost,
                },
              },
            },
          },
          doOnClick = new ScenarioAction[1]
          {
            new ScenarioAction{ money = -totalCost }
          },
        }
      },
    };

    List<string> inserts;
    // The ids form delivers one of each listed id and uses the generic "animals" insert. ids must
    // be non-empty because the second insert reads ids[0].
    if (merchant.ids != null)
    {
      for (int i = 0; i < merchant.ids.Length; i++)
      {
        data.enclosedCreateOne.Add(merchant.ids[i]);
      }
      inserts = new List<string> {
        "animals",
        "*" + merchant.ids[0],
        merchant.ids.Length.ToString(),
        totalCost.ToString(),
      };
    }
    else
    {
      for (int i = 0; i < merchant.quantity; i++)
      {
        data.enclosedCreateOne.Add(merchant.id);
      }

      inserts = new List<string> {
        merchant.id,
        "*" + merchant.id,
        merchant.quantity.ToString(),
        totalCost.ToString(),
      };
    }


    data.isNew = true;
    data.inserts = inserts;

    return data;
  }

  /// <summary>
  /// In the ids form each cost is multiplied by the premium and rounded separately, then summed. In
  /// the single-id form the whole total is rounded once; for example, cost 150, quantity 3 and
  /// premium 1.2 give 540. A failing lookup is logged and yields 0, which makes the offer free.
  /// </summary>
  private int GetMerchantCost(MerchantData merchant)
  {
    try
    {
      if (merchant.ids != null)
      {
        int sum = 0;
        for (int i = 0; i < merchant.ids.Length; i++)
        {
          sum += Mathf.RoundToInt(model.costData.GetCost(merchant.ids[i]) * model.gameParameters.GetMerchantPremium());
        }
        return sum;
      }

      return Mathf.RoundToInt(model.costData.GetCost(merchant.id) * merchant.quantity * model.gameParameters.GetMerchantPremium());
    }
    catch (Exception)
    {
      Debug.LogException(new Exception("Error: Merchant id does not match an object " + merchant.id));
      return 0;
    }
  }

  /// <summary>
  /// Clearing initialised makes each section re-request its objective tab on its next Update.
  /// </summary>
  internal void UIRecreated()
  {
    foreach (var section in sections)
    {
      section.UIRecreated();
    }
  }

  /// <summary>
  /// Replaces globalTriggers with generated events in four passes: merchants on odd slots, traders,
  /// merchants on even slots, then side objectives. A setup count below zero disables its pass, and
  /// a count n yields (n + 1) * 10 slots. Each event becomes a trigger that fires once prestige
  /// reaches the slot's threshold. Every pass adds the animals it picks to a set, so later picks
  /// avoid repeating them.
  /// </summary>
  internal void SetForSandbox(ScenarioSetup setup, Model m)
  {
    var fishes = new HashSet<ObjectSpec>();
    globalTriggers = new List<Trigger>();

    model = m;
    // Slot positions are scaled into 0..16 before being passed to GetPrestigeForEvent.
    var rankRangeByEvent = 16f;

    if (setup.merchants >= 0)
    {
      var numMerchants = setup.merchants + 1;
      var numEvents = numMerchants * 10;
      // With merchants = 0 there are 10 slots and i runs 1, 3, 5, 7, 9, giving five merchants. The
      // first has (16 - 0.5) / 10 = 1.55, so its prestige is round(2.55^2.5 * 5) = 52. The even
      // slots are filled by the later merchant pass.
      for (int i = 1; i <= numEvents; i += 2)
      {
        var prestige = GetPrestigeForEvent((i * rankRangeByEvent - 0.5f) / numEvents, 0);

        ObjectSpec animal;

        var rank = model.gameParameters.GetRank(prestige);
        // fishAvailability 2 also allows unlocked animals, 1 allows only available ones, and any
        // other value draws from excluded animals.
        if (setup.fishAvailability == 2)
        {
          animal = GetRandomAvailableAnimal(rank + 1, fishes, null, true);
        }
        else if (setup.fishAvailability == 1)
        {
          animal = GetRandomAvailableAnimal(rank + 1, fishes, null);
        }
        else
        {
          animal = GetRandomExcludedAnimal(rank, fishes, null);
        }

        // When no animal is found the slot is dropped, so fewer than five events per ten slots can
        // result.
        if (animal != null)
        {
          fishes.Add(animal);
          var trigger = new Trigger
          {
            conditions = new Condition[1]
            {
              new Condition
              {
                havePoints = new Condition.HavePoints
                {
                  id = PointType.Prestige,
                  quantity = prestige,
                },
              }
            },
            doOnTrigger = new ScenarioAction[1]
            {
              new ScenarioAction
              {
                merchant = new MerchantData
                {
                  id = animal.id,
                  quantity = GetQuantityForAnimal(animal, m),
                }
              }
            },
          };

          globalTriggers.Add(trigger);
        }

      }

    }

    var traderFishes = new HashSet<ObjectSpec>();

    var wants = new HashSet<ObjectSpec>();

    // Copied from fishes so that traders avoid merchant animals while adding to this set leaves
    // fishes unchanged.
    var exceptList = new HashSet<ObjectSpec>(fishes);

    if (setup.trades >= 0)
    {

      var numTradesRaw = setup.trades + 1;
      var numTrades = numTradesRaw * 10;
      // Traders use every slot, with no -0.5 offset, so with trades = 0 there are 10 trader
      // thresholds spread up to i = 16.
      for (int i = 1; i <= numTrades; i++)
      {
        var prestige = GetPrestigeForEvent(i * rankRangeByEvent / numTrades, 0);

        ObjectSpec spec;
        var rank = model.gameParameters.GetRank(prestige);
        if (setup.fishAvailability == 2)
        {
          spec = GetRandomAvailableAnimal(rank + 1, exceptList, null, true);
        }
        else if (setup.fishAvailability == 1)
        {
          spec = GetRandomAvailableAnimal(rank + 1, exceptList, null);
        }
        else
        {
          spec = GetRandomExcludedAnimal(rank + 1, exceptList, null);
        }
        // The retry ignores exceptions, so a trader may offer an animal already used elsewhere.
        if (spec == null)
        {
          if (setup.fishAvailability == 2)
          {
            spec = GetRandomAvailableAnimal(rank + 1, null, null, true);
          }
          else
          {
            spec = GetRandomAvailableAnimal(rank + 1, null, null);
            if (spec == null)
            {
              spec = GetRandomAvailableAnimal(rank, null, null);
            }
          }
        }


        // The wanted animal must have more than one growth stage (the trade asks for a fully grown
        // one) and must differ from the offered animal. A retry one rank higher drops the
        // inequality test, which the check below covers.
        var want = GetRandomAvailableAnimal(rank, wants, s => s.animal.stages.Count > 1 && s != spec, true, fishes);

        if (want == null)
        {
          want = GetRandomAvailableAnimal(rank + 1, wants, s => s.animal.stages.Count > 1, true, fishes);

          if (want == null)
          {
            Debug.LogWarning("Want is null. r = " + rank);
          }
        }

        // A trader is created only when both animals are found and differ.
        if (spec != null && want != null && spec != want)
        {
          exceptList.Add(spec);
          wants.Add(want);
          traderFishes.Add(spec);

          var trigger = new Trigger
          {
            conditions = new Condition[1]
            {
              new Condition
              {
                havePoints = new Condition.HavePoints
                {
                  id = PointType.Prestige,
                  quantity = prestige,
                },
              }
            },
            doOnTrigger = new ScenarioAction[1] { GenerateTrader(spec, want, GetQuantityForAnimal(spec, m, 0.7f)) },
          };

          globalTriggers.Add(trigger);
        }
      }
    }

    // Trader animals are merged into fishes so the second merchant pass avoids them too.
    fishes.UnionWith(traderFishes);

    if (setup.merchants >= 0)
    {
      var numMerchants = setup.merchants + 1;
      var numEvents = numMerchants * 10;
      for (int i = 2; i <= numEvents; i += 2)
      {
        var prestige = GetPrestigeForEvent((i * rankRangeByEvent - 0.5f) / numEvents, 0);
        var rank = model.gameParameters.GetRank(prestige);

        ObjectSpec animal;

        if (setup.fishAvailability == 2)
        {
          animal = GetRandomAvailableAnimal(rank + 1, fishes, null, true);
        }
        else if (setup.fishAvailability == 1)
        {
          animal = GetRandomAvailableAnimal(rank + 1, fishes, null);
        }
        else
        {
          animal = GetRandomExcludedAnimal(rank, fishes, null);
        }

        if (animal == null)
        {

          if (setup.fishAvailability == 2)
          {
            animal = GetRandomAvailableAnimal(rank + 1, fishes, null, true);
          }
          else if (setup.fishAvailability == 1)
          {
            animal = GetRandomAvailableAnimal(rank + 1, fishes, null);
          }
          else
          {
            // When the excluded pool is exhausted, this falls back to any available animal at rank
            // + 1, ignoring which ones were already used.
            animal = GetRandomAvailableAnimal(rank + 1, null, null);
          }
        }

        if (animal != null)
        {
          fishes.Add(animal);
          var trigger = new Trigger
          {
            conditions = new Condition[1]
            {
              new Condition
              {
                havePoints = new Condition.HavePoints
                {
                  id = PointType.Prestige,
                  quantity = prestige,
                },
              }
            },
            doOnTrigger = new ScenarioAction[1]
            {
              new ScenarioAction
              {
                merchant = new MerchantData
                {
                  id = animal.id,
                  quantity = GetQuantityForAnimal(animal, m),
                }
              }
            },
          };

          globalTriggers.Add(trigger);
        }
      }
    }


    // Same set object as wants, so side objectives avoid traded-for animals, and each pick is also
    // added to wants.
    var availableFish = wants;
    if (setup.sideObjectives >= 0)
    {
      var numObjectives = setup.sideObjectives + 1;
      var numEvents = numObjectives * 10;
      for (int i = 1; i <= numEvents; i++)
      {
        var prestige = GetPrestigeForEvent(i * rankRangeByEvent / numEvents, 0);
        // The rank is taken from 110% of the threshold prestige, which targets slightly beyond the
        // player's rank at that moment.
        var rank = model.gameParameters.GetRank((int)(prestige * 1.1f));
        // Base reward; for example, rank 2 gives 3000 before the animal bonus.
        int reward = rank * 1000 + 1000;
        ObjectSpec s = GetRandomAvailableAnimal(rank, availableFish, null, true, fishes);

        if (s != null)
        {
          availableFish.Add(s);

          int q;
          // Animals the player may already own from merchants or traders get a near-zero
          // multiplier, which rounds to 0 and is clamped up to the minimum group size. Other
          // animals use 0.7.
          if (fishes.Contains(s))
          {
            q = GetQuantityForAnimal(s, m, 0.00001f, true);
          }
          else
          {
            q = GetQuantityForAnimal(s, m, 0.7f, true);
          }

          // Integer division rounds the bonus down to a multiple of 100: q = 3 and size 7 give
          // 525, then 5, then 500.
          reward += q * s.animal.GetAverageSize() * 25 / roundMoneyTo * roundMoneyTo;

          var trigger = new Trigger
          {
            conditions = new Condition[1]
            {
              new Condition
              {
                havePoints = new Condition.HavePoints
                {
                  id = PointType.Prestige,
                  quantity = prestige,
                },
              }
            },
            doOnTrigger = new ScenarioAction[1] { GenerateSideObjective(setup, s, q, reward) },
          };

          globalTriggers.Add(trigger);
        }
      }
    }

    m.staffManager.SetModel(m);
  }

  private int GetStaffNumberWithCleaning(List<int> staffNumbers, int r)
  {
    int start = r;
    while (!SingletonPrefab<Backbone>.instance.store.staffById["staff" + staffNumbers[r % staffNumbers.Count]].skills.ContainsKey("cleaning"))
    {
      r = (r + 1) % staffNumbers.Count;
      if (r == start)
      {
        UnityEngine.Debug.LogWarning("Gone right through, that means there are no staff with cleaning. Could be a mod?");
        return r;
      }
    }
    UnityEngine.Debug.Log("This staff has cleaning.");
    return r;
  }

  /// <summary>
  /// Creates a side-objective section with id "opt_" plus the animal id and appends it to sections.
  /// It returns a message action whose button starts that section. The section reaches sectionById
  /// only when Init runs over sections, so Init must follow before the button is used.
  /// </summary>
  private ScenarioAction GenerateSideObjective(ScenarioSetup setup, ObjectSpec spec, int quantity, int reward)
  {
    var messageId = objectiveMessageIds[model.RandomRange(0, objectiveMessageIds.Length)];

    var section = new ScenarioSection
    {
      sectionId = "opt_" + spec.id,
      titleId = objectiveTitleByMessageId[messageId],
      inserts = new List<string> {
        objectiveInsertByMessageId[messageId] + model.RandomRange(1, 5),
        spec.id,
        spec.id,
      },
    };

    // With unlimited money the reward is prestige only, with no advance.
    if (setup.unlimitedMoney == 1)
    {
      var trueReward = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectivePrestigeRewardModifier, roundPrestigeTo);
      section.reward = new Reward
      {
        basePrestige = trueReward,
      };

      section.doOnComplete = new ScenarioAction[] {
        new ScenarioAction
        {
          basePrestige  = trueReward,
        }
      };
    }
    else
    {

      // Otherwise a random roll picks a prestige reward, while both branches pay a money advance
      // when the section starts.
      if (model.RandomRange(0f, 1f) < Parameters.values.sandboxSideObjectivePrestigeRewardFrequency)
      {
        var moneyAdvanceReward = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectiveMoneyAdvanceModifier, roundMoneyTo);
        var trueReward = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectivePrestigeRewardModifier, roundPrestigeTo);

        // reward mirrors what doOnComplete actually pays out.
        section.reward = new Reward
        {
          basePrestige = trueReward,
        };

        section.doOnStart = new ScenarioAction[] {
          new ScenarioAction
          {
            money  = moneyAdvanceReward,
          }
        };

        section.doOnComplete = new ScenarioAction[] {
          new ScenarioAction
          {
            basePrestige  = trueReward,
          }
        };
      }
      else
      {
        var moneyAdvanceReward = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectiveMoneyAdvanceModifier, roundMoneyTo);
        var trueReward = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectiveMoneyRewardModifier, roundMoneyTo);
        section.reward = new Reward
        {
          money = trueReward,
        };

        section.doOnStart = new ScenarioAction[] {
          new ScenarioAction
          {
            money  = moneyAdvanceReward,
          }
        };

        section.doOnComplete = new ScenarioAction[] {
          new ScenarioAction
          {
            money  = trueReward,
          }
        };

      }
    }
    // Shared by the hosting objective and the timer objective, so both check the same animal and
    // count.
    var hostData = new Condition.Tank.HostData[] { new Condition.Tank.HostData {
        id = spec.id,
        quantity = quantity,
      }
    };

    // Three objectives: tank parameters, a tank hosting the animals, and a timer that runs while
    // the tank still hosts them. Only the hosting condition and the timer are marked as inserts.
    section.objectives = new List<Objective>
    {
      new Objective
      {
        id = "tankWithParameters",
      },
      new Objective
      {
        id = "tankWithXAnimal",
        conditions = new Condition[]
        {
          new Condition
          {
            tank = new Condition.Tank
            {
              hostsMany = hostData,
              insert = true,
            },
          },
        }
      },
      new Objective
      {
        id = "timer",
        conditions = new Condition[]
        {
          new Condition
          {
            tank = new Condition.Tank
            {
              hostsMany = hostData,
            },
          },
          new Condition
          {
            timer = new Condition.Timer
            {
              ticksRemaining = 10800,
              insert = true,
            },
          },
        }
      },
    };

    sections.Add(section);

    // Reuses the section's inserts list, so the offer message and the section share the same list
    // object.
    var data = new MessageData
    {
      id = messageId,
      inserts = section.inserts,
      buttons = new List<MessageButton> {
        new MessageButton
        {
          doOnClick = new ScenarioAction[1]
          {
            new ScenarioAction
            {
              sideObjectiveStart = section.sectionId,
            }
          },
        }
      },
    };

    return new ScenarioAction { message = data };
  }

  /// <summary>
  /// Builds a "standard_trade" message offering quantity copies of spec in exchange for one fully
  /// grown want.
  /// </summary>
  private ScenarioAction GenerateTrader(ObjectSpec spec, ObjectSpec want, int quantity)
  {
    var data = new MessageData
    {
      id = "standard_trade",

      inserts = new List<string> {
        spec.id,
        "*" + spec.id,
        quantity.ToString(),
      },

      trade = new TradeData
      {
        want = new List<TradeWant>
        {
          new TradeWant
          {
            id = want.id,
            fullyGrown = true,
          },
        },
      },

      enclosedCreateOne = new List<string>(),
    };

    for (int i = 0; i < quantity; i++)
    {
      data.enclosedCreateOne.Add(spec.id);
    }

    return new ScenarioAction { message = data };
  }

  private ObjectSpec GetRandomExcludedAnimal(int rank, HashSet<ObjectSpec> exceptList, Func<ObjectSpec, bool> Criteria)
  {
    return model.playerData.unlockableManager.GetRandomExcludedAnimalFromRank(rank, exceptList, Criteria);
  }

  private ObjectSpec GetRandomAvailableAnimal(int rank, HashSet<ObjectSpec> exceptList, Func<ObjectSpec, bool> Criteria, bool includeUnlocked = false, HashSet<ObjectSpec> includeList = null)
  {
    return model.playerData.unlockableManager.GetRandomAvailableAnimal(rank, exceptList, Criteria, includeUnlocked, includeList);
  }


  /// <summary>
  /// Rounds multiplier * random(5..20) / sqrt(average size) and clamps the result to [min, max].
  /// The minimum is the shoaler requirement when present, otherwise 1. The maximum is 7, lowered to
  /// 3 for animals that dislike congeners or conspecifics, or to 1 when enforceConspecifics is set.
  /// For example, size 4 with a roll of 12 gives 12 / 2 = 6.
  /// </summary>
  private static int GetQuantityForAnimal(ObjectSpec spec, Model m, float multiplier = 1f, bool enforceConspecifics = false)
  {
    int minQuantity = 1;
    int maxQuantity = 7;

    var stats = spec.Get<AnimalStats>(EventsSpec.GetAnimalStats);

    if (stats.shoaler != null)
    {
      minQuantity = stats.shoaler.req;
    }

    if (stats.dislikesCongeners != null || stats.dislikesConspecifics != null)
    {
      if (enforceConspecifics)
      {
        maxQuantity = 1;
      }
      else
      {
        maxQuantity = 3;
      }
    }

    return Mathf.Clamp(
      Mathf.RoundToInt(multiplier * m.RandomRange(5f, 20f) / Mathf.Pow(spec.animal.GetAverageSize(), 0.5f))
      , minQuantity,
      maxQuantity);
  }

  /// <summary>
  /// Gives 5 * (1 + i + offset)^2.5, rounded; i = 0 gives 5 and i = 1 gives 28.
  /// </summary>
  private static int GetPrestigeForEvent(float i, float offset)
  {
    return Mathf.RoundToInt(Mathf.Pow(1 + i + offset, 2.5f) * 5);
  }
}

public class ScenarioSection
{
  /// <summary>
  /// The section does its checking work once every this many updates.
  /// </summary>
  const int CheckPeriod = 3;
  private Model model;
  private ScenarioData scenarioData;
  private int counter;
  /// <summary>
  /// Round-robin positions; one objective and one trigger are examined per check period.
  /// </summary>
  private int objectiveCheckIndex;
  /// <summary>
  /// Objectives found complete in the current pass.
  /// </summary>
  private int completed;
  public bool mainSection;
  public string sectionId;
  public string titleId;
  public int startedOnTick;
  public int startedOnSecond;
  public Reward reward;
  public List<string> inserts;
  public ScenarioAction[] doOnStart;
  public List<Objective> objectives;
  public List<Trigger> triggers;
  private int triggerCheckIndex;
  public ScenarioAction[] doOnComplete;
  /// <summary>
  /// Read by ScenarioData.IsOpenLocked and written by setOpenLock actions.
  /// </summary>
  public bool openLock;
  bool initialised;
  /// <summary>
  /// Set through SetHasTab; until then Update does no checking.
  /// </summary>
  bool hasTab;

  public ScenarioSection()
  {
  }

  /// <summary>
  /// Loads every objective and trigger with this section as owner.
  /// </summary>
  public void Init(Model model, ScenarioData sd)
  {
    this.model = model;
    this.scenarioData = sd;
    if (objectives != null)
    {
      foreach (var objective in objectives)
      {
        objective.Load(this);
      }
    }

    if (triggers != null)
    {
      foreach (var trigger in triggers)
      {
        trigger.Load(this);
      }
    }
  }

  /// <summary>
  /// The tab is requested before the early returns, so it is requested even while checking is
  /// paused for mouse look. A full pass over n objectives takes n * 3 updates, e.g. 9 updates for 3
  /// objectives.
  /// </summary>
  internal void Update()
  {
    if (!initialised)
    {
      InitialiseObjectiveToggle();
    }

    if (SingletonPrefab<Backbone>.instance.worldCamera.mouseLook) { return; }
    if (!hasTab) { return; }

    counter++;

    //Only check once per x frames for performance

    if (counter >= CheckPeriod)
    {
      counter = 0;
      if (objectives != null && objectives.Count > 0)
      {

        try
        {
          // The modulo keeps the index in range if the objective list shrinks or the index was
          // left at Count.
          objectiveCheckIndex = objectiveCheckIndex % objectives.Count;
          var objective = objectives[objectiveCheckIndex];
          if (objective.IsComplete(model))
          {
            completed++;
            RenderThread.Do(() =>
            {
              SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.SetObjectiveComplete(this, objective, true);
            });
          }
          else
          {
            RenderThread.Do(() =>
            {
              SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.SetObjectiveComplete(this, objective, false);
            });
          }
        }
        catch (Exception e)
        {
          Debug.LogException(new Exception("Error trying to do objective, ignoring this objective.", e));
        }
        objectiveCheckIndex++;

        // All objectives must be found complete within the same pass for SectionComplete to be
        // signalled; any miss resets the count and the index for a new pass.
        if (objectiveCheckIndex == objectives.Count)
        {
          if (completed == objectives.Count)
          {
            RenderThread.Do(() =>
            {
              SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.SectionComplete(this);
            });
          }
          else
          {
            completed = 0;
            objectiveCheckIndex = 0;
          }
        }

      }

      if (triggers != null && triggers.Count > 0)
      {
        try
        {
          triggerCheckIndex = triggerCheckIndex % triggers.Count;
          var trigger = triggers[triggerCheckIndex];
          if (!trigger.inactive && trigger.IsComplete(model))
          {
            // Passes this section so that section-scoped actions such as setOpenLock can work.
            scenarioData.Do(trigger.doOnTrigger, this);
            trigger.inactive = true;
          }
        }
        catch (Exception e)
        {
          Debug.LogException(new Exception("Error trying to do triggers, ignoring this trigger.", e));
        }
        triggerCheckIndex++;
      }
      // The objective text is refreshed every check period, even when there are no objectives.
      RenderThread.Do(() =>
      {
        SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.UpdateObjectiveText(this);
      });
    }
  }

  /// <summary>
  /// Only the first trigger with a matching id changes; true reactivates it and false deactivates
  /// it. A section with null triggers throws here.
  /// </summary>
  internal void ActivateTrigger(string triggerId, bool value)
  {
    foreach (var trigger in triggers)
    {
      if (trigger.id == triggerId)
      {
        trigger.inactive = !value;
        return;
      }
    }
    Debug.LogError("Error: trigger with id {0} not found".Insert(triggerId));
  }

  /// <summary>
  /// The id is added before doOnStart runs, and the start time is recorded after. Starting a
  /// section that is already running adds its id again, so Update would then run it twice per tick.
  /// </summary>
  internal void Start()
  {
    Debug.Log("Starting section: " + sectionId);
    scenarioData.currentSections.Add(sectionId);
    scenarioData.Do(doOnStart, this);
    InitialiseObjectiveToggle();
    startedOnTick = model.dateAndTimeData.dayTick.ToTicks();
    startedOnSecond = Mathf.RoundToInt(model.realSeconds);
  }

  /// <summary>
  /// The tab is added on the render thread after a 0.5 second delay. initialised is set even
  /// without objectives, so no tab is requested for such sections.
  /// </summary>
  private void InitialiseObjectiveToggle()
  {
    if (objectives != null)
    {
      RenderThread.Do(() =>
      {
        SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.5f, () =>
        {
          SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.AddObjectiveTab(this);
        }));
      });
    }
    initialised = true;
  }

  /// <summary>
  /// Completion actions run before the id is removed; List.Remove drops only the first occurrence
  /// of the id.
  /// </summary>
  public void PostAnimationSectionComplete()
  {
    scenarioData.Do(doOnComplete, this);
    scenarioData.currentSections.Remove(sectionId);
  }

  /// <summary>
  /// Offer message keyed by the section id; its button starts this section through
  /// sideObjectiveStart.
  /// </summary>
  internal MessageData GenerateMessage()
  {
    var data = new MessageData
    {
      id = sectionId,
      inserts = inserts,
      buttons = new List<MessageButton> {
        new MessageButton
        {
          doOnClick = new ScenarioAction[1]
          {
            new ScenarioAction
            {
              sideObjectiveStart = sectionId,
            }
          },
        }
      },
    };
    data.isNew = true;
    return data;
  }

  internal void SetHasTab()
  {
    hasTab = true;
  }

  /// <summary>
  /// Re-evaluates every objective now, without using the round-robin state.
  /// </summary>
  internal int GetObjectivesComplete(Model model)
  {
    if (objectives == null) { return 0; }

    int sum = 0;
    foreach (var objective in objectives)
    {
      if (objective.IsComplete(model))
      {
        sum++;
      }
    }

    return sum;
  }

  public void UIRecreated()
  {
    initialised = false;
  }
}

public class Trigger
{
  public string id;
  public Condition[] conditions;
  public ScenarioAction[] doOnTrigger;

  public bool inactive;

  public Trigger()
  {
  }

  /// <summary>
  /// All conditions must hold; an empty array is immediately complete, and a null one throws.
  /// </summary>
  public bool IsComplete(Model model)
  {
    for (int i = 0; i < conditions.Length; i++)
    {
      if (!conditions[i].IsComplete(model))
      {
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// A null section is passed for global triggers.
  /// </summary>
  public void Load(ScenarioSection section)
  {
    for (int i = 0; i < conditions.Length; i++)
    {
      conditions[i].Load(section);
    }
  }
}

public class ResetOpenLock
{
  public bool value;
}
