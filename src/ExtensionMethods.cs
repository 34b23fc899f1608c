using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Extension methods on strings, numbers, colours, vectors, collections and a few others.
/// </summary>
public static class ExtensionMethods
{
    static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Fills the {0}, {1}... holes as string.Format does: "{0}/{1}".Insert(3, 5) gives "3/5".
    /// </summary>
    public static string Insert(this string format, params object[] args)
    {
        return string.Format(format, args);
    }

    /// <summary>
    /// The localised string with this id (SS.Get).
    /// </summary>
    public static string Get(this string id)
    {
        return SS.Get(id);
    }

    public static string Get(this string id, params object[] inserts)
    {
        return SS.Get(id, inserts);
    }

    /// <summary>
    /// Localises every id; an entry marked with a leading '*' (a name or a spec id, e.g. for a
    /// message's model or info button) is kept as it is, without the mark.
    /// </summary>
    public static List<string> SSAll(this IEnumerable<string> ids)
    {
        return ids.Select(id => id.StartsWith("*") ? id.Substring(1) : SS.Get(id)).ToList();
    }

    public static string ColoriseText(this string text, Color color)
    {
        return Utility.ColoriseText(color, text);
    }

    /// <summary>
    /// hex is "RRGGBBAA" (or "RRGGBB").
    /// </summary>
    public static string ColoriseText(this string text, string hex)
    {
        return "<color=#" + hex.TrimStart('#') + ">" + text + "</color>";
    }

    public static string SetColor(this string text, string hex)
    {
        return text.ColoriseText(hex);
    }

    /// <summary>
    /// What follows the last '/' or '\', e.g. the file name of a path.
    /// </summary>
    public static string TrimBeforeFinalSlash(this string path)
    {
        return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
    }

    /// <summary>
    /// The last n characters (all of a shorter string).
    /// </summary>
    public static string End(this string s, int n)
    {
        return s.Length <= n ? s : s.Substring(s.Length - n);
    }

    /// <summary>
    /// Without the last n characters, e.g. "map.sav".TrimEnd(4) gives "map".
    /// </summary>
    public static string TrimEnd(this string s, int n)
    {
        return s.Substring(0, s.Length - n);
    }

    public static string UppercaseFirst(this string s)
    {
        return Utility.GetUppercaseFirst(s);
    }

    /// <summary>
    /// Capitalises the first letter of every word.
    /// </summary>
    public static string UppercaseAllFirsts(this string s)
    {
        return string.Join(" ", s.Split(' ').Select(word => Utility.GetUppercaseFirst(word)));
    }

    /// <summary>
    /// At most maxLength characters.
    /// </summary>
    public static string Truncate(this string s, int maxLength)
    {
        return s.Length <= maxLength ? s : s.Substring(0, maxLength);
    }

    /// <summary>
    /// A number that sorts as the first three characters do (case-insensitive), so ids can be
    /// ordered by number.
    /// </summary>
    public static int ToOrderInt(this string s)
    {
        int value = 0;
        for (int i = 0; i < 3; i++)
        {
            value = value * 256 + (i < s.Length ? Math.Min(255, (int)char.ToLowerInvariant(s[i])) : 0);
        }
        return value;
    }

    public static bool Contains(this string[] array, string value)
    {
        return Array.IndexOf(array, value) >= 0;
    }

    /// <summary>
    /// "[a, b, c]", each item written by format or ToString.
    /// </summary>
    public static string PrintArray<T>(this IEnumerable<T> items, Func<T, string> format = null)
    {
        return "[" + string.Join(", ", items.Select(item => format != null ? format(item) : Convert.ToString(item))) + "]";
    }

    /// <summary>
    /// Same length and equal items in the same order.
    /// </summary>
    public static bool ContentEquals<T>(this List<T> list, List<T> other)
    {
        return other != null && list.SequenceEqual(other);
    }

    public static void AddMany<T>(this List<T> list, T item, int count)
    {
        for (int i = 0; i < count; i++)
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// A copy with the same comparer.
    /// </summary>
    public static Dictionary<TKey, TValue> CloneDictionary<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
    {
        return new Dictionary<TKey, TValue>(dictionary, dictionary.Comparer);
    }

    /// <summary>
    /// Adds every entry of other; a key in both takes other's value.
    /// </summary>
    public static void AddDictionary<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Dictionary<TKey, TValue> other)
    {
        foreach (KeyValuePair<TKey, TValue> kv in other)
        {
            dictionary[kv.Key] = kv.Value;
        }
    }

    public static Color SetAlpha(this Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }

    public static Color AddAlpha(this Color color, float alpha)
    {
        color.a = Mathf.Clamp01(color.a + alpha);
        return color;
    }

    /// <summary>
    /// Shifts hue by h degrees and adds s and v to saturation and value (kept within 0..1).
    /// </summary>
    public static Color AddHSV(this Color color, float h, float s, float v)
    {
        float hue, saturation, value;
        Color.RGBToHSV(color, out hue, out saturation, out value);
        Color result = Color.HSVToRGB(Utility.Mod(hue + h / 360f, 1f), Mathf.Clamp01(saturation + s), Mathf.Clamp01(value + v));
        result.a = color.a;
        return result;
    }

    /// <summary>
    /// "RRGGBBAA".
    /// </summary>
    public static string ToHex(this Color color)
    {
        return string.Concat(new[] { color.r, color.g, color.b, color.a }.Select(c => Mathf.RoundToInt(Mathf.Clamp01(c) * 255f).ToString("X2")));
    }

    /// <summary>
    /// 0xRRGGBBAA as a colour (Utility.ColorFromHex).
    /// </summary>
    public static Color ColorFromHex(this long hex)
    {
        return Utility.ColorFromHex(hex);
    }

    public static DateTime ToUTCDateTimeFromUnixTimestampSecs(this long seconds)
    {
        return UnixEpoch.AddSeconds(seconds);
    }

    public static long ToUnixTimestampSecs(this DateTime dateTime)
    {
        return (long)(dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }

    /// <summary>
    /// |value - other| &lt;= x.
    /// </summary>
    public static bool IsWithinXOf(this int value, int x, int other)
    {
        return Math.Abs(value - other) <= x;
    }

    public static bool IsWithinXOf(this long value, long x, long other)
    {
        return Math.Abs(value - other) <= x;
    }

    /// <summary>
    /// min &lt;= value &lt;= max, or min &lt; value &lt; max when not inclusive.
    /// </summary>
    public static bool IsBetween(this int value, int min, int max, bool inclusive = false)
    {
        return inclusive ? value >= min && value <= max : value > min && value < max;
    }

    /// <summary>
    /// "+5" for 5, "-5" for -5, "0" for 0.
    /// </summary>
    public static string ToStringWithSign(this int value)
    {
        return value > 0 ? "+" + value : value.ToString();
    }

    public static bool IsOdd(this int value)
    {
        return (value & 1) != 0;
    }

    /// <summary>
    /// Comparison that sorts higher numbers first.
    /// </summary>
    public static int CompareToHighestFirst(this int value, int other)
    {
        return other.CompareTo(value);
    }

    /// <summary>
    /// Comparison that sorts true before false.
    /// </summary>
    public static int CompareToTrueFirst(this bool value, bool other)
    {
        return other.CompareTo(value);
    }

    /// <summary>
    /// 1.2 gives "120%".
    /// </summary>
    public static string ToPercent(this float value)
    {
        return Mathf.RoundToInt(value * 100f) + "%";
    }

    public static bool RoughlyEquals(this float value, float other, float epsilon)
    {
        return Math.Abs(value - other) <= epsilon;
    }

    public static ushort Invert(this ushort flags)
    {
        return (ushort)~flags;
    }

    /// <summary>
    /// Whether any bit of flag is set.
    /// </summary>
    public static bool ContainsFlag(this ushort flags, ushort flag)
    {
        return (flags & flag) != 0;
    }

    /// <summary>
    /// Whether every bit of flag is set in value.
    /// </summary>
    public static bool IsFlag<T>(this T value, T flag) where T : struct, Enum
    {
        long f = Convert.ToInt64(flag);
        return (Convert.ToInt64(value) & f) == f;
    }

    /// <summary>
    /// Whether value shares any bit with flag.
    /// </summary>
    public static bool ContainsFlag<T>(this T value, T flag) where T : struct, Enum
    {
        return (Convert.ToInt64(value) & Convert.ToInt64(flag)) != 0;
    }

    /// <summary>
    /// Whether the value equals its type's default (0, false, an all-default struct).
    /// </summary>
    public static bool IsDefault(this object value)
    {
        return value == null || value.Equals(value.GetType().GetDefault());
    }

    /// <summary>
    /// default(T) of a type known at run time: null for reference types.
    /// </summary>
    public static object GetDefault(this Type type)
    {
        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }

    public static Vector3 SetX(this Vector3 v, float x)
    {
        v.x = x;
        return v;
    }

    public static Vector3 SetY(this Vector3 v, float y)
    {
        v.y = y;
        return v;
    }

    public static Vector3 SetZ(this Vector3 v, float z)
    {
        v.z = z;
        return v;
    }

    public static Vector3 WithY(this Vector3 v, float y)
    {
        return v.SetY(y);
    }

    /// <summary>
    /// Turns the vector about the y axis by angle degrees, as Coord.Rotate turns cells.
    /// </summary>
    public static Vector3 Rotate(this Vector3 v, int angle)
    {
        return Quaternion.Euler(0f, angle, 0f) * v;
    }

    /// <summary>
    /// The heading of the vector in the x-z plane in degrees (0 along +z, 90 along +x).
    /// </summary>
    public static float ToAngle(this Vector3 v)
    {
        return Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Whether each component differs by at most 0.001.
    /// </summary>
    public static bool NormalsRoughlyEqual(this Vector3 a, Vector3 b)
    {
        return Math.Abs(a.x - b.x) <= 0.001f && Math.Abs(a.y - b.y) <= 0.001f && Math.Abs(a.z - b.z) <= 0.001f;
    }

    public static Vector2 Round(this Vector2 v)
    {
        return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
    }

    /// <summary>
    /// Renames the folder in place, replacing a folder already of that name, and returns it.
    /// </summary>
    public static DirectoryInfo Rename(this DirectoryInfo dir, string newName)
    {
        string newPath = Path.Combine(dir.Parent.FullName, newName);
        if (newPath != dir.FullName)
        {
            if (Directory.Exists(newPath))
            {
                Directory.Delete(newPath, true);
            }
            dir.MoveTo(newPath);
        }
        return new DirectoryInfo(newPath);
    }

    /// <summary>
    /// Starts a chain of coroutines on this behaviour, see Cochain.
    /// </summary>
    public static Cochain Cochain(this MonoBehaviour owner, Func<IEnumerator> first)
    {
        return new Cochain(owner, first);
    }
}
