/*
 * Sells the one item in the object's item box to one guest at a time. A guest is attracted only
 * while the machine is idle and stocked and the guest wants the item. On viewing, the price stored
 * in playerData.values under the spec id is compared with the item's cost, and the sale is either
 * refused or started. A started sale ends after buyTime with the item handed over and the price
 * credited. Daily sales roll over on NewDay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Newtonsoft.Json;

public class VendingMachineData : ObjectDataChild {
	
	public int buyerUID;
	/// <summary>
	/// -1 means idle; otherwise it counts ticks elapsed in the current sale.
	/// </summary>
	public int timer = -1;
	public int todaySales;
	public int yesterdaySales;
	
	private VendingMachineSpec spec;
	private int costOfItem;
	
	public VendingMachineData () {}
	
	public override void RegisterCallbacks () {
		o.RegisterDo(this, Events.Init, Init); 
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
		
		o.RegisterDo(this, Events.NewDay, NewDay);

		o.OnUpdate += Update;		
		// Registering adds the object to the model's update list so Update runs each tick.
		o.model.AddUpdateObject(o);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		
		spec = o.GetSpec().vendingMachine; 
	}

	private void Init () {
		costOfItem = o.model.costData.GetCost(spec.itemSpec);
	}

	private void Create () {
		if (!o.model.playerData.values.ContainsKey(o.specId)) {
			// A default price is set only if none is stored yet for this spec id, and it is shared
			// by every machine of that spec; cost 4 gives floor(10.0) = 10.
			o.model.playerData.values[o.specId] = Mathf.FloorToInt(2.5f * o.model.costData.GetCost(spec.itemSpec));
		}
	}

	private void Update () {
		if (timer != -1) {
			// The timer grows by game speed and can overshoot buyTime; the sale completes on the
			// first tick at or past it.
			timer += ModelThread.GetGameSpeed();
			if (timer >= spec.buyTime) {
				BuyItem();
			}
		}
	}

	private bool IsAttractedByMe (ObjectData viewingObject) {
		return (timer == -1 && o.itemBox.ContainsItem(spec.itemSpec.id) && viewingObject.HasSpec("guest") && GuestWantsItem(viewingObject));
    }	

	private bool GuestWantsItem (ObjectData viewingObject) {
		// When the item fixes no moodlet, the guest buys on a random roll under giftShopValue
		// percent; otherwise only guests with that moodlet issue buy.
		if (spec.fixesMoodlet == GuestData.Moodlet.None) {
			return (!viewingObject.guest.IsHasItemAlready()) && (!viewingObject.guest.wontBuy.Contains(spec.itemSpec.id)) && (o.model.RandomRange(0, 100) < spec.itemSpec.item.giftShopValue);
		} else {
			return (spec.fixesMoodlet != GuestData.Moodlet.None && viewingObject.guest.IsMoodletIssue(spec.fixesMoodlet) && !viewingObject.guest.IsHasItemAlready() && !viewingObject.guest.wontBuy.Contains(spec.itemSpec.id));
		}
    }

	private void AttractionViewedBy (ObjectData viewingObject) {
		// A guest who arrives while another is buying is not served.
		if (timer != -1) {
			return;
		}
		// Margin is price over cost minus 1: price 10 at cost 4 gives 1.5 and the sale proceeds,
		// while price 16 gives 3 and the guest refuses.
		float margin = CalculateMargin();
		if (margin >= 3) {
			viewingObject.guest.NotPayingThatMuchFor(spec.itemSpec.id);
			return;
		}
		viewingObject.guest.ExpensiveOrCheap(margin, SS.Get(spec.itemSpec.id));		
		timer = 0;
		buyerUID = viewingObject.uid;
		// Holding the guest for buyTime matches the sale timer.
		viewingObject.guest.SetViewing(spec.buyTime); 
    }	

	private float CalculateMargin () {
		return (float)o.model.playerData.values[o.specId] / (float)o.model.costData.GetCost(spec.itemSpec) - 1;	
	}	

	private void BuyItem () {
		o.Do(Events.CollectItem, o.model.GetObjectByUID(buyerUID));		
		// The price credited is the one stored when the sale completes, not when it started.
		o.model.playerData.resources.ChangeMoneyAt(o.model.playerData.values[o.specId], o.Get<Vector3>(Events.GetPosition), spec.moneyType);
		o.Do(Events.PlaySound, "create");
		timer = -1;
		buyerUID = 0;
		
		todaySales++;
		o.model.playerData.values["sold_" + spec.itemSpec.id]++;
		o.model.playerData.values["sold_daily_" + spec.itemSpec.id]++;		
	}

	private void NewDay () {
		yesterdaySales = todaySales;
		todaySales = 0;
		// The daily counter in playerData is keyed by item, so it is reset here per item rather
		// than per machine.
		o.model.playerData.values["sold_daily_" + spec.itemSpec.id] = 0; 
	}

	internal string GetCostString() {
		return SS.Get("costOfItem", costOfItem);
	}

	internal string GetProfitString() {
		return SS.Get("profitPerItem", o.model.playerData.values[o.specId] - costOfItem);
	}

	internal string GetProfitPerDayString() {
		// Uses the larger of yesterday's and today's sales: profit 3 with 5 and 8 sales gives 24.
		return SS.Get("profitPerDay", (o.model.playerData.values[o.specId] - costOfItem) * Mathf.Max(yesterdaySales, todaySales));
	}

	void RemovedFromGameWorld () {
		if (buyerUID != 0 && timer != -1) {
			// Removing the machine mid-sale cancels the sale and releases the buyer from viewing.
			timer = -1;
			o.model.GetObjectByUID(buyerUID).guest.SetViewing(0);
		}
	} 

	private class LowerFirstSorter : IComparer<int> {
		public int Compare (int a, int b) {
			return a.CompareTo(b);
		}		
	}
}
