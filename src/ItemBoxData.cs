/*
 * Tracks the per-item stock of an item box and moves it between collectors, refills and the items
 * shown on top. Stock starts at capacity for every listed item on creation, or on a load that has
 * no saved contents. Collecting lowers stock, or charges money per item when the box is unlimited.
 * Restocking happens either at home time, with a money charge, or through a registered refill task
 * when a refill item is set. After stock changes, TryShowTool matches the hosted display objects
 * to the first item's count, and UpdateTask re-registers the refill task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemBoxData : ObjectDataChild {

	/// <summary>
	/// The number of a particular item available in this item box.
	/// </summary>
	public Dictionary<string, int> contents;
	
	private ItemBoxSpec spec;
	
	public override void RegisterCallbacks () {
		this.o.RegisterDo(this, Events.Create, this.Create);
		this.o.RegisterDo(this, Events.Load, this.Load);
		this.o.RegisterDo(this, Events.AddedToGameWorld, this.AddedToGameWorld);
		this.o.RegisterDo(this, Events.PostLoad, this.PostLoad);
		this.o.RegisterDo<ObjectData>(this, Events.CollectItem, this.CollectItem);
		this.o.RegisterDo(this, Events.PostHomeTime, this.PostHomeTime);
		this.o.RegisterDo(this, Events.PostAssignToGameScene, this.PostAssignToGameScene);
		this.o.RegisterGet(this, Events.GetStickers, this.GetStickers);
		this.o.RegisterDo(this, Events.RemovedFromGameWorld, this.RemovedFromGameWorld);
		this.o.RegisterDo<ObjectData>(this, Events.RefillShelf, this.RefillShelf);
		this.o.RegisterDo<string, ObjectData> (this, Events.TaskFinished, this.TaskFinished);
		this.o.RegisterGet (this, Events.GetSellFactor, GetSellFactor);
		this.spec = this.o.GetSpec().itemBox;
	}

	/// <summary>
	/// The amount of this item that we have available.
	/// </summary>
	/// <returns>The contents.</returns>
	/// <param name="item">Item.</param>
	private int GetContents(string item) {
		int quantity;
		if (contents.TryGetValue(item, out quantity)) {
			return quantity;
		} else {
			return 0;
		}
	}

	/// <summary>
	/// Sets the quantity of a given item.
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="value">Value.</param>
	private void SetContents(string item, int value) {
		this.contents[item] = value;
	}

	/// <summary>
	/// Add some quantity of a given item.
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="value">Value.</param>
	private void AddContents(string item, int value) {
		// The item must already be a key: the += indexer reads before writing and throws on a
		// missing key.
		this.contents[item] += value;
	}

	/// <summary>
	/// Clones the contents of this item box.
	/// </summary>
	/// <returns>The contents.</returns>
	internal Dictionary<string, int> CloneContents() {
		return this.contents.CloneDictionary();
	}

	private void Create() {
		contents = new Dictionary<string, int> ();
		foreach (string item in spec.items) {
			SetContents(item, spec.capacity);
		}
	}

	private void Load() {
		// Contents saved with the object are kept; the box is filled to capacity only when none
		// exist.
		if (this.contents == null) {
			contents = new Dictionary<string, int> ();
			foreach (string item in spec.items) {
				SetContents(item, spec.capacity);
			}
		}
	}

	private void PostAssignToGameScene() {
		TryShowTool ();
	}

	private void AddedToGameWorld() {
		UpdateTask();
	}
	
	private void PostLoad() {
		UpdateTask();
	}

	private void PostHomeTime() {
		if (!this.o.inGameWorld) {
			return;
		}
		//If we have a refill person assigned, don't refill at the end of the day.
		//Instead, the refill task refills us.
		if (spec.refillItem == null) {
			foreach (string item in spec.items) {
				int quantityToRefill = spec.capacity - GetContents(item);
				ObjectSpec specOfItem = Backbone.instance.store.allObjectSpecs[item];
				o.model.playerData.resources.ChangeMoneyAt(Mathf.RoundToInt(-o.model.costData.GetFractionalCost(specOfItem) * quantityToRefill), o.Get<Vector3>(Events.GetPosition), specOfItem.item.resourceType);
				AddContents(item, quantityToRefill);
			}
			TryShowTool ();
		}
	}
	
	private void CollectItem(ObjectData collectingObject) {
		String item;
		
		//Figure out what item we're trying to collect.
		//Note: this probably should never happen, but we still allow the no-arg version to
		//handle refills.
		if (collectingObject.taskfinder != null) {
			if (collectingObject.taskfinder.currentTask == null) {
				Debug.LogException(new Exception("Error: taskfinder arrived at item box after pathfind, but they have no task. Cancelling pick up."));
				return;
			}
			item = collectingObject.taskfinder.currentTask.task.item;
		} else {
			item = spec.items[0];
		}

		if (!this.contents.ContainsKey(item)) {
			Debug.LogException(new Exception("Error: someone is trying to get {0} from a {1}.".Insert(item, o.name)));
			return;
		}

		collectingObject.Do(Events.SetAnimation, AnimationData.Create("collectItem"));
		collectingObject.free.move.SetPause(30);
		ObjectSpec itemSpec = Backbone.instance.store.allObjectSpecs[item];
		int pickedUp;
		// A limited box hands out at most one pack and no more than it holds: with 30 left and 50
		// per pack, 30 are given and stock drops to 0. An unlimited box always hands out a full
		// pack, leaves stock untouched and charges money for it.
		if (!spec.unlimited) {
			pickedUp = Mathf.Min(GetContents(item), itemSpec.item.howManyInPack);
			AddContents(item, -pickedUp);
		} else {
			pickedUp = itemSpec.item.howManyInPack;
			o.model.playerData.resources.ChangeMoneyAt(Mathf.RoundToInt(-o.model.costData.GetFractionalCost(itemSpec)*pickedUp), o.Get<Vector3>(Events.GetPosition), itemSpec.item.resourceType);
		}
		// An empty box tells the collector the item is unavailable and returns before any display
		// or task updates.
		if (pickedUp == 0) {
			collectingObject.Do(Events.ItemNotAvailable);
			return;
		} else {
			collectingObject.Do(Events.SetItem, item, pickedUp, this.o.uid);
			// The floating number is created on the render thread. The lambda captures pickedUp
			// and item for that later call.
			RenderThread.Do (() => {
				SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.FloatModel(pickedUp.ToString(), SingletonPrefab<Backbone>.instance.store.allObjectSpecs[item], o.Get<Vector3>(Events.GetPosition), 0f, 0.5f);
			});
		}
		TryShowTool ();
		UpdateTask();
		// Task accessibility is recomputed only when this collection emptied the item.
		if (contents[item] == 0) {
			o.model.tasking.UpdateTaskAccessibility();
		}
		
	}

	public bool ContainsItem(string item) {
		return GetContents(item) > 0;
	}

	internal void ReturnItem(string item, int numberToReturn) {
		// Returned items are capped at capacity; with capacity 10, 8 held and 5 returned, stock
		// becomes 10.
		SetContents(item, Mathf.Min(spec.capacity, GetContents(item) + numberToReturn));
		TryShowTool ();
	}
	
	/// <summary>
	/// Shows one hosted display object per unit of the first item, up to the number of item
	/// positions, or up to 1 when there are none. For example, with 3 positions, 1 in stock and 3
	/// hosted, children[1] and children[2] are removed; with 5 in stock and 1 hosted, 2 are
	/// created.
	/// </summary>
	private void TryShowTool() {
		if (spec.showItem) {
			List<ObjectData> children = o.hosting.GetObjectsHostedOnMe().ToList();
			int objectsHosted = children.Count;
			int specLength = spec.itemPositions == null ? 1 : spec.itemPositions.Length;
			int numberToHost = Mathf.Min(GetContents(spec.items[0]), specLength);

			ObjectSpec itemSpec = Backbone.instance.store.allObjectSpecs[spec.items[0]];
			for (int i = 0; i < specLength; i++) {			
				if (i < numberToHost) {
					if (i >= objectsHosted) {
						o.model.CreatePlaceableOnHost(o, itemSpec);
					}
				} else {
					if (i < objectsHosted) {
						o.model.RemoveObject(children[i]);
					}
				}
			}
			if (spec.itemPositions != null) {
				int numberAssignedPositions = 0;
				// Positions are handed out 0, 1, 2 in hosting order; ItemData stores each as p + 1
				// and repositions the object immediately.
				foreach (ObjectData hostedObject in o.hosting.GetObjectsHostedOnMe()) {
					hostedObject.item.SetPosition(numberAssignedPositions);
					numberAssignedPositions++;
				}
			}
		}
	}
	
	private List<StickerData> GetStickers() {
		List<StickerData> text = new List<StickerData>();
		int order = 1;
		foreach (string item in spec.items) {
			ObjectSpec itemSpec = Backbone.instance.store.allObjectSpecs[item];
			text.Add(GetSticker(itemSpec, order));
			order++;
		}
		return text;
	}

	private StickerData GetSticker(ObjectSpec itemSpec, int order) {

		//dummy unlimited item boxes
		if (spec.unlimited) {
			return StickerData.Model(null,
				SS.Get("itemBoxUnlimitedSticker", SS.Get(itemSpec.id),
					Utility.GetMoneyString(ModelThread.model.costData.GetCost(itemSpec, null), 1f)),
				itemSpec.id, order, false);
		}

		return StickerData.Model(
			"{0}/{1}".Insert(GetContents(itemSpec.id), spec.capacity),
			SS.Get(itemSpec.item.nonConsumable ? "itemBoxNonConsumableSticker" : "itemBoxConsumableSticker",
				spec.capacity, SS.Get(itemSpec.id),
				Utility.GetMoneyString(
					Mathf.RoundToInt(spec.capacity * ModelThread.model.costData.GetFractionalCost(itemSpec)), 1f)),
			itemSpec.id, order, false);
	}

	private void UpdateTask() {
		// Only boxes with a refill item use tasks. A refill task is registered when the first item
		// is out of stock, and at most one is registered per call.
		if (spec.refillItem != null) {
			foreach (string item in spec.items) {
				if (!ContainsItem(spec.items[0])) {
					this.o.model.tasking.RegisterTask(new Tasking.Task(o, Events.RefillShelf, "giftShop", Events.RefillShelf, spec.refillItem, 0, 1f));
					return;
				}
			}
		}
	}

	private void RefillShelf(ObjectData taskfinder) {
		taskfinder.Do (Events.StartTask, Events.RefillShelf, 180, spec.refillDifficulty, "giftShop");
	}

	/// <summary>
	/// Completing the refill task fills every item to capacity, sets the worker's item count to 0,
	/// marks the task complete and refreshes the display.
	/// </summary>
	private void TaskFinished(string taskId, ObjectData taskfinder) {
		foreach (string item in spec.items) {
			SetContents(item, spec.capacity);
		}
		taskfinder.Do (Events.SetItemCount, 0);
		this.o.model.tasking.MarkTaskComplete(this.o, taskId);
		this.TryShowTool ();
	}

	private float GetSellFactor() {
		try {
			// Scales from 0.67 when the first item is empty to 1.0 when it is full; for example, 5
			// of 10 gives 0.835. If reading the first item throws, such as with an empty item
			// list, 0.66 is returned.
			return 0.67f + 0.33f * this.GetContents(this.spec.items[0]) / this.spec.capacity;
		} catch (Exception) {
			return 0.66f;
		}
	}
	
	/// <summary>
	/// Tasks tied to this box are dropped so that workers are not sent to a box that is no longer
	/// in the world.
	/// </summary>
	private void RemovedFromGameWorld() {
		this.o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
	}
}
