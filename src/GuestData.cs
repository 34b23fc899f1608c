/*
 * Simulates one aquarium guest: its looks, its need meters (moodlets) and the item it holds.
 * Update drains the moodlets while the guest is idle and sends it to the exit when one falls too
 * low. Viewing an attraction turns prestige values into points and refills fun. Using an item
 * boosts one moodlet and may leave litter behind. The guest's opinions go to the shared prestige
 * list as thoughts. SetViewing and ResetMoodlet are called from outside and change the same
 * counters Update reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;

public class GuestData : ObjectDataChild
{
	/// <summary>
	/// Values are single bits, so Moodlet.None is 1 rather than 0; the tables below key on the same
	/// values.
	/// </summary>
	public enum Moodlet {
		None = 1 << 0,
		fun = 1 << 1,
		energy = 1 << 2,
		thirst = 1 << 3,
		hunger = 1 << 4,
		bladder = 1 << 5
	};

	public int gender;
	public int skin;
	public int hair;
	public int head;
	public int upper;
	public int lower;
	public int hairTex;
	public int upperTex;
	public int lowerTex;
	public string currentItem;
	/// <summary>
	/// Ticks since the current item was handed over, scaled by game speed; UseItem applies the
	/// item's boost only while this is 0.
	/// </summary>
	public int itemTimer;
	/// <summary>
	/// Retry countdown for a failed exit pathfind in HeadToExit.
	/// </summary>
	private int pathfindThrottle;
	/// <summary>
	/// Builds up with game speed until it reaches the tidy-thought threshold in Update;
	/// EncounteredLitter pushes it back.
	/// </summary>
	public int tidyCounter;
	public bool goingToExit;

	public HashSet<int> attractionsVisitedUID = new HashSet<int>();
	public HashSet<int> litterEncountered = new HashSet<int>();
	public HashSet<string> wontBuy = new HashSet<string>();
	/// <summary>
	/// Current level of each need; Create fills all five.
	/// </summary>
	public Dictionary<Moodlet, int> moodlets = new Dictionary<Moodlet, int>(new MoodletComparer());
	/// <summary>
	/// While above 0, Update skips moodlet decay and UseItem keeps the item in hand; SetViewing
	/// sets it.
	/// </summary>
	public int moodDelay;
	public SeenHistory seen;
	/// <summary>
	/// The one moodlet now at or below zero; while it is set, every other moodlet stops decaying.
	/// </summary>
	public Moodlet currentMoodlet = Moodlet.None;

	/// <summary>
	/// Compares moodlets directly and hashes them by their integer value.
	/// </summary>
	public struct MoodletComparer : IEqualityComparer<Moodlet> {
		public bool Equals(Moodlet x, Moodlet y) {
			return x == y;
		}

		public int GetHashCode(Moodlet obj) {
			return (int)obj;
		}
	}

	public static Dictionary<Moodlet, string> nameByMoodlet = new Dictionary<Moodlet, string>(new MoodletComparer()) {
		{ Moodlet.None, "None" },
		{ Moodlet.fun, "fun" },
		{ Moodlet.energy, "energy" },
		{ Moodlet.thirst, "thirst" },
		{ Moodlet.hunger, "hunger" },
		{ Moodlet.bladder, "bladder" }
	};

	public static Dictionary<string, Moodlet> moodletByName = new Dictionary<string, Moodlet> {
		{ "None",	Moodlet.None},
		{ "fun",	Moodlet.fun},
		{ "energy",	Moodlet.energy},
		{ "thirst",	Moodlet.thirst},
		{ "hunger",	Moodlet.hunger},
		{ "bladder",	Moodlet.bladder}
	};

	/// <summary>
	/// Once a current moodlet reaches this value the guest heads for the exit; fun has no margin
	/// below zero.
	/// </summary>
	public static Dictionary<Moodlet, int> MoodletIssueThreshold = new Dictionary<Moodlet, int>(new MoodletComparer()) {
		{ Moodlet.fun, 0 },
		{ Moodlet.energy, -1500 },
		{ Moodlet.thirst, -1500 },
		{ Moodlet.bladder, -1500 },
		{ Moodlet.hunger, -1500 }
	};

	public static Dictionary<Moodlet, int> MoodletResetValue = new Dictionary<Moodlet, int>(new MoodletComparer()) {
		{ Moodlet.fun, 3000 },
		{ Moodlet.energy, 4000 },
		{ Moodlet.thirst, 6000 },
		{ Moodlet.bladder, 8000 },
		{ Moodlet.hunger, 10000 }
	};

	private static Moodlet[] MoodletList = new Moodlet[] {
		Moodlet.fun,
		Moodlet.energy,
		Moodlet.thirst,
		Moodlet.bladder,
		Moodlet.hunger
	};

	/// <summary>
	/// Update reads two of the same events, OnUpdate for the per-tick work and the model's update
	/// list.
	/// </summary>
	public static int LowerFunThreshold = -1000;
	public override void RegisterCallbacks()
	{
		o.RegisterDo (this, Events.Init, Init);
		o.RegisterDo (this, Events.Create, Create);
		o.OnUpdate += Update;
		o.model.AddUpdateObject (o);
		o.RegisterDo<ObjectData> (this, Events.CalledToAttraction, CalledToAttraction);
		o.RegisterDo<ObjectData, PointValueSet> (this, Events.ViewedPointGenerator, ViewedPointGenerator);
		o.RegisterDo<VisualObject> (this, Events.EditVisualObject, EditVisualObject);
		o.RegisterDo (this, Events.NewDay, NewDay);
		o.RegisterDo (this, Events.PreDaySummary, PreDaySummary);
		o.RegisterGet<bool> (this, Events.IsAttractable, IsAttractable);
		o.RegisterDo<string, int, int> (this, Events.SetItem, SetItem);
		o.RegisterDo (this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo (this, Events.Remove, Remove);
		o.RegisterDo (this, Events.OnScenarioCreate, OnScenarioCreate);
	}

	void Init() {
	}

	private void OnScenarioCreate()
	{
		// Gender is the parity of a last-name number looked up from the first tag of the spec, so
		// the same tag always gives the same gender.
		gender = o.model.playerData.GetLastNameNumber (o.GetSpec ().tags [0]) % 2;
	}

	void Create() {
		seen = new SeenHistory ();
		gender = o.model.playerData.GetLastNameNumber (o.GetSpec ().tags [0]) % 2;
		skin = o.model.RandomRange(0, 3);
		hair = o.model.RandomRange(0, 100);
		head = o.model.RandomRange(0, 100);
		upper = o.model.RandomRange(0, 100);
		lower = o.model.RandomRange(0, 100);
		hairTex = o.model.RandomRange(0, 100);
		upperTex = o.model.RandomRange(0, 100);
		lowerTex = o.model.RandomRange(0, 100);

		moodlets[Moodlet.fun] = o.model.gameParameters.GetFunReset();
		// Starting values are spread out so that guests created together do not all run low at the
		// same time.
		moodlets[Moodlet.energy] = o.model.RandomRange(4000, 10000);
		moodlets[Moodlet.thirst] = o.model.RandomRange(5000, 16000);
		moodlets[Moodlet.bladder] = o.model.RandomRange(5000, 16000);
		moodlets[Moodlet.hunger] = o.model.RandomRange(5000, 16000);
	}

	void EditVisualObject(VisualObject vo) {
		// The head slot has no texture choice, so 0 fills its place in the texture list.
		o.GetSpec().fbx.selectMesh.SelectMeshes(vo, new List<int> { gender, skin }, new List<int> { hair, head, upper, lower }, new List<int> { hairTex, 0, upperTex, lowerTex});
	}

	void Update() {
		if(!o.inGameWorld)
			return;

		// Needs only decay while the guest is not walking (a walk to the exit still counts as
		// idle) and is not carried by a host.
		if((o.free.move.currentPathfind == null || goingToExit)) {
			if(o.hosting.hostObject == null) {
				if(moodDelay > 0)
					moodDelay -= ModelThread.GetGameSpeed();
				else {
					foreach(var i in MoodletList) {
						// A moodlet takes part only once the player's rank, counted from 1, has
						// reached the rank where it appears.
						if(o.model.playerData.resources.rankNumber + 1 >= o.model.gameParameters.GetAppearsAtRank(i)) {
							// Once a moodlet is current, all the others are skipped, so only that
							// one keeps falling.
							if(currentMoodlet != i && currentMoodlet != Moodlet.None)
								continue;
							var m = moodlets[i];
							// Moodlets start decaying
							m -= ModelThread.GetGameSpeed();
							moodlets[i] = m;
							if(m <= 0) {
								if(currentMoodlet != i)
									currentMoodlet = i;
								// Example: energy at 0 becomes current; at -1500 it reaches its
								// threshold and HeadToExit runs each tick until the exit walk
								// starts.
								if(m <= MoodletIssueThreshold[i] && !goingToExit) {
									HeadToExit(i);
									continue;
								}
							} else {
								// A current moodlet that has been raised above zero again, for
								// example by an item, is cleared.
								if(currentMoodlet == i)
									currentMoodlet = Moodlet.None;
							}
						}
					}
				}
			}
		}

		UseItem();
		tidyCounter = tidyCounter + ModelThread.GetGameSpeed();
		if(tidyCounter >= o.model.gameParameters.GetGuestTidyThoughtCount()) {
			AddThought(1, SS.Get("tidyAquarium"));
			tidyCounter = 0;
		}
	}

	internal bool IsMoodletIssue(Moodlet m) {
		return currentMoodlet == m;
	}

	internal bool IsNoOtherMoodletIssue(Moodlet m) {
		// Besides the flag test, this is true while the current moodlet is still above its exit
		// threshold.
		return (currentMoodlet.ContainsFlag(m | Moodlet.None) || moodlets[currentMoodlet] > MoodletIssueThreshold[currentMoodlet]);
	}

	internal bool IsHasItemAlready() {
		// Gift shop items do not count as already holding something.
		return currentItem != null && !SingletonPrefab<Backbone>.instance.store.allObjectSpecs[currentItem].item.IsGiftShopItem();
	}

	internal void ResetMoodlet(Moodlet moodlet, float multiplier = 1.0f) {
		// Example: ResetMoodlet(thirst, 0.5f) sets thirst to 6000 × 0.5 = 3000.
		moodlets[moodlet] = Mathf.RoundToInt(MoodletResetValue[moodlet] * multiplier);
		currentMoodlet = Moodlet.None;
	}

	void NewDay() { }

	public void HeadToExit(Moodlet m = Moodlet.None) {
		// After a failed pathfind, each later call only counts pathfindThrottle down, so the next
		// attempt comes after 152 calls.
		if(pathfindThrottle == 0) {
			ObjectData entrance = o.model.GetObjectByTag("entrance");
			if(o.free.move.PathfindTo(new MoveData.Pathfind(entrance.entrance.GetRandomLeaveCoordAngle(), entrance, Events.ObjectLeavingAquarium, 0, PathFinding.Parameters.AvoidStaffAreas, 0)))
				goingToExit = true;
			else
				pathfindThrottle = 152;
		} else
			pathfindThrottle--;
	}

	bool IsAttractable() {
		// Guests walking anywhere other than the exit cannot be called to an attraction.
		return o.free.move.currentPathfind == null || goingToExit;
	}

	void CalledToAttraction(ObjectData attractionObject) {
		// Attractions limited to one visit ignore guests whose visit is already in
		// attractionsVisitedUID.
		if(attractionObject.GetSpec().attraction.limit1Visit && attractionsVisitedUID.Contains(attractionObject.uid))
			return;

		// Setup the move, so we know where the guest should stand 
		if(attractionObject.GetSpec().attraction.manualReservation)
			o.free.move.PathfindTo(new MoveData.Pathfind(attractionObject.Get<ObjectData, ICollection<CoordAngle>>(Events.GetAttractionCoordAngles, o), attractionObject, Events.AttractionViewedBy, 0, PathFinding.Parameters.AvoidStaffAreas, attractionObject.Get<int>(Events.GetAddToFaceAngle)));
		else
			o.free.move.PathfindTo(new MoveData.Pathfind(attractionObject.map.GetViewCoords(), attractionObject, Events.AttractionViewedBy, 0, PathFinding.Parameters.AvoidStaffAreas, attractionObject.Get<int>(Events.GetAddToFaceAngle)));

		// Being called away cancels a walk to the exit, which lets the moodlet check send the
		// guest out again later.
		goingToExit = false;
	}

	public void SetViewing(int numberOfTicks) {
		// The pause and the moodlet delay run for the same number of ticks.
		o.free.move.SetPause(numberOfTicks);
		moodDelay = numberOfTicks;
	}

	void ViewedPointGenerator(ObjectData attractionObject, PointValueSet points) {
		if(attractionObject.GetSpec().attraction.limit1Visit)
			attractionsVisitedUID.Add(attractionObject.uid);

		var prestigeDataList = PrestigeCalculator.GetPrestigeData(attractionObject, o, seen);

		// Positive values are summed as they are; negative values are summed as a magnitude.
		// Example: +3, -2 and +1 give positive 4 and negative 2, so prestigeTotal rises by 2.
		var positive = 0;
		var negative = 0;

		foreach(var pd in prestigeDataList) {
			if(pd.value > 0)
				positive += pd.value;
			else
				negative -= pd.value;
			o.model.playerData.prestigeList.AddThought(pd, false);
		}

		seen.prestigeTotal += positive - negative;

		points [PointType.Prestige] = positive;
		// NegPrestige is written only when a negative value was seen.
		if(negative > 0)
			points [PointType.NegPrestige] = negative;

		// Viewing refills fun, so a guest whose current moodlet is fun has it cleared here.
		moodlets[GuestData.Moodlet.fun] = o.model.gameParameters.GetFunReset();
		if(moodlets[GuestData.Moodlet.fun] > 0 && currentMoodlet == GuestData.Moodlet.fun) {
			currentMoodlet = Moodlet.None;
		}
	}

	void PreDaySummary() {
	}

	void SetItem(string item, int count, int fromUID) {
		// The old item is removed first, and that may drop it as litter.
		RemoveHostedItem();
		currentItem = item;
		itemTimer = 0;
		var spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[currentItem];
		o.model.CreatePlaceableOnHost(o, spec);
		if(spec.item.IsGiftShopItem()) {
			// Gift shop items go into wontBuy once bought.
			wontBuy.Add(item);
		}
	}

	public void RemoveHostedItem(bool binned = false) {
		ObjectData placed = o.hosting.GetObjectsHostedOnMe().first;
		if(placed != null) {
			// Only an item that was not binned, that can be dropped, and that passes a random drop
			// roll becomes litter, and only while the guest is in the game world.
			if(!binned && placed.item.IsDroppedOnFloor() && DoTheyDrop() && o.inGameWorld) {
				Vector3 position = o.Get<Vector3>(Events.GetPosition);
				var litter = o.model.CreateFree(placed.item.GetRubbishSpec().id, new Coord(position), 0);
				// The litter lands up to 0.5 units from the guest on each of x and z, facing a
				// random direction.
				litter.free.SetPosition(position + new Vector3(o.model.RandomRange(-0.5f, 0.5f), 0, o.model.RandomRange(-0.5f, 0.5f)));
				litter.Do<Quaternion>(Events.ViewRotationUpdated, Quaternion.Euler(0, o.model.RandomRange(0, 360), 0));
				// The guest records its own litter, so EncounteredLitter later adds no complaint
				// for it.
				litterEncountered.Add(litter.uid);
				if(o.model.RandomRange(0, 1.0f) < o.model.gameParameters.GetGuestLitterThoughtChance())
					AddThought(-1, SS.Get("cantFindBin"));
			}
			o.model.RemoveObject(placed);
		}
		// currentItem is cleared whether or not a hosted object was found.
		currentItem = null;
	}

	bool DoTheyDrop() {
		return o.model.RandomRange(0, 1.0f) < o.model.gameParameters.GetGuestDropLitterChance();
	}

	void UseItem() {
		if(currentItem == null || o.hosting.hostObject != null)
			return;

		var spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[currentItem];
		if(spec.item.boostMoodlet != Moodlet.None) {
			if(itemTimer == 0) {
				var moodlet = spec.item.boostMoodlet;
				// The boost is applied once, on the first tick after SetItem.
				moodlets[moodlet] = moodlets[moodlet] + spec.item.boostValue;
				if(moodlets[moodlet] >= 0) {
					if(currentMoodlet == moodlet)
						currentMoodlet = Moodlet.None;
				}
			}

			itemTimer = itemTimer + ModelThread.GetGameSpeed();

			// Example: consumptionTime 300 and dropTime 200. A non-droppable item is removed at
			// tick 300. A droppable one is removed at tick 500 or later, once the guest has no
			// path.
			if(itemTimer >= spec.item.consumptionTime) {
				if(moodDelay > 0) {
					// While the guest is viewing, this undoes the tick just added, so the timer
					// stays where it is until moodDelay ends.
					itemTimer -= ModelThread.GetGameSpeed();
					return;
				}

				if(!spec.item.droppedOnFloor) {
					RemoveHostedItem();
				} else if(itemTimer >= spec.item.dropTime + spec.item.consumptionTime && o.free.move.currentPathfind == null) {
					RemoveHostedItem();
				}
			}
		}
	}

	internal bool HasItemToBin() {
		if(currentItem == null) {
			return false;
		}
		var spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[currentItem];
		// A droppable item counts as rubbish to bin once consumption is done.
		return spec.item.droppedOnFloor && itemTimer >= spec.item.consumptionTime;
	}

	void RemovedFromGameWorld() {
		goingToExit = false;
	}

	void Remove() {
		o.model.playerData.prestigeList.RemoveThoughtsAssociatedWithGuest (o);
		// A guest being removed is also counted as a view by viewRateManager.
		o.model.playerData.viewRateManager.AddView(o);
	}

	internal string GetMoodletDebugString ()
	{
		var debugString = string.Empty;
		foreach(var kvp in moodlets.Keys) {
			debugString += kvp.ToString() + " = " + moodlets[kvp].ToString() + "\n";
		}
		debugString += "Current moodlet: {0}\n".Insert(currentMoodlet);
		debugString += "Going to exit: {0}".Insert(goingToExit);
		return debugString;
	}

	public void AddThought(int prestigeValue, string thought) {
		o.model.playerData.prestigeList.AddThought(new PrestigeData(prestigeValue, thought, null, o), true);
	}

	internal string GetRecentThoughts() {
		var ret = string.Empty;
		var list = new List<PrestigeData>(o.model.playerData.prestigeList.GetThoughtsAssociatedWithGuest (o));
		// Newest first (highest tickBucket), then at most MaxThoughts (5) lines.
		list = list.OrderBy(pd => -pd.tickBucket).ToList();
		int i = 0;
		foreach(var pd in list) {
			ret += pd.ToString() + "\n";
			i++;
			if(i == MaxThoughts)
				break;
		}
		return ret;
	}

	private static int MaxThoughts = 5;

	internal void EncounteredLitter(ObjectData rubbishObject) {
		// HashSet.Add returns false for litter already seen, so each piece can cause at most one
		// complaint.
		if(litterEncountered.Add(rubbishObject.uid) && o.model.RandomRange(0, 1.0f) < o.model.gameParameters.GetGuestLitterThoughtChance())
			AddThought(-1, SS.Get("messyAquarium"));
		// Seeing litter takes 4000 off the tidy counter, down to no less than 0, which delays the
		// next tidy thought.
		tidyCounter = Mathf.Max(0, tidyCounter - 4000);
	}

	internal void ExpensiveOrCheap(float margin, string item) {
		// Below 1.5, the chance of a cheap thought is (1.5 - margin) / 1.5; at margin 0.75 it is
		// about one half.
		if(margin < 1.5f) {
			if(o.model.RandomRange(0.0f, 1.5f) > margin)
				AddThought(1, SS.Get("cheapItem", item));
		} else {
			// From 1.5 up, the chance of an expensive thought rises with the margin; at 2.25 it is
			// about one half.
			if(o.model.RandomRange(1.5f, 3.0f) < margin)
				AddThought(-1, SS.Get("expensiveItem", item));
		}
	}

	internal void NotPayingThatMuchFor(string specId) {
		AddThought(-1, SS.Get("notPayingThatMuch", SS.Get(specId)));
		wontBuy.Add(specId);
	}

	internal void ViewedEquipment(ObjectData equipmentObject) {
		// Equipment is recorded with the visited attractions; the dislike roll is a percentage out
		// of 100.
		attractionsVisitedUID.Add(equipmentObject.uid);
		if(o.model.RandomRange(0, 100) < o.model.gameParameters.GetDontLikeSeeingEquipmentChance())
			AddThought(-1, SS.Get("dontLikeSeeingEquipment", equipmentObject.name));
	}
}
