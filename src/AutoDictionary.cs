using System.Collections.Generic;

/// <summary>
/// A dictionary whose indexer creates, stores and returns a new TValue for a key it lacks, so
/// auto[key].Add(x) needs no check first.
/// </summary>
public class AutoDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TValue : new()
{
    public new TValue this[TKey key]
    {
        get
        {
            TValue value;
            if (!TryGetValue(key, out value))
            {
                value = new TValue();
                base[key] = value;
            }
            return value;
        }
        set { base[key] = value; }
    }
}
