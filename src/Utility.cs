using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Static helpers shared across the game: colours, rich-text snippets, coroutines, rounding,
/// resolution ids and a few maths helpers for the FBX importer.
/// </summary>
public static class Utility
{
    /// <summary>
    /// Rotation sequences for QuaternionAnyOrder, named as the product of axis rotations read left
    /// to right: zyx is Rz * Ry * Rx, so x is applied first.
    /// </summary>
    public enum RotSeq
    {
        zyx
    }

    /// <summary>
    /// Reads 0xRRGGBBAA, alpha in the lowest byte (as Style.ColorFromHex).
    /// </summary>
    public static Color ColorFromHex(long hex)
    {
        return Style.ColorFromHex(hex);
    }

    /// <summary>
    /// Reads "RRGGBBAA" or "RRGGBB" (opaque), with or without a leading '#'.
    /// </summary>
    public static Color ColorFromHex(string hex)
    {
        hex = hex.TrimStart('#');
        if (hex.Length == 6)
        {
            hex += "FF";
        }
        return Style.ColorFromHex(Convert.ToInt64(hex, 16));
    }

    /// <summary>
    /// Wraps text in a TextMeshPro colour tag.
    /// </summary>
    public static string ColoriseText(Color color, object text)
    {
        return "<color=#" + color.ToHex() + ">" + text + "</color>";
    }

    /// <summary>
    /// A coroutine that waits delay seconds of scaled time, then runs action.
    /// </summary>
    public static IEnumerator DoWithDelay(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    /// <summary>
    /// A coroutine that runs action on the next frame.
    /// </summary>
    public static IEnumerator DoInOneFrame(Action action)
    {
        yield return null;
        action();
    }

    /// <summary>
    /// Modulo with a result in [0, b) also for negative a, e.g. Mod(-90, 360) is 270.
    /// </summary>
    public static int Mod(int a, int b)
    {
        return ((a % b) + b) % b;
    }

    public static float Mod(float a, float b)
    {
        return ((a % b) + b) % b;
    }

    public static int Sign(int value)
    {
        return Math.Sign(value);
    }

    /// <summary>
    /// A TextMeshPro sprite tag. size scales it (1 is the text size); tint colours it like the
    /// surrounding text.
    /// </summary>
    public static string TextSprite(string name, float size = 1f, bool tint = false)
    {
        string sprite = "<sprite name=\"" + name + "\"" + (tint ? " tint=1" : string.Empty) + ">";
        if (size != 1f)
        {
            sprite = "<size=" + Mathf.RoundToInt(size * 100f) + "%>" + sprite + "</size>";
        }
        return sprite;
    }

    /// <summary>
    /// The sprite of a point type, e.g. prestige.
    /// </summary>
    public static string PointSprite(PointType type)
    {
        string name;
        if (!ResourceData.nameByPointType.TryGetValue(type, out name))
        {
            name = type.ToString().ToLowerInvariant();
        }
        return TextSprite(name);
    }

    /// <summary>
    /// An amount of money in the "money" string with thousands separators of the store culture,
    /// the minus sign in front, e.g. -1,250 gives "-" + money("1,250"). size scales the whole.
    /// </summary>
    public static string GetMoneyString(int value, float size = 1f)
    {
        string amount = Math.Abs(value).ToString("N0", SingletonPrefab<Backbone>.instance.store.GetCulture());
        string money = (value < 0 ? "-" : string.Empty) + SS.Get("money", amount);
        if (size != 1f)
        {
            money = "<size=" + Mathf.RoundToInt(size * 100f) + "%>" + money + "</size>";
        }
        return money;
    }

    /// <summary>
    /// A signed prestige change with the prestige sprite, e.g. "+3" and the sprite.
    /// </summary>
    public static string GetPrestigeString(int value)
    {
        return value.ToStringWithSign() + PointSprite(PointType.Prestige);
    }

    /// <summary>
    /// Rounds to the nearest multiple of roundTo, e.g. 137 to 5 gives 135.
    /// </summary>
    public static int RoundToNearest(float value, int roundTo)
    {
        return Mathf.RoundToInt(value / roundTo) * roundTo;
    }

    /// <summary>
    /// The smallest power of two at least value, e.g. 33 gives 64 and 32 gives 32.
    /// </summary>
    public static int RoundToNearestPowerOfTwo(int value)
    {
        int power = 1;
        while (power < value)
        {
            power <<= 1;
        }
        return power;
    }

    public static Vector2 Round(Vector2 v)
    {
        return v.Round();
    }

    public static Vector3 MinVector3(Vector3 a, Vector3 b)
    {
        return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
    }

    public static Vector3 MaxVector3(Vector3 a, Vector3 b)
    {
        return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
    }

    public static string GetUppercaseFirst(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }
        return char.ToUpperInvariant(s[0]) + s.Substring(1);
    }

    /// <summary>
    /// Resolution ids are "WIDTHxHEIGHT", e.g. "1920x1080".
    /// </summary>
    public static string GetResolutionIdFromValues(int width, int height)
    {
        return width + "x" + height;
    }

    public static string GetIdFromResolution(Resolution resolution)
    {
        return GetResolutionIdFromValues(resolution.width, resolution.height);
    }

    /// <summary>
    /// {width, height} from an id such as "1920x1080", or null if the id is not of that form.
    /// </summary>
    public static int[] GetResolutionFromId(string id)
    {
        if (id == null)
        {
            return null;
        }
        string[] parts = id.ToLowerInvariant().Split('x');
        int width, height;
        if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out width) || !int.TryParse(parts[1].Trim(), out height))
        {
            return null;
        }
        return new[] { width, height };
    }

    /// <summary>
    /// A coroutine that loads an image file into a texture and hands it to onLoaded; a failed load
    /// is logged and hands over null.
    /// </summary>
    public static IEnumerator GetTextureFromDisc(string path, Action<Texture2D> onLoaded)
    {
        using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture("file:///" + path.Replace("\\", "/")))
        {
            yield return webRequest.SendWebRequest();
            if (webRequest.isNetworkError)
            {
                Debug.LogWarning("Could not load texture from " + path + ": " + webRequest.error);
                onLoaded(null);
            }
            else
            {
                onLoaded(DownloadHandlerTexture.GetContent(webRequest));
            }
        }
    }

    /// <summary>
    /// Shuffles the list in place. random(min, max) returns a number from min to max - 1.
    /// </summary>
    public static void KnuthShuffle<T>(List<T> list, Func<int, int, int> random)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = random(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

    /// <summary>
    /// Whether a "major.minor.patch" version is older than the given one; missing parts count as
    /// 0 and a missing version is older than any.
    /// </summary>
    public static bool IsVersionOlderThan(string version, int major, int minor, int patch)
    {
        if (string.IsNullOrEmpty(version))
        {
            return true;
        }
        int[] wanted = { major, minor, patch };
        string[] parts = version.Split('.');
        for (int i = 0; i < wanted.Length; i++)
        {
            int part = 0;
            if (i < parts.Length)
            {
                int.TryParse(parts[i], out part);
            }
            if (part != wanted[i])
            {
                return part < wanted[i];
            }
        }
        return false;
    }

    /// <summary>
    /// Copies the source folder with everything in it into target (as target/source.Name) and
    /// returns the copy; files already there are overwritten.
    /// </summary>
    public static DirectoryInfo CopyFilesRecursively(DirectoryInfo source, DirectoryInfo target)
    {
        DirectoryInfo copy = target.CreateSubdirectory(source.Name);
        foreach (FileInfo file in source.GetFiles())
        {
            file.CopyTo(Path.Combine(copy.FullName, file.Name), true);
        }
        foreach (DirectoryInfo dir in source.GetDirectories())
        {
            CopyFilesRecursively(dir, copy);
        }
        return copy;
    }

    /// <summary>
    /// The access cell faces its object across one edge; returns that edge in the edge grid's form
    /// (angle 0 for the north edge of a cell, 90 for its east edge).
    /// </summary>
    public static CoordAngle GetEdgeCoordAngleFromAccessCoordAngle(CoordAngle access)
    {
        Coord cell = access.coord;
        Coord objectCell = cell + new Coord(1, 0).Rotate(access.angle);
        bool forward;
        return Interaction.GetEdgeFromCoords(cell, objectCell, out forward);
    }

    /// <summary>
    /// Euler angles in degrees turned into a rotation applying the axes in the order given.
    /// </summary>
    public static Quaternion QuaternionAnyOrder(Vector3 angles, RotSeq sequence)
    {
        Quaternion q = Quaternion.identity;
        foreach (char axis in sequence.ToString())
        {
            switch (axis)
            {
                case 'x': q = q * Quaternion.AngleAxis(angles.x, Vector3.right); break;
                case 'y': q = q * Quaternion.AngleAxis(angles.y, Vector3.up); break;
                default: q = q * Quaternion.AngleAxis(angles.z, Vector3.forward); break;
            }
        }
        return q;
    }

    /// <summary>
    /// A matrix from 16 values in column order (an FBX transform: translation in 12 to 14).
    /// </summary>
    public static Matrix4x4 CreateRotationMatrix(float[] values)
    {
        Matrix4x4 matrix = new Matrix4x4();
        for (int i = 0; i < 16; i++)
        {
            matrix[i] = values[i];
        }
        return matrix;
    }

    /// <summary>
    /// The rotation part of a matrix; scale and translation are ignored.
    /// </summary>
    public static Quaternion QuaternionFromMatrix(Matrix4x4 m)
    {
        return Quaternion.LookRotation(new Vector3(m.m02, m.m12, m.m22), new Vector3(m.m01, m.m11, m.m21));
    }
}
