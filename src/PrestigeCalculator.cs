/*
 * Decides, with the model's random rolls, which prestige thoughts a guest has about a generator
 * object such as a tank. GetPrestigeData walks the objects hosted on the generator and merges
 * every animal or scenery item of the same spec into one ChanceData. It then rolls each spec once
 * for a sick, new, already-seen or boring thought, reading and updating the SeenHistory counts.
 * Once the player's rank is above 1, tanks can also earn penalties for lacking built-in rock or
 * contained objects. Handlers of AddPrestigeData may append to the list before it is returned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PrestigeCalculator
{
    /// <summary>
    /// Accumulates one spec's highest prestige value, highest sickness chance, specimen count and
    /// first base chance; Finish must run exactly once before chance is read.
    /// </summary>
    public class ChanceData
    {
        public int value;
        public int chance;
        public int negChance;
        public int howMany;
        /// <summary>
        /// Number of noticed sightings a spec may have before repeats turn negative.
        /// </summary>
        public int boredLimit = 3;
        public float multiplier = 1f;

        internal void Finish()
        {
            // Adds the group bonus and caps the result at 100; for example, base 20 with three
            // specimens at multiplier 1 adds 100 - 600/8 = 25, giving 45.
            chance = Mathf.Min(100, chance + CalculateAddOnChance(howMany, multiplier));
        }
    }

    public const float SceneryMultiplier = 0.5f;

    const int ConspecificAddition = 20;
    const float Power = 0.2f;
    const float Scale = 3.5f;
    const int StretchFactor = 6;

    public static List<PrestigeData> GetPrestigeData(ObjectData generator, ObjectData guest, SeenHistory seen)
    {
        var datas = new List<PrestigeData>();
        var chanceMap = new AutoDictionary<ObjectSpec, ChanceData>();
        bool hasImmobileRock = false;
        bool hasContained = false;
        // Non-animals sort first at -1 and animals follow from smallest to largest, so each animal
        // spec's base chance comes from its smallest counted specimen.
        foreach (var child in generator.hosting.GetObjectsHostedOnMe().OrderBy((ObjectData o) => o.animal == null ? -1 : o.animal.sizeOrFoodAmount))
        {
            // Found a live animal; set chance values
            if (child.animal != null)
            {
                AddChanceAndValueAnimal(child, chanceMap);
            }
            // Found an aquascaping object; set chance values
            else if (child.aquascaping != null)
            {
                AddChanceAndValueScenery(child, chanceMap);
            }
            // Check if the tank has any built in immobiles e.g. rocks
            if (child.immobile != null && !child.hosting.IsExternallyHosted())
            {
                hasImmobileRock = true;
            }
            // Check if the tank has any contained objects
            if (child.contained != null)
            {
                hasContained = true;
            }
        }

        foreach (var spec in chanceMap.Keys)
        {
            // Each spec gets at most one entry; a null result means the guest did not notice it.
            AddToList(datas, Unique(generator, guest, seen, chanceMap[spec], spec));
        }
        // Only tanks above rank 1 face these penalties, and each penalty is a separate roll
        // against the negative chance built from ConspecificAddition.
        if (generator.tank != null && generator.model.playerData.resources.rankNumber > 1)
        {
            if (!hasImmobileRock && !generator.tank.IsNoSceneryOK() &&
                Check(generator, generator.model.gameParameters.GetNegPrestigeChance(ConspecificAddition)))
            {
                AddToList(datas, new PrestigeData(-1, "noScenery".Get(generator.name), generator, guest));
            }
            if (!hasContained && Check(generator, generator.model.gameParameters.GetNegPrestigeChance(ConspecificAddition)))
            {
                AddToList(datas, new PrestigeData(-1, "noAnimals".Get(generator.name), generator, guest));
            }
        }

        generator.Do(Events.AddPrestigeData, datas, guest, seen);
        return datas;
    }

    /// <summary>
    /// The sickness roll comes first and wins outright; otherwise a positive roll decides whether
    /// the spec is noticed, and null is returned when it is not.
    /// </summary>
    static PrestigeData Unique(ObjectData generator, ObjectData guest, SeenHistory seen, ChanceData cd, ObjectSpec spec)
    {
        cd.Finish();
        if (cd.negChance > 0 &&
            Check(generator, generator.model.gameParameters.GetNegPrestigeChance(cd.negChance)))
        {
            // The sickness penalty is a third of the value, but at least 1: value 10 gives -3 and
            // value 2 gives -1.
            return new PrestigeData(Mathf.Min(-1, -cd.value / 3), "looksIll".Get(spec.id.Get()), generator, guest);
        }
        if (Check(generator, generator.model.gameParameters.GetPosPrestigeChance(cd.chance)))
        {
            PrestigeData data;
            int count;
            // A first sighting stores a count of 1 and gives the full value. With boredLimit 3,
            // the second and third sightings give 0 and later ones give -1, because each noticed
            // sighting raises the count.
            if (!seen.unique.TryGetValue(spec.id, out count))
            {
                data = new PrestigeData(cd.value, "unique".Get(spec.id.Get()), generator, guest);
                seen.unique[spec.id] = 1;
            }
            else
            {
                if (count < cd.boredLimit)
                {
                    data = new PrestigeData(0, "alreadySeen".Get(spec.id.Get()), generator, guest);
                }
                else
                {
                    data = new PrestigeData(-1, "boredOfSeeing".Get(spec.id.Get()), generator, guest);
                }
                seen.unique[spec.id]++;
            }
            return data;
        }
        return null;
    }

    static void AddChanceAndValueAnimal(ObjectData child, AutoDictionary<ObjectSpec, ChanceData> chance)
    {
        var addition = chance[child.GetSpec()];
        var stats = child.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats.prestige == null || stats.prestige.value == 0)
        {
            return;
        }
        // Across specimens of one spec, the worst health-based chance and the highest value are
        // kept.
        var myMax = GetNegativePrestigeChance(child);
        if (myMax > 0)
        {
            addition.negChance = Mathf.Max(addition.negChance, myMax);
        }
        addition.value = Mathf.Max(stats.prestige.value, addition.value);
        if (addition.howMany == 0)
        {
            // Species that dislike their own kind or relatives get ConspecificAddition added to
            // their base chance.
            addition.chance = CalculateBaseChance(child.animal.sizeOrFoodAmount,
                stats.dislikesConspecifics != null || stats.dislikesCongeners != null);
            addition.howMany = 1;
        }
        else
        {
            addition.howMany++;
        }
    }

    static void AddChanceAndValueScenery(ObjectData child, AutoDictionary<ObjectSpec, ChanceData> chance)
    {
        var addition = chance[child.GetSpec()];
        // This is set before the prestige check, so it holds even for scenery whose value turns
        // out to be zero.
        addition.boredLimit = 999;
        var stats = child.Get<AnimalStats>(Events.GetAnimalStats);
        if (stats.prestige == null || stats.prestige.value == 0)
        {
            return;
        }
        addition.value = Mathf.Max(stats.prestige.value, addition.value);
        if (addition.howMany == 0)
        {
            addition.chance = CalculateBaseChance(child.aquascaping.GetEquivalentSize(), false, SceneryMultiplier);
            addition.howMany = 1;
            // Finish reuses this multiplier, so scenery's group bonus is halved as well.
            addition.multiplier = SceneryMultiplier;
        }
        else
        {
            addition.howMany++;
        }
    }

    /// <summary>
    /// Uses the same formula as a finished ChanceData, for callers outside this class.
    /// </summary>
    internal static int GetPrestigeChance(int size, int howMany, bool isDislikeCon, float multiplier = 1.0f)
    {
        return Mathf.Min(100, CalculateBaseChance(size, isDislikeCon, multiplier)
                + CalculateAddOnChance(howMany, multiplier));
    }

    static int CalculateBaseChance(int size, bool isDislikeCon, float multiplier = 1.0f)
    {
        // The chance grows with the fifth root of size: size 32 gives 100*2/3.5 = 57, plus 20 if
        // the animal dislikes its kind, and size 1 gives 28.
        return (int)(multiplier * 100 * Mathf.Pow(size, Power) / Scale + multiplier * (isDislikeCon ? ConspecificAddition : 0));
    }

    static int CalculateAddOnChance(int howMany, float multiplier)
    {
        // The bonus climbs toward 100 as the group grows: 1 specimen gives 0, 2 give 15 and 7 give
        // 50. StretchFactor controls how slowly it climbs.
        return (int)(multiplier * (100 - 600 / (StretchFactor + howMany - 1)));
    }

    public static int GetNegativePrestigeChance(ObjectData child)
    {
        // Scales the configured chance by how far health lies below the threshold, as a fraction
        // of that threshold, and never goes below 0.
        return Mathf.Max(0, Mathf.RoundToInt(
            (child.model.gameParameters.GetNegPrestigeHealth() - child.animal.GetPercentageHealth()) /
            child.model.gameParameters.GetNegPrestigeHealth() * child.model.gameParameters.GetNegPrestigeHealthChance()));
    }

    static bool Check(ObjectData any, int in100)
    {
        // Passes when the model's roll from 0 to 100 falls under in100, so in100 works as a
        // percent chance.
        return any.model.RandomRange(0, 100) < in100;
    }

    static void AddToList(List<PrestigeData> list, PrestigeData pd)
    {
        if (pd != null)
        {
            list.Add(pd);
        }
    }
}
