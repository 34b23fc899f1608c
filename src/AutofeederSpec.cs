/*
 * Defines which items an autofeeder accepts and what data it needs. Load registers the sticker
 * query, CreateData adds autofeeder data only when none exists, and CanHaveItem filters items
 * through an exclude set and then an optional include-only set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AutofeederSpec : AbstractObjectSpec {
	public float capacityMultiplier;
	public HashSet<string> excludeItems;
	public HashSet<string> includeOnlyItems;

	public override void Load(ObjectSpec spec) {
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
	}

	public override void CreateData(ObjectData o) {
		if (o.autofeeder == null) {
			o.autofeeder = new AutofeederData();
		}
	}

	/// <summary>
	/// A null set is skipped. Exclusion is checked first, so an item listed in both sets is
	/// rejected.
	/// </summary>
	internal bool CanHaveItem(string item) {
		if (excludeItems != null && excludeItems.Contains(item)) {
			return false;
		}
		if (includeOnlyItems != null && !includeOnlyItems.Contains(item)) {
			return false;
		}
		return true;
	}

	private List<StickerData> GetStickers(Model m) {
		List<StickerData> stickers = new List<StickerData>();
		stickers.Add(new StickerData("no_skilled_fish", null, SS.Get("noSkilledFeedingSticker"), 20,
			false));
		// The supplement sticker is added only when the filters reject "supplement".
		if (!CanHaveItem("supplement")) {
			stickers.Add(new StickerData("no_supplement", null, SS.Get("noSupplementFeedingSticker"), 21,
				false));
		}
		return stickers;
	}
}
