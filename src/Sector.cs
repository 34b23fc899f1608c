/*
 * Represents a rectangle of walkable grid cells that serves as a node in a coarse pathfinding
 * graph. Its bounds start as a single cell, the map builder widens them, and Finish then fixes the
 * uid. AddAdjacent records each neighbour's direction, crossing length and connection type.
 * CalculateDistance and EstimateToDestination turn these into step costs and a heuristic with a
 * turn penalty, and IsPathable filters out staff-only links. Other helpers choose a random free
 * cell, the nearest cell, or a waypoint on a route through three sectors.
 */
using UnityEngine;
using System.Collections.Generic;
using CyneNex;
using System;

public class Sector : IHasNeighbours<Sector>
{
    public enum ConnectionType
    {
        Blocked = 0,
        StaffOnly = 1,
        Open = 2
    }

    [Flags]
    public enum Direction
    {
        /// <summary>
        /// Vertical and Horizontal combine both senses of an axis, so one flag test can cover
        /// either.
        /// </summary>
        PosVertical = 1, //+j
        PosHorizontal = 1 << 1, //+i
        NegVertical = 1 << 2, //-j
        NegHorizontal = 1 << 3, //-i
        Vertical = PosVertical | NegVertical, // |
        Horizontal = PosHorizontal | NegHorizontal //--
    }

    /// <summary>
    /// Cost added for each change of direction; CoordPath charges it per quarter turn as well.
    /// </summary>
    public static float TurnCost = 1.0f;

    public string uid;
    public int top;
    public int left;
    public int bottom;
    public int right;

    Dictionary<Sector, float> distanceByAdjacentSector = new Dictionary<Sector, float>();
    Dictionary<Sector, Direction> directionByAdjacentSector = new Dictionary<Sector, Direction>();
    public Dictionary<Sector, ConnectionType> connectionBySector = new Dictionary<Sector, ConnectionType>();
    HashSet<Sector> adjacentSet = new HashSet<Sector>();
    /// <summary>
    /// Every neighbour starts at weight 0 and is raised to 1 once AddInfluenceDirection favours its
    /// direction.
    /// </summary>
    Dictionary<Sector, int> weightedAdjacents = new Dictionary<Sector, int>();

    public bool nonExplorable;
    public ConnectionType rightConnection;
    public ConnectionType bottomConnection;

    public Dictionary<Sector, int> adjacents
    {
        get
        {
            return weightedAdjacents;
        }
    }

    public IEnumerable<Sector> neighbours
    {
        get
        {
            return adjacentSet;
        }
    }

    public bool walkableByGuests
    {
        get;
        private set;
    }

    /// <summary>
    /// i sets the horizontal bounds and j the vertical ones; top is the smaller j.
    /// </summary>
    public Sector(int i, int j)
    {
        left = i;
        right = i;
        top = j;
        bottom = j;
    }

    public void Finish()
    {
        // The order top,left,bottom,right is the order GetTopLeftBottomRight parses back.
        uid = top + "," + left + "," + bottom + "," + right;
    }

    public Coord GetUnreservedRandomCoord(Model model)
    {
        Coord randomCoord = GetRandomCoord(model);
        int tries = 1;
        // Tries at most five random cells and returns null if every one of them is already taken
        // as a target.
        while (model.pathfinding.IsTargetCoordTaken(randomCoord))
        {
            if (tries == 5)
            {
                return null;
            }
            randomCoord = GetRandomCoord(model);
            tries++;
        }
        return randomCoord;
    }

    Coord GetRandomCoord(Model model)
    {
        return new Coord(model.RandomRange(left, right + 1), model.RandomRange(top, bottom + 1));
    }

    public void AddAdjacent(Direction d, Sector s, ConnectionType type)
    {
        float distance = 0;
        // The cost is this sector's own length along the axis of travel: its height for vertical
        // links and its width otherwise. For example, rows 2 to 4 cost 3 to cross vertically.
        if (d.ContainsFlag(Direction.Vertical))
        {
            distance = bottom - top + 1;
        }
        else
        {
            distance = right - left + 1;
        }
        distanceByAdjacentSector[s] = distance;
        directionByAdjacentSector[s] = d;
        adjacentSet.Add(s);
        weightedAdjacents[s] = 0;
        connectionBySector[s] = type;
    }

    public static float CalculateDistance(Sector previous, Sector current, Sector next)
    {
        float turnDistance = 0;
        // A turn is charged when the direction into current differs from the direction out of it;
        // the first step has no previous sector and no turn.
        if (previous != null &&
            previous.directionByAdjacentSector[current] != current.directionByAdjacentSector[next])
        {
            turnDistance = Sector.TurnCost;
        }
        return current.distanceByAdjacentSector[next] + turnDistance;
    }

    public static float EstimateToDestination(Sector current, Sector dest)
    {
        // Measures the gap between the rectangles on each axis, 0 where they overlap; for example,
        // columns 0-2 against 5-6 give 3.
        float baseDistance = Mathf.Max(0, dest.left - current.right, current.left - dest.right) +
            Mathf.Max(0, dest.top - current.bottom, current.top - dest.bottom);
        // Adds one turn whenever both top and left differ, even if the rectangles share a row or
        // column range.
        if (current.top != dest.top && current.left != dest.left)
        {
            baseDistance += Sector.TurnCost;
        }
        return baseDistance;
    }

    public static bool IsPathable(Sector fromSector, Sector destinationSector, PathFinding.Parameters parameters)
    {
        ConnectionType connectionType;
        // A sector that is not listed as a neighbour is never pathable.
        if (!fromSector.connectionBySector.TryGetValue(destinationSector, out connectionType))
        {
            Debug.LogWarning("No connection type listed for sector");
            return false;
        }
        if ((parameters & PathFinding.Parameters.AvoidStaffAreas) != 0)
        {
            // With AvoidStaffAreas set, only StaffOnly links are rejected; SectorMap never adds
            // Blocked links.
            return !(fromSector.connectionBySector[destinationSector] == ConnectionType.StaffOnly);
        }
        else
        {
            return true;
        }
    }

    internal Coord GetClosestCoord(Coord currentCoord)
    {
        // Clamps the coordinate into the rectangle, moving each axis only if it lies outside; for
        // example, m=1 with left=4 moves by +3.
        int x = 0;
        int y = 0;
        if (left > currentCoord.m)
        {
            x = left - currentCoord.m;
        }
        else if (right < currentCoord.m)
        {
            x = right - currentCoord.m;
        }
        if (top > currentCoord.n)
        {
            y = top - currentCoord.n;
        }
        else if (bottom < currentCoord.n)
        {
            y = bottom - currentCoord.n;
        }
        return new Coord(x, y) + currentCoord;
    }

    internal Coord GetBestCoord(Coord currentCoord, Sector currentSector, Sector nextSector)
    {
        // When all three sectors share a left edge the route runs straight vertically, so the
        // column is kept and the row middle is the target; a shared top edge does the same
        // horizontally.
        if (left == currentSector.left && left == nextSector.left)
        {
            return new Coord(currentCoord.m, (bottom + top) / 2);
        }
        else if (top == currentSector.top && top == nextSector.top)
        {
            return new Coord((left + right) / 2, currentCoord.n);
        }
        else if (left == currentSector.left)
        {
            if (top > currentSector.top)
            {
                if (nextSector.left > left)
                {
                    return new Coord(right, top);
                }
                return new Coord(left, top);
            }
            else
            {
                if (nextSector.left > left)
                {
                    return new Coord(right, bottom);
                }
                return new Coord(left, bottom);
            }
        }
        else if (left > currentSector.left)
        {
            if (nextSector.top < top)
            {
                return new Coord(left, top);
            }
            return new Coord(left, bottom);
        }
        else
        {
            if (nextSector.top < top)
            {
                return new Coord(right, top);
            }
            return new Coord(right, bottom);
        }
    }

    internal void AddInfluenceDirection(int angle)
    {
        // Angles 0, 90, 180 and 270 favour the +i, -j, -i and +j neighbours in that order; any
        // other angle changes nothing, and weights are only ever raised to 1.
        foreach (var adjacent in distanceByAdjacentSector.Keys)
        {
            var distance = distanceByAdjacentSector[adjacent];
            var direction = directionByAdjacentSector[adjacent];
            if (angle == 0)
            {
                if (direction.IsFlag(Direction.PosHorizontal))
                {
                    weightedAdjacents[adjacent] = 1;
                }
            }
            else if (angle == 90)
            {
                if (direction.IsFlag(Direction.NegVertical))
                {
                    weightedAdjacents[adjacent] = 1;
                }
            }
            else if (angle == 180)
            {
                if (direction.IsFlag(Direction.NegHorizontal))
                {
                    weightedAdjacents[adjacent] = 1;
                }
            }
            else if (angle == 270)
            {
                if (direction.IsFlag(Direction.PosVertical))
                {
                    weightedAdjacents[adjacent] = 1;
                }
            }
        }
    }

    public override string ToString()
    {
        return ("({0},{1})").Insert(left, top);
    }

    public static int[] GetTopLeftBottomRight(string uid)
    {
        // Parses a uid made by Finish into top, left, bottom and right; a malformed part makes
        // int.Parse throw.
        var parts = uid.Split(',');
        var points = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            points[i] = int.Parse(parts[i]);
        }
        return points;
    }
}
