/*
 * Holds the per-type numbers for chemistry equipment: output values, reliability and repair
 * difficulty. Load registers the spec-level sticker, connection and context getters, and tags the
 * spec with its repair skill level. ChemistryData reads these values and scales them by its broken
 * state. Difficulty maps to a skill tier through GetSkillNumberFromDifficulty, and that tier
 * drives the skill tag, the skill sticker and the fix task.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChemistrySpec : AbstractObjectSpec
{
	public int mechanical;

	public int skimming;

	public int nitrateReacting;

	public int uvSterilising;

	public int heating;

	public int chilling;

	public int light;

	public int reliability;

	public int difficulty;

	private ObjectSpec spec;

	public override void Load(ObjectSpec spec)
	{
		spec.RegisterGet(this, EventsSpec.GetStickers, GetStickers);
		spec.RegisterGet<ObjectData, bool>(this, EventsSpec.CanConnectTo, CanConnectTo);
		spec.RegisterGet(this, EventsSpec.GetContext, GetContext);
		int skillNumber = GetSkillNumber();
		if (skillNumber > 0)
		{
			spec.tags.Add("skill_" + skillNumber);
		}
		this.spec = spec;
	}

	public override void UpdateSearchTags(ObjectSpec spec)
	{
		FilterSearchTag(spec, "basicFiltering", mechanical);
		FilterSearchTag(spec, "skimming", skimming);
		FilterSearchTag(spec, "nitrateReacting", nitrateReacting);
		FilterSearchTag(spec, "uvSterilising", uvSterilising);
		FilterSearchTag(spec, "heating", heating);
		FilterSearchTag(spec, "chilling", chilling);
		FilterSearchTag(spec, "light", light);
		// Difficulty - 30 is positive only above 30, the same point at which the skill number
		// becomes at least 1.
		FilterSearchTag(spec, "skillRequired", difficulty - 30);
		if (reliability.IsBetween(0, 100))
		{
			spec.AddSearchTag(SS.Get("equipment").ToLowerInvariant());
		}
	}

	public override void CreateData(ObjectData o)
	{
		if (o.chemistry == null)
		{
			o.chemistry = new ChemistryData();
		}
	}

	private List<StickerData> GetStickers(Model m)
	{
		List<StickerData> list = new List<StickerData>();
		FilterSticker(list, "mechanical", mechanical, 7);
		FilterSticker(list, "skimming", skimming, 8);
		FilterSticker(list, "nitrateReacting", nitrateReacting, 9);
		FilterSticker(list, "uvSterilising", uvSterilising, 10);
		// With no model, the raw heating and chilling values are shown; otherwise they are scaled
		// by the game's multipliers and rounded.
		FilterSticker(list, "heating", (m == null) ? heating : Mathf.RoundToInt((float)heating * m.gameParameters.heatingMultiplier), 11);
		FilterSticker(list, "chilling", (m == null) ? chilling : Mathf.RoundToInt((float)chilling * m.gameParameters.chillingMultiplier), 12);
		if (light != 0)
		{
			list.Add(new StickerData("light", light, SS.Get("provideLightSticker"), 13));
		}
		FilterSticker(list, "reliability", reliability, 14);
		StickerData skillSticker = GetSkillSticker();
		if (skillSticker != null)
		{
			list.Add(skillSticker);
		}
		return list;
	}

	public StickerData GetSkillSticker()
	{
		int skillNumber = GetSkillNumber();
		if (skillNumber > 0)
		{
			string text = "skill_" + skillNumber;
			// Order 15 places the skill sticker after all the value stickers.
			return new StickerData(text, null, SS.Get(text + "Sticker", SS.Get("fixingSkill")), 15);
		}
		return null;
	}

	public static int GetSkillNumberFromDifficulty(int difficulty)
	{
		// Tiers: 30 or below gives 0, 31–60 gives 1, 61–90 gives 2 and above 90 gives 3; e.g.
		// difficulty 75 maps to 2.
		if (difficulty > 90)
		{
			return 3;
		}
		if (difficulty > 60)
		{
			return 2;
		}
		if (difficulty > 30)
		{
			return 1;
		}
		return 0;
	}

	public static void FilterSticker(List<StickerData> list, string type, int value, int order)
	{
		if (value != 0)
		{
			list.Add(new StickerData(type, value, SS.Get(type + "Sticker"), order));
		}
	}

	public static void FilterSearchTag(ObjectSpec spec, string type, int value)
	{
		// Only positive values add a tag, so zero and negative values are both skipped, unlike
		// FilterSticker, which also lists negative values.
		if (value > 0)
		{
			spec.AddSearchTag(SS.Get(type));
		}
	}

	public bool CanConnectTo(ObjectData o)
	{
		if (o.tank == null)
		{
			// Tanks are always accepted; any other object connects only if it has a pump.
			return o.pump != null;
		}
		return true;
	}

	private string GetContext()
	{
		string text = string.Empty;
		text += ContextIcon("mechanical", mechanical);
		text += ContextIcon("biological", nitrateReacting);
		text += ContextIcon("heating", heating);
		text += ContextIcon("chilling", chilling);
		return text + ContextIcon("light", light);
	}

	public static string ContextIcon(string type, int value)
	{
		if (value != 0)
		{
			// E.g. ("heating", 5) yields "  - <sprite name="heating"> 5", a rich-text sprite tag
			// followed by the value.
			return "  - <sprite name=\"" + type + "\"> " + value;
		}
		return string.Empty;
	}

	internal int GetSkillNumber()
	{
		return GetSkillNumberFromDifficulty(difficulty);
	}
}
