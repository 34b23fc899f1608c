using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data-defined settings for item boxes.
/// </summary>
public class ItemBoxSpec : AbstractObjectSpec {
	/// <summary>
	/// The maximum amount of each item stored in this box.
	/// </summary>
	public int capacity = 1;
	
	/// <summary>
	/// List of items that can be gathered from this item box.
	/// </summary>
	public List<string> items;
	
	/// <summary>
	/// If true, this item box shows its item on top.
	/// </summary>
	public bool showItem;

	/// <summary>
	/// The item needed to refill this box by hand. If null, the box refills at the end of the day.
	/// </summary>
	public string refillItem;

	/// <summary>
	/// How difficult the manual refill task is.
	/// </summary>
	public int refillDifficulty = 20;

	/// <summary>
	/// If true, this item box can yield an unlimited amount of items.
	/// </summary>
	public bool unlimited;

	/// <summary>
	/// xyz, angle relative to host surface, and tilt, for each item positions.
	/// </summary>
	public float[][] itemPositions;
	
	public override void Load (ObjectSpec spec) {
		spec.RegisterGet<Model,List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
	}
		
	public override void CreateData(ObjectData o) {
		if (o.itemBox == null) {
			o.itemBox = new ItemBoxData();
		}
	}

	/// <summary>
	/// Adds the sell value of one unit of each listed item.
	/// </summary>
	internal float GetItemValue() {
		float sum = 0f;
		foreach (string item in items) {
			sum += Backbone.instance.store.allObjectSpecs[item].item.itemValue;
		}
		return sum;
	}

	public bool ContainsItem(string item) {
		return items.Contains(item);
	}

	private List<StickerData> GetStickers(Model m) {
		List<StickerData> text = new List<StickerData>();
		int order = 1;
		foreach (string item in items) {
			ObjectSpec itemSpec = Backbone.instance.store.allObjectSpecs[item];
			text.Add(GetSticker(itemSpec, order));
			order++;
		}
		return text;
	}

	/// <summary>
	/// Unlimited boxes show the cost of one unit. Manual-refill boxes name the refill item. Other
	/// boxes show the rounded cost of a full load.
	/// </summary>
	private StickerData GetSticker(ObjectSpec itemSpec, int order) {
		if (unlimited) {
			//If we're unlimited, we display -- => cost of one item.
			return new StickerData(capacity, SS.Get("itemBoxUnlimitedSticker", SS.Get(itemSpec.id), Utility.GetMoneyString(Mathf.RoundToInt(ModelThread.model.costData.GetFractionalCost(itemSpec)), 1f)), itemSpec.id, order);
		} else if (this.refillItem != null) {
			//If we're require a manual refill, it's x for 1 consumable
			return new StickerData(capacity, SS.Get("itemBoxManualRefillSticker", this.capacity, SS.Get(itemSpec.id), SS.Get(this.refillItem)), itemSpec.id, order);
		} else {
			//If we're not unlimited, we display x => cost for x.
			return new StickerData(capacity, SS.Get(itemSpec.item.nonConsumable ? "itemBoxNonConsumableSticker" : "itemBoxConsumableSticker", capacity, SS.Get(itemSpec.id), Utility.GetMoneyString(Mathf.RoundToInt(capacity * ModelThread.model.costData.GetFractionalCost(itemSpec)), 1f)), itemSpec.id, order);
		}
	}

	/// <summary>
	/// Returns true only when every item is non-consumable, which includes an empty items list.
	/// </summary>
	internal bool IsNonConsumable() {
		foreach (string item in items) {
			ObjectSpec spec = Backbone.instance.store.allObjectSpecs[item];
			if (!spec.item.nonConsumable) {
				return false;
			}
		}
		return true;
	}
}
