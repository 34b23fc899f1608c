/*
 * Holds the tuning values for one game: rank thresholds, the ranks at which moodlets appear,
 * unlock costs, entrance prices and rates, and balance numbers that depend on difficulty. Public
 * fields such as ranks, moodletAppearsAtRank, overrideUnlockCostByLevel and difficulty can be
 * filled before Init. Init fills any that are still null with defaults, looks up the preset named
 * by difficulty, and copies the matching entries of the static per-difficulty tables into instance
 * fields. The Get methods then serve these values, some scaled by the guest prestige multipliers,
 * so Init has to run before any getter or SetMoodletAppearsAtRank is used.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameParameters {
    /// <summary>
    /// When left null, Init uses a built-in cost table; when set, this same dictionary object
    /// becomes the lookup for GetUnlockCost.
    /// </summary>
    public Dictionary<int, int> overrideUnlockCostByLevel;
    public float chillingMultiplier = 1;
    public float heatingMultiplier = 1;
    public bool staffLevelUpIsOff = false;
    public bool limit1PerSpecies = false;
    /// <summary>
    /// Keyed by moodlet; Init mirrors it into internalAppearsAtRank, keyed by the moodlet's int
    /// value.
    /// </summary>
    public Dictionary<GuestData.Moodlet, int> moodletAppearsAtRank;
    public HashSet<string> disabledSkills;
    public bool levelUpPops;
    public HashSet<string> hiddenFromLevelUp;
    /// <summary>
    /// GetRank walks this list by position and compares against nextRankAt, so thresholds should
    /// rise from first to last.
    /// </summary>
    public List<Rank> ranks;
    public int maxRank;
    /// <summary>
    /// Preset id that Init looks up in SandBox.DifficultyById; an id that isn't there throws
    /// KeyNotFoundException.
    /// </summary>
    public string difficulty;
    Dictionary<int, int> internalAppearsAtRank;

    // balance parameters
    static Dictionary<int, float> GlobalDeathChance = new Dictionary<int, float> { { -1, 0.1f }, { 0, 0.3f}, {1, 0.5f}, { 2, 0.7f } };
    static Dictionary<int, float> DeathChanceHealthCutoff = new Dictionary<int, float> { { -1, 0.22f }, { 0, 0.33f}, {1, 0.41f}, {2, 0.41f } };
    /// <summary>
    /// These static tables are keyed by a preset setting from -1 to 2, and Init indexes them with
    /// animalFragility, breakdowns or guestDifficulty; a setting outside those four keys throws.
    /// </summary>
    static Dictionary<int, float> EatChance = new Dictionary<int, float> { { -1, 0.05f }, {0, 0.16f}, {1, 0.2f}, {2, 0.25f } };
    /// <summary>
    /// GetMaxBreakTicks multiplies maxBreakTicks by this factor, so at setting -1 the factor 2
    /// doubles the five-day span.
    /// </summary>
    static Dictionary<int, float> Breakdowns = new Dictionary<int, float> { { -1, 2f }, {0, 1f}, {1, 0.8f}, {2, 0.66f } }; // Higher for easier
    static Dictionary<int, float> MaxBreakModifier = new Dictionary<int, float> { { -1, -0.5f }, {0, -0.75f}, {1, -1f}, {2, -1f } };
    static Dictionary<int, int> TicksToFullBreak = new Dictionary<int, int> { { -1, 8000 }, { 0, 5760}, {1, 5760}, { 2, 4000 } }; // Higher for easier
    static Dictionary<int, int> TicksBeforeBreakAffects = new Dictionary<int, int> { { -1, 1200 }, { 0, 900}, {1, 600}, { 2, 600 } };
    int maxBreakTicks = DateAndTimeData.TicksInDay * 5;
    float brokenModifier = -0.5f;
    /// <summary>
    /// Default only; Init overwrites this and ticksBeforeBreakAffects from the breakdowns tables.
    /// </summary>
    int ticksToFullBreak = 5760;
    int ticksBeforeBreakAffects = 600;
    static Dictionary<int, float> GuestPosPrestigeMultiplier = new Dictionary<int, float> { { -1, 1.1f }, { 0, 1 }, { 1, 0.95f }, { 2, 0.95f } };
    /// <summary>
    /// At guestDifficulty 2 the factor 3 also triples GetGuestLitterThoughtChance, from 0.20 to
    /// 0.60.
    /// </summary>
    static Dictionary<int, float> GuestNegPrestigeMultiplier = new Dictionary<int, float> { { -1, 0.33f }, { 0, 1 }, { 1, 1.33f }, { 2, 3 } }; // Higher for harder
    float guestPosPrestigeMultiplier;
    float guestNegPrestigeMultiplier;
    float guestLitterThoughtChance = 0.20f;
    int guestTidyThoughtCount = 8000;
    float guestDropLitterChance = 0.33f;
    float tooDirtyMultiplier = 2f;
    float talkPower = 0.7f;
    float talkMultiplier = 0.08f;
    int guestsDislikeEquipmentRank = 4;
    static Dictionary<int, int> FunReset = new Dictionary<int, int> { { -1, 6000 }, { 0, 4500 }, { 1, 4500 }, { 2, 4000 } };
    int funReset;
    int guestBreakEquipmentChance = 20;
    int guestIgnoreEquipmentChance = 60;
    float merchantPremium = 1.5f;
    float basePrestigeLoss;
    float TurnSpeed = 30f;
    float staffSpeedMultiplier;
    float negPrestigeHealth = 0.8f;
    int negPrestigeHealthChance = 100;
    float deathChanceHealthCutoff = 0.41f;
    /// <summary>
    /// Starts at 1, but Init replaces it from GlobalDeathChance.
    /// </summary>
    float globalDeathChance = 1f;


    float eatChance;

    float maxBreakModifier = 1;

    public GameParameters() {

    }

    public void Init(Model m) {
        // Ranks supplied before Init are kept as given; only a null list gets the twelve defaults.
        if (ranks == null) {
            // then we are using default settings
            ranks = new List<Rank> { 
                new Rank{ rankNumber=1, nextRankAt = 10 },
                new Rank{ rankNumber=2, nextRankAt = 100 },
                new Rank{ rankNumber=3, nextRankAt = 220 },
                new Rank{ rankNumber=4, nextRankAt = 390 },
                new Rank{ rankNumber=5, nextRankAt = 630 },
                new Rank{ rankNumber=6, nextRankAt = 1000 },
                new Rank{ rankNumber=7, nextRankAt = 1500 },
                new Rank{ rankNumber=8, nextRankAt = 2200 },
                new Rank{ rankNumber=9, nextRankAt = 3200 },
                new Rank{ rankNumber=10,nextRankAt = 4400 },
                new Rank{ rankNumber=11,nextRankAt = 5800 },
                new Rank{ rankNumber=12,nextRankAt = 99999 }
            };
        }

        if (moodletAppearsAtRank == null) {
            moodletAppearsAtRank = new Dictionary<GuestData.Moodlet, int> {
                { GuestData.Moodlet.fun, 1 },
                { GuestData.Moodlet.energy, 2 },
                { GuestData.Moodlet.thirst, 3 },
                { GuestData.Moodlet.bladder, 4 },
                { GuestData.Moodlet.hunger, 5 }
            };
        }

        // Rebuilt on each Init from moodletAppearsAtRank, so an edit made only to this map is lost
        // when Init runs again; SetMoodletAppearsAtRank writes both maps to keep them equal.
        internalAppearsAtRank = new Dictionary<int, int>();
        foreach (var k in moodletAppearsAtRank) {
            internalAppearsAtRank[(int)k.Key] = k.Value;
        }

        if (overrideUnlockCostByLevel == null) {
            // 12 is max shown rating
            unlockCostByLevel = new Dictionary<int, int>() {
                { 1, 50}, { 2, 100 }, { 3, 300 }, { 4, 800 }, { 5, 1600 }, { 6, 3200 },
                { 7, 6400 }, { 8, 10000 }, { 9, 14000 }, { 10, 19000 }, { 11, 22000 }, {12, 25000 }
            };
        }
        else {
            unlockCostByLevel = overrideUnlockCostByLevel;
        }

        // Thirteen rates, one for each rank index from 0 to 12, which GetEntranceRate interpolates
        // between.
        entranceRates = new List<float> { 0.80f, 0.94f, 1.11f, 1.28f, 1.45f, 1.59f, 1.74f, 1.87f, 2.01f, 2.13f, 2.23f, 2.32f, 5.35f };

        entrancePrices = new List<int> { 35, 41, 49, 57, 68, 80, 95, 110, 130, 155, 183, 216, 255 };

        // Difficulty Level
        DifficultyPreset difficultySetting = SandBox.DifficultyById[difficulty];
        // Cost data receives the preset first; the lines below then pull the matching balance
        // values.
        m.costData.SetDifficulty(difficultySetting);
        globalDeathChance = GlobalDeathChance[difficultySetting.animalFragility];
        // Indexed by animalFragility like the other fragility values, so the health cutoff follows
        // the fragility preset.
        deathChanceHealthCutoff = DeathChanceHealthCutoff[difficultySetting.animalFragility];
        eatChance = EatChance[difficultySetting.animalFragility];
        timeUntilBreakdownMultiplier = Breakdowns[difficultySetting.breakdowns];
        maxBreakModifier = MaxBreakModifier[difficultySetting.breakdowns];
        ticksToFullBreak = TicksToFullBreak[difficultySetting.breakdowns];
        ticksBeforeBreakAffects = TicksBeforeBreakAffects[difficultySetting.breakdowns];
        guestPosPrestigeMultiplier = GuestPosPrestigeMultiplier[difficultySetting.guestDifficulty];
        guestNegPrestigeMultiplier = GuestNegPrestigeMultiplier[difficultySetting.guestDifficulty];
        funReset = FunReset[difficultySetting.guestDifficulty];
    }

    /// <summary>
    /// Returns the zero-based position of the first rank whose nextRankAt exceeds lastRating, not
    /// its rankNumber. With the default ranks, a rating of 150 fails 10 and 100, passes 220, and
    /// returns 2; a rating of 99999 or more matches none and returns the last index, 11.
    /// </summary>
    internal int GetRank(int lastRating) {
        for (int i = 0; i < ranks.Count; i++) {
            if (lastRating < ranks[i].nextRankAt) return i;
        }
        return ranks.Count - 1;
    }

    /// <summary>
    /// Throws KeyNotFoundException for a moodlet with no entry, and needs Init to have built the
    /// map.
    /// </summary>
    internal int GetAppearsAtRank(GuestData.Moodlet m) {
        return internalAppearsAtRank[(int)m];
    }

    internal void SetMoodletAppearsAtRank(GuestData.Moodlet moodlet, int rank) {
        internalAppearsAtRank[(int)moodlet] = rank;
        moodletAppearsAtRank[moodlet] = rank;
    }

    internal void SetDifficulty(DifficultyPreset difficultySetting) {
        difficulty = difficultySetting.id;
    }

    internal float GetGlobalDeathChance() { return globalDeathChance; }
    internal float GetDeathHealthCutoff() { return deathChanceHealthCutoff; }
    /// <summary>
    /// Scales a chance by the guest difficulty factor and rounds it; at guestDifficulty 2, a chance
    /// of 40 becomes 38.
    /// </summary>
    internal int GetPosPrestigeChance(int chance) {
        return Mathf.RoundToInt(guestPosPrestigeMultiplier * chance);
    }
    /// <summary>
    /// The result can exceed 100: at guestDifficulty 2, a chance of 40 becomes 120.
    /// </summary>
    internal int GetNegPrestigeChance(int chance) {
        return Mathf.RoundToInt(guestNegPrestigeMultiplier * chance);
    }
    internal float GetGuestLitterThoughtChance() {
        return guestLitterThoughtChance * guestNegPrestigeMultiplier;
    }
    internal float GetMerchantPremium() { return merchantPremium; }
    internal int GetGuestsDislikeEquipmentRank() {
        return guestsDislikeEquipmentRank;
    }
    /// <summary>
    /// Truncates rather than rounds: a multiplier of 0.33 gives 33, and 3 gives 300.
    /// </summary>
    internal int GetDontLikeSeeingEquipmentChance() {
        return (int)(guestNegPrestigeMultiplier * 100);
    }

    internal int GetGuestTidyThoughtCount() { return guestTidyThoughtCount; }
    internal float GetTicksToFullBreak() {
        return ticksToFullBreak;
    }
    internal int GetTicksBeforeBreakAffects() {
        return ticksBeforeBreakAffects;
    }
    /// <summary>
    /// Five days of ticks times the breakdown factor set by Init; before Init that factor is 0, so
    /// this returns 0.
    /// </summary>
    internal float GetMaxBreakTicks() {
        return maxBreakTicks * timeUntilBreakdownMultiplier;
    }
    internal float GetMaxBreakModifier() { return maxBreakModifier; }
    internal float GetEatChance() {
        return eatChance;
    }

    Dictionary<int, int> unlockCostByLevel;
    List<float> entranceRates;
    List<int> entrancePrices;
    float timeUntilBreakdownMultiplier;

    /// <summary>
    /// A level missing from the active table (1 to 12 in the default one) throws
    /// KeyNotFoundException.
    /// </summary>
    internal int GetUnlockCost(int availableLevel) {
        return unlockCostByLevel[availableLevel];
    }

    internal float GetBrokenModifier() {
        return brokenModifier;
    }

    internal int GetGuestBreakEquipmentChance() { return guestBreakEquipmentChance; }
    internal float GetTalkMultiplier() { return talkMultiplier; }
    internal float GetTalkPower() { return talkPower; }

    internal float GetNegPrestigeHealth() { return negPrestigeHealth; }
    internal float GetNegPrestigeHealthChance() { return negPrestigeHealthChance; }
    internal float GetTooDirtyMultiplier() { return tooDirtyMultiplier; }

    internal int GetGuestIgnoreEquipmentChance() {
        return guestIgnoreEquipmentChance;
    }

    internal float GetGuestDropLitterChance() {
        return guestDropLitterChance;
    }

    internal int GetFunReset() { return funReset; }

    internal int GetFirePeriod() {
        return 18000;
    }

    /// <summary>
    /// Clamps the rank into 0 to 12, so rank 20 pays the last price, 255, and a negative rank pays
    /// 35.
    /// </summary>
    public int GetEntrancePrice(int rankNumber) {
        rankNumber = Mathf.Clamp(rankNumber, 0, entrancePrices.Count - 1);
        return entrancePrices[rankNumber];
    }

    /// <summary>
    /// Blends the rate at the integer part with the rate at the next index, weighted by the
    /// fractional part. For 2.5 it goes halfway from 1.11 to 1.28, giving 1.195; from 12 upward
    /// both ends clamp to index 12, giving 5.35.
    /// </summary>
    public float GetEntranceRate(float fractionalRankNumber) {
        float start = entranceRates[Mathf.Clamp((int)fractionalRankNumber, 0, entranceRates.Count - 1)];
        float end = entranceRates[Mathf.Clamp((int)fractionalRankNumber + 1, 0, entranceRates.Count - 1)];
        return Mathf.Lerp(start, end, fractionalRankNumber % 1);
    }
}

/// <summary>
/// One rank threshold; GetRank uses the position in the list, not rankNumber.
/// </summary>
public class Rank {
    public int rankNumber;
    public int nextRankAt;
}
