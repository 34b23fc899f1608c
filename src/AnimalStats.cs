/*
 * Holds one animal's care requirements and point values, which are read from data into public
 * fields, and turns them into points, health, stickers, search tags and daily effects. Load must
 * run before the other instance methods. It collects every non-null CareRequirement field, adds up
 * their difficulties from a base of 2, sets each non-prestige AnimalPoint from that total and the
 * size, adds a default prestige if none was given, and caches the basic point set. Each
 * requirement reports a bonus that is 0 when satisfied and below 0 when not; that bonus drives
 * health, the worst-modifier cause of death and the stickers. Static helpers find the other
 * objects in the same host and build sticker text through SS.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A null field means the animal lacks that trait. AddBaseStats and Load find traits by reflection
/// over the public fields, so a new trait class takes part once it has a public field here.
/// </summary>
public class AnimalStats {

    // CareRequirement may be inherited multiple times.
    // AnimalPoint only one.
    private List<CareRequirement> requirements = null;
    /// <summary>
    /// Filled by Load with the point fields in reflection order, plus the default prestige when
    /// none was set. UpdateSearchTags, GetStickers and UpdateBasicPoints read it, so they need Load
    /// to have run first.
    /// </summary>
    private List<AnimalPoint> points = null;
    /// <summary>
    /// Unscaled sum of every point's basic value, rebuilt by UpdateBasicPoints. It stays null until
    /// Load or UpdateBasicPoints has run.
    /// </summary>
    private PointValueSet basicPoints;

    /// <summary>
    /// Shared by the sticker helpers and requirement classes for met or positive text; negColor is
    /// the unmet or negative counterpart.
    /// </summary>
    [JsonIgnore] public static UnityEngine.Color posColor = Utility.ColorFromHex(0x8FD67CFF);
    [JsonIgnore] public static UnityEngine.Color negColor = Utility.ColorFromHex(0xD3644EFF);

    /// <summary>
    /// Keys 0 to 3 only; GetColorBySkillNumber supplies a grey fallback for any other key.
    /// </summary>
    [JsonIgnore] public static Dictionary<int, UnityEngine.Color> colorBySkillNumber = new Dictionary<int, UnityEngine.Color>() {
        {0, Utility.ColorFromHex(0xFFFFFFFF)},  // white
        {1, Utility.ColorFromHex(0xD8FF00FF)},
        {2, Utility.ColorFromHex(0xFFB400FF)},
        {3, Utility.ColorFromHex(0xFF4200FF)}
    };

    /// <summary>
    /// The point fields. Load overwrites ecology and science from difficulty and size; prestige
    /// keeps a value set in data and is created with a default when absent.
    /// </summary>
    public EcologyValue ecology;
    public ScienceValue science;
    public PrestigeValue prestige;

    /// <summary>
    /// Trait fields. Load adds each one that deserialised to a non-null instance to requirements,
    /// in the order reflection returns them.
    /// </summary>
    public Eats eats;
    public Scavenger scavenger;
    public WaterQuality waterQuality;
    public LikesPlants likesPlants;
    public IsPlant isPlant;
    public Shoaler shoaler;
    public LikesCave likesCave;
    public IsCave isCave;
    public IsCrustacean isCrustacean;
    public IsFish isFish;
    public DislikesLights dislikesLights;
    public DislikesConspecifics dislikesConspecifics;
    public Greedy greedy;
    public Wimp wimp;
    public Bully bully;
    public DislikesCongeners dislikesCongeners;
    public IsStonyCoral isStonyCoral;
    public IsSoftCoral isSoftCoral;
    public ActiveSwimmer activeSwimmer;
    public IsTropical isTropical;
    public IsColdwater isColdwater;
    public DislikesFoodCompetitors dislikesFoodCompetitors;
    public HandleWithCare handleWithCare;
    public LikesRocks likesRocks;
    public IsRock isRock;
    public Communal communal;
    public Light light;
    public Explorer explorer;
    public DeepTankOnly deepTankOnly;
    public Armored armored;
    public IsGorgonian isGorgonian;
    public DiseaseResistant diseaseResistant;
    public DifficultToFeed difficultToFeed;
    public ReqSupplement reqSupplement;
    public NeedsKreisel needsKreisel;
    public CongenersOnly congenersOnly;
    public NeedsRounded needsRounded;
    public BottomFed bottomFed;
    public SusceptibleToDisease susceptibleToDisease;
    public StickFed stickFed;
    public ExtraCold extraCold;
    public ExudesPoison exudesPoison;
    public Delicate delicate;
    public OpenSpace openSpace;
    public NeedsFeedingSkill needsFeedingSkill;
    public IncreaseCoralGrowth increaseCoralGrowth;
    public LikesFishWhoEat likesFishWhoEat;
    public HatesSharingWith hatesSharingWith;
    public NeedsToShareWith needsToShareWith;
    public Escapologist escapologist;
    public NeedsMotorisedFeeder needsMotorisedFeeder;
    public IsAnemone isAnemone;
    /// <summary>
    /// Container for the eater-type requirements, which live as fields on Eater rather than on
    /// AnimalStats.
    /// </summary>
    public Eater eater;
    public IsClam isClam;
    public IsStarfish isStarfish;
    public PrestigeTalk prestigeTalk;

    /// <summary>
    /// Leaves requirements and points null; Load creates them.
    /// </summary>
    public AnimalStats() {
    }

    /// <summary>
    /// Copies traits from a base animal. Null fields on the base leave this object untouched, and a
    /// non-null one overwrites what this object had. Requirement objects are assigned by reference,
    /// so both stats objects then share the same instances. Points get new instances instead.
    /// </summary>
    internal void AddBaseStats(AnimalStats baseStats) {
        // GetFields() with no flags also returns the public static colour fields. Their values
        // fail both casts below and are skipped.
        foreach (var field in baseStats.GetType().GetFields()) {
            var c = field.GetValue(baseStats) as CareRequirement;
            if (c != null) {
                field.SetValue(this, c);
            }
            var a = field.GetValue(baseStats) as AnimalPoint;
            if (a != null) {
                // create a new, clean instance of the AnimalPoint; a prestige value given in data
                // keeps its number
                var fresh = (AnimalPoint)Activator.CreateInstance(a.GetType());
                // A new instance's value is 0. Non-prestige points are recomputed in Load, so only
                // prestige needs its number carried over.
                if (a.GetPointType() == PointType.Prestige) fresh.value = a.value;
                field.SetValue(this, fresh);
            }
        }
    }

    /// <summary>
    /// Builds the working lists and point values from the trait fields. Example with size 4:
    /// strongDifficulty is floor(5/5) = 1. WaterQuality with value 70 adds (70-50)/5 = 4 and a
    /// Shoaler adds the default 1, so difficulty = 2+4+1 = 7. Ecology becomes round(7*4/2 + 0.01) =
    /// 14, and a missing prestige defaults to floor((7+1)/2) = 4.
    /// </summary>
    public void Load(ObjectSpec spec, int size) {

        // Lists are replaced on each call, so calling Load again rebuilds them rather than
        // appending duplicates.
        requirements = new List<CareRequirement>();
        points = new List<AnimalPoint>();

        // Base difficulty before any requirement adds or subtracts; Armored and Eats can
        // contribute negative amounts.
        var difficulty = 2;
        // Float division then floor: size 3 gives 0, size 4 gives 1, size 9 gives 2. Only the
        // default prestige uses it.
        var strongDifficulty = Mathf.FloorToInt((size+1) / 5f);

        foreach (var field in this.GetType().GetFields()) {
            var c = field.GetValue(this) as CareRequirement;
            if (c != null) {
                requirements.Add(c);
                // Load runs before GetDifficulty because Eater builds its eaterTypes set in Load
                // and sums it in GetDifficulty; reversing these two lines would make Eater iterate
                // a null set.
                c.Load(spec);
                difficulty += c.GetDifficulty();
            }
        }

        // A second pass is needed because every point value depends on the finished difficulty
        // total from the first pass.
        foreach (var field in this.GetType().GetFields()) {
            var a = field.GetValue(this) as AnimalPoint;
            // Prestige does not take the size formula here, so a prestige value given in data keeps
            // its number and is never overwritten.
            if (a != null) {
                if (a.GetPointType() != PointType.Prestige) {
                    // Mathf.RoundToInt sends an exact .5 to the even neighbour. The +0.01 makes
                    // halves round up: difficulty 5 with size 1 gives 2.5, which would become 2
                    // but becomes 3 here.
                    a.value = Mathf.RoundToInt(difficulty * size / 2f + 0.01f);
                }
                points.Add(a);
            }
        }

        // default prestige
        if (prestige == null) {
            // Only reached when neither the data nor AddBaseStats set prestige. The new instance
            // is also stored in the field, so a later Load keeps it like a data value.
            prestige = new PrestigeValue() { value = Mathf.FloorToInt((difficulty + strongDifficulty) / 2f) };
            points.Add(prestige);
        }

        // Must come after points is filled, since the basic set is built from that list.
        UpdateBasicPoints();
    }

    /// <summary>
    /// Needs Load to have filled both lists. Each requirement adds its own tags, then each point
    /// type adds a localised tag.
    /// </summary>
    internal void UpdateSearchTags(ObjectSpec spec) {
        foreach (var value in requirements) {
            value.UpdateSearchTags(spec);
        }
        // add any pointtypes used by this animal
        foreach (var value in points) {
            // The enum name is lowercased to form the SS key, so PointType.Ecology looks up
            // "ecology".
            spec.AddSearchTag(SS.Get(value.GetPointType().ToString().ToLowerInvariant()));
        }
    }

    /// <summary>
    /// o is null when showing a species with no live object; every helper below handles that case.
    /// Requirements that return a null sticker are left out, while every point always gets one.
    /// </summary>
    public List<StickerData> GetStickers(ObjectData o, ObjectSpec spec) {
        List<StickerData> stickers = new List<StickerData>();

        foreach (var req in requirements) {
            // basicPoints is passed so requirement stickers can show how much their penalty would
            // cost.
            var sticker = req.GetSticker(o, spec, basicPoints);
            if (sticker != null) {
                stickers.Add(sticker);
            }
        }

        var bonus = 1f;
        if (o != null) {
            // The global point modifier applies only to live objects. Without one the bonus stays
            // 1 and values show unscaled in white.
            bonus = o.Get<float>(Events.GetGlobalPointModifier);
        }
        foreach (var value in points) {
            stickers.Add(value.GetSticker(bonus, o, spec));
        }

        return stickers;
    }

    /// <summary>
    /// True when the list is empty. Returns false at the first requirement not fully met;
    /// DislikesFoodCompetitors always reports met and so never fails this.
    /// </summary>
    public bool IsAllRequirementsMet(ObjectData o) {
        foreach (var value in requirements) {
            if (!value.IsFullyMet(o)) {
                return false;
            }
        }
        return true;
    }

    // recalculate basic points -- does not include bonuses or penalties
    public void UpdateBasicPoints() {
        // Points whose GetBasicPointValue returns null are skipped; the two implementations shown
        // never return null.
        var p = new PointValueSet();
        foreach (var value in points) {
            var v = value.GetBasicPointValue();
            if (v != null) {
                p.Add(v);
            }
        }
        basicPoints = p;
    }

    public void AddAdjustedPoints(PointValueSet pvs, ObjectData o) {
        // Scales the cached unscaled points by the global modifier, which defaults to 1, and adds
        // them into the caller's set. basicPoints must already be built by Load.
        pvs.AddWithFactor(basicPoints, o.GetWithDefault<float>(Events.GetGlobalPointModifier, 1f));
    }

    /// <summary>
    /// Starts from max health and, only while hosted, adds each requirement's bonus times 70,
    /// rounded. Example: WaterQuality 80 gives 40; an unmet Shoaler adds round(-0.3*70) = -21, so
    /// the result is 19. Bonuses are never positive in these classes, so the result does not exceed
    /// the maximum.
    /// </summary>
    public int GetHealth(ObjectData o) {
        var maxHealth = GetMaxHealth(o);
        // An unhosted animal shows full health, since no tank conditions can be judged.
        if (o.hosting.hostObject != null) {
            foreach (var req in requirements) {
                maxHealth += Mathf.RoundToInt(req.GetBonus(o)*70);
            }
        }

        return maxHealth;
    }

    public int GetMaxHealth(ObjectData o) {
        // Animals without a water-quality requirement get a fixed 45; with one, a requirement of
        // 70 gives 120-70 = 50.
        if (waterQuality == null) return 45;
        return 120-waterQuality.value;
    }


    /// <summary>
    /// Forwards the daily tick to each requirement in list order. Through Eater this can make the
    /// animal eat tankmates.
    /// </summary>
    internal void PreDaySummary(ObjectData o) {
        foreach (var value in requirements) {
            value.PreDaySummary(o);
        }
    }

    /// <summary>
    /// Picks the requirement with the lowest bonus and returns its cause-of-death text. Returns
    /// null when unhosted or when there are no requirements.
    /// </summary>
    internal string WorstModifierString(ObjectData o) {
        var worst = 0f;
        CareRequirement worstReq = null;
        if (o.hosting.hostObject != null) {
            foreach (var req in requirements) {
                var n = req.GetBonus(o);
                // The first requirement is always taken as the starting candidate, and later ones
                // replace it only when strictly lower, so ties keep the earlier one. If every
                // bonus is 0, the first requirement's cause is returned.
                if (worstReq == null || n < worst) {
                    worst = n;
                    worstReq = req;
                }
            }
        }
        // The base GetCauseOfDeath logs a warning and returns null for classes that do not
        // override it.
        return worstReq?.GetCauseOfDeath();
    }


    /// <summary>
    /// Returns the cached set as is, or null before Load.
    /// </summary>
    internal PointValueSet GetBasicPoints() {
        return basicPoints;
    }

    #region util functions to reduce code length

    /// <summary>
    /// Lists the objects hosted on o's host whose animal stats pass the predicate. o itself is not
    /// excluded here, so whether it counts depends on the predicate.
    /// </summary>
    static List<ObjectData> GetTankmatesThatSatisfy(ObjectData o, Func<AnimalStats, bool> satisfies) {
        var tankmates = new List<ObjectData>();
        // Without a host the list is empty, so every count built on it is 0 for an unhosted
        // animal.
        if (o.hosting.hostObject == null) return tankmates;

        foreach (var otherObj in o.hosting.hostObject.hosting.GetObjectsHostedOnMe()) {
            // has to be an animal if it can be eaten.
            var stat = otherObj.Get<AnimalStats>(Events.GetAnimalStats);
            // Objects without animal stats never reach the predicate in this overload.
            if (stat != null && satisfies(stat)) {
                tankmates.Add(otherObj);
            }
        }

        return tankmates;
    }

    /// <summary>
    /// Same walk as above, but returns the matching stats objects instead of the hosting objects.
    /// </summary>
    static List<AnimalStats> GetStatsOfTankmatesThatSatisfy(ObjectData o, Func<AnimalStats, bool> satisfies) {
        var tankmates = new List<AnimalStats>();
        if (o.hosting.hostObject == null) return tankmates;

        foreach (var otherObj in o.hosting.hostObject.hosting.GetObjectsHostedOnMe()) {
            // has to be an animal if it can be eaten.
            var stat = otherObj.Get<AnimalStats>(Events.GetAnimalStats);
            if (stat != null && satisfies(stat)) {
                tankmates.Add(stat);
            }
        }

        return tankmates;
    }

    // this version is more useful that takes either an object data or an animal stats and automatically returns a bool
    // e.g. instead of passing (otherObj) => otherObj.Get<AnimalStats>(Events.GetAnimalStats).shoaler != null
    // just “otherObj.Get<AnimalStats>(Events.GetAnimalStats).shoaler != null” directly.
    static List<ObjectData> GetTankmatesThatSatisfy(ObjectData o, Func<ObjectData, bool> satisfies) {
        // Unlike the AnimalStats overload, nothing is filtered out first, so predicates here must
        // cope with non-animal objects themselves.
        var tankmates = new List<ObjectData>();
        if (o.hosting.hostObject == null) return tankmates;

        foreach (var otherObj in o.hosting.hostObject.hosting.GetObjectsHostedOnMe()) {
            if (satisfies(otherObj)) {
                tankmates.Add(otherObj);
            }
        }

        return tankmates;
    }

    /// <summary>
    /// Counts through the list helpers, so the same host rules and the same inclusion of o apply.
    /// </summary>
    static int CountTankmatesThatSatisfy(ObjectData o, Func<AnimalStats, bool> satisfies) {
        return GetTankmatesThatSatisfy(o, satisfies).Count;
    }
    static int CountTankmatesThatSatisfy(ObjectData o, Func<ObjectData, bool> satisfies) {
        return GetTankmatesThatSatisfy(o, satisfies).Count;
    }

    /// <summary>
    /// False when the object has no animal stats, so predicates can test trait fields without a
    /// null check.
    /// </summary>
    static bool CheckSatisfies(ObjectData o, Func<AnimalStats, bool> satisfies) {
        var otherObjStats = o.Get<AnimalStats>(Events.GetAnimalStats);
        if (otherObjStats != null && satisfies(otherObjStats)) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Builds an "X of Y" sticker. With a live object whose count reaches req, the text is the
    /// scaled points string; below req it is "count/req", for example "2/4". With no object there
    /// is no text. The tooltip always receives the object-less points and req.
    /// </summary>
    static StickerData GetStickerReqXofY(ObjectData o, PointValueSet basicPoints, string icon,
        Func<ObjectData, PointValueSet, PointValueSet> GetPoints,
        Func<PointValueSet, PointValueSet> GetPointsNoObj,
        Func<ObjectData, int> GetHowMany, int req,
        string tooltip, int order) {

        if (o != null) {
            // Despite its name, this holds the count that GetHowMany found present, which is
            // compared against req.
            int howManyMissing = GetHowMany(o);
            if (howManyMissing >= req) {
                PointValueSet pvs = GetPoints(o, basicPoints);
                return new StickerData(icon, pvs.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), req), order);
            } else {
                return new StickerData(icon, ExtensionMethods.Insert("{0}/{1}", howManyMissing, req), SS.Get(tooltip, GetPointsNoObj(basicPoints), req), order);
            }
        } else {
            return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), req), order);
        }
    }

    /// <summary>
    /// Same as the overload above but passes an extra insert into the tooltip after the points and
    /// req.
    /// </summary>
    static StickerData GetStickerReqXofY(ObjectData o, PointValueSet basicPoints, string icon,
        Func<ObjectData, PointValueSet, PointValueSet> GetPoints,
        Func<PointValueSet, PointValueSet> GetPointsNoObj,
        Func<ObjectData, int> GetHowMany, int req,
        string tooltip, string insert, int order) {

        if (o != null) {
            int howManyMissing = GetHowMany(o);
            if (howManyMissing >= req) {
                PointValueSet pvs = GetPoints(o, basicPoints);
                return new StickerData(icon, pvs.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), req, insert), order);
            } else {
                return new StickerData(icon, ExtensionMethods.Insert("{0}/{1}", howManyMissing, req), SS.Get(tooltip, GetPointsNoObj(basicPoints), req, insert), order);
            }
        } else {
            return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), req, insert), order);
        }
    }


    /// <summary>
    /// Coloured "count/req" sticker. Met shows, for example, "4/4" in posColor. Unmet shows "3/4"
    /// in negColor and appends the tooltip key plus "NotMet". With no object only req is shown.
    /// Shoaler and Light use it.
    /// </summary>
    static StickerData GetStickerReqXofYNew(ObjectData o, string icon,
        Func<ObjectData, int> GetHowMany, int req,
        string tooltip, string insert, int order) {

        if (o != null) {
            int howManyMissing = GetHowMany(o);
            if (howManyMissing >= req) {
                return new StickerData(icon, ("" + howManyMissing + "/" + req).ColoriseText(posColor), SS.Get(tooltip, req, insert), order);
            } else {
                return new StickerData(icon, ("" + howManyMissing + "/" + req).ColoriseText(negColor), 
                    SS.Get(tooltip, req, insert) + "\n"
                        + SS.Get(tooltip + "NotMet", insert).ColoriseText(negColor), order);
            }
        } else {
            // The number itself is passed as the text argument here, not a formatted string.
            return new StickerData(icon, req, SS.Get(tooltip, req, insert), order);
        }
    }

    /// <summary>
    /// Shows the scaled points as text only when an object exists and fully meets the requirement;
    /// otherwise no text. The tooltip gets the object-less points and number.
    /// </summary>
    static StickerData GetStickerShowBonusOnly(ObjectData o, PointValueSet basicPoints, string icon, 
        Func<ObjectData, PointValueSet, PointValueSet> GetPoints, 
        Func<PointValueSet, PointValueSet> GetPointsNoObj,
        Func<ObjectData, bool> IsFullyMet,
        string tooltip, int number, int order) {
        if (o != null && IsFullyMet(o)) {
            PointValueSet pvs = GetPoints(o, basicPoints);
            return new StickerData(icon, pvs.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), number), order);
        } else {
            return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), number), order);
        }
    }

    /// <summary>
    /// Variant whose tooltip takes only the object-less points.
    /// </summary>
    static StickerData GetStickerShowBonusOnly(ObjectData o, PointValueSet basicPoints, string icon,
        Func<ObjectData, PointValueSet, PointValueSet> GetPoints,
        Func<PointValueSet, PointValueSet> GetPointsNoObj,
        Func<ObjectData, bool> IsFullyMet,
        string tooltip, int order) {
        if (o != null && IsFullyMet(o)) {
            PointValueSet pvs = GetPoints(o, basicPoints);
            return new StickerData(icon, pvs.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints)), order);
        } else {
            return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints)), order);
        }
    }

    /// <summary>
    /// Variant whose tooltip takes the object-less points and an extra string.
    /// </summary>
    static StickerData GetStickerShowBonusOnly(ObjectData o, PointValueSet basicPoints, string icon,
        Func<ObjectData, PointValueSet, PointValueSet> GetPoints,
        Func<PointValueSet, PointValueSet> GetPointsNoObj,
        Func<ObjectData, bool> IsFullyMet,
        string tooltip, string insert, int order) {
        if (o != null && IsFullyMet(o)) {
            PointValueSet pvs = GetPoints(o, basicPoints);
            return new StickerData(icon, pvs.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), insert), order);
        } else {
            return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), insert), order);
        }
    }

    /// <summary>
    /// ShowIf means the problem is present: callers pass a test that is true when the full penalty
    /// applies. Then Show's text and the tooltip key plus "NotMet" in negColor are added. Otherwise
    /// the plain tooltip is shown with no text.
    /// </summary>
    static StickerData GetStickerShowOnly(ObjectData o, string icon,
        Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf,
        string tooltip, string insert, int order) {
        if (o != null && ShowIf(o)) {
            return new StickerData(icon, Show(o),
                SS.Get(tooltip, insert) + "\n" + SS.Get(tooltip + "NotMet", insert).ColoriseText(negColor),
                order);
        } else {
            return new StickerData(icon, null, SS.Get(tooltip, insert), order);
        }
    }

    /// <summary>
    /// Like GetStickerShowOnly, but with a separate key for the unmet line and a second insert for
    /// the main tooltip.
    /// </summary>
    static StickerData GetStickerShowOnlySpecifyNotMet(ObjectData o, string icon,
        Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf,
        string tooltip, string notMetTooltip, string insert, string insertb, int order) {

        if (o != null && ShowIf(o)) {
            return new StickerData(icon, Show(o), SS.Get(tooltip, insert, insertb) + "\n"
                + SS.Get(notMetTooltip, insert).ColoriseText(negColor), order);
        } else {
            return new StickerData(icon, null, SS.Get(tooltip, insert, insertb), order);
        }
    }

    static StickerData GetStickerShowOnly(ObjectData o, string icon,
        Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf,
        string tooltip, int order) {
        if (o != null && ShowIf(o)) {
            return new StickerData(icon, Show(o), SS.Get(tooltip) + "\n" + SS.Get(tooltip + "NotMet").ColoriseText(negColor), order);
        } else {
            return new StickerData(icon, null, SS.Get(tooltip), order);
        }
    }

    // Same idea but just for if it's a negative effect.
    static StickerData GetStickerShowNegOnlySpecifyNotMet(ObjectData o, string icon,
        Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf,
        string tooltip, string notMetTooltip, string insert, string insertb, int order) {

        // Show is called whenever an object exists, so its text appears even when met. The unmet
        // line is added only when ShowIf holds. ActiveSwimmer relies on this to show a progress
        // fraction in both states.
        if (o != null) {
            return new StickerData(icon, Show(o), SS.Get(tooltip, insert, insertb)
                 + (ShowIf(o) ? "\n" + SS.Get(notMetTooltip, insert).ColoriseText(negColor) : string.Empty), order);
        } else {
            return new StickerData(icon, null, SS.Get(tooltip, insert, insertb), order);
        }
    }
    /// <summary>
    /// Unmet line uses the tooltip key plus "NotMet" with no insert, while the main tooltip gets
    /// the insert.
    /// </summary>
    static StickerData GetStickerShowNegOnly(ObjectData o, string icon,
        Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf,
        string tooltip, string insert, int order) {
        if (o != null) {
            return new StickerData(icon, Show(o), SS.Get(tooltip, insert)
                + (ShowIf(o) ? "\n" + SS.Get(tooltip + "NotMet").ColoriseText(negColor) : string.Empty), order);
        } else {
            return new StickerData(icon, null, SS.Get(tooltip, insert), order);
        }
    }

    /// <summary>
    /// Tooltip for size-limited eaters, keyed by name plus "EaterSticker" with the largest edible
    /// size. Fully grown uses the species' last stage, no object uses its first stage, and
    /// otherwise the live size is used. For example, size 12 with ratio 0.4 gives floor(4.8) = 4.
    /// </summary>
    static string GetStickerEater(ObjectData o, ObjectSpec spec, string name, float sizeRatio, bool fullyGrown) {
        if (fullyGrown) {
            return SS.Get(name + "EaterSticker", MaxEatSizeFullyGrown(spec, sizeRatio));
        } else if (o == null) {
            return SS.Get(name + "EaterSticker", MaxEatSize(spec, sizeRatio));
        } else {
            return SS.Get(name + "EaterSticker", MaxEatSize(o, sizeRatio));
        }
    }

    /// <summary>
    /// The number shown is the required count from CalculateReq, not how many items the tank has.
    /// It stays white with no object; with one it is pos or neg by FullyMet, and an unmet line is
    /// added.
    /// </summary>
    static StickerData AquascapingSticker(string type, ObjectSpec spec, ObjectData o, Func<ObjectSpec, int> CalculateReq, Func<ObjectData, int> CalculateReqObject, Func<ObjectData, bool> FullyMet, int order) {
        int howMany;
        Color c = Color.white;
        bool met = true;
        if (o == null) {
            howMany = CalculateReq(spec);
        } else {
            howMany = CalculateReqObject(o);
            met = FullyMet(o);
            c = met ? posColor : negColor;
        }
        // The tooltip gets the count, the localised "aqua" plus type name, and the raw type
        // string.
        return new StickerData(type, howMany.ToString().ColoriseText(c), SS.Get("likesAquascapingSticker", howMany, SS.Get("aqua"+type), type) + (met?string.Empty:"\n" + SS.Get("aquascapingNotMet", type).ColoriseText(negColor)), order);
    }

    public static int MaxEatSize(ObjectData o, float sizeRatio) {
        // Floors size times ratio: size 10 with ratio 0.4 allows prey of size 4 or less.
        return Mathf.FloorToInt(o.animal.sizeOrFoodAmount * sizeRatio);
    }
    static int MaxEatSize(ObjectSpec spec, float sizeRatio) {
        // Uses the first growth stage, so the species must have at least one stage.
        return Mathf.FloorToInt(spec.animal.stages[0].GetSizeOrFoodAmount() * sizeRatio);
    }
    static int MaxEatSizeFullyGrown(ObjectSpec spec, float sizeRatio) {
        // Uses the last growth stage, the size the animal ends at.
        return Mathf.FloorToInt(spec.animal.stages[spec.animal.stages.Count-1].GetSizeOrFoodAmount() * sizeRatio);
    }

    /// <summary>
    /// All three overloads return the same sad-mood sprite text. The float one scales to a
    /// percentage and defers to the int overload.
    /// </summary>
    private static string Unhappy() {
        return Utility.TextSprite("mood_sad");
    }
    private static string Unhappy(int value) {
        return Utility.TextSprite("mood_sad");
    }
    private static string Unhappy(float value) {
        return Unhappy(Mathf.RoundToInt(value * 100));
    }

    /// <summary>
    /// Picks colour by sign. AnimalPoint passes bonus-1, so a modifier of 1.2 is green, 1 is white
    /// and 0.8 is negColor.
    /// </summary>
    static Color Col(float value) {
        if (value < 0) {
            return negColor;
        } else if (value > 0) {
            return posColor;
        } else {
            return Color.white;
        }
    }

    /// <summary>
    /// A key outside the dictionary throws KeyNotFoundException, which is caught to return grey.
    /// </summary>
    internal static Color GetColorBySkillNumber(int skillNumberInt) {
        try {
            return colorBySkillNumber[skillNumberInt];
        } catch (Exception) {
            return Utility.ColorFromHex(0xCECECEFF);
        }
    }

    #endregion


    #region The Q O L requirement structs

    // ************************
    // POINTS - Content to be displayed and unsatisfied requirements
    // ************************
    public abstract class AnimalPoint {
        /// <summary>
        /// Set in Load from difficulty and size for non-prestige types; prestige keeps its data
        /// value.
        /// </summary>
        public int value; // EG 23 for shoaling
        /// <summary>
        /// Decides the sticker icon and SS key, and whether Load recomputes the value.
        /// </summary>
        public abstract PointType GetPointType();
        /// <summary>
        /// Order value passed into StickerData; the three point types use 0 to 2.
        /// </summary>
        public abstract int GetOrder();

        /// <summary>
        /// Prestige ignores the global bonus and shows its raw value with enjoy and dislike
        /// chances. Other types show value times bonus, rounded and coloured by Col, for example 14
        /// × 1.2 = 16.8, shown as 17 in posColor.
        /// </summary>
        public StickerData GetSticker(float bonus, ObjectData o, ObjectSpec spec) {
            if (GetPointType() == PointType.Prestige) {
                if (o == null) {
                    // With no object the enjoy chance comes from the species, so spec must be
                    // non-null on this path.
                    return new StickerData("prestige", value.ToString("0"), SS.Get("prestigePointSticker", value, spec.Get<int>(EventsSpec.PrestigeEnjoyChance), string.Empty), GetOrder());
                } else {
                    // The dislike line is added only when the chance is non-zero.
                    var negativeChance = o.Get<int>(Events.PrestigeDislikeChance);
                    return new StickerData("prestige", value.ToString("0"), SS.Get("prestigePointSticker", value, o.Get<int>(Events.PrestigeEnjoyChance),
                        negativeChance == 0 ? string.Empty : SS.Get("prestigePointStickerNegative", negativeChance)), GetOrder());
                }
            } else {
                // The lowercased enum name serves as both the icon and the SS key.
                var type = GetPointType().ToString().ToLowerInvariant();

                var total = Mathf.RoundToInt(value * bonus);

                return new StickerData(type, total.ToString("0").ColoriseText(Col(bonus - 1)), SS.Get("pointSticker", SS.Get(type), type), GetOrder());
            }
        }

        /// <summary>
        /// Unscaled value; the global modifier is applied later in AddAdjustedPoints or
        /// GetStickers.
        /// </summary>
        public virtual PointValue GetBasicPointValue() { return new PointValue(GetPointType(), value); }
    }

    /// <summary>
    /// Ecology, order 1.
    /// </summary>
    public class EcologyValue : AnimalPoint {
        public override int GetOrder() { return 1; }
        public override PointType GetPointType() { return PointType.Ecology; }
    }

    /// <summary>
    /// Science, order 2.
    /// </summary>
    public class ScienceValue : AnimalPoint {
        public override int GetOrder() { return 2; }
        public override PointType GetPointType() { return PointType.Science; }
    }

    public class PrestigeValue : AnimalPoint {
        public override int GetOrder() { return 0; }
        public override PointType GetPointType() { return PointType.Prestige; }
        /// <summary>
        /// Returns the same as the base implementation.
        /// </summary>
        public override PointValue GetBasicPointValue() { return new PointValue(GetPointType(), value); }
    }

    // ************************
    // CARE REQUIREMENTS
    // ************************
    public abstract class CareRequirement {

        /// <summary>
        /// May return null, in which case GetStickers shows nothing for this trait; eater parts
        /// rely on this and show through Eater instead.
        /// </summary>
        public abstract StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints);

        /// <summary>
        /// AnimalStats.Load calls this on each requirement before asking its difficulty, so state
        /// built here is ready for GetDifficulty.
        /// </summary>
        public virtual void Load(ObjectSpec spec) {
            // default nothing --- used to add words to the object description etc.
        }

        public virtual void UpdateSearchTags(ObjectSpec spec) {
            // add any common search terms here ("open top" etc). there will still
            //  need to be a Language.sw entry.
        }

        /// <summary>
        /// Added to the animal's difficulty in Load, which raises its point values; subclasses may
        /// return 0 or negative numbers.
        /// </summary>
        public virtual int GetDifficulty() { return 1; }
        /// <summary>
        /// Used by IsAllRequirementsMet and by the sticker helpers to choose between met and unmet
        /// display.
        /// </summary>
        public virtual bool IsFullyMet(ObjectData o) {
            // default implementation means you don't need to override for animals/tags that don't hit points.
            return true;
        }

        // use this to apply different happiness/effects to different tank sizes, if you need.
        public virtual float GetBonus(ObjectData o) { return 0f; }

        // use this if the default should be used for a new, unspecified animal, that doesn't have a tank.
        public virtual float GetBonus() { return 0f; }

        // Some animals take/lose food when no point is being gained/lost. e.g. reqsupplement
        public virtual void PreDaySummary(ObjectData o) {
        }

        /// <summary>
        /// Scales the basic points by the object-less bonus and rounds down. Used for tooltips that
        /// show what the penalty costs before any tank exists.
        /// </summary>
        public PointValueSet GetPoints(PointValueSet basic) {
            PointValueSet withoutObj = basic * GetBonus();
            withoutObj.RoundDown();
            return withoutObj;
        }

        /// <summary>
        /// Same as above but with the live bonus for the object's current tank.
        /// </summary>
        public PointValueSet GetPoints(ObjectData o, PointValueSet basic) {
            PointValueSet withoutObj = basic * GetBonus(o);
            withoutObj.RoundDown();
            return withoutObj;
        }

        /// <summary>
        /// Fallback that logs a warning and returns null; WorstModifierString can pass that null
        /// on.
        /// </summary>
        public virtual string GetCauseOfDeath() {
            Debug.LogWarning($"{GetType().ToString()} has no cause of death");
            return null;
        }


    }

    /// <summary>
    /// Feeding requirement. The animal must be fed one food item on a cycle, and each unfed day
    /// lowers the bonus.
    /// </summary>
    public class Eats : CareRequirement {

        // spec id of the food item for sake of icon.
        public string item;
        // number of days between having to feed. If 0, daily feed.
        public int daysBetweenFeed;

        /// <summary>
        /// Penalty per day without food, up to four days.
        /// </summary>
        private static float BonusPerNotFedDay = -0.2f;

        public override float GetBonus(ObjectData o) {
            // Clamped to 0 to 4 days: 3 days gives -0.6, and 6 days stops at -0.8. Zero days gives
            // 0, which counts as met.
            return Mathf.Clamp(o.animal.daysWithoutBeingFed, 0, 4) * BonusPerNotFedDay;
        }
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // The sticker tints the food name with the colour from the food item's spec.
            var c = Utility.ColorFromHex(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[item].item.color);
            string everyXDays = string.Empty;
            if (daysBetweenFeed > 0) {
                // Shown as the cycle length: daysBetweenFeed 1 displays 2.
                everyXDays = SS.Get("daysBetweenFeed", daysBetweenFeed+1);
            }
            if (o == null || IsFullyMet(o)) {
                if (o == null) {
                    return StickerData.Model(null, SS.Get("foodTypeSticker", Utility.ColoriseText(c, SS.Get(item)), everyXDays), item, 7);
                }
                // Shows fed amount over required amount, white until the requirement is reached
                // and then posColor.
                string fedAmount = ExtensionMethods.Insert("{0}/{1}", o.animal.fedAmount, o.animal.foodReq);
                return StickerData.Model(fedAmount.ColoriseText(o.animal.fedAmount < o.animal.foodReq ? Color.white : posColor),
                    SS.Get("foodTypeSticker", Utility.ColoriseText(c, SS.Get(item)), everyXDays), item, 7);
            } else {
                // Unmet sticker shows the days without food in negColor and sets the extra
                // StickerData flag.
                string deathCountdown = DayTick.ToDays(o.animal.daysWithoutBeingFed);
                return StickerData.Model(deathCountdown.ColoriseText(negColor), SS.Get("foodTypeSticker", Utility.ColoriseText(c, SS.Get(item)), everyXDays)
                    + "\n" + SS.Get("foodTypeStickerHungry").ColoriseText(negColor), item, 7, true);
            }
        }

        /// <summary>
        /// Met only while daysWithoutBeingFed is 0 or below.
        /// </summary>
        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        /// <summary>
        /// Feeding cycle trace with daysBetweenFeed 1. On a fed day with the counter at 0, the
        /// counter is set to 1 and the animal stays fed. Next day the counter drops to 0, and
        /// because the animal is still fed, SetUnfed clears it. With daysBetweenFeed 0 the animal
        /// is set unfed at every tick after being fed.
        /// </summary>
        public override void PreDaySummary(ObjectData o) {
            if (o.animal.fed && o.animal.daysUntilNextFeed <= 0) {
                o.animal.daysUntilNextFeed = daysBetweenFeed;
            }else if (o.animal.daysUntilNextFeed > 0) {
                o.animal.daysUntilNextFeed -= 1;
            }
            if (o.animal.fed && o.animal.daysUntilNextFeed == 0) {
                o.animal.SetUnfed();
            }
        }

        public override int GetDifficulty() {
            // a level 1 animal (with diff 3) that is fed every day should get -2.
            return (SingletonPrefab<Backbone>.instance.store.allObjectSpecs[item].item.animalDifficulty - (daysBetweenFeed+1));
        }

        public override string GetCauseOfDeath() { return SS.Get("hungerDeath"); }

        public override void UpdateSearchTags(ObjectSpec spec) {
            // Tags the species with the localised food name so searching by food finds it.
            spec.AddSearchTag(SS.Get(item));
        }
    }

    /// <summary>
    /// Uses the same hunger penalty as Eats, but this class has no feeding cycle of its own.
    /// </summary>
    public class Scavenger : CareRequirement {

        private static float BonusPerNotFedDay = -0.2f;

        public override float GetBonus(ObjectData o) {
            // Same clamp as Eats: 0 to 4 unfed days at -0.2 each.
            return Mathf.Clamp(o.animal.daysWithoutBeingFed, 0, 4) * BonusPerNotFedDay;
        }
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            if (o == null || IsFullyMet(o)) {
                // Reuses the "greedy" icon with its own tooltip; unmet adds a countdown and a
                // hungry line.
                return new StickerData("greedy", null, SS.Get("scavengerSticker"), 7);
            } else {
                string deathCountdown = DayTick.ToDays(o.animal.daysWithoutBeingFed);
                return new StickerData("greedy", deathCountdown.ColoriseText(negColor), SS.Get("scavengerSticker") + "\n" + 
                    SS.Get("scavengerStickerHungry").ColoriseText(negColor), 7);
            }
        }
        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public override int GetDifficulty() { return 1; }
        public override string GetCauseOfDeath() { return SS.Get("hungerDeath"); }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("scavenger"));
        }

    }

    /// <summary>
    /// Minimum water-quality percentage the tank must reach. value also sets maximum health in
    /// GetMaxHealth and difficulty here.
    /// </summary>
    public class WaterQuality : CareRequirement {

        public int value;

        /// <summary>
        /// Penalty is 1% per point below the requirement: tank 50 against value 70 gives -0.2, and
        /// in GetHealth that is -14. A tank at or above the value gives 0.
        /// </summary>
        public override float GetBonus(ObjectData o) {
            // Unhosted objects are never penalised here, unlike LikesPlants, LikesCave and
            // LikesRocks.
            if (o.hosting.hostObject == null) {
                // in water is another animal.
                return 0;
            }
            var wq = o.model.systemManager.GetWaterQualityOfTank(o.hosting.hostObject);
            return Mathf.Min(wq - value, 0) * 0.01f;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            if (o == null || IsFullyMet(o)) {
                // Met shows the required percentage; unmet shows it without the percent sign, in
                // negColor, with a not-met line and the flag set.
                return new StickerData("water", value + "%", SS.Get("waterQualitySticker", Utility.ColoriseText(WaterQualityColor,value+"%")), 6);
            } else {
                return new StickerData("water", value.ToString().ColoriseText(negColor), SS.Get("waterQualitySticker", Utility.ColoriseText(WaterQualityColor, value + "%"))
                    + "\n" + SS.Get("waterQualityStickerNotMet").ColoriseText(negColor), 6, true);
            }
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }
        public override int GetDifficulty() {
            // Integer division truncating toward zero: 70 gives 4, 62 gives 2, 47 gives 0 and 40
            // gives -2.
            return (value-50) / 5;
        }
        public override string GetCauseOfDeath() { return SS.Get("waterDeath"); }

        /// <summary>
        /// Excluded from JSON so data cannot override it.
        /// </summary>
        [JsonIgnore] public static Color WaterQualityColor = Utility.ColorFromHex(0x65C0FFFF);
    }

    /// <summary>
    /// Needs plants in the tank. value is the count shown on the sticker and feeds the difficulty.
    /// </summary>
    public class LikesPlants : CareRequirement {

        public int value = 1;

        private static float Bonus = -0.2f;

        /// <summary>
        /// Object-less bonus used by GetPoints(basic) to preview the penalty.
        /// </summary>
        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            if (o.hosting.hostObject != null) {
                // The tank decides using the two plant-counting functions passed in; satisfied
                // means no penalty.
                if (o.hosting.hostObject.tank.IsAquascapingSatisfied(TankData.CountLikesPlant, TankData.CountHowManyPlant)) {
                    return 0f;
                }
            }
            // Unhosted animals take the penalty, since no tank can satisfy them.
            return Bonus;
        }
        /// <summary>
        /// Both overloads return value and give AquascapingSticker the object and species delegate
        /// shapes it needs.
        /// </summary>
        public int CalculateReq(ObjectData o) {
            return value;
        }
        public int CalculateReq(ObjectSpec spec) {
            return value;
        }
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return AquascapingSticker("plant", spec, o, CalculateReq, CalculateReq, IsFullyMet, 11);
        }
        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }
        public override string GetCauseOfDeath() { return SS.Get("lackOfPlantDeath"); }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("searchPlantLover"));
        }
        public override int GetDifficulty() {
            // value 1 gives floor(2/1.5) = 1, 2 gives 2, 3 gives floor(2.67) = 2 and 4 gives
            // floor(3.33) = 3.
            return Mathf.FloorToInt((value + 1) / 1.5f);
        }
    }

    /// <summary>
    /// Marks the animal as a plant providing value units of plant; it adds nothing to difficulty.
    /// </summary>
    public class IsPlant : CareRequirement {

        public int value = 1;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // Sticker text is the contributed amount with a plus sign.
            return new StickerData("plant", "+" + value, SS.Get("isAquascapingSticker", value, SS.Get("aquaplant"), "plant"), 12);
        }
        public override int GetDifficulty() { return 0; }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("aquaplant"));
        }
    }

    /// <summary>
    /// Needs at least req objects of the same species in the host; req defaults to 4 and can be set
    /// from data.
    /// </summary>
    public class Shoaler : CareRequirement {

        public int req = 4;
        private static float Bonus = -0.3f;

        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            // All or nothing: below req gives the full -0.3, and reaching req gives 0.
            return (GetHowMany(o) >= req) ? 0 : Bonus;
        }
        public int GetHowMany(ObjectData o) {
            // Matches by spec id through GetSpec(); o is not excluded, so a shoal of 4 includes
            // the animal itself if the host lists it.
            return CountTankmatesThatSatisfy(o, (ObjectData other) => other.GetSpec().id == o.GetSpec().id);
        }
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // Tooltip insert is the localised modified id of the species.
            return GetStickerReqXofYNew(o, "shoaler", GetHowMany, req, "shoalerSticker", SS.Get(spec.GetModifiedId()), 13);
        }
        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public override string GetCauseOfDeath() { return SS.Get("shoalerDeath"); }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("shoaler"));
        }
    }

    /// <summary>
    /// Cave counterpart of LikesPlants, with the same bonus, unhosted penalty and difficulty
    /// formula.
    /// </summary>
    public class LikesCave : CareRequirement {

        public int value = 1;

        private static float Bonus = -0.2f;

        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {

            if (o.hosting.hostObject != null) {
                // Satisfied when the tank's check with the cave-counting functions passes.
                if (o.hosting.hostObject.tank.IsAquascapingSatisfied(TankData.CountLikesCave, TankData.CountHowManyCave)) {
                    return 0f;
                }
            }
            return Bonus;
        }

        public int CalculateReq(ObjectData o) {
            return value;
        }
        public int CalculateReq(ObjectSpec spec) {
            return value;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // Reuses AquascapingSticker with the required count from value.
            return AquascapingSticker("cave", spec, o, CalculateReq, CalculateReq, IsFullyMet, 14);
        }
        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }
        public override string GetCauseOfDeath() { return SS.Get("lackOfCaveDeath"); }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("searchCaveLover"));
        }
        public override int GetDifficulty() {
            // Same formula as LikesPlants: value 1 gives 1 and value 2 gives 2.
            return Mathf.FloorToInt((value + 1) / 1.5f);
        }

    }

    /// <summary>
    /// Marks the animal as a cave providing value units; default 0.
    /// </summary>
    public class IsCave : CareRequirement {

        public int value = 0;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // Passes the raw int as sticker text.
            return new StickerData("cave", value, SS.Get("isAquascapingSticker", value, SS.Get("aquacave"), "cave"), 15);
        }
        public override int GetDifficulty() { return 0; }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("aquacave"));
        }
    }

    /// <summary>
    /// Eats crustacean tankmates up to 0.4 of its own size. Reached only through Eater, which runs
    /// its daily check and shows its tooltip.
    /// </summary>
    public class CrustaceanEater : CareRequirement, EaterReq {

        /// <summary>
        /// Prey must be no larger than floor(own size × 0.4).
        /// </summary>
        float sizeRatio = 0.4f;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // Returns null because Eater builds one combined sticker from GetTooltip.
            return null;
        }

        public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
            return GetStickerEater(o, spec, "crustacean", sizeRatio, fullyGrown);
        }
        public override void PreDaySummary(ObjectData o) {
            // No hunting on a day the animal grew.
            if (o.animal != null && o.animal.grewToday) {
                return;
            }
            // get a list of all the crustaceans that are smaller than this one.
            var eatables = GetTankmatesThatSatisfy(o, (ObjectData otherObj) =>
               otherObj.specId != o.specId && otherObj.animal != null && !otherObj.animal.grewToday && otherObj.animal.GetSizeForEating() <= MaxEatSize(o, sizeRatio) && CheckSatisfies(otherObj, (AnimalStats stat) => stat.isCrustacean != null)
            );
            // Then pick one and attempt to eat it.
            foreach (var item in eatables) {
                // Each candidate gets its own roll in list order, and the first success ends the
                // day, so at most one is eaten. With chance 0.25 and two candidates the odds of
                // eating something are 1-0.75² ≈ 0.44.
                if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance()) {
                    o.Do(Events.EatObject, item);
                    return;
                }
            }
        }

        /// <summary>
        /// Added to Eater's float sum, which is rounded there.
        /// </summary>
        public float GetFloatDifficulty() { return 1; }
        /// <summary>
        /// True puts this eater's fully-grown tooltip into Eater's second section.
        /// </summary>
        public bool ChangesWithSize() {return true;}

    }

    /// <summary>
    /// Marker that makes this animal prey for CrustaceanEater; it keeps the default difficulty of
    /// 1.
    /// </summary>
    public class IsCrustacean : CareRequirement {
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("crustacean", null, SS.Get("crustaceanSticker"), 17);
        }
        public override void UpdateSearchTags(ObjectSpec spec) {
            // Adds both the crustacean tag and the wider invertebrate tag.
            spec.AddSearchTag(SS.Get("crustacean"));
            spec.AddSearchTag(SS.Get("invertebrate"));
        }
    }

    /// <summary>
    /// Eats fish tankmates up to 0.4 of its own size, using the same day logic as CrustaceanEater.
    /// </summary>
    public class FishEater : CareRequirement, EaterReq {

        /// <summary>
        /// Static, so the ratio is shared by every FishEater and readable without an instance.
        /// </summary>
        public static float sizeRatio = 0.4f;

        public bool cannibal;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }

        public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
            return GetStickerEater(o, spec, "fish", sizeRatio, fullyGrown);
        }
        public override void PreDaySummary(ObjectData o) {
            // Skips days on which the animal grew.
            if (o.animal != null && o.animal.grewToday) {
                return;
            }
            // get a list of all the fish that are smaller than this one.
            var eatables = GetTankmatesThatSatisfy(o, (ObjectData otherObj) =>
               otherObj.specId != o.specId && otherObj.animal != null && !otherObj.animal.grewToday && otherObj.animal.GetSizeForEating() <= MaxEatSize(o, sizeRatio) && CheckSatisfies(otherObj, (AnimalStats stat) => stat.isFish != null)
            );
            // Then pick one and attempt to eat it.
            foreach (var item in eatables) {
                // One independent roll per candidate, and at most one meal per day.
                if (o.model.RandomRange(0f,1f) < o.model.gameParameters.GetEatChance()) {
                    o.Do(Events.EatObject, item);
                    return;
                }
            }
        }

        /// <summary>
        /// Worth 2 in Eater's sum, the largest of the eater parts.
        /// </summary>
        public float GetFloatDifficulty() { return 2; }

        public bool ChangesWithSize() { return true; }

    }

    /// <summary>
    /// Marks fish for FishEater. It has no sticker and adds no difficulty, but tags the species as
    /// fish.
    /// </summary>
    public class IsFish : CareRequirement {
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 0; }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("fish"));
        }
    }

    /// <summary>
    /// Penalises any lighting in the tank at all.
    /// </summary>
    public class DislikesLights : CareRequirement {

        private static float Bonus = -0.5f;

        public override float GetBonus() {
            return Bonus;
        }
        /// <summary>
        /// Any lighting above 0 gives the full -0.5; unhosted gives 0.
        /// </summary>
        public override float GetBonus(ObjectData o) {
            if (o.hosting.hostObject == null) {
                return 0f;
            }
            return o.hosting.hostObject.tank.GetLighting() > 0 ? Bonus : 0f;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return GetStickerShowOnly(o, "dislikesLights", Show, ShowIf, "dislikesLightsSticker", 19);
        }

        /// <summary>
        /// Reads the host without a null check; it runs only when ShowIf holds, which needs a host
        /// because GetBonus returns 0 without one.
        /// </summary>
        private string Show(ObjectData o) {
            return o.hosting.hostObject.tank.GetLighting().ToString().ColoriseText(negColor);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        /// <summary>
        /// True exactly when the penalty applies, which is when the sticker helper adds the unmet
        /// line.
        /// </summary>
        public bool ShowIf(ObjectData o) { return GetBonus(o) == Bonus; }

        public override int GetDifficulty() { return 0; }
        public override string GetCauseOfDeath() { return SS.Get("tooMuchLightDeath"); }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("dislikesLights"));
        }

    }

    /// <summary>
    /// Penalised when two or more objects in the host share this spec id, with the animal itself
    /// not excluded from the count.
    /// </summary>
    public class DislikesConspecifics : CareRequirement {
        private static float Bonus = -0.4f;
        private static int Req = 2;


        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            // Reaching Req gives the full -0.4; below it gives 0.
            return GetHowMany(o) >= Req ? Bonus : 0f;
        }
        public int GetHowMany(ObjectData o) {
            // Compares specId directly, while Shoaler compares GetSpec().id.
            return CountTankmatesThatSatisfy(o, (ObjectData other) => other.specId == o.specId);
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // Tooltip insert is the localised species id.
            return GetStickerShowOnly(o, "dislikesConspecifics", Show, ShowIf, "dislikesConspecificsSticker", SS.Get(spec.id), 20);
        }

        private string Show(ObjectData o) {
            // The sticker text is a bare "!" in negColor.
            return "!".ColoriseText(negColor);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public bool ShowIf(ObjectData o) { return GetBonus(o) == Bonus; }

        public override string GetCauseOfDeath() { return SS.Get("fightingConspecificsDeath"); }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("dislikesConspecifics"));
        }

    }

    /// <summary>
    /// Raises food cost; it has no bonus, so it never affects health or met status.
    /// </summary>
    public class Greedy : CareRequirement {

        /// <summary>
        /// A public constant separate from percentMore, which is only the number shown in the
        /// tooltip.
        /// </summary>
        public static float Multiplier = 1.33f;

        int percentMore = 33;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // more expensive food
            return new StickerData("greedy", null, SS.Get("greedySticker", percentMore), 21);
        }

        /// <summary>
        /// Adds 2 to the animal's difficulty.
        /// </summary>
        public override int GetDifficulty() { return 2; }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("greedy"));
        }

    }


    /// <summary>
    /// Penalised whenever any animal in the host has the bully trait.
    /// </summary>
    public class Wimp : CareRequirement {

        private static float Bonus = -0.4f;
        private static int Req = 1;



        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            // Req is 1, so one bully gives the full -0.4.
            return (GetHowMany(o) >= Req) ? Bonus : 0;
        }
        public int GetHowMany(ObjectData o) {
            // Uses the AnimalStats overload, so objects without stats are skipped; a wimp that is
            // also a bully would count itself.
            return CountTankmatesThatSatisfy(o, (AnimalStats stat) => stat.bully != null);
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return GetStickerShowOnly(o, "wimp", Show, ShowIf, "wimpSticker", 23);
        }

        private string Show(ObjectData o) {
            // Shows the bully count in negColor.
            return GetHowMany(o).ToString().ColoriseText(negColor);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public bool ShowIf(ObjectData o) { return GetBonus(o) == Bonus; }

        public override string GetCauseOfDeath() { return SS.Get("bulliedDeath"); }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("wimp"));
        }
    }


    /// <summary>
    /// Marker read by Wimp. It keeps the default difficulty of 1 and has an always-visible sticker.
    /// </summary>
    public class Bully : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("bully", null, SS.Get("bullySticker"), 24);
        }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("bully"));
        }
    }

    /// <summary>
    /// Penalised when two or more objects in the host share this species' second tag.
    /// </summary>
    public class DislikesCongeners : CareRequirement {
        private static float Bonus = -0.4f;
        private static int Req = 2;

        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            return (GetHowMany(o) >= Req) ? Bonus : 0;
        }
        public int GetHowMany(ObjectData o) {
            // Only others with at least two tags are compared, but o's own spec must have a second
            // tag or the index throws.
            return CountTankmatesThatSatisfy(o, (ObjectData other) => other.GetSpec().tags.Count > 1 && other.GetSpec().tags[1] == o.GetSpec().tags[1]);
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // spec.tags[1] is also used for the tooltip insert.
            return GetStickerShowOnly(o, "dislikesCongeners", Show, ShowIf, "dislikesCongenersSticker", SS.Get(spec.tags[1]), 25);
        }

        private string Show(ObjectData o) {
            // Shows the count minus one, the number of others besides one member.
            return (GetHowMany(o)-1).ToString().ColoriseText(negColor);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public bool ShowIf(ObjectData o) { return GetBonus(o) == Bonus; }

        public override int GetDifficulty() { return 2; }
        public override string GetCauseOfDeath() { return SS.Get("fightingCongenersDeath"); }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("dislikesCongeners"));
        }

    }

    /// <summary>
    /// Eats any stony coral animal in the host, with no size limit and no skip on growth days.
    /// </summary>
    public class StonyCoralEater : CareRequirement, EaterReq {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }

        public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
            return SS.Get("stonyCoralEaterSticker");
        }
        public override void PreDaySummary(ObjectData o) {
            // Prey must be an animal whose stats have isStonyCoral.
            var eatables = GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.animal != null && CheckSatisfies(otherObj, (AnimalStats stat) => stat.isStonyCoral != null) );
            foreach (var item in eatables) {
                // At most one meal per day, as in the other eaters.
                if (o.model.RandomRange(0f,1f) < o.model.gameParameters.GetEatChance()) {
                    o.Do(Events.EatObject, item);
                    return;
                }
            }
        }

        /// <summary>
        /// 0.51 rounds to 1 alone, and two such parts sum to 1.02, which also rounds to 1.
        /// </summary>
        public float GetFloatDifficulty() { return 0.51f; }
        public bool ChangesWithSize() { return false; }
    }


    /// <summary>
    /// Marks stony coral as prey for StonyCoralEater; value appears only in the tooltip.
    /// </summary>
    public class IsStonyCoral : CareRequirement {

        public int value = 5;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("stonyCoral", string.Empty, SS.Get("stonyCoralSticker", value), 27);
        }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("stonyCoral"));
            spec.AddSearchTag(SS.Get("invertebrate"));
        }
    }

    /// <summary>
    /// Soft-coral counterpart of StonyCoralEater, with the same rules.
    /// </summary>
    public class SoftCoralEater : CareRequirement, EaterReq {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }

        public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
            return SS.Get("softCoralEaterSticker");
        }
        public override void PreDaySummary(ObjectData o) {

            // Prey must be an animal whose stats have isSoftCoral.
            var eatables = GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.animal != null && CheckSatisfies(otherObj, (AnimalStats stat) => stat.isSoftCoral != null));
            foreach (var item in eatables) {
                if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance()) {
                    o.Do(Events.EatObject, item);
                    return;
                }
            }
        }

        public float GetFloatDifficulty() { return 0.51f; }
        public bool ChangesWithSize() { return false; }
    }


    /// <summary>
    /// Marks soft coral as prey; value appears only in the tooltip.
    /// </summary>
    public class IsSoftCoral : CareRequirement {

        public int value = 3;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("softCoral", string.Empty, SS.Get("softCoralSticker", value), 29);
        }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("softCoral"));
            spec.AddSearchTag(SS.Get("invertebrate"));
        }
    }

    /// <summary>
    /// Needs tank volume of at least six times the animal's size.
    /// </summary>
    public class ActiveSwimmer : CareRequirement {

        private static float Bonus = -0.4f;
        private static int Multiplier = 6;

        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            if (o.hosting.hostObject == null) {
                // in water is another animal.
                return 0;
            }
            // Size 5 needs volume 30. Anything smaller gives the full -0.4; unhosted gives 0.
            return (o.hosting.hostObject.tank.GetVolume() >= o.animal.size * Multiplier) ? 0 : Bonus;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            if (o == null) {
                // With no object the sticker uses the starting size; growing species also show the
                // volume needed at maximum size.
                var startingSize = spec.animal.startingSize * Multiplier;
                if (spec.animal.stages.Count > 1) {
                    var endSize = spec.animal.GetMaxSize() * Multiplier;
                    return new StickerData("activeSwimmer", startingSize, SS.Get("activeSwimmerStickerGrower", startingSize, endSize), 31);
                } else {
                    return new StickerData("activeSwimmer", startingSize, SS.Get("activeSwimmerSticker", startingSize), 31);
                }
            } else {
                // Grown animals use the single-size tooltip. Growing ones use the grower tooltip
                // with current and maximum needs and a separate not-met key.
                if (o.animal.IsFullyGrown()) {
                    return GetStickerShowNegOnly(o, "activeSwimmer", Show, ShowIf, "activeSwimmerSticker", (o.animal.size * Multiplier).ToString(), 31);
                } else {
                    return GetStickerShowNegOnlySpecifyNotMet(o, "activeSwimmer", Show, ShowIf, "activeSwimmerStickerGrower", "activeSwimmerStickerNotMet", (o.animal.size * Multiplier).ToString(), (o.GetSpec().animal.GetMaxSize() * Multiplier).ToString(), 31);
                }
            }
        }

        private string Show(ObjectData o) {
            if (o == null) {
                return string.Empty;
            }
            var hostObject = o.hosting.hostObject;
            if (hostObject == null) {
                return string.Empty;
            }
            var vol = o.hosting.hostObject.tank.GetVolume();
            var req = o.animal.size * Multiplier;
            // Volume 24 with size 5 shows "24/30" in negColor; once met it shows "30" in posColor.
            return vol >= req ? req.ToString().ColoriseText(posColor) : ("" + vol + "/" + req).ColoriseText(negColor); // fraction for progress
        }
        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }
        /// <summary>
        /// True only under the full penalty, which the neg-only helpers use to decide on the unmet
        /// line.
        /// </summary>
        public bool ShowIf(ObjectData o) { return GetBonus(o) == Bonus; }

        public override string GetCauseOfDeath() { return SS.Get("noRoomToSwimDeath"); }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("activeSwimmer"));
        }
    }



    /// <summary>
    /// Needs heating; the penalty scales with how far the tank is from fully heated.
    /// </summary>
    public class IsTropical : CareRequirement {

        private static float Bonus = -1f;

        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            if (o.hosting.hostObject == null) {
                // in water is another animal.
                return 0;
            }
            float heating = o.hosting.hostObject.tank.GetHeatingPercentage();
            // Heating 0.6 gives -0.4, heating 1 or more gives 0, and no heating gives -1.
            return (Mathf.Clamp01(1f-heating)) * Bonus;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // ShowIf matches only at exactly -1, so partial heating costs health and fails
            // IsFullyMet without showing the unmet line.
            return GetStickerShowOnly(o, "heating", Show, ShowIf, "tropicalSticker", 5);
        }

        private string Show(ObjectData o) {
            if (o == null) {
                return string.Empty;
            }
            var hostObject = o.hosting.hostObject;
            if (hostObject == null) {
                return string.Empty;
            }
            // The tank supplies the "X of Y" heating text; the null checks cover calls with no
            // object or no host.
            return o.hosting.hostObject.tank.GetHeatingXofY().ColoriseText(negColor);
        }
        
        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }
        /// <summary>
        /// True only with no heating at all, as noted above.
        /// </summary>
        public bool ShowIf(ObjectData o) { return GetBonus(o) == Bonus; }
        public override int GetDifficulty() {
            return 0;
        }
        public override string GetCauseOfDeath() { return SS.Get("waterTooColdDeath"); }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("tropical"));
        }
    }

    /// <summary>
    /// Chilling counterpart of IsTropical, with the same scaling and the same full-penalty-only
    /// display.
    /// </summary>
    public class IsColdwater : CareRequirement {

        private static float Bonus = -1f;

        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            if (o.hosting.hostObject == null) {
                // in water is another animal.
                return 0;
            }
            float cold = o.hosting.hostObject.tank.GetChillingPercentage();
            // Chilling 0.25 gives -0.75; full chilling gives 0.
            return (Mathf.Clamp01(1f - cold)) * Bonus;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return GetStickerShowOnly(o, "chilling", Show, ShowIf, "coldwaterSticker", 5);
        }

        private string Show(ObjectData o) {
            if (o == null) {
                return string.Empty;
            }
            var hostObject = o.hosting.hostObject;
            if (hostObject == null) {
                return string.Empty;
            }
            return o.hosting.hostObject.tank.GetChillingXofY().ColoriseText(negColor);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }
        public bool ShowIf(ObjectData o) { return GetBonus(o) == Bonus; }
        public override int GetDifficulty() {
            return 0;
        }
        public override string GetCauseOfDeath() { return SS.Get("waterTooHotDeath"); }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("coldwater"));
        }
    }
    /// <summary>
    /// Penalised when another species in the host eats the same food item.
    /// </summary>
    public class DislikesFoodCompetitors : CareRequirement {
        private static float Bonus = -0.2f;

        public override float GetBonus() {
            return Bonus;
        }

        public override float GetBonus(ObjectData o) {
            // Any competitor at all gives -0.2.
            return (GetHowMany(o) == 0) ? 0f : Bonus;
        }

        public int GetHowMany(ObjectData o) {
            string eats = o.animal.GetFoodType();
            // if this animal is the only animal that eats this particular food, then no penalty.
            return CountTankmatesThatSatisfy(o, ((ObjectData other) => other.specId != o.specId && CheckSatisfies(other, (AnimalStats stat) => stat.eats != null && stat.eats.item == eats)));
        }


        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // The species must have an Eats requirement, since its item names the tooltip insert.
            return GetStickerShowOnly(o, "dislikesFoodCompetitors", Show, ShowIf, "dislikesFoodCompetitors", SS.Get(spec.animal.stats.eats.item), 34);
        }

        private string Show(ObjectData o) {
            return GetHowMany(o).ToString().ColoriseText(negColor);
        }

        public override bool IsFullyMet(ObjectData o) {
            // Always met, so it never fails IsAllRequirementsMet. Its bonus still lowers health
            // and can be picked by WorstModifierString.
            return true; // we don't need food to satisfy
        }

        public bool ShowIf(ObjectData o) { return GetBonus(o) == Bonus; }

        public override string GetCauseOfDeath() { return SS.Get("foodCompetitionDeath"); }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("dislikesFoodCompetitorsSearch"));
        }
    }


    /// <summary>
    /// Has no sticker and no difficulty.
    /// </summary>
    public class HandleWithCare : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 0; }


    }

    /// <summary>
    /// Rock counterpart of LikesPlants, with the same bonus, unhosted penalty and difficulty
    /// formula.
    /// </summary>
    public class LikesRocks : CareRequirement {

        public int value = 1;

        private static float Bonus = -0.2f;

        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            if (o.hosting.hostObject != null) {
                // Satisfied when the tank's check with the rock-counting functions passes.
                if (o.hosting.hostObject.tank.IsAquascapingSatisfied(TankData.CountLikesRock, TankData.CountHowManyRock)) {
                    return 0f;
                }
            }
            return Bonus;
        }

        public int CalculateReq(ObjectData o) {
            return value;
        }
        public int CalculateReq(ObjectSpec spec) {
            return value;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return AquascapingSticker("rock", spec, o, CalculateReq, CalculateReq, IsFullyMet, 36);
        }
        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }
        public override string GetCauseOfDeath() { return SS.Get("lackOfRockDeath"); }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("searchRockLover"));
        }
        public override int GetDifficulty() {
            return Mathf.FloorToInt((value + 1) / 1.5f);
        }

    }

    /// <summary>
    /// Marks the animal as providing value units of rock.
    /// </summary>
    public class IsRock : CareRequirement {

        public int value = 1;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("rock", value, SS.Get("isAquascapingSticker", value, SS.Get("aquarock"), "rock"), 37);
        }
        public override int GetDifficulty() { return 0; }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("aquarock"));
        }
    }


    /// <summary>
    /// Has no sticker and no difficulty.
    /// </summary>
    public class Communal : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }

        public override int GetDifficulty() { return 0; }

    }

    /// <summary>
    /// Needs a minimum lighting level given by value.
    /// </summary>
    public class Light : CareRequirement {

        public int value = 0;

        /// <summary>
        /// A positive rate that multiplies a negative shortfall, so the live bonus is still zero or
        /// below. The no-argument GetBonus returns it as is.
        /// </summary>
        private static float Bonus = 0.07f;

        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            if (o.hosting.hostObject == null) {
                return 0;
            }
            int lightAmountMissing = GetHowMany(o) - value;
            // Lighting 3 against value 5 gives -2 × 0.07 = -0.14; meeting or exceeding value gives
            // 0.
            return (lightAmountMissing >= 0) ? 0 : Bonus * (lightAmountMissing);
        }
        private int GetHowMany(ObjectData o) {
            if (o.hosting.hostObject != null) {
                return o.hosting.hostObject.tank.GetLighting();
            } else {
                return 0;
            }
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // Shows lighting over value through the coloured X/Y helper.
            return GetStickerReqXofYNew(o, "light", GetHowMany, value, "lightSticker", string.Empty, 5);
        }
        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }
        public override int GetDifficulty() {
            // Integer division: value 7 gives 2 and value 0 gives 1.
            return value / 5 + 1;
        }
        public override string GetCauseOfDeath() { return SS.Get("lackOfLightDeath"); }
        public override void UpdateSearchTags(ObjectSpec spec) {
            // Adds the string as is, without the SS lookup the other tags use.
            spec.AddSearchTag("needsLights");
        }

    }


    /// <summary>
    /// Has no sticker and no difficulty.
    /// </summary>
    public class Explorer : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 0; }

    }

    /// <summary>
    /// Has a sticker and search tag only; default difficulty 1.
    /// </summary>
    public class DeepTankOnly : CareRequirement {
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("midwater", null, SS.Get("deepTankOnlySticker"), 40);
        }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("needsDeepTank"));
        }
    }

    /// <summary>
    /// Lowers the animal's difficulty by 1. The sticker reports the size used for eating checks,
    /// from the species or the live object.
    /// </summary>
    public class Armored : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("armored", null, SS.Get("armoredSticker", o == null ? spec.animal.GetSizeForEating() : o.animal.GetSizeForEating()), 41);
        }

        public override int GetDifficulty() { return -1; }

        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("armored"));
        }

    }

    /// <summary>
    /// Eats any gorgonian animal in the host, with no size limit.
    /// </summary>
    public class GorgonianEater : CareRequirement, EaterReq {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }

        public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
            return SS.Get("gorgonianEaterSticker");
        }
        public override void PreDaySummary(ObjectData o) {
            // Prey must be an animal whose stats have isGorgonian.
            var eatables = GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.animal != null && CheckSatisfies(otherObj, (AnimalStats stat) => stat.isGorgonian != null));
            foreach (var item in eatables) {
                if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance()) {
                    o.Do(Events.EatObject, item);
                    return;
                }
            }
        }

        public float GetFloatDifficulty() { return 0.51f; }
        public bool ChangesWithSize() { return false; }
    }


    /// <summary>
    /// Marks gorgonians as prey; shares the "otherInvert" icon and order 43 with clams and
    /// starfish.
    /// </summary>
    public class IsGorgonian : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("otherInvert", null, SS.Get("gorgonianSticker"), 43);
        }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("gorgonian"));
            spec.AddSearchTag(SS.Get("invertebrate"));
        }
    }

    /// <summary>
    /// Has no sticker and no difficulty.
    /// </summary>
    public class DiseaseResistant : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 0; }
    }

    /// <summary>
    /// Shows a sticker with the "greedy" icon; default difficulty 1.
    /// </summary>
    public class DifficultToFeed : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("greedy", null, SS.Get("difficultToFeedSticker"), 45);
        }
    }

    /// <summary>
    /// Needs a supplement item every few days; the penalty grows as daysUntilNextSupplement falls
    /// below 0.
    /// </summary>
    public class ReqSupplement : CareRequirement {

        /// <summary>
        /// Shown in the tooltip and exposed through GetDays.
        /// </summary>
        private int days = 3;
        private static float BonusPerNotFedDay = 0.25f;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // Tints the supplement name with the supplement item spec's colour.
            var c = Utility.ColorFromHex(SingletonPrefab<Backbone>.instance.store.allObjectSpecs["supplement"].item.color);
            if (o == null || IsFullyMet(o)) {
                return StickerData.Model(null, SS.Get("reqSupplementSticker", Utility.ColoriseText(c, SS.Get("supplement")), days), "supplement", 46);
            } else {
                // The unmet sticker counts down using daysWithoutBeingFed, the same counter as
                // Eats.
                string deathCountdown = DayTick.ToDays(o.animal.daysWithoutBeingFed);
                return StickerData.Model(deathCountdown.ColoriseText(negColor), SS.Get("reqSupplementSticker", Utility.ColoriseText(c, SS.Get("supplement")), days)
                    + "\n" + SS.Get("reqSupplementStickerHungry").ColoriseText(negColor), "supplement", 46);
            }
        }

        public override float GetBonus(ObjectData o) {
            // Clamped to -4 to 0: -2 gives -0.5, -4 or lower gives -1, and any positive count
            // gives 0.
            return Mathf.Clamp(o.animal.daysUntilNextSupplement, -4, 0) * BonusPerNotFedDay;
        }
        public override bool IsFullyMet(ObjectData o) { return GetBonus(o) == 0; }
        public override void PreDaySummary(ObjectData o) {
            // Lowers the counter only while it is positive, so this method alone never takes it
            // below 0.
            if (o.animal.daysUntilNextSupplement > 0) {
                o.animal.daysUntilNextSupplement -= 1;
            }
        }
        internal int GetDays() {
            return days;
        }
        public override string GetCauseOfDeath() { return SS.Get("lackOfSupplementDeath"); }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("supplement"));
        }
    }


    /// <summary>
    /// Needs a tank whose IsKreisel check passes; otherwise the penalty is -0.66.
    /// </summary>
    public class NeedsKreisel : CareRequirement {

        static float Bonus = -0.66f;

        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            if (o.hosting.hostObject == null) {
                return 0f;
            }
            // Unhosted gives 0, hosted in a non-kreisel tank gives the full penalty.
            return o.hosting.hostObject.tank.IsKreisel() ? 0f : Bonus;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return GetStickerShowOnly(o, "needsKreisel", Show, ShowIf, "needsKreiselSticker", 47);
        }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        /// <summary>
        /// The sticker text is an "x" in negColor, shown only when unmet.
        /// </summary>
        public string Show(ObjectData o) { return "x".ColoriseText(negColor); }
        public bool ShowIf(ObjectData o) { return GetBonus(o) == Bonus; }
        public override int GetDifficulty() { return 1; }
        public override string GetCauseOfDeath() { return SS.Get("lackOfKreiselDeath"); }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("needsKreisel"));
        }

    }

    /// <summary>
    /// Penalised when any other animal in the host has a different second tag.
    /// </summary>
    public class CongenersOnly : CareRequirement {

        static float Bonus = -0.4f;

        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            return GetHowManyOthers(o) > 0 ? Bonus : 0f;
        }

        public int GetHowManyOthers(ObjectData o) {

            // Non-animals and objects without a second tag are ignored, but o's own spec must have
            // one.
            return CountTankmatesThatSatisfy(o, (ObjectData other) => other.animal != null && other.GetSpec().tags.Count > 1 && other.GetSpec().tags[1] != o.GetSpec().tags[1]);
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return GetStickerShowOnly(o, "congenersOnly", Show, ShowIf, "congenersOnlySticker", SS.Get(spec.tags[1]), 48);
        }

        /// <summary>
        /// Shows the number of other-group animals.
        /// </summary>
        public string Show(ObjectData o) { return GetHowManyOthers(o).ToString().ColoriseText(negColor); }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o) == 0;
        }

        public bool ShowIf(ObjectData o) { return GetBonus(o) == Bonus; }

        public override int GetDifficulty() { return 2; }
        public override string GetCauseOfDeath() { return SS.Get("stressOfOtherSpeciesDeath"); }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("congenersOnly"));
        }
    }

    /// <summary>
    /// Needs a tank whose IsRounded check passes.
    /// </summary>
    public class NeedsRounded : CareRequirement {

        static float Bonus = -0.4f;

        public override float GetBonus() {
            return Bonus;
        }
        public override float GetBonus(ObjectData o) {
            if (o.hosting.hostObject == null) {
                return 0f;
            }
            // Unhosted gives 0, hosted in a non-rounded tank gives -0.4.
            return o.hosting.hostObject.tank.IsRounded() ? 0f : Bonus;
        }

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return GetStickerShowOnly(o, "needsRounded", Show, ShowIf, "needsRoundedSticker", 49);
        }

        public string Show(ObjectData o) { return "x".ColoriseText(negColor); }

        public override bool IsFullyMet(ObjectData o) {
            return GetBonus(o)==0;
        }

        public bool ShowIf(ObjectData o) { return GetBonus(o) == Bonus; }

        public override int GetDifficulty() { return 2; }
        public override string GetCauseOfDeath() { return SS.Get("lackOfRoundedDeath"); }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("needsRounded"));
        }

    }

    /// <summary>
    /// Has no sticker; adds 4 to difficulty.
    /// </summary>
    public class BottomFed : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 4; }
    }

    /// <summary>
    /// Has no sticker and no difficulty.
    /// </summary>
    public class SusceptibleToDisease : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 0; }

    }

    /// <summary>
    /// Has no sticker; adds 2 to difficulty.
    /// </summary>
    public class StickFed : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 2; }

    }

    /// <summary>
    /// Has no sticker and no difficulty.
    /// </summary>
    public class ExtraCold : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }

        public override int GetDifficulty() { return 0; }

    }

    /// <summary>
    /// Has no sticker and no difficulty.
    /// </summary>
    public class ExudesPoison : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 0; }

    }

    /// <summary>
    /// Has no sticker and no difficulty.
    /// </summary>
    public class Delicate : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 0; }
    }

    /// <summary>
    /// Has no sticker and no difficulty.
    /// </summary>
    public class OpenSpace : CareRequirement {


        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 0; }
    }

    /// <summary>
    /// Requires a feeding skill level given by value.
    /// </summary>
    public class NeedsFeedingSkill : CareRequirement {

        public int value;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            // The sprite name doubles as the prefix of the tooltip key, so value 2 uses "skill_2"
            // and "skill_2Sticker".
            var spriteName = "skill_" + value;
            return new StickerData(spriteName, null, SS.Get(spriteName + "Sticker", SS.Get("feedingSkill")), 58);
        }

        /// <summary>
        /// value 2 gives 5, and value 0 still gives 1.
        /// </summary>
        public override int GetDifficulty() { return value * 2 + 1; }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("skillRequired"));
        }
        public override void Load(ObjectSpec spec) {
            // Adds the same "skill_" tag to the species' tag list each time Load runs.
            spec.tags.Add("skill_" + value);
        }
    }

    /// <summary>
    /// Shows value in the tooltip; default difficulty 1.
    /// </summary>
    public class IncreaseCoralGrowth : CareRequirement {

        public int value;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("stonyCoral", null, SS.Get("increaseCoralGrowthSticker", value), 59);
        }
    }

    /// <summary>
    /// Holds a string value with no sticker and no difficulty.
    /// </summary>
    public class LikesFishWhoEat : CareRequirement {

        public string value;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }

        public override int GetDifficulty() { return 0; }
    }
    /// <summary>
    /// Holds a string value with no sticker and no difficulty.
    /// </summary>
    public class HatesSharingWith : CareRequirement {

        public string value;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 0; }
    }
    /// <summary>
    /// value names the required companion; it is used only in the cause-of-death text.
    /// </summary>
    public class NeedsToShareWith : CareRequirement {

        public string value;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }

        public override int GetDifficulty() { return 0; }

        public override string GetCauseOfDeath() {
            // Fills the generic lack-of-X message with the localised value.
            return SS.Get("lackOfXDeath",SS.Get(value));
        }

    }

    /// <summary>
    /// Has no sticker and no difficulty.
    /// </summary>
    public class Escapologist : CareRequirement {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
        public override int GetDifficulty() { return 0; }
    }

    /// <summary>
    /// Has no sticker; adds 10 to difficulty, the largest fixed amount in this file.
    /// </summary>
    public class NeedsMotorisedFeeder : CareRequirement {

         public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }

        public override int GetDifficulty() { return 10; }
    }

    /// <summary>
    /// Has a soft-coral icon sticker and invertebrate tags; value is not read by the code shown.
    /// </summary>
    public class IsAnemone : CareRequirement {

        public int value = 4;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("softCoral", string.Empty, SS.Get("anemoneSticker"), 65);
        }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("anemone"));
            spec.AddSearchTag(SS.Get("invertebrate"));
        }
    }

    // acts like an or operator on eaters
    public class Eater : CareRequirement {
        /// <summary>
        /// Built in Load from the non-null eater fields. It stays null until then, so GetSticker,
        /// PreDaySummary and GetDifficulty all need Load first.
        /// </summary>
        HashSet<EaterReq> eaterTypes;
        public FishEater fishEater;
        public CrustaceanEater crustaceanEater;
        public StarfishEater starfishEater;
        public StonyCoralEater stonyCoralEater;
        public SoftCoralEater softCoralEater;
        public ClamEater clamEater;
        public GorgonianEater gorgonianEater;

        public override void Load(ObjectSpec spec) {
            eaterTypes = new HashSet<EaterReq>();
            // Only public fields are scanned, so the private eaterTypes set is never picked up.
            foreach (var field in this.GetType().GetFields()) {
                var a = field.GetValue(this) as EaterReq;
                if (a != null) {
                    eaterTypes.Add(a);
                }
            }
        }


        /// <summary>
        /// One combined sticker. It lists each eater's tooltip at the current or starting size,
        /// then for still-growing animals adds a fully-grown section for eaters whose reach grows
        /// with size.
        /// </summary>
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            string staticTooltip = SS.Get("dangerToSticker");

            foreach (var item in eaterTypes) {
                staticTooltip += "\n" + item.GetTooltip(o, spec, false);
            }

            // Applies to species views with more than one stage, or to live animals not yet fully
            // grown.
            if ((o == null && spec.animal.stages.Count > 1) || (o != null && !o.animal.IsFullyGrown())) {
                bool m = true;
                foreach (var item in eaterTypes) {
                    if (item.ChangesWithSize()) {
                        // Adds the section heading once, before the first size-dependent entry.
                        if (m) {
                            staticTooltip += "\n\n" + SS.Get("dangerToStickerFullyGrown");
                            m = false;
                        }
                        staticTooltip += "\n" + item.GetTooltip(o, spec, true);
                    }
                }
            }

            return new StickerData("dangerto", null, staticTooltip, 99);
        }

        /// <summary>
        /// Each eater part makes its own daily attempt, so one animal can eat one prey of each kind
        /// per day.
        /// </summary>
        public override void PreDaySummary(ObjectData o) {
            foreach (var item in eaterTypes) {
                item.PreDaySummary(o);
            }
        }

        public override int GetDifficulty() { 
            // Sums each part's float difficulty then rounds: fish 2 plus crustacean 1 gives 3, and
            // stony 0.51 plus soft 0.51 gives 1.02, which rounds to 1.
            var sum = 0f;
            foreach (var item in eaterTypes) {
                sum += item.GetFloatDifficulty();
            }
            return Mathf.RoundToInt(sum); 
        }

        // To change behaviour when added to microbe tank
        internal bool EatsSomething() {
            // Checks only the fish, crustacean and starfish parts; the coral, clam and gorgonian
            // parts do not count.
            return this.fishEater != null || this.crustaceanEater != null || this.starfishEater != null;
        }
    }

    /// <summary>
    /// Eats any clam animal in the host, with no size limit.
    /// </summary>
    public class ClamEater : CareRequirement, EaterReq {

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }

        public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
            return SS.Get("clamEaterSticker");
        }
        public override void PreDaySummary(ObjectData o) {
            // Prey must be an animal whose stats have isClam.
            var eatables = GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.animal != null && CheckSatisfies(otherObj, (AnimalStats stat) => stat.isClam != null));
            foreach (var item in eatables) {
                if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance()) {
                    o.Do(Events.EatObject, item);
                    return;
                }
            }
        }

        public float GetFloatDifficulty() { return 0.51f; }
        public override void UpdateSearchTags(ObjectSpec spec) {
            // Adds the same "clam" tag as IsClam.
            spec.AddSearchTag(SS.Get("clam"));
        }
        public bool ChangesWithSize() { return false; }
    }

    /// <summary>
    /// Marks clams as prey for ClamEater.
    /// </summary>
    public class IsClam : CareRequirement {
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("otherInvert", null, SS.Get("clamSticker"), 43);
        }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("clam"));
            spec.AddSearchTag(SS.Get("invertebrate"));
        }
    }

    /// <summary>
    /// Eats starfish tankmates up to 0.51 of its own size. Unlike the fish and crustacean eaters,
    /// it neither skips growth days nor excludes its own species.
    /// </summary>
    public class StarfishEater : CareRequirement, EaterReq {

        float sizeRatio = 0.51f;

        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }

        public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
            return GetStickerEater(o, spec, "starfish", sizeRatio, fullyGrown);
        }
        public override void PreDaySummary(ObjectData o) {
            // Prey must be an animal within floor(own size × 0.51) whose stats have isStarfish.
            var eatables = GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.animal != null && otherObj.animal.GetSizeForEating() <= MaxEatSize(o, sizeRatio) && CheckSatisfies(otherObj, (AnimalStats stat) => stat.isStarfish != null));
            foreach (var item in eatables) {
                if (o.model.RandomRange(0f,1f) < o.model.gameParameters.GetEatChance()) {
                    o.Do(Events.EatObject, item);
                    return;
                }
            }
        }

        public float GetFloatDifficulty() { return 0.51f; }
        /// <summary>
        /// True, so its fully-grown reach appears in Eater's second tooltip section.
        /// </summary>
        public bool ChangesWithSize() { return true; }
    }

    /// <summary>
    /// Marks starfish as prey for StarfishEater.
    /// </summary>
    public class IsStarfish : CareRequirement {
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return new StickerData("otherInvert", null, SS.Get("starfishSticker"), 43);
        }
        public override void UpdateSearchTags(ObjectSpec spec) {
            spec.AddSearchTag(SS.Get("starfish"));
            spec.AddSearchTag(SS.Get("invertebrate"));
        }
    }

    /// <summary>
    /// Has no sticker; default difficulty 1.
    /// </summary>
    public class PrestigeTalk : CareRequirement {
        public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
            return null;
        }
    }

    /// <summary>
    /// The members Eater calls on each part. Every eater class satisfies PreDaySummary through its
    /// CareRequirement override.
    /// </summary>
    public interface EaterReq {
        void PreDaySummary(ObjectData o);
        string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown);
        float GetFloatDifficulty();
        bool ChangesWithSize();
    }

    #endregion

}
