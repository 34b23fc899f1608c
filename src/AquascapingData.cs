/*
 * Gives an aquascaping decoration animal-style stats, stickers and a prestige chance, both for
 * each placed object and at spec level. AquascapingSpec.Load fills one shared AnimalStats with a
 * level built from footprint size, unlock level and decoration bonus, and answers spec queries.
 * CreateData attaches an AquascapingData, which takes the same spec in RegisterCallbacks and
 * answers per-object queries using the placement read from o and its host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AquascapingData : ObjectDataChild
{   private AquascapingSpec spec;

    public AquascapingData()
    {   
    }
    public override void RegisterCallbacks()
    {   o.RegisterGet(this, Events.GetAnimalStats, GetAnimalStats);
        o.RegisterGet(this, Events.GetStickers, GetStickers);
        o.RegisterGet(this, Events.IsAllRequirementsMet, IsAllRequirementsMet);
        o.RegisterGet(this, Events.PrestigeEnjoyChance, PrestigeEnjoyChance);
        this.spec = o.GetSpec().aquascaping;
    }

    public List<StickerData> GetStickers()
    {   return spec.stats.GetStickers(o, o.GetSpec());
    }

    AnimalStats GetAnimalStats()
    {   return spec.stats;
    }

    internal bool IsAllRequirementsMet()
    {   return GetAnimalStats().IsAllRequirementsMet(o);
    }

    /// <summary>
    /// Rotates the spec's interaction offset by the object's angle, adds the object's position and
    /// subtracts the host's position, so the result is relative to the host; a host object must be
    /// present.
    /// </summary>
    internal Vector3 GetInteractionPosition()
    {   return ((Vector3)spec.interactionPosition).Rotate(o.Get<int>(Events.GetAngle)) + o.Get<Vector3>(Events.GetPosition) - o.hosting.hostObject.Get<Vector3>(Events.GetPosition);
    }

    internal int GetInteractionAngle()
    {   return o.Get<int>(Events.GetAngle) + spec.interactionAngle;
    }

    public int PrestigeEnjoyChance()
    {   AnimalStats stats = GetAnimalStats();
        // The count is the number of objects on the same host with the same modified id as this
        // one, itself included; with no host it is 1.
        return PrestigeCalculator.GetPrestigeChance(
            GetEquivalentSize(),
            o.hosting.hostObject == null ? 1 : o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count(child => child.GetModifiedId() == o.GetModifiedId()),
            false,
            0.5f);
    }

    internal int GetEquivalentSize()
    {   return spec.GetEquivalentSize();
    }
}

public class AquascapingSpec : AbstractObjectSpec
{      //store info in the spec

    public AnimalStats stats;
    public SerializableVector3 interactionPosition;
    public int interactionAngle;
    public int decorationBonus;
    private ObjectSpec spec;

    public AquascapingSpec()
    {
    }
    public override void Load(ObjectSpec spec)
    {
        this.spec = spec;
        spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
        spec.RegisterGet(this, EventsSpec.GetAnimalStats, GetAnimalStats);
        spec.RegisterGet(this, EventsSpec.GetAnimalStatsFullyGrown, GetAnimalStats);
        spec.RegisterGet(this, EventsSpec.PrestigeEnjoyChance, PrestigeEnjoyChance);
        // stats can be absent from the spec data; a default one is made so the Load call below has
        // something to fill.
        if (stats == null)
        {   stats = new AnimalStats();
        }
        // Stats level, e.g. size 9, availableLevel 2 and decorationBonus 1 give 9 + 2 + 3 = 14.
        stats.Load(spec, GetEquivalentSize() + spec.unlockable.availableLevel + decorationBonus * 3);
    }

    public override void UpdateSearchTags(ObjectSpec spec)
    {   GetAnimalStats().UpdateSearchTags(spec);
    }

    public override void CreateData(ObjectData o)
    {   if (o.aquascaping == null)
        {   o.aquascaping = new AquascapingData();
        }
    }

    List<StickerData> GetStickers(Model m)
    {   return stats.GetStickers(null, spec);
    }

    AnimalStats GetAnimalStats()
    {   return stats;
    }

    public int PrestigeEnjoyChance()
    {   AnimalStats stats = GetAnimalStats();
        return PrestigeCalculator.GetPrestigeChance(GetEquivalentSize(), 1, false, 0.5f);
    }

    public int GetEquivalentSize()
    {
        // Footprint cell count raised to 1.58 and rounded, plus 3 for deep-tank-only stats: 4
        // cells give 4^1.58 ≈ 8.94, so 9, or 12 when deepTankOnly is set. This reads spec, so Load
        // must have run first.
        return Mathf.RoundToInt(Mathf.Pow(spec.map.GetCoords(0, 'x').Count, 1.58f)) + (stats != null && stats.deepTankOnly != null ? 3 : 0);
    }
}
