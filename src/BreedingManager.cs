/*
 * Breeds two animals chosen in two separate calls: the first is held, and the second triggers
 * breeding, with the offspring placed on the first animal's host. The offspring's spec is cached
 * in the model's dynamic specs under a key built from both parents' spec ids. Each ordered pair of
 * species is therefore generated, loaded and cost-recorded only once, then reused. Init must run
 * first, because the model supplies the spec store and the placement.
 */
using Newtonsoft.Json;
using UnityEngine;
using System.Linq;

public class BreedingManager
{
    private Model m;
    /// <summary>
    /// Holds the animal from the previous call while it waits for a partner. It is cleared after
    /// each breed.
    /// </summary>
    private ObjectData firstToBreed;

	public BreedingManager() {

	}
	public void Init(Model m)
    {
        this.m = m;
    }

    internal void BreedAnimal(ObjectData o)
    {
        // A non-animal is rejected without touching firstToBreed, so an earlier pick stays
        // selected.
        if (!o.HasSpec("animal"))
        {
            Debug.Log("Cannot breed non-animals!");
            return;
        }
        if(firstToBreed == null)
        {
            firstToBreed = o;
            return;
        }
        // Picking the held animal again returns without clearing it, so it stays selected.
        if(firstToBreed == o)
        {
            Debug.Log("Cannot breed an animal with itself!");
            return;
        }
        Debug.Log("Breeding {0} with {1}!".Insert(firstToBreed.name, o.name));
        BreedTogether(firstToBreed, o);

        firstToBreed = null;
    }

    private void BreedTogether(ObjectData a, ObjectData b)
    {
        ObjectSpec breedSpec = CombineSpecs(a.GetSpec(), b.GetSpec());

        m.CreatePlaceableOnHost(a.hosting.hostObject, breedSpec);
    }

    private ObjectSpec CombineSpecs(ObjectSpec a, ObjectSpec b)
    {
        int key = CreateCombinedId(a.id, b.id);
        string specid = key.ToString();
        ObjectSpec returnValue;
        if (!m.dynamicSpecs.TryGetValue(specid, out returnValue))
        {
            // No spec for that choice has been created before. Generate a new one and add it to dynamic specs.
            Debug.Log("Generating new spec for the first time: " + specid);
            // The new spec is a clone of the first parent's spec, with a merged hue and a fixed
            // pattern texture.
            returnValue = GenerateBreedingSpec(a, b, key, specid);
            returnValue.Load();

			m.dynamicSpecs[specid] = returnValue;
            m.costData.RecordCost(returnValue);
        }
        else
        {
            Debug.Log("Getting existing spec from store: " + specid);
        }
        return returnValue;
    }

    private ObjectSpec GenerateBreedingSpec(ObjectSpec a, ObjectSpec b, int key, string specId)
    {
        // Create a clone of ObjectSpec a.
        ObjectSpec returnValue = a.CloneSpec();
        returnValue.id = specId;

        float ahue = a.fbx.baseHue + a.fbx.hueShift;
        float bhue = b.fbx.baseHue + b.fbx.hueShift;

        float newHue;
        // If the hues are close, take the average. If not, average them across the wrap-around.
        if (Mathf.Abs(ahue - bhue) <= 0.5)
        {
            newHue = (ahue + bhue) / 2;
        }
        else
        {
            // Hues more than half a turn apart are averaged across the wrap. For example, 0.9 and
            // 0.1 give (0.9 + 0.1 + 1) / 2 - 1 = 0, while the close hues 0.2 and 0.4 give 0.3
            // above.
            newHue = (ahue + bhue + 1)/2 - 1;
        }

        returnValue.fbx.hueShift = newHue - returnValue.fbx.baseHue;

        returnValue.fbx.patternTexture = "fishpattern_strips";

        return returnValue;
    }

    private int CreateCombinedId(string id1, string id2)
    {
        // Order matters: swapping the parents gives a different key, and so a different spec. For
        // example, GetKey("ab") is 97 * 31 + 98 = 3105.
        return GetKey(id1) * 32 + GetKey(id2);
    }

    private int GetKey(string id)
    {
        int hash = 0;
        foreach (char c in id)
        {
            hash = hash * 31 + c;
        }

        return hash;
    }
}
