using Newtonsoft.Json;

/// <summary>
/// Item settings read from data.
/// </summary>
public class ItemSpec : AbstractObjectSpec {
	/// <summary>
	/// The number of items per pack
	/// E.g. meat = 50, money = 1, ice cream = 100.
	/// </summary>
	public int howManyInPack = 50;

	/// <summary>
	/// The time the animal takes to consume the item.
	/// </summary>
	public int delay;

	/// <summary>
	/// The resource type for this item.
	/// </summary>
	public ResourceData.MoneyType resourceType = ResourceData.MoneyType.AnimalFood;

	/// <summary>
	/// If true, this item can be placed into an item box multiple times.
	/// </summary>
	public bool nonConsumable;

	/// <summary>
	/// The value if you were to sell this item.
	/// </summary>
	public float itemValue;

	/// <summary>
	/// The type of boost you get from this item.
	///
	/// Placeholder field that's unused at the moment
	/// </summary>
	public string color;

	/// <summary>
	/// The type of moodlet boost associated with this item.
	/// </summary>
	public GuestData.Moodlet boostMoodlet = GuestData.Moodlet.None;

	/// <summary>
	/// The amount of boost you get from this item.
	/// </summary>
	public int boostValue;

	/// <summary>
	/// The length (in minutes) that it takes for an animal to consume this item.
	/// One they consume it, they gain a boost of the boostType piece.
	/// </summary>
	public int consumptionTime;

	/// <summary>
	/// The time it takes for a chuck's to drop this item on the floor.
	/// </summary>
	public int dropTime;

	/// <summary>
	/// True iff this item drops onto the floor from chucks puking, assuming
	/// all other conditions are met.
	/// </summary>
	public bool droppedOnFloor;

	/// <summary>
	/// The spec of the object that is spawned by this item when it hits the floor.
	/// </summary>
	public string rubbishSpec;

	/// <summary>
	/// The minimum cost of this item when sold by gift shops.
	/// </summary>
	public int giftShopValue;

	/// <summary>
	/// If true, don't multiply this item's cost by anything when it is transacted or displayed.
	/// </summary>
	public bool dontScaleCost;

	/// <summary>
	/// How difficult it is to retrieve this item from an animal.
	/// </summary>
	public int animalDifficulty;

	public override void Load (ObjectSpec spec) {
	}
		
	public override void CreateData(ObjectData o) {
		if (o.item == null) {
			o.item = new ItemData();
		}
	}

	/// <summary>
	/// An item counts as a gift-shop item exactly when it gives no moodlet boost.
	/// </summary>
	internal bool IsGiftShopItem() {
		return this.boostMoodlet == GuestData.Moodlet.None;
	}
}
