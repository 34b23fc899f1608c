using System;
using UnityEngine;

/// <summary>
/// Cells are ushort bit sets; the top four bits (mask 61440, shift 12) hold height, so heights 0 to
/// 15 fit.
/// </summary>
public class Grid
{
    // This class contains a 2d representation of walkability of different grid coordinates. In addition to whether a 
    // tile is walkable, other information is stored by bit packing multiple numbers in each ushort value. Flags for
    // walkability of edges etc. are stored this way too.

    public const ushort MASK_WALKABLE = 1;
    public const ushort MASK_NOTWALKABLE_EAST = 2;
    public const ushort MASK_NOTWALKABLE_NORTH = 4;
    public const ushort MASK_STAFFONLY_EAST = 8;
    public const ushort MASK_STAFFONLY_NORTH = 16;
    public const ushort MASK_NOTEXPLORABLE = 256;
    public const ushort MASK_HEIGHT = 61440;
    public const int MASK_BITSHIFT_HEIGHT = 12;

    private ushort[,] bitArray;

    /// <summary>
    /// minCoord is the world coord of array index [0,0]; minM..maxN are the bounds asked for, which
    /// can be smaller than the array.
    /// </summary>
    public Coord minCoord;
    public int minM = 0, minN = 0, maxM = 0, maxN = 0;

    private Grid(ushort[,] byteArray)
    {
        bitArray = byteArray;
    }

    public Grid Clone()
    {
        Grid nextGrid = new Grid(bitArray.Clone() as ushort[,]);
        nextGrid.minM = this.minM;
        nextGrid.minN = this.minN;
        nextGrid.maxM = this.maxM;
        nextGrid.maxN = this.maxN;
        nextGrid.minCoord = this.minCoord;
        return nextGrid;
    }

    public static bool DebugResize = false;

	public static Grid Create(int minM, int minN, int maxM, int maxN, Grid gridToCopy = null)
	{
        // Each dimension must be a power of two in size, so round it up.
        int dataWidth = maxM + 1 - minM;
        int dataHeight = maxN + 1 - minN;
        int dX = Utility.RoundToNearestPowerOfTwo(dataWidth);
        int dY = Utility.RoundToNearestPowerOfTwo(dataHeight);
        ushort[,] a = new ushort[dX, dY];
        Grid p = new Grid(a);

        // Place the data in the middle of the new array. This probably does not actually matter.
        int xSpace = (dX - dataWidth) / 2;
        int ySpace = (dY - dataHeight) / 2;
        p.minCoord = new Coord(minM - xSpace, minN - ySpace);

        if(DebugResize) {
            Debug.Log("New pathfinding grid needs to cover: {0},{1} to {2},{3}".Insert(minM, minN, maxM, maxN));
            Debug.Log("dX = " + dX);
            Debug.Log("dY = " + dY);
            Debug.Log("xSpace = " + xSpace);
            Debug.Log("ySpace = " + ySpace);
            Debug.Log("p.minCoord = " + p.minCoord);
            Debug.Log("New grid covers: {0},{1} to {2},{3}".Insert(p.minCoord.m, p.minCoord.n, p.minCoord.m + dX - 1, p.minCoord.n + dY - 1));
        }
        

        // Copy in old data
        if (gridToCopy != null)
        {
            ushort[,] oldGrid = gridToCopy.GetBitArray();
            // Offset between the old and new origins; every old cell lands at the same world coord
            // in the new array.
            int dm = gridToCopy.minCoord.m - p.minCoord.m;
            int dn = gridToCopy.minCoord.n - p.minCoord.n;
            for (int i = 0; i < a.GetLength(0); i++)
            {
                for (int j = 0; j < a.GetLength(1); j++)
                {
                    int oldI = i - dm;
                    int oldJ = j - dn;
                    if (oldI >= 0 && oldJ >= 0 && oldGrid.GetLength(0) > oldI && oldGrid.GetLength(1) > oldJ)
                    {
                        try
                        {
                            a[i, j] = oldGrid[oldI, oldJ];
                        }
                        catch (Exception e)
                        {
                            Debug.Log("Index goes out of bounds with values i = " + i + ", j = " + j);
                            throw e;
                        }
                    }
                }
            }
        }

        p.minM = minM;
        p.minN = minN;
        p.maxM = maxM;
        p.maxN = maxN;


        return p;
	}
	
	public ushort[,] GetBitArray()
	{
		return bitArray;
	}

	public bool IsWalkable(int m, int n)
	{
		return ContainsFlag(m, n, MASK_WALKABLE);
	}

    public bool IsWalkableEdge(int m, int n, int angle, bool isStaff)
    {
        if (angle == 0)
        {
            return !ContainsFlag(m, n, MASK_NOTWALKABLE_NORTH) &&
                (isStaff == true || !ContainsFlag(m, n, MASK_STAFFONLY_NORTH));
        }
        else
        {
            return !ContainsFlag(m, n, MASK_NOTWALKABLE_EAST) &&
                (isStaff == true || !ContainsFlag(m, n, MASK_STAFFONLY_EAST));
        }

    }

    /// <summary>
    /// Checks if a coordinate is within the current bounds of the grid. 
    /// Use when some action (e.g. DecoratingTool) can edit the pathfinding grid 
    /// but in order to do so it has to be resized first.
    /// See also UpdateRequiredBounds().
    /// </summary>
    public bool IsCoordInGrid(Coord c)
    {
        // Tests the allocated array, not the requested min/max bounds.
        return c.m >= minCoord.m && c.n >= minCoord.n && bitArray.GetLength(0) > c.m - minCoord.m && bitArray.GetLength(1) > c.n - minCoord.n;
    }

    public Coord GetMaxCoord()
    {
        return new Coord(bitArray.GetLength(0) - 1, bitArray.GetLength(1) - 1);
    }

    public bool ContainsFlag(int m, int n, ushort flag)
    {
        try
        {
			// Any coord outside the array reads as having no flags, hence not walkable.
			return bitArray[m - minCoord.m, n - minCoord.n].ContainsFlag(flag);
        }
        catch (IndexOutOfRangeException)
        {
            // Outside of grid - is not walkable
            return false;
        }
    }

    /// <summary>
    /// Set a walkability flag in the grid. If the coordinate is not in the current bounds, the grid will not be resized.
    /// </summary>
    public bool SetFlag(Coord c, ushort flag)
    {
        return SetFlag(c.m, c.n, flag);
    }

    public bool SetFlag(int m, int n, ushort flag)
    {
        // Requested bounds grow even when the write falls outside the array and is dropped.
        UpdateRequiredBounds(m, n);

        try
        {
            // Returns true only when the flag was newly set, so callers can tell a real change.
            if (ContainsFlag(m, n, flag))
            {
                return false;
            }
            bitArray[m - minCoord.m, n - minCoord.n] = (ushort)(bitArray[m - minCoord.m, n - minCoord.n] | flag);
            return true;
        }
        catch (IndexOutOfRangeException)
        {
            // Outside of grid.
            return false;
        }
    }
    public bool RemoveFlag(Coord c, ushort flag)
    {
        return RemoveFlag(c.m, c.n, flag);
    }

    /// <summary>
    /// Remove a walkability flag from the grid. If the coordinate is not in the current bounds, the grid will not be resized.
    /// </summary>
    public bool RemoveFlag(int m, int n, ushort flag)
    {
        try
        {
            if (ContainsFlag(m, n, flag))
            {
                bitArray[m - minCoord.m, n - minCoord.n] = (ushort)(bitArray[m - minCoord.m, n - minCoord.n] & flag.Invert());
                return true;
            }
            return false;
        }
        catch (IndexOutOfRangeException)
        {
            // Outside of grid.
            UnityEngine.Debug.LogWarning("Warning: coordinate not in grid!");
            return false;
        }
    }

    internal int GetMLength()
    {
        return bitArray.GetLength(0);
    }

    internal int GetNLength()
    {
        return bitArray.GetLength(1);
    }

    public void SetHeight(int m, int n, int height)
    {
        UpdateRequiredBounds(m, n);

		// Heights outside 0 to 15 spill past the mask or are truncated; the old height bits are
		// cleared first so heights do not merge.
		ushort heightBits = (ushort)(height << MASK_BITSHIFT_HEIGHT);
		bitArray[m - minCoord.m, n - minCoord.n] = (ushort)(bitArray[m - minCoord.m, n - minCoord.n] & ~MASK_HEIGHT); // erase previous height
		// Unlike SetFlag, a coord outside the array throws here.
		bitArray[m - minCoord.m, n - minCoord.n] = (ushort)(bitArray[m - minCoord.m, n - minCoord.n] | heightBits); // apply new
    }

    private void UpdateRequiredBounds(int m, int n)
    {
        minM = Mathf.Min(m, minM);
        minN = Mathf.Min(n, minN);
        maxM = Mathf.Max(m, maxM);
        maxN = Mathf.Max(n, maxN);
    }

    public int GetHeight(int m, int n)
    {
        try
        {
            return (bitArray[m - minCoord.m, n - minCoord.n] & MASK_HEIGHT) >> MASK_BITSHIFT_HEIGHT;
        }
        catch (Exception)
        {
            // Not in the grid.
            return -99;
        }
    }

    public bool HeightBetweenWalkable(int i1, int j1, int i2, int j2)
    {
        int h1 = GetHeight(i1, j1);
        int h2 = GetHeight(i2, j2);

        // An odd height reaches neighbours within 2; an even one only within 1.
        if (h1.IsOdd())
        {
            return h1.IsWithinXOf(2, h2);
        }
        return h1.IsWithinXOf(1, h2);
    }

    internal ushort GetRawValue(int m, int n)
    {
        return bitArray[m - minCoord.m, n - minCoord.n];
    }
}
