using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using UnityEngine.UI;


#region Message Data Classes
public class MessageData {
	public string id;						// must exist, identier for the message, can be a subject (e.g. animalDeath) so that when updated the message is replaced or a standard message
	public bool isNew = false;
	public List<string> inserts;
		// array including keywords to add inline into the message at appropriate places
	public int uid = 0;	// ID for the message itself, assigned in Init
	public List<MessageButton> buttons;		// The buttons that can be added to the message, e.g. "Buy for 60 coins"
	public int yourReply = 0;			// if >0 then this means that a button has been clicked (1 for the first button), the message has no more buttons and reacts to the button in the way shown below
	public bool forcePause = false;		// if true will force a pause when the message is added (and also be marked as alert)
	public List<string> enclosedCreateOne;			// pre-existing objects to get created, then added to the list of 
	public List<int> enclosed;			// pre-existing objects to get added (and left at 0,0,0, clamping to the next available space)
	public TradeData trade;
	public MerchantData merchant;		// Data for merchant gifts.
	public bool dontListObjectives = false;
	public bool animateGrowth = false; // for increasing size or notching up trait stats
	public int levelUp = 0;			// if you level up, will handle the level up too.
	public bool isQuestItems = false; // Is the enclosed items quest items that are part of a quest? Defaults to false, set to true to display as a quest item that doesn't need to be handed to the animal.


	#region Getters and setters
	internal List<ObjectData> GetEnclosed(Model m) {

		// We don't want to show the enclosed object in the message when yout the button to trade for it, so it's only visible once the trade is complete and no buttons are showing.
		if ((trade != null && !trade.complete) || (buttons != null && yourReply == 0)) {
			return null;
		}

		if (enclosedCreateOne != null) {
			// If we have any single objects, create only the object, not the child "game object"
			foreach (var s in enclosedCreateOne) {
				ObjectData o = (m.CreateObjectDataOnly(s));
				o.isFromMessage = true;
				o.questItem = isQuestItems;
				if (enclosed == null)
					enclosed = new List<int>();
				enclosed.Add(o.uid);
			}
			// Cleared after creation so a later call doesn't create the objects a second time;
			// from here on they are tracked only by uid in enclosed.
			enclosedCreateOne = null;
		}
			
		if (enclosed != null) {
			var c = new List<ObjectData>();
			// Iterates a copy because entries are removed from enclosed inside the loop.
			foreach (var b in new List<int>(enclosed)) {
				ObjectData od = m.GetObjectByUID(b);
				if(od == null || od.inGameWorld) {
					enclosed.Remove(b);
					continue;
				}
				// Objects in the player's hand stay in enclosed but are not shown, so they come
				// back if put down without being placed in the world.
				if(m.playerData.handData.IsInHand(od))
					continue;
				c.Add(od);
			}
			return c;
		}
		else
			return null;
	}

	private void UpdateEnclosed() {
		if(enclosed != null) {
			foreach (var b in new List<int>(enclosed)){
				ObjectData od = ModelThread.model.GetObjectByUID(b);
				if(od == null || od.inGameWorld)
					enclosed.Remove(b);
			}
		}
	}

	internal bool IsHighlighted() {
		return isNew;
	}
	#endregion
	#region Init
	internal void Init(Model m, HashSet<int> levelUpMessages) {
		// A loaded message keeps its uid; only new messages get one.
		if (uid == 0)
			uid = m.GetNextUID();

		if (levelUp != 0) {
			levelUpMessages.Add(levelUp);
		}
			
		if (buttons != null) {
			foreach (var button in buttons) {
				if(button.req != null) {
					button.req.Load(null);
				}
			}
		}
	}
	#endregion
	#region Icons
	internal string GetIcon() {

		UpdateEnclosed();

		// Send the icon for level up messages
		if (levelUp != 0) {
			return "promotion";
		}

		// Send the communal icon for all communal messages:
		//   - If you haven't completed the trade yet
		//   - if there's an enclosed...
		if (trade != null) {
			if (!trade.complete ||
			    (enclosed != null && enclosed.Count > 0))
				return "communal";
		}

		// Send the money icon for all merchant messages:
		//   - If you haven't responded yet
		//   - if there's an enclosed...
		if (id == "merchant") {
			if (yourReply == 0 || (enclosed != null && enclosed.Count > 0) || (enclosedCreateOne != null && enclosedCreateOne.Count > 0))
				return "money";
		}
		if (buttons != null && yourReply == 0) {
			foreach (var button in buttons) {
				if (button.doOnClick != null)
					foreach (var action in button.doOnClick) {
						if (action.sideObjectiveStart != null) {
							return "side_objective";
						}
					}
			}
		} else {
			// yourReply is 1-based, so button n is at index n - 1. This branch is also reached
			// when buttons is null, which the first test covers.
			if (buttons != null && buttons[yourReply - 1].doOnClick != null)
				foreach (var action in buttons[yourReply - 1].doOnClick) {
					// After answering, the side objective icon stays only while that objective is
					// still running.
					if (action.sideObjectiveStart != null && ModelThread.model.playerData.scenario.currentSections.Contains(action.sideObjectiveStart))
						return "side_objective";
				}
		}
		return null;
	}
	#endregion

	#region Tidy

	internal bool IsTidyable() {

		// Messages the player hasn't seen yet are never tidied, whatever their state.
		return ((id == "deathEvent" || id == "growthEvent") || 
						// Communal&Merchant - completed, no enclosed
						((trade != null && trade.complete && (enclosed == null || enclosed.Count == 0) && (enclosedCreateOne == null || enclosedCreateOne.Count == 0)) || 
						// Merchant - responded, message envelope is closed
						(id == "merchant" && yourReply > 0 && (enclosed == null || enclosed.Count == 0) && (enclosedCreateOne == null || enclosedCreateOne.Count == 0)) ||
						// Side Objective - responded
						IsCompleteSideObjective()) 
		        ) && !isNew;
	}

	private bool IsCompleteSideObjective() {
		if (buttons != null) {
			if (yourReply == 0) {
				foreach (var button in buttons) {
					if (button.doOnClick != null)
						foreach (var action in button.doOnClick) {
							if (action.sideObjectiveStart != null) {
								return false;
							}
						}
				}
			} else {
				if (buttons[yourReply - 1].doOnClick != null)
					foreach (var action in buttons[yourReply - 1].doOnClick) {
						if (action.sideObjectiveStart != null) {
							if (ModelThread.model.playerData.scenario.currentSections.Contains(action.sideObjectiveStart))
								return false;
							// The first side objective action of the chosen button decides:
							// finished once it is no longer a current section.
							return true;
						}
					}
			}
			
		}
		return false;
	}

	#endregion

	#region Message Types (Notch ups, Deaths?)
	internal string GetMessageType() {
		if (id == "deathEvent")
			return "messageTypeDeath";
		if (id == "growthEvent")
			return "messageTypeGrowth";
		return null;
	}
	#endregion






}
public class MessageButton {
	public Objective req = null;			// if this exists, then this message remains "complete"
	public ScenarioAction[] doOnClick = null;	// perform these actions when this button is performed.
}

public class TradeData {
	#region TradeData
	public List<TradeWant> want;
	public ScenarioAction[] doOnComplete;
	public bool complete;	// has the trade already been completed
	#endregion
}
public class TradeWant {
	public string id;
	public bool fullyGrown;	// is the thing fully grown?
	public bool filled;	// how many of the matching things have been given (by default no)
}
#endregion

#region PlayerData class
public class PlayerData {
	public ScenarioData scenario = new ScenarioData();

	public ResourceData resources = new ResourceData();	// points, money (unless unlimited money and unlimited resources this is incomplete)




	public UnlockableManager unlockableManager = new UnlockableManager();
	public LogManager logManager = new LogManager();
	public HandData handData = new HandData();

	public AutoPrimitiveDictionary<string, int> nameNumbers = new AutoPrimitiveDictionary<string, int>();

	public StaffManager staffManager = new StaffManager();

	public ZoneManager zoneManager = new ZoneManager();


	public PrestigeList prestigeList = new PrestigeList();
	
	public ViewRateManager viewRateManager = new ViewRateManager();
	
	public AutoPrimitiveDictionary<string, int> values = new AutoPrimitiveDictionary<string, int>();	

	#region Init
	public void Init(Model model) {
		staffManager.Init(model);
		resources.Init(model);
		scenario.Init(model);
		unlockableManager.Init(model);
		handData.Init(model);
		zoneManager.Init(model);
		logManager.Init(model);
		prestigeList.Init(model);
		viewRateManager.Init(model);

	}

	public void UpdateWhilePaused() {
		scenario.Update();
	}

	public void Update() {
		scenario.Update();

		prestigeList.Update();
		
		viewRateManager.Update();


		resources.Update();
	}

	#endregion

	internal string GetNewName(string subtype) {
		// Counters start at zero, so the first name uses 1. Guest numbers wrap after 99, so guest
		// 100 is named with 100 and the next guest with 1 again.
		int i = ++nameNumbers[subtype];

		if(subtype == "guest" && i >= 100)
			nameNumbers[subtype] = 0;
			
		// A single format string, if present, is filled with the number; otherwise a separate
		// string per number is looked up.
		if(SS.Exists(subtype + "Name"))
			return SS.Get(subtype + "Name", i);
		return SS.Get(subtype + "Name" + i);
	}

	internal string GetPerSpecName(string spec) {
		int i = ++nameNumbers[spec];

		if(SS.Exists("perSpecNameFormat"))
			return SS.Get("perSpecNameFormat", SS.Get(spec), i);
		return SS.Get(spec) + " " + i;
	}

	public int GetLastNameNumber(string subtype) {
		return nameNumbers[subtype];
	}
}
#endregion


public class SeenData {
	public int animals;
	public HashSet<string> species = new HashSet<string>();
	public int largestAnimal;
	public int largestShoal;
	public int highestTrait;
	public int decorations;
	public HashSet<string> uniqueDecorations = new HashSet<string>();
	public int angry;
}
public class SeenCollection {
	HashSet<SeenData> collection = new HashSet<SeenData>();
	public AutoPrimitiveDictionary<string, float> values = new AutoPrimitiveDictionary<string, float>();

	public void Add(SeenData other) {
		collection.Add(other);
	}

	internal void CalculateAverage() {
		foreach (var sd in collection) {
			values["animals"] += sd.animals;
			values["species"] += sd.species.Count;
			values["largestAnimal"] += sd.largestAnimal;
			values["largestShoal"] += sd.largestShoal;
			values["highestTrait"] += sd.highestTrait;
			values["decorations"] += sd.decorations;
			values["uniqueDecorations"] += sd.uniqueDecorations.Count;
			values["angry"] += sd.angry;
		}
		// Averages are taken over the SeenData added that day. angry is summed but not divided, so
		// it stays a total. values is never reset here, so a second call adds onto the averages
		// already there; OnNewDay swaps in a new collection.
		if (collection.Count > 0) {
			values["animals"] /= collection.Count;
			values["species"] /= collection.Count;
			values["largestAnimal"] /= collection.Count;
			values["largestShoal"] /= collection.Count;
			values["highestTrait"] /= collection.Count;
			values["decorations"] /= collection.Count;
			values["uniqueDecorations"] /= collection.Count;
		}
	}
}
public class RatingData {
	public SeenCollection average;
	public int lastRating;
	public int currentRating;
	public int rank = 1;
	private Model model;
	public void Init(Model model) {
		this.model = model;
		model.dateAndTimeData.OnPreDaySummary += CalculateAverage;
		model.dateAndTimeData.OnNewDay += OnNewDay;
		if(average == null)
			average = new SeenCollection();
	}
	private void OnNewDay() {
		average = new SeenCollection();
		// The rating at the end of the day becomes the previous rating before the new day starts.
		lastRating = currentRating;
		
		model.playerData.unlockableManager.UpdateUnlockableSpecs();
	}

	internal void AddValues(SeenData seen) {
		average.Add(seen);
	}

	private void CalculateAverage() {
		average.CalculateAverage();
	}

	public SeenCollection GetAverageValues() {
		return average;
	}

}

public class ResourceData {
	public enum MoneyType { None, EntranceTickets, StaffSalaries, Electricity, Building, AnimalFood, FoodAndDrinkCosts, FoodAndDrinkSales, GiftShopSales, GiftShopCosts, Gift };
	public AutoPrimitiveDictionary<PointType, int> points = new AutoPrimitiveDictionary<PointType, int>();

	public HashSet<PointChain> pointChains = new HashSet<PointChain>();

	public static Dictionary<PointType, string> nameByPointType = new Dictionary<PointType, string> {
		{PointType.Ecology, "ecology"},
		{PointType.Science, "science"},
		{PointType.Prestige, "prestige"}
		,{PointType.NegPrestige, "negPrestige"}
		};
		
	public AutoPrimitiveDictionary<PointType, int> pointHistoryByType = new AutoPrimitiveDictionary<PointType, int>();

	public int money;
	[Newtonsoft.Json.JsonIgnore]
	public const int UnlimitedMoney = 1000000;
	public List<AutoPrimitiveDictionary<MoneyType, int>> moneyHistoryByType = new List<AutoPrimitiveDictionary<MoneyType, int>>();

	private Dictionary<ObjectData, PointValueSet> incomeEstimates = new Dictionary<ObjectData, PointValueSet>();
	private PointValueSet lastIncomeTotal = new PointValueSet();

	public int rankNumber = 0;			// What rank is the player, incrementing
	private Rank rank;
	public int basePrestige = 0;

	private const int MoneyHistoryLimit = 7;
	public int firstDayOfHistory = 0;

	private Model model = null;
	
	private const int MaxMoney = 999999;
	
	private bool moneyHistoryChanged = true; // always start with it true...
	private int prestigeMoveTimer = 0;

	private bool updateAllIncomeTotals = false;

	public void OnCreate(Model model) {
		// Set up money history by type, which is different to point history by type
		if (moneyHistoryByType.Count == 0)
			moneyHistoryByType.Add(new AutoPrimitiveDictionary<MoneyType, int>());
			
		firstDayOfHistory = 1;	// start of the game.
	}
	public void Init(Model model) {
		this.model = model;
		model.dateAndTimeData.OnNewDay += NewDay;

		model.OnAssignToGameUI += OnAssignToGameUI;

		// rank is not saved; it is rebuilt from the saved rankNumber, so ranks must be loaded
		// first.
		rank = GetRankByIndex(rankNumber);

	}

	private void OnAssignToGameUI() {
		UpdateAllIncomeTotals();
		RenderThread.Do(() => {
			Backbone.instance.gameUI.gameBar.barByPoint[PointType.Ecology].Init();
			Backbone.instance.gameUI.gameBar.barByPoint[PointType.Science].Init();

			if (GetCurrentPrestigeRating() != 0) {
				Backbone.instance.gameUI.gameBar.prestigeBar.SetIncome(GetCurrentPrestigeRating(), IsAtMaxRank() ? 0 : rank.nextRankAt, rankNumber);
			}
		});

	}

	internal float GetFractionalRankNumber() {
		float start = 0;
		foreach (var rank in model.gameParameters.ranks) {
			var rating = GetCurrentPrestigeRating();
			if (rating < rank.nextRankAt) {// Still in this rank
				// Fractional position inside the current rank. Example: previous threshold 100,
				// nextRankAt 200, rating 150, rankNumber 2 gives 0.5 + 1 = 1.5. The division is
				// float because start is a float.
				return ((rating - start) / (rank.nextRankAt - start) + rank.rankNumber - 1);
			}
			start = rank.nextRankAt;
		}
		// Rating is at or above every threshold, so the last rank's number is returned with no
		// fraction.
		return model.gameParameters.ranks[model.gameParameters.ranks.Count - 1].rankNumber;
	}

	private void NewDay() {
		moneyHistoryByType.Add(new AutoPrimitiveDictionary<MoneyType, int>());
		// Only the last seven days are kept. firstDayOfHistory moves forward with each dropped day
		// so index 0 still maps to a real day number.
		if (moneyHistoryByType.Count > MoneyHistoryLimit) {
			moneyHistoryByType.RemoveAt(0);
			++firstDayOfHistory;
		}
		moneyHistoryChanged = true;

	}


	internal void AddBasePrestige(int value) {
		// Base prestige goes straight into rating.  Only used for staff hiring/firing
		basePrestige += value;
		RenderThread.Do(() => {
			Backbone.instance.gameUI.gameBar.prestigeBar.SetIncome(GetCurrentPrestigeRating(), IsAtMaxRank() ? 0 : rank.nextRankAt, rankNumber);
			Backbone.instance.gameUI.floatTextManager.FloatTextAtMouse(
				Utility.GetPrestigeString(value), 0f, true, 0.33f);


		});

		// The force pause is only added when one is not already pending, so repeated hires don't
		// stack rank up prompts.
		if (GetCurrentPrestigeRating() >= rank.nextRankAt && !IsAtMaxRank() && !model.dateAndTimeData.IsAlreadyRankUpForcePause()) {
			model.dateAndTimeData.AddForcedPausedState(new ForcedPause() { statementCode = "rankUpPrestige", image = "prestige", ignoreColorBlock = true, researchWindow = PointType.Prestige });
		}
	}
	public void Update() {
		// Update points chains
		var tickNumber = model.tickNumber;
		var usedChains = new HashSet<PointChain>();
		foreach (var pc in pointChains) {
			if (pc.Update(tickNumber)) {
				AddPointAt(pc.GetHighestPointType(), (Vector3)pc.where, pc.pointsPerBubble);
				if (pc.remainingPoints <= 0) { // Add it to the list to be removed
					usedChains.Add(pc);
				}
			}
		}

		foreach (var pc in usedChains) { // ready to remove
			pointChains.Remove(pc);
		}

		DoPrestigeCalc();

		// Delay (so that it can reset the day at 12)
		if (updateAllIncomeTotals) {
			updateAllIncomeTotals = false;
			UpdateAllIncomeTotals();
		}

	}



	internal int GetPoints(PointType pointType) {
		return points[pointType];
	}

	internal bool HasMoney(int v) {
		// UnlimitedMoney is a sentinel: money at exactly that value never changes in
		// ChangeMoneyAt/ChangeMoneyAtMouse and always passes this check.
		return money >= v || money == UnlimitedMoney;
	}
	public void ChangePointsAt(PointValueSet pointSums, Vector3 where, int delayTicks = 0, int durationTicks = 0) {

		var tickNumber = model.tickNumber;
		// The sums are cloned because GetHighestPointType decrements them while the chain runs.
		pointChains.Add(new PointChain(pointSums.Clone(), where, tickNumber + delayTicks, durationTicks));

	}

	public void AddPointAt(PointType type, Vector3 where, int pointsPerBubble) {

		// Prestige types only animate a bubble; the rating comes from DoPrestigeCalc and
		// basePrestige, not this counter.
		if (type == PointType.Prestige || type == PointType.NegPrestige) {
		} else {	// Prestige doesn't get points
			points[type] += pointsPerBubble;

			model.playerData.unlockableManager.PointEarned(type);

		
			pointHistoryByType[type] += pointsPerBubble;

		}


		RenderThread.Do(() => {
			Backbone.instance.gameScene.pointMeshByType[type].AddPoint(where);


		});
	}

	internal void ChangeMoneyAt(int v, Vector3 where, MoneyType moneyType) {
		if (v == 0)
			return;
		if (money != UnlimitedMoney) {
			// Capped at MaxMoney, one below the sentinel, so normal earnings can never reach
			// UnlimitedMoney by accident. There is no lower bound, so money can go negative.
			money = Mathf.Min(MaxMoney, money + v);
		}

		RenderThread.Do(() => {
			Backbone.instance.gameUI.gameBar.UpdateMoney(money);
			Backbone.instance.worldUI.floatTextManager.FloatText(
				Utility.GetMoneyString(v, 1f), where, 0f, v >= 0, 0.5f);
			if (v < 0) {
				Backbone.instance.PlaySound(SoundData.Create("buy_anything"));
			}
			;
		}); // Update the UI (show accounts in real time)
		// History records the full requested change even when the cap or unlimited money stopped
		// the balance moving.
		ChangeMoneyHistory(moneyType, v);
	}

	/// <summary>
	/// Unlike ChangeMoneyAt, a zero change still floats text and is logged.
	/// </summary>
	internal void ChangeMoneyAtMouse(int v, MoneyType moneyType) {
		if (money != UnlimitedMoney) {
			money = Mathf.Min(MaxMoney, money + v);
		}

		RenderThread.Do(() => {
			Backbone.instance.gameUI.gameBar.UpdateMoney(money);

			Backbone.instance.gameUI.floatTextManager.FloatTextAtMouse(
			Utility.GetMoneyString(v, 1f), 0f, v >= 0, 0.5f);


		}); // Update the UI (show accounts in real time)

		ChangeMoneyHistory(moneyType, v);
	}

	internal void ChangePointsAtMouse(PointType type, int v, float delay = 0f) {
		if (type == PointType.Prestige)
			throw new System.Exception("Giving prestige points directly is not currently supported.");
		points[type] += v;
		if(v > 0)
			model.playerData.unlockableManager.PointEarned(type);

		RenderThread.Do(() => {
		
			Backbone.instance.gameUI.floatTextManager.FloatTextAtMouse(
				Utility.TextSprite(type.ToString().ToLowerInvariant(), 1f, false) + v, delay, v >= 0, 0.5f);
					
			;
		});
	}

	internal void RemovePointGenerator(ObjectData o) {
		incomeEstimates.Remove(o);
	}

	/// <summary>
	/// Replaces any earlier estimate for the same object, so each object counts once in the total.
	/// </summary>
	internal void UpdateEstimatedPointIncome(ObjectData o, PointValueSet pointValueSet) {

		incomeEstimates[o] = pointValueSet;
		// Delay so that UpdateAllIncomeTotals is only called once per tick.
		updateAllIncomeTotals = true;

	}
	/// <summary>
	/// Rebuilt from every estimate rather than adjusted, so removed generators drop out on the next
	/// rebuild.
	/// </summary>
	private void UpdateAllIncomeTotals() {
		lastIncomeTotal.Clear();
		foreach (var pvs in incomeEstimates.Values) {
			lastIncomeTotal += pvs;
		}
		if (model.assignedToGameUI) {
			RenderThread.Do(() => {
				Backbone.instance.gameUI.gameBar.ecologyBar.SetIncome((int)lastIncomeTotal[PointType.Ecology]);
				Backbone.instance.gameUI.gameBar.scienceBar.SetIncome((int)lastIncomeTotal[PointType.Science]);
			});
		}
	}
	public int GetEstimatedIncome(PointType type) {
		return (int)lastIncomeTotal[type];
	}

	private void ChangeMoneyHistory(MoneyType moneyType, int v) {
		CurrentMoneyHistory()[moneyType] += v;
		moneyHistoryChanged = true;
	}

	private AutoPrimitiveDictionary<MoneyType, int> CurrentMoneyHistory() { // The last one (not the first)
		// OnCreate or a load must have put at least one entry in, or this throws.
		return moneyHistoryByType[moneyHistoryByType.Count - 1];
	}

	public List<AutoPrimitiveDictionary<MoneyType, int>> GetMoneyHistory() {
		// Reading the history clears the changed flag, so only the first caller after a change
		// sees IsMoneyHistoryChanged as true.
		moneyHistoryChanged = false;
		return moneyHistoryByType;
	}

	internal int GetFirstDayOfHistory() {
		return firstDayOfHistory;
	}

	internal int GetPointHistory(PointType pointType) {
		return pointHistoryByType[pointType];
	}

	internal bool IsMoneyHistoryChanged() {
		return moneyHistoryChanged;
	}

	public void ResetPointHistory(PointType pointType) {
		pointHistoryByType[pointType] = 0;
	}

	private void DoPrestigeCalc() {
		var target = model.playerData.prestigeList.GetTargetPrestige();

		var diff = target - points[PointType.Prestige];

		if (diff != 0) {
			prestigeMoveTimer--;
			if (prestigeMoveTimer <= 0) {
				// Prestige moves one point per step toward the target and never drops below zero.
				points[PointType.Prestige] = Mathf.Max(0, points[PointType.Prestige] + Utility.Sign(diff));
				diff = Mathf.Abs(target - points[PointType.Prestige]);


				// diff was just made absolute, so this branch never runs; only the 100-based timer
				// below applies. Example: diff 32 gives 100 / 32^0.3 ≈ 35 ticks to the next step,
				// diff 1 gives 100 ticks, so large gaps close faster.
				if (diff < 0) {
					prestigeMoveTimer = Mathf.RoundToInt(400 / Mathf.Pow(diff, 0.3f));
				} else if (diff > 0) {
					prestigeMoveTimer = Mathf.RoundToInt(100 / Mathf.Pow(diff, 0.3f));
				}
				RenderThread.Do(() => {
					Backbone.instance.gameUI.gameBar.prestigeBar.SetIncome(GetCurrentPrestigeRating(), IsAtMaxRank() ? 0 : rank.nextRankAt, rankNumber);
					;
				});
				// Like AddBasePrestige, the pause is only added when one is not already pending,
				// so later steps above the threshold don't stack rank up prompts.
				if (GetCurrentPrestigeRating() >= rank.nextRankAt && !IsAtMaxRank() && !model.dateAndTimeData.IsAlreadyRankUpForcePause()) {
					model.dateAndTimeData.AddForcedPausedState(new ForcedPause() { statementCode = "rankUpPrestige", image = "prestige", ignoreColorBlock = true, researchWindow = PointType.Prestige });
				}
			}
		}
	}

	public bool IsAtMaxRank() {
		// Note: You can still earn prestige and Rank up past this...
		return rankNumber >= model.gameParameters.maxRank - 1;
	}

	internal int GetCurrentPrestigeRating() {
		return points[PointType.Prestige] + basePrestige;
	}


	public Rank GetRankByIndex(int rankNumber) {
		return model.gameParameters.ranks[rankNumber];
	}

	public Rank GetCurrentRank() {
		return rank;
	}

	/// <summary>
	/// Assumes the caller checked IsAtMaxRank; past the end of ranks the lookup throws.
	/// </summary>
	internal void RankUp() {
		++rankNumber;
		rank = GetRankByIndex(rankNumber);
		// Unlock unlockables
		// only do this if we're unlocking on rank.
		model.playerData.unlockableManager.AutoUnlockStuff(false);
		model.playerData.unlockableManager.UpdateUnlockableSpecs();
	}

	internal int GetEntrancePrice() {
		return model.gameParameters.GetEntrancePrice(rankNumber);
	}

	internal int GetLatestOperatingProfit() {
		if (moneyHistoryByType.Count < 2)
			return 0;
		// The previous day, since the last entry is today's and still being filled. Costs are
		// stored as negative changes, so summing gives profit; salaries, electricity, building and
		// animal food are left out.
		var lastDay = moneyHistoryByType[moneyHistoryByType.Count - 2];
		return 
		lastDay[MoneyType.EntranceTickets] + 
			lastDay[MoneyType.FoodAndDrinkSales] + 
			lastDay[MoneyType.FoodAndDrinkCosts] +
			lastDay[MoneyType.GiftShopSales] + 
			lastDay[MoneyType.GiftShopCosts];
	}

	public class PointChain : IComparable<PointChain> {

		public int nextTick;
		public int period;
		public int remainingPoints;
		public SerializableVector3 where;
		public PointValueSet pointSums;
		public int pointsPerBubble = 1;

		public PointChain() {
		}
		public PointChain(PointValueSet pointSums, Vector3 where, int startTick, int totalDuration) {
			if (totalDuration == 0) {
				totalDuration = 12;	// values up to 12 should be using different sizes to show it.
			}
			nextTick = startTick;
			foreach (var s in pointSums.Values) {
				remainingPoints += Mathf.RoundToInt(s);
			}
			// Integer division: totalDuration/remainingPoints truncates before the ceiling, so 12
			// ticks over 5 points gives period 2, not 3. If the sums round to zero points this
			// divides by zero, so callers need at least one whole point.
			period = Mathf.Max(1, Mathf.CeilToInt(totalDuration/remainingPoints));
			// Period is doubled until it reaches 12 ticks, doubling the points per bubble with it,
			// so bubbles never come faster than one per 12 ticks. Example: 24 points over 12 ticks
			// gives period 1, then 2/2, 4/4, 8/8, 16/16, so 16 ticks between bubbles of 16 points
			// each.
			while(period < 12) {
				period *= 2;
				pointsPerBubble *= 2;
			}
			this.pointSums = pointSums;
			this.where = where;
		}

		public bool Update(int currentTickNumber) {
			if (nextTick <= currentTickNumber) {
				nextTick += period;
				// Can go below zero when the total isn't a multiple of pointsPerBubble, so the
				// last bubble may pay more than was left; the caller removes the chain on <= 0
				// rather than == 0.
				remainingPoints-=pointsPerBubble;
				return true;
			}
			return false;
		}


		public int CompareTo(PointChain other) {
			if (nextTick > other.nextTick) {
				return 1;
			} else if (nextTick < other.nextTick) {
				return -1;
			}
			return 0;
		}

		public PointType GetHighestPointType() {
			// Defaults to Ecology when pointSums has no keys.
			var highest = PointType.Ecology;
			var highestCount = -1;
			foreach (var k in pointSums.Keys) {
				var i = (int)pointSums[k];
				if(highestCount == -1 || i > highestCount) {
					highest = k;
					highestCount = i;
				}
			}
			// Spends one unit from the chosen type so bubbles spread across types in proportion,
			// largest first. Ties go to the type met first in enumeration order.
			pointSums[highest]--;
			return highest;
		}
	}


}
#region StaffData

public class StaffManager {

	private Model model;

	public List<int> staffUIDs = new List<int>();
	public List<string> usedStaffSpecs = new List<string>();

	[Newtonsoft.Json.JsonIgnore]
	public HashSet<ObjectData> staffObjects = new HashSet<ObjectData>();	// Guests can now be staff...

	public void Init(Model model) {
		this.model = model;
		// Objects are not saved; they are looked up again by uid, so every staff uid must resolve
		// by Init time.
		foreach (var uid in staffUIDs) {
			staffObjects.Add(model.GetObjectByUID(uid));
		}
	}

	public List<ObjectData> GetStaffCopy() {
		// Sorted by hire time so the order stays the same even though the HashSet has no order.
		return staffObjects.OrderBy(o => o.staff.dayTickHired).ToList();
	}
	public void AddStaff(ObjectData o) {
		staffObjects.Add(o);
		o.staff.dayTickHired = model.dayTick.ToTicks();
		staffUIDs.Add(o.uid);

		// Add this staff member to the entrance node.
		var entrance = model.GetObjectByTag("entrance");
		if (entrance != null) {
			entrance.entrance.AddToEnterQueue(o);
		} else {
			Debug.LogError("Error: No entrance for staff to enter via.");
		}

		RenderThread.Do(() =>
		{
			if(Backbone.instance.gameUI != null) {
				Backbone.instance.gameUI.windowManager.staffWindow.manage.SetNumberOfStaffUpdated();
			}
		});

	}

	internal StaffDesign GetRandomStaffDesign() {
		// The upper bound passed is Count-1; whether that end is included depends on RandomRange.
		var staffIndex = model.RandomRange(0, Backbone.instance.store.staffList.Count-1);
		var startIndex = staffIndex;
		if (usedStaffSpecs.Count > 0) {
			while (usedStaffSpecs.Contains(Backbone.instance.store.staffList[staffIndex].id)) {
				staffIndex = (staffIndex + 1) % Backbone.instance.store.staffList.Count;
				// When every design has been used, the loop stops after one full pass and the
				// start design is reused, so usedStaffSpecs can hold repeats.
				if (staffIndex == startIndex)
					break; // Give up if you loop around the whol list.
			}
		}

		var specific = Backbone.instance.store.staffList[staffIndex];
		// Add this one to the list...
		usedStaffSpecs.Add(specific.id);
		return specific;
	}

	internal StaffDesign GetStaffDesign(string staffId) {
		usedStaffSpecs.Add(staffId);
		return Backbone.instance.store.staffById[staffId];
	}

	public void RemoveStaff(ObjectData o) {
		staffUIDs.Remove(o.uid);
		staffObjects.Remove(o);

		RenderThread.Do(() =>
		{
			if(Backbone.instance.gameUI != null) {
				Backbone.instance.gameUI.windowManager.staffWindow.manage.SetNumberOfStaffUpdated();
			}
		});

	}

	internal int GetNumberStaffAssignedToZones() {
		int zoneStaffCount = 0;
		foreach (var o in staffObjects) {
			if (o.staff.GetZone().isEditable)
				++zoneStaffCount;
		}
		return zoneStaffCount;
	}
}


#endregion
