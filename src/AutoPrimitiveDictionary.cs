using System.Collections.Generic;

/// <summary>
/// A dictionary whose indexer reads default(TValue) for a key it lacks, without storing it, so
/// counters can be written as counts[key] += 1.
/// </summary>
public class AutoPrimitiveDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
    public new TValue this[TKey key]
    {
        get
        {
            TValue value;
            TryGetValue(key, out value);
            return value;
        }
        set { base[key] = value; }
    }
}
