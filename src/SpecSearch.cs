/*
 * Filters the object specs that have a menu tag by a space-separated query. Each term is either a
 * conditional, comparing size, water quality or placed count to an integer, or plain text matched
 * as a substring of a spec's search tags; the sets matched by the terms are then intersected. Init
 * runs lazily on the first Search and reads the localized keywords and the spec list once, and
 * per-term results are cached across calls except for count filters.
 */
using System;
using System.Collections.Generic;

public class SpecSearch
{
    /// <summary>
    /// Snapshot of store specs with a menu tag, taken once in Init; specs added to the store later
    /// are not searched.
    /// </summary>
    private List<ObjectSpec> menuSpecs;
    /// <summary>
    /// Maps a term's text to the specs it matched; shared by all Search calls on this instance.
    /// </summary>
    private Dictionary<string, HashSet<ObjectSpec>> cache = new Dictionary<string, HashSet<ObjectSpec>>();
    /// <summary>
    /// Search returns this very set, so a set a caller holds is cleared and refilled by the next
    /// Search.
    /// </summary>
    private HashSet<ObjectSpec> final = new HashSet<ObjectSpec>();

    private bool init;
    /// <summary>
    /// Localized, lower-cased keywords for size, water quality and count, read once in Init in the
    /// language current at the first search.
    /// </summary>
    private string size;
    private string waterQuality;
    private string count;

    /// <summary>
    /// Keyword, then operator text, to the comparison that tests one spec against the parsed
    /// integer.
    /// </summary>
    private AutoDictionary<string, Dictionary<string, Func<ObjectSpec, int, bool>>> specialLookup;
    private HashSet<string> cannotCacheTerms;

    internal HashSet<ObjectSpec> Search(string search)
    {
        final.Clear();

        Init();

        // Localized keywords are swapped for digit placeholders before the split and restored
        // afterwards, so a keyword that contains a space still stays in one term.
        AdaptSearch(ref search);
        var terms = search.Split(' ');
        // An empty query returns the empty set; a query of only spaces splits into empty terms,
        // which are skipped, so it also returns empty.
        if (search == string.Empty) { return final; }

        AdaptTerms(terms);

        var checks = new List<HashSet<ObjectSpec>>();

        Func<ObjectSpec, int, bool> check = null;
        Dictionary<string, Func<ObjectSpec, int, bool>> testLookup = null;
        int value = 0;
        foreach (var term in terms)
        {
            if (term == string.Empty) { continue; }
            HashSet<ObjectSpec> foundSpecs;
            if (!cache.TryGetValue(term, out foundSpecs))
            {
                foundSpecs = new HashSet<ObjectSpec>();
                string[] parts = null;
                // The full-width colon is accepted as an alternative to ':', and two-character
                // operators are tested before their one-character forms, so size<=3 is not read as
                // size<3 or size=3.
                if (term.Contains(":"))
                {
                    parts = term.Split(':');
                    // The text before the operator must be a registered keyword and the text after
                    // it must parse as an int; otherwise check stays null and the whole term falls
                    // back to tag matching.
                    if (specialLookup.TryGetValue(parts[0], out testLookup) && int.TryParse(parts[1], out value))
                    {
                        check = testLookup[":"];
                    }
                    else
                    {
                        check = null;
                    }
                }
                else if (term.Contains("："))
                {
                    parts = term.Split('：');
                    if (specialLookup.TryGetValue(parts[0], out testLookup) && int.TryParse(parts[1], out value))
                    {
                        check = testLookup["："];
                    }
                    else
                    {
                        check = null;
                    }
                }
                else if (term.Contains("<="))
                {
                    // Splitting on both '<' and '=' leaves an empty string between them, so
                    // 'size<=3' gives ['size', '', '3'] and the number sits in parts[2].
                    parts = term.Split('<', '=');
                    if (specialLookup.TryGetValue(parts[0], out testLookup) && int.TryParse(parts[2], out value))
                    {
                        check = testLookup["<="];
                    }
                    else
                    {
                        check = null;
                    }
                }
                else if (term.Contains(">="))
                {
                    parts = term.Split('>', '=');
                    if (specialLookup.TryGetValue(parts[0], out testLookup) && int.TryParse(parts[2], out value))
                    {
                        check = testLookup[">="];
                    }
                    else
                    {
                        check = null;
                    }
                }
                else if (term.Contains("<"))
                {
                    parts = term.Split('<');
                    if (specialLookup.TryGetValue(parts[0], out testLookup) && int.TryParse(parts[1], out value))
                    {
                        check = testLookup["<"];
                    }
                    else
                    {
                        check = null;
                    }
                }
                else if (term.Contains(">"))
                {
                    parts = term.Split('>');
                    if (specialLookup.TryGetValue(parts[0], out testLookup) && int.TryParse(parts[1], out value))
                    {
                        check = testLookup[">"];
                    }
                    else
                    {
                        check = null;
                    }
                }
                else if (term.Contains("="))
                {
                    parts = term.Split('=');
                    if (specialLookup.TryGetValue(parts[0], out testLookup) && int.TryParse(parts[1], out value))
                    {
                        check = testLookup["="];
                    }
                    else
                    {
                        check = null;
                    }
                }
                else
                {
                    // A term with no operator is plain text.
                    check = null;
                }

                foreach (var s in menuSpecs)
                {
                    // conditionals always shortcut if there's a parsing error, which means
                    // that otherwise regular searches are done.
                    if (check != null)
                    {
                        // A conditional tests every menu spec with the parsed value; tag text is
                        // not consulted.
                        if (check(s, value) == true)
                        {
                            foundSpecs.Add(s);
                        }
                    }
                    else
                    {
                        foreach (var tag in s.GetSearchTags())
                        {
                            // Substring match, so 'sh' matches a tag 'shark'; a spec with several
                            // matching tags is added once, since the set ignores duplicates.
                            if (tag.Contains(term))
                            {
                                foundSpecs.Add(s);
                            }
                        }
                    }
                }

                // Placed counts change during play, so count filters are recomputed every time and
                // are never cached. Size and water quality results depend only on the specs, so
                // they are kept. Empty results are not kept, so their term type is always known.
                if (foundSpecs.Count > 0 && (parts == null || parts.Length < 1 || !cannotCacheTerms.Contains(parts[0])))
                {
                    cache[term] = foundSpecs;
                }
            }

            // A plain word that matched nothing is dropped and cannot empty the result, while a
            // conditional that matched nothing is kept and empties it. Example: 'shark xyz'
            // returns the shark matches; 'shark size>999' returns nothing when no size exceeds
            // 999.
            if (foundSpecs.Count > 0 || check != null) checks.Add(foundSpecs);
        }

        bool first = true;
        foreach (var hs in checks)
        {
            // The first set is unioned in and every later set is intersected, so an earlier
            // filter that matched nothing keeps the result empty.
            if (first)
            {
                first = false;
                final.UnionWith(hs);
            }
            else
            {
                final.IntersectWith(hs);
            }
        }

        return final;
    }

    const string SIZEKEY = "104710";
    const string WATERQUALITYKEY = "943723";
    private void AdaptSearch(ref string search)
    {
        search = search.Replace(waterQuality, WATERQUALITYKEY);
        search = search.Replace(size, SIZEKEY);
    }

    private void AdaptTerms(string[] terms)
    {
        // Restores the localized keyword in every term, so the keys in specialLookup match again.
        for (int i = 0; i < terms.Length; i++)
        {
            terms[i] = terms[i].Replace(WATERQUALITYKEY, waterQuality);
            terms[i] = terms[i].Replace(SIZEKEY, size);
        }
    }

    private void Init()
    {
        // Runs once per instance; later calls reuse the same specs and keywords.
        if (init) { return; }

        menuSpecs = new List<ObjectSpec>();

        foreach (var spec in Backbone.instance.store.allObjectSpecs.Values)
        {
            if (spec.GetMenuTag() != null)
            {
                menuSpecs.Add(spec);
            }
        }

        size = SS.Get("searchSize").ToLowerInvariant();
        waterQuality = SS.Get("searchWaterQuality").ToLowerInvariant();
        count = SS.Get("searchCount").ToLowerInvariant();

        specialLookup = new AutoDictionary<string, Dictionary<string, Func<ObjectSpec, int, bool>>>();
        // The colon, the full-width colon and '=' all map to equality.
        specialLookup[size][":"] = SizeEqual;
        specialLookup[size]["："] = SizeEqual;
        specialLookup[size]["="] = SizeEqual;
        specialLookup[size]["<"] = SizeLessThan;
        specialLookup[size]["<="] = SizeLessThanOrEqualTo;
        specialLookup[size][">"] = SizeGreaterThan;
        specialLookup[size][">="] = SizeGreaterThanOrEqualTo;

        specialLookup[waterQuality][":"] = WQEqual;
        specialLookup[waterQuality]["："] = WQEqual;
        specialLookup[waterQuality]["="] = WQEqual;
        specialLookup[waterQuality]["<"] = WQLessThan;
        specialLookup[waterQuality]["<="] = WQLessThanOrEqualTo;
        specialLookup[waterQuality][">"] = WQGreaterThan;
        specialLookup[waterQuality][">="] = WQGreaterThanOrEqualTo;

        specialLookup[count][":"] = CEqual;
        specialLookup[count]["："] = CEqual;
        specialLookup[count]["="] = CEqual;
        specialLookup[count]["<"] = CLessThan;
        specialLookup[count]["<="] = CLessThanOrEqualTo;
        specialLookup[count][">"] = CGreaterThan;
        specialLookup[count][">="] = CGreaterThanOrEqualTo;

        cannotCacheTerms = new HashSet<string>();
        // Terms whose text before the operator is in this set skip the cache.
        cannotCacheTerms.Add(count);

        init = true;
    }

    bool SizeEqual(ObjectSpec spec, int value)
    {
        // Specs without an animal never match any size comparison.
        return spec.animal != null && spec.animal.GetMaxSize() == value;
    }

    bool SizeGreaterThanOrEqualTo(ObjectSpec spec, int value)
    {
        // Written as not-less-than, which equals >= for ints; unlike the less-than forms, a size
        // of 0 is not excluded here.
        return spec.animal != null && !(spec.animal.GetMaxSize() < value);
    }

    bool SizeLessThanOrEqualTo(ObjectSpec spec, int value)
    {
        // Note that anything with a size of 0 doesn't have a size, and so shouldn't be affected by these rules.
        return spec.animal != null && spec.animal.GetMaxSize() <= value && spec.animal.GetMaxSize() != 0;
    }

    bool SizeGreaterThan(ObjectSpec spec, int value)
    {
        return spec.animal != null && spec.animal.GetMaxSize() > value;
    }

    bool SizeLessThan(ObjectSpec spec, int value)
    {
        // Note that anything with a size of 0 doesn't have a size, and so shouldn't be affected by these rules.
        return spec.animal != null && spec.animal.GetMaxSize() < value && spec.animal.GetMaxSize() != 0;
    }

    bool WQEqual(ObjectSpec spec, int value)
    {
        var animalStats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        // Specs lacking animal stats or a water quality value never match.
        return animalStats != null && animalStats.waterQuality != null && animalStats.waterQuality.value == value;
    }

    bool WQGreaterThanOrEqualTo(ObjectSpec spec, int value)
    {
        var animalStats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return animalStats != null && animalStats.waterQuality != null && animalStats.waterQuality.value >= value;
    }

    bool WQLessThanOrEqualTo(ObjectSpec spec, int value)
    {
        var animalStats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return animalStats != null && animalStats.waterQuality != null && animalStats.waterQuality.value <= value;
    }

    bool WQGreaterThan(ObjectSpec spec, int value)
    {
        var animalStats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return animalStats != null && animalStats.waterQuality != null && animalStats.waterQuality.value > value;
    }

    bool WQLessThan(ObjectSpec spec, int value)
    {
        var animalStats = spec.Get<AnimalStats>(Events.GetAnimalStats);
        return animalStats != null && animalStats.waterQuality != null && animalStats.waterQuality.value < value;
    }

    bool CEqual(ObjectSpec spec, int value)
    {
        // Keyed by GetModifiedId rather than by the spec itself; the value is read from
        // ModelThread.model when the filter runs.
        return ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()] == value;
    }

    bool CGreaterThanOrEqualTo(ObjectSpec spec, int value)
    {
        return ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()] >= value;
    }

    bool CLessThanOrEqualTo(ObjectSpec spec, int value)
    {
        return ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()] <= value;
    }

    bool CGreaterThan(ObjectSpec spec, int value)
    {
        return ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()] > value;
    }

    bool CLessThan(ObjectSpec spec, int value)
    {
        return ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()] < value;
    }
}
