/*
 * Splits a grid of cell flags into rectangular sectors for pathfinding. The constructor runs three
 * passes in a fixed order. First it finds the ends of wall segments and shoots rays that write
 * sector-edge flags into the grid. Next it sweeps the grid and cuts rectangles bounded by walls,
 * staff-only lines and those edges. Last it links each sector to its right and lower neighbours.
 * The grid's flags are changed in place, and the map drops its grid reference once it is built.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SectorMap
{
    //all walls on all grid locations, vertical or horizontal corners
    [Flags]
    public enum Flag : int
    {
        /// <summary>
        /// An X flag describes the link from a cell to its +i neighbour, and a Z flag the link to
        /// its +j neighbour.
        /// </summary>
        Open = 1 << 0,
        WallX = 1 << 1,
        WallZ = 1 << 2,
        StaffOnlyX = 1 << 3,
        StaffOnlyZ = 1 << 4,
        SectorEdgeX = 1 << 5,
        SectorEdgeZ = 1 << 6,
        Done = 1 << 7,
        NonExplorable = 1 << 8,
        NotUsedA = 1 << 9,
        NotUsedB = 1 << 10,
        NotUsedC = 1 << 11,
        Height1 = 1 << 12,
        Height2 = 1 << 13,
        Height3 = 1 << 14,
        Height4 = 1 << 15
    }

    /// <summary>
    /// Height occupies the top four bits, so masking and shifting by 12 gives a value from 0 to 15.
    /// </summary>
    public const int HeightBitShift = 12;
    public const ushort HeightBitMask = (ushort)Flag.Height1 | (ushort)Flag.Height2 | (ushort)Flag.Height3 | (ushort)Flag.Height4;
    public const ushort Open = (ushort)Flag.Open;//1
    public const ushort WallX = (ushort)Flag.WallX;//2
    public const ushort WallZ = (ushort)Flag.WallZ;//4
    public const ushort StaffOnlyX = (ushort)Flag.StaffOnlyX;
    public const ushort StaffOnlyZ = (ushort)Flag.StaffOnlyZ;
    public const ushort SectorEdgeX = (ushort)Flag.SectorEdgeX;
    public const ushort SectorEdgeZ = (ushort)Flag.SectorEdgeZ;
    public const ushort Done = (ushort)Flag.Done;
    public const ushort NonExplorable = (ushort)Flag.NonExplorable;

    public List<Sector> sectors;
    Dictionary<Coord, Sector> sectorsByCoord;
    public Grid grid;
    int cornerCount;
    int sectorCount;
    public int minM;
    public int minN;
    public int maxM;
    public int maxN;

    public SectorMap(Grid grid)
    {
        Debug.Log("grid.minCoord = " + grid.minCoord);
        this.grid = grid;
        sectors = new List<Sector>();
        sectorsByCoord = new Dictionary<Coord, Sector>();
        minM = grid.minCoord.m;
        minN = grid.minCoord.n;
        // These max bounds are exclusive in the scan loops.
        maxM = grid.minCoord.m + grid.GetMLength();
        maxN = grid.minCoord.n + grid.GetNLength();

        // Each later pass depends on the one before it: sectors need the edge flags, and adjacency
        // needs sectorsByCoord.
        IdentifyExternalCorners();
        CreateSectors();
        CalculateAdjancency();

        Debug.Log("cornerCount = " + cornerCount);
        Debug.Log("sectorCount = " + sectorCount);
        this.grid = null;
    }

    void IdentifyExternalCorners()
    {
        for (int j = minN; j < maxN; j++)
        {
            for (int i = minM; i < maxM; i++)
            {
                DetectCornerAndShootRays(i, j);
            }
        }
    }

    void DetectCornerAndShootRays(int i, int j)
    {
        // Where a wall between columns i and i+1 ends after row j, rays run sideways along the row
        // and down the wall's line on each side whose Z link is open. This splits the open space
        // at the wall's end, and each pair of rays counts as one corner.
        if (IsXBlock(i, j) && IsNotXBlock(i, j + 1))
        {
            if (IsNotZBlock(i, j))
            {
                Shoot(SectorEdgeZ, 0, i, j, -1, 0);
                Shoot(SectorEdgeX, 90, i, j + 1, 0, 1);
                cornerCount++;
            }
            if (IsNotZBlock(i + 1, j))
            {
                Shoot(SectorEdgeZ, 0, i + 1, j, 1, 0);
                Shoot(SectorEdgeX, 90, i, j + 1, 0, 1);
                cornerCount++;
            }
        }
        // This is the mirror case for a wall that begins at row j: the rays run along row j-1 and
        // upward.
        if (IsXBlock(i, j) && IsNotXBlock(i, j - 1))
        {
            if (IsNotZBlock(i, j - 1))
            {
                Shoot(SectorEdgeZ, 0, i, j - 1, -1, 0);
                Shoot(SectorEdgeX, 90, i, j - 1, 0, -1);
                cornerCount++;
            }
            if (IsNotZBlock(i + 1, j - 1))
            {
                Shoot(SectorEdgeZ, 0, i + 1, j - 1, 1, 0);
                Shoot(SectorEdgeX, 90, i, j - 1, 0, -1);
                cornerCount++;
            }
        }
        // Where a wall between rows j and j+1 ends at column i, one ray extends it to the right
        // and another runs up or down the column line.
        if (IsZBlock(i, j) && IsNotZBlock(i + 1, j))
        {
            if (IsNotXBlock(i, j))
            {
                Shoot(SectorEdgeX, 90, i, j, 0, -1);
                Shoot(SectorEdgeZ, 0, i + 1, j, 1, 0);
                cornerCount++;
            }
            if (IsNotXBlock(i, j + 1))
            {
                Shoot(SectorEdgeX, 90, i, j + 1, 0, 1);
                Shoot(SectorEdgeZ, 0, i + 1, j, 1, 0);
                cornerCount++;
            }
        }
        // This is the mirror case for a horizontal wall that begins at column i.
        if (IsZBlock(i, j) && IsNotZBlock(i - 1, j))
        {
            if (IsNotXBlock(i - 1, j))
            {
                Shoot(SectorEdgeX, 90, i - 1, j, 0, -1);
                Shoot(SectorEdgeZ, 0, i - 1, j, -1, 0);
                cornerCount++;
            }
            if (IsNotXBlock(i - 1, j + 1))
            {
                Shoot(SectorEdgeX, 90, i - 1, j + 1, 0, 1);
                Shoot(SectorEdgeZ, 0, i - 1, j, -1, 0);
                cornerCount++;
            }
        }
    }

    /// <summary>
    /// Marks flag on successive cells from the start in one direction. Angle 0 moves along i and
    /// marks Z edges; any other angle moves along j and marks X edges.
    /// </summary>
    void Shoot(ushort flag, int angle, int startI, int startJ, int directionI, int directionJ)
    {
        int i = startI;
        int j = startJ;
        bool first = true;
        ushort stopX;
        ushort stopZ;
        Func<int, int, bool> checkLast;
        if (angle == 0)
        {
            // Along i, a Z edge, staff line or wall on the current cell ends the ray, and so does
            // an X wall or staff line on the link just crossed from the previous cell.
            stopX = SectorEdgeZ | StaffOnlyZ | WallZ;
            stopZ = StaffOnlyX | WallX;
            checkLast = (m, n) => HeightBetweenWalkable(m, n, m - directionI, n);
        }
        else
        {
            stopX = StaffOnlyX | SectorEdgeX | WallX;
            stopZ = StaffOnlyZ | WallZ;
            checkLast = (m, n) => HeightBetweenWalkable(m, n, m, n - directionJ);
        }

        // The first-cell guards skip the checks that look back at a previous cell, since the start
        // has none; later cells also stop at a height step from the previous cell that cannot be
        // walked.
        while (grid.ContainsFlag(i, j, Open) &&
            grid.ContainsFlag(i + Mathf.Max(0, directionJ), j + Mathf.Max(0, directionI), Open) &&
            !grid.ContainsFlag(i, j, stopX) &&
            (first ||
                (!grid.ContainsFlag(i - Mathf.Max(0, directionI), j - Mathf.Max(0, directionJ), stopZ)) &&
            (first || checkLast(i, j))))
        {
            grid.SetFlag(i, j, flag);
            i += directionI;
            j += directionJ;
            first = false;
        }
    }

    void CreateSectors()
    {
        for (int j = minN; j < maxN; j++)
        {
            for (int i = minM; i < maxM; i++)
            {
                // Each open cell not yet marked Done, taken in row-major order, starts a new
                // sector.
                if (grid.ContainsFlag(i, j, Open) && !grid.ContainsFlag(i, j, Done))
                {
                    // i and j are passed by ref so the scan can resume: the callee leaves i at the
                    // sector's right column and j at its start row, and the loop's i++ then
                    // continues past the sector.
                    CreateSectorStartingAt(ref i, ref j);
                }
            }
        }
    }

    void CreateSectorStartingAt(ref int i, ref int j)
    {
        Sector sector = new Sector(i, j);
        //Extend right
        int bigI = 0;
        int bigJ = 0;
        // Grows right until a staff-only line, a wall or closed neighbour, or a sector edge.
        // Staff-only and edge stops record how this sector links onward, while a plain wall leaves
        // rightConnection Blocked.
        while (true)
        {
            if (grid.ContainsFlag(i, j, StaffOnlyX))
            {
                sector.rightConnection = Sector.ConnectionType.StaffOnly;
                break;
            }
            if (IsXBlock(i, j))
            {
                break;
            }
            if (grid.ContainsFlag(i, j, SectorEdgeX))
            {
                sector.rightConnection = Sector.ConnectionType.Open;
                break;
            }
            i++;
        }
        bigI = i;
        bigJ = j;
        //Then extend bottom
        while (true)
        {
            if (grid.ContainsFlag(i, j, StaffOnlyZ))
            {
                sector.bottomConnection = Sector.ConnectionType.StaffOnly;
                break;
            }
            if (IsZBlock(i, j))
            {
                break;
            }
            if (grid.ContainsFlag(i, j, SectorEdgeZ))
            {
                sector.bottomConnection = Sector.ConnectionType.Open;
                break;
            }
            j++;
        }
        sector.right = i;
        sector.bottom = j;
        // Claims every cell of the rectangle, and a single NonExplorable cell marks the whole
        // sector.
        for (int m = sector.left; m <= sector.right; m++)
        {
            for (int n = sector.top; n <= sector.bottom; n++)
            {
                grid.SetFlag(m, n, Done);
                sectorsByCoord[new Coord(m, n)] = sector;
                if (grid.ContainsFlag(m, n, NonExplorable))
                {
                    sector.nonExplorable = true;
                }
            }
        }
        sector.Finish();
        sectors.Add(sector);
        sectorCount++;
        i = bigI;
        j = bigJ;
    }

    //ID to the right - strictly more lenient than sector criterion.
    public bool IsXBlock(int i, int j)
    {
        //either stop flag or blocked or staffOnly or unreachable height
        return grid.ContainsFlag(i, j, StaffOnlyX | WallX) || !grid.ContainsFlag(i, j, Open) ||
            !grid.ContainsFlag(i + 1, j, Open) || !HeightBetweenWalkable(i, j, i + 1, j);
    }

    /// <summary>
    /// Ignores StaffOnlyX, so a staff-only link counts as not blocked here while IsXBlock also
    /// counts it as blocked.
    /// </summary>
    public bool IsNotXBlock(int i, int j)
    {
        return !grid.ContainsFlag(i, j, WallX) && grid.ContainsFlag(i, j, Open) &&
            grid.ContainsFlag(i + 1, j, Open) && HeightBetweenWalkable(i, j, i + 1, j);
    }

    public bool IsZBlock(int i, int j)
    {
        return grid.ContainsFlag(i, j, StaffOnlyZ | WallZ) || !grid.ContainsFlag(i, j, Open) ||
            !grid.ContainsFlag(i, j + 1, Open) || !HeightBetweenWalkable(i, j, i, j + 1);
    }

    /// <summary>
    /// Like IsNotXBlock, this ignores StaffOnlyZ.
    /// </summary>
    public bool IsNotZBlock(int i, int j)
    {
        return !grid.ContainsFlag(i, j, WallZ) && grid.ContainsFlag(i, j, Open) &&
            grid.ContainsFlag(i, j + 1, Open) && HeightBetweenWalkable(i, j, i, j + 1);
    }

    void CalculateAdjancency()
    {
        Sector sector = null;
        // Exceptions are logged and not rethrown, so adjacency stays as it was built up to the
        // failing sector.
        try
        {
            foreach (var s in sectors)
            {
                sector = s;
                Sector adj;
                // Only right and lower links are looked up, at the cell beyond each edge's
                // top-left end. Each link is added to both sectors with mirrored directions, so
                // left and upper links come from the neighbour's own pass.
                if (s.rightConnection != Sector.ConnectionType.Blocked &&
                    sectorsByCoord.TryGetValue(new Coord(s.right + 1, s.top), out adj))
                {
                    s.AddAdjacent(Sector.Direction.PosHorizontal, adj, s.rightConnection);
                    adj.AddAdjacent(Sector.Direction.NegHorizontal, s, s.rightConnection);
                }
                if (s.bottomConnection != Sector.ConnectionType.Blocked &&
                    sectorsByCoord.TryGetValue(new Coord(s.left, s.bottom + 1), out adj))
                {
                    s.AddAdjacent(Sector.Direction.PosVertical, adj, s.bottomConnection);
                    adj.AddAdjacent(Sector.Direction.NegVertical, s, s.bottomConnection);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    bool HeightBetweenWalkable(int i1, int j1, int i2, int j2)
    {
        var h1 = grid.GetHeight(i1, j1);
        var h2 = grid.GetHeight(i2, j2);
        return IsHeightsAdjacent(h1, h2);
    }

    public static bool IsHeightsAdjacent(int h1, int h2)
    {
        //Odd heights reach two steps, even heights one
        if (h1.IsOdd())
        {
            return h1.IsWithinXOf(2, h2);
        }
        else
        {
            return h1.IsWithinXOf(1, h2);
        }
    }

    public Sector GetSectorForCoord(Coord c)
    {
        Sector s;
        // Returns null for any cell in no sector, such as a closed or out-of-range cell.
        if (sectorsByCoord.TryGetValue(c, out s))
        {
            return s;
        }
        return null;
    }
}
