/*
 * Holds the reliability and fixing difficulty shared by objects of one spec, and supplies
 * spec-level stickers, the equipment search tag and the fixing skill level derived from
 * difficulty.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreakdownSpec : AbstractObjectSpec    //specs for breakdown
{   public int reliability = 0;    //percentage chance of being in a working condition after each day
    public int difficulty = 0;

    public BreakdownSpec()
    {
    }
    public override void Load(ObjectSpec spec)
    {   spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
    }
    public override void CreateData(ObjectData o)
    {   if (o.breakdown == null)
        {   o.breakdown = new BreakdownData();
        }
    }
    public override void UpdateSearchTags(ObjectSpec spec)
    {   spec.AddSearchTag(SS.Get("equipment").ToLowerInvariant());
    }

    List<StickerData> GetStickers(Model m)
    {   List<StickerData> stickers = new List<StickerData>();
        StickerData skillSticker = GetSkillSticker();
        if (skillSticker != null)
        {   stickers.Add(skillSticker);
        }
        if (reliability != 0)
        {   stickers.Add(new StickerData("reliability", reliability, SS.Get("reliabilitySticker"), 13));
        }
        return stickers;
    }

    public StickerData GetSkillSticker()
    {   int skill = GetSkillNumber();
        if (skill > 0)
        {   string optionId = "skill_" + skill;
            return new StickerData(optionId, null, SS.Get(optionId + "Sticker", new object[] { SS.Get("fixingSkill") }), 15);
        }
        return null;
    }

    internal int GetSkillNumber()
    {   return ChemistrySpec.GetSkillNumberFromDifficulty(difficulty);
    }
}
