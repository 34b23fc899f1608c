/*
 * Vending machine spec. At load it resolves the single item in the object's item box to its spec
 * and records the moodlet that item boosts. Both values are excluded from JSON. It also creates
 * VendingMachineData when the object has none.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class VendingMachineSpec : AbstractObjectSpec {
	public int buyTime;
	public int foodValue;	
	public int capacity;
	public ResourceData.MoneyType moneyType = ResourceData.MoneyType.FoodAndDrinkSales;

	[JsonIgnore] public ObjectSpec itemSpec;
	[JsonIgnore] public GuestData.Moodlet fixesMoodlet = GuestData.Moodlet.None;

	public VendingMachineSpec () {}

	public override void Load (ObjectSpec spec) {
		if (!spec.HasSpec("itemBox")) {
			Debug.LogWarning("Warning: Vending machine has no itemBox spec");
		}		
		if (spec.itemBox.items.Count > 1) { 
			Debug.LogWarning("Warning: Vending machine should not have more than 1 item in. Ignoring all but first.");
		}
		// Only the first item id is used; extra entries produce a warning and are ignored.
		itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[spec.itemBox.items[0]]; 
		fixesMoodlet = itemSpec.item.boostMoodlet;
	}

	public override void CreateData (ObjectData o) {
		if (o.vendingMachine == null) {
			o.vendingMachine = new VendingMachineData();
		}
	}
}
