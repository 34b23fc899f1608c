using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A grid cell: m is the column (world x), n the row (world z), one world unit per cell with the
/// cell centred on its integer position. Two coords are equal when their cells are, except that
/// two CoordAngles must also share the angle. Saved as {"m":..,"n":..}.
/// Angles step by 90 as the object rotations do (Quaternion.Euler(0, angle, 0)): a direction at
/// angle 0 is +m, 90 is -n, 180 is -m and 270 is +n, so turning by 90 maps (m, n) to (n, -m).
/// </summary>
public class Coord
{
    public int m;
    public int n;

    [JsonConstructor]
    public Coord(int m, int n)
    {
        this.m = m;
        this.n = n;
    }

    /// <summary>
    /// The cell under a world position (the inverse of ToVector); height is ignored.
    /// </summary>
    public Coord(Vector3 position) : this(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z))
    {
    }

    [JsonIgnore]
    public float magnitude
    {
        get { return Mathf.Sqrt(m * m + n * n); }
    }

    public Vector3 ToVector()
    {
        return new Vector3(m, 0f, n);
    }

    /// <summary>
    /// Turns the offset about the origin by a multiple of 90 degrees, e.g. (1, 0) by 90 gives (0, -1).
    /// </summary>
    public Coord Rotate(int angle)
    {
        switch (Utility.Mod(angle, 360))
        {
            case 90: return new Coord(n, -m);
            case 180: return new Coord(-m, -n);
            case 270: return new Coord(-n, m);
            default: return new Coord(m, n);
        }
    }

    static readonly Coord[] directions = { new Coord(1, 0), new Coord(0, -1), new Coord(-1, 0), new Coord(0, 1) };

    /// <summary>
    /// The four cells sharing an edge, in angle order 0, 90, 180, 270.
    /// </summary>
    public IEnumerable<Coord> NonDiagonalAdjacents()
    {
        foreach (Coord d in directions)
        {
            yield return this + d;
        }
    }

    /// <summary>
    /// The eight surrounding cells.
    /// </summary>
    public IEnumerable<Coord> Adjacents()
    {
        for (int dm = -1; dm <= 1; dm++)
        {
            for (int dn = -1; dn <= 1; dn++)
            {
                if (dm != 0 || dn != 0)
                {
                    yield return new Coord(m + dm, n + dn);
                }
            }
        }
    }

    /// <summary>
    /// The angle of the direction to an edge-sharing neighbour, e.g. 0 for (m + 1, n).
    /// </summary>
    public int AngleByAdjacent(Coord adjacent)
    {
        Coord d = adjacent - this;
        for (int i = 0; i < directions.Length; i++)
        {
            if (d == directions[i])
            {
                return i * 90;
            }
        }
        throw new System.ArgumentException("{0} is not next to {1}".Insert(adjacent, this));
    }

    /// <summary>
    /// The neighbour in the direction of angle, facing back towards this cell (as an access cell
    /// faces its object), e.g. angle 0 gives (m + 1, n) at angle 180.
    /// </summary>
    public CoordAngle AdjacentByAngle(int angle)
    {
        angle = Utility.Mod(angle, 360);
        return new CoordAngle(this + directions[angle / 90], (angle + 180) % 360);
    }

    public static Coord operator +(Coord a, Coord b)
    {
        return new Coord(a.m + b.m, a.n + b.n);
    }

    public static Coord operator -(Coord a, Coord b)
    {
        return new Coord(a.m - b.m, a.n - b.n);
    }

    public static bool operator ==(Coord a, Coord b)
    {
        if (ReferenceEquals(a, b)) return true;
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
        return a.Equals(b);
    }

    public static bool operator !=(Coord a, Coord b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        Coord c = obj as Coord;
        if (ReferenceEquals(c, null) || c.m != m || c.n != n) return false;
        return !(this is CoordAngle a) || !(c is CoordAngle b) || a.angle == b.angle;
    }

    /// <summary>
    /// From the cell only, so a CoordAngle hashes like its cell.
    /// </summary>
    public override int GetHashCode()
    {
        return m * 7919 + n;
    }

    public override string ToString()
    {
        return "(" + m + ", " + n + ")";
    }

    public static Coord Min(Coord a, Coord b)
    {
        return new Coord(Mathf.Min(a.m, b.m), Mathf.Min(a.n, b.n));
    }

    public static Coord Max(Coord a, Coord b)
    {
        return new Coord(Mathf.Max(a.m, b.m), Mathf.Max(a.n, b.n));
    }

    public static Coord Clamp(Coord c, Coord min, Coord max)
    {
        return new Coord(Mathf.Clamp(c.m, min.m, max.m), Mathf.Clamp(c.n, min.n, max.n));
    }

    /// <summary>
    /// Every cell of the rectangle spanned by a and b, corners included, in either order.
    /// </summary>
    public static IEnumerable<Coord> Between(Coord a, Coord b)
    {
        Coord min = Min(a, b);
        Coord max = Max(a, b);
        for (int i = min.m; i <= max.m; i++)
        {
            for (int j = min.n; j <= max.n; j++)
            {
                yield return new Coord(i, j);
            }
        }
    }

    /// <summary>
    /// The cell nearest the mean of the coords.
    /// </summary>
    public static Coord GetCenter(ICollection<Coord> coords)
    {
        float m = 0f, n = 0f;
        foreach (Coord c in coords)
        {
            m += c.m;
            n += c.n;
        }
        return new Coord(Mathf.RoundToInt(m / coords.Count), Mathf.RoundToInt(n / coords.Count));
    }

    /// <summary>
    /// The cells within range steps along m and n (|dm| + |dn| &lt;= range) of any cell of
    /// coords placed at offset, the cells themselves included.
    /// </summary>
    public static ICollection<Coord> GetCoordsWithinRange(HashSet<Coord> coords, Coord offset, int range)
    {
        HashSet<Coord> res = new HashSet<Coord>();
        foreach (Coord c in coords)
        {
            for (int dm = -range; dm <= range; dm++)
            {
                int spanN = range - Mathf.Abs(dm);
                for (int dn = -spanN; dn <= spanN; dn++)
                {
                    res.Add(new Coord(c.m + offset.m + dm, c.n + offset.n + dn));
                }
            }
        }
        return res;
    }

    public static IEnumerable<Coord> GetCoordsWithinRangeFlood(Model model, HashSet<Coord> coords, int range)
    {
        return GetCoordsWithinRangeFlood(model, coords, null, range, null);
    }

    /// <summary>
    /// Floods outward from the base and additional cells up to range steps along m and n, entering
    /// only walkable cells through edges that are not blocked (staff-only edges count as open);
    /// the start cells are part of the result whether walkable or not. self is the object the
    /// flood belongs to, whose own cells are among the start.
    /// </summary>
    public static IEnumerable<Coord> GetCoordsWithinRangeFlood(Model model, IEnumerable<Coord> baseCoords, IEnumerable<Coord> additionalCoords, int range, ObjectData self)
    {
        HashSet<Coord> res = new HashSet<Coord>();
        List<Coord> frontier = new List<Coord>();
        foreach (IEnumerable<Coord> start in new[] { baseCoords, additionalCoords })
        {
            if (start == null) continue;
            foreach (Coord c in start)
            {
                Coord plain = new Coord(c.m, c.n);
                if (res.Add(plain)) frontier.Add(plain);
            }
        }
        for (int step = 0; step < range && frontier.Count > 0; step++)
        {
            List<Coord> next = new List<Coord>();
            foreach (Coord c in frontier)
            {
                foreach (Coord a in c.NonDiagonalAdjacents())
                {
                    bool forward;
                    if (!res.Contains(a) && model.pathfinding.IsWalkable(a) && model.pathfinding.IsWalkableEdge(Interaction.GetEdgeFromCoords(c, a, out forward), true))
                    {
                        res.Add(a);
                        next.Add(a);
                    }
                }
            }
            frontier = next;
        }
        return res;
    }
}
