using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Kinds of points. Prestige and NegPrestige only animate bubbles: the prestige rating is kept by
/// the prestige list, not by the point counters.
/// </summary>
public enum PointType
{
    Ecology,
    Science,
    Prestige,
    NegPrestige
}

/// <summary>
/// One amount of one kind of point.
/// </summary>
public class PointValue
{
    public PointType type;
    public int value;

    public PointValue()
    {
    }

    public PointValue(PointType type, int value)
    {
        this.type = type;
        this.value = value;
    }
}

/// <summary>
/// Amounts per kind of point. Reading a kind that is not in the set gives 0. Saved (in point chains)
/// as a JSON object keyed by the PointType name, e.g. {"Ecology": 3.0, "Science": 1.5}.
/// </summary>
public class PointValueSet : AutoPrimitiveDictionary<PointType, float>
{
    public PointValueSet()
    {
    }

    public PointValueSet(int ecology, int science, int prestige)
    {
        base[PointType.Ecology] = ecology;
        base[PointType.Science] = science;
        base[PointType.Prestige] = prestige;
    }

    public void Add(PointValue pointValue)
    {
        this[pointValue.type] += pointValue.value;
    }

    /// <summary>
    /// Adds every amount of other times factor, e.g. 10 ecology with factor 0.75 adds 7.5.
    /// </summary>
    public void AddWithFactor(PointValueSet other, float factor)
    {
        foreach (var pair in other)
        {
            this[pair.Key] += pair.Value * factor;
        }
    }

    /// <summary>
    /// Floors every amount: 4.5 becomes 4 and -4.5 becomes -5.
    /// </summary>
    public void RoundDown()
    {
        foreach (var key in new List<PointType>(Keys))
        {
            base[key] = Mathf.Floor(base[key]);
        }
    }

    public PointValueSet Clone()
    {
        var clone = new PointValueSet();
        foreach (var pair in this)
        {
            clone[pair.Key] = pair.Value;
        }
        return clone;
    }

    public static PointValueSet operator *(PointValueSet set, float factor)
    {
        var result = new PointValueSet();
        result.AddWithFactor(set, factor);
        return result;
    }

    public static PointValueSet operator +(PointValueSet a, PointValueSet b)
    {
        var result = a.Clone();
        result.AddWithFactor(b, 1f);
        return result;
    }

    public static PointValueSet operator -(PointValueSet a, PointValueSet b)
    {
        var result = a.Clone();
        result.AddWithFactor(b, -1f);
        return result;
    }

    /// <summary>
    /// The non-zero amounts with their point sprites, e.g. "-4[ecology] -2[science]"; "0" when
    /// there are none.
    /// </summary>
    public override string ToString()
    {
        var parts = new List<string>();
        foreach (var pair in this)
        {
            if (pair.Value != 0)
            {
                parts.Add(pair.Value.ToString("0") + Utility.TextSprite(ResourceData.nameByPointType[pair.Key]));
            }
        }
        return parts.Count == 0 ? "0" : string.Join(" ", parts);
    }
}
