/*
 * Answers walkability and path queries using a Grid of per-tile flags and a coarser SectorMap
 * built from that grid. Walkability edits first grow the grid to cover the coordinate, then mark
 * it changed. LateUpdate then rebuilds the sector map on a worker thread from a grid clone and
 * swaps it in on the model thread, telling every object and rechecking task accessibility. Paths
 * are found sector to sector, then turned into coordinates, and target coordinates can be reserved
 * by one object each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyneNex;
using UnityEngine;

public class PathFinding
{
    public enum Parameters {
        None, AvoidStaffAreas, RespectReservedCoords
    }

    private Model model;

    public Pathfinder<Sector, Parameters> pathfinder = new Pathfinder<Sector, Parameters>(Sector.CalculateDistance, Sector.EstimateToDestination, Sector.IsPathable);

    public Grid grid;

    public SectorMap sectorMap;

    public Dictionary<Coord, ObjectData> reservedTargetCoords = new Dictionary<Coord, ObjectData>();

    private bool gridHasChanged;
    /// <summary>
    /// sectorMapUpdateInProgress stops a second background rebuild from starting while one is
    /// running.
    /// </summary>
    private bool sectorMapUpdateInProgress;

    public PathFinding(Model model, int min, int max)
    {
        gridHasChanged = false;

        // The grid starts out covering 0,0 to 1,1 and is replaced by a larger one through
        // ResizeIfNecessary as edits reach further out.
        grid = Grid.Create(0,0,1,1);
        this.model = model;
    }

    public void LateUpdate()
    {
        if(gridHasChanged && !sectorMapUpdateInProgress)
        {
            UpdateSectorMap();
            // Cleared right after the job starts, so edits made while it runs set the flag again
            // and trigger another rebuild after this one finishes.
            gridHasChanged = false;
        }
    }

    public bool IsWalkable(Coord coord)
    {
        return IsWalkable(coord.m, coord.n);
    }

    public bool IsWalkableEdge(CoordAngle ca, bool isStaff)
    {
        return grid.IsWalkableEdge(ca.coord.m, ca.coord.n, ca.angle, isStaff);
    }

    /// <summary>
    /// Only the tile of each CoordAngle is checked; its angle is ignored. An empty sequence gives
    /// false.
    /// </summary>
    public bool IsAnyWalkable(IEnumerable<CoordAngle> coords)
    {
        foreach(CoordAngle coord in coords)
        {
            if (IsWalkable(coord.coord.m, coord.coord.n))
            {
                return true;
            }
        }

        return false;
    }

    public bool IsAnyWalkable(IEnumerable<Coord> coords)
    {
        foreach (Coord coord in coords)
        {
            if (IsWalkable(coord.m, coord.n))
            {
                return true;
            }
        }

        return false;
    }

    public bool IsWalkable(int m, int n)
    {
        return grid.IsWalkable(m, n);
    }

    internal Sector GetSectorForCoord(Coord coord)
    {
        // Null until the first sector map is built.
        if (sectorMap != null)
        {
            return sectorMap.GetSectorForCoord(coord);
        }
        return null;
    }

    private void ResizeIfNecessary(Coord c)
    {
        // The new bounds are the old required bounds stretched to include c, and Grid.Create
        // copies the old data across. For example, bounds 0..1 with c = (6,0) need width 7, which
        // becomes 8.
        if (!grid.IsCoordInGrid(c))
        {
            int minM = Mathf.Min(c.m, grid.minM);
            int minN = Mathf.Min(c.n, grid.minN);
            int maxM = Mathf.Max(c.m, grid.maxM);
            int maxN = Mathf.Max(c.n, grid.maxN);
            grid = Grid.Create(minM, minN, maxM, maxN, grid);
        }
    }

    public void SetWalkwable(Coord c, bool walkable)
    {
        ResizeIfNecessary(c);
        if(walkable)
        {
            grid.SetFlag(c, Grid.MASK_WALKABLE);
        }
        else
        {
            grid.RemoveFlag(c, Grid.MASK_WALKABLE);
        }
        gridHasChanged = true;
    }

    /// <summary>
    /// Unlike the walkability setters, this method, RemoveFlag and SetNotExplorable leave
    /// gridHasChanged alone, so the sector map shows the flag only after a later rebuild.
    /// </summary>
    public void SetFlag(Coord c, ushort flag)
    {
        ResizeIfNecessary(c);
        grid.SetFlag(c, flag);
    }
    
    public void RemoveFlag(Coord c, ushort flag)
    {
        ResizeIfNecessary(c);
        grid.RemoveFlag(c, flag);
    }

    public void SetNotExplorable(Coord c)
    {
        ResizeIfNecessary(c);
        grid.SetFlag(c, Grid.MASK_NOTEXPLORABLE);
    }

    /// <summary>
    /// Angle 90 addresses the east edge, and any other angle the north edge. The three cases leave
    /// the edge blocked, staff-only or open, so this method never leaves both flags set on one
    /// edge.
    /// </summary>
    public void SetEdgeWalkwable(CoordAngle c, bool walkable, bool staffOnly)
    {
        ResizeIfNecessary(c.coord);
        if (!walkable)
        {
            grid.SetFlag(c.coord, c.angle == 90? Grid.MASK_NOTWALKABLE_EAST : Grid.MASK_NOTWALKABLE_NORTH);
            grid.RemoveFlag(c.coord, c.angle == 90 ? Grid.MASK_STAFFONLY_EAST : Grid.MASK_STAFFONLY_NORTH);
        }
        else if (staffOnly)
        {
            grid.RemoveFlag(c.coord, c.angle == 90 ? Grid.MASK_NOTWALKABLE_EAST : Grid.MASK_NOTWALKABLE_NORTH);
            grid.SetFlag(c.coord, c.angle == 90 ? Grid.MASK_STAFFONLY_EAST : Grid.MASK_STAFFONLY_NORTH);
        }
        else
        {
            grid.RemoveFlag(c.coord, c.angle == 90 ? Grid.MASK_NOTWALKABLE_EAST : Grid.MASK_NOTWALKABLE_NORTH);
            grid.RemoveFlag(c.coord, c.angle == 90 ? Grid.MASK_STAFFONLY_EAST : Grid.MASK_STAFFONLY_NORTH);
        }

        gridHasChanged = true;
    }

    public void UpdateSectorMapImmediately()
    {
        // Builds synchronously on a clone and clears the pending-change flag.
        sectorMap = new SectorMap(grid.Clone());
        gridHasChanged = false;
    }

    private void UpdateSectorMap()
    {
        UnityEngine.Debug.Log("sectorMapUpdateInProgress = true;");
        sectorMapUpdateInProgress = true;

        // No more changes will be made to that grid, and the background update takes relatively
        // a long time, so, to avoid errors, run the bg task on a copy of this grid instead.
        Grid copy = grid.Clone();
        UnityEngine.Debug.Log("Sector map update started on tick number: " + ModelThread.model.tickNumber);

        Backbone.instance.workerThreadManager.AddUnmanagedJob(()=> {
            SectorMap newSectorMap;
            try
            {
                // Calculate the new sector map:
                // This is rather inefficient, a full recalc whenever the grid changes.
                newSectorMap = new SectorMap(copy);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Sector map update failed. Will retry next time it is updated. Original error: " + e + "\nStack trace: " + e.StackTrace);
                // On failure the old map stays in use. gridHasChanged was already cleared, so the
                // next attempt waits for another walkability edit.
                ModelThread.Do(()=> {
                    UnityEngine.Debug.Log("sectorMapUpdateInProgress = false;");
                    sectorMapUpdateInProgress = false;
                    UnityEngine.Debug.Log("Sector map update failed on tick number: " + ModelThread.model.tickNumber + ". Original map still being used");
                });
                return;
            }

            // Done, back on the main thread: Update the sector map and notify everybody that it has changed, so that
            // objects recalculate their path if necessary.
            ModelThread.Do(() =>
            {
                sectorMap = newSectorMap;

                UnityEngine.Debug.Log("sectorMapUpdateInProgress = false;");
                sectorMapUpdateInProgress = false;
                UnityEngine.Debug.Log("Sector map update finished on tick number: " + ModelThread.model.tickNumber);
                foreach (ObjectData o in model.objects)
                {
                    o.Do(Events.SectorMapUpdated);
                }

                // Objects may have become inaccessible because of the new sector map.
                model.tasking.UpdateTaskAccessibility();
            });
        });
    }

    /// <summary>
    /// Check if a target coordinate is taken or reserved by another object.
    /// </summary>
    public bool IsTargetCoordTaken(Coord c)
    {
        return reservedTargetCoords.ContainsKey(c);
    }

    /// <summary>
    /// Reserve a target coordinate for an object. If there is an old reservation now overwritten, unreserve the coordinate for that object.
    /// </summary>
    public void ReserveTargetCoord(Coord c, ObjectData o)
    {
        if (reservedTargetCoords.ContainsKey(c))
        {
            // Something wants to reserve this target coord, but it is already reserved. Reset the other object so it will 
            // aquire a new target coord.
            ObjectData otherObject = reservedTargetCoords[c];
            // The previous holder has its currentlyReservedCoord cleared, and the new object
            // always takes the coordinate.
            otherObject.free.move.currentlyReservedCoord = null;
            ObjectData objectAtTargetCoord = model.GetImmobileObjectAtCoord(c);
            if (objectAtTargetCoord != null)
            {
                if (objectAtTargetCoord.entrance == null)
                {
                }
            }
        }
        // Mark this location as reserved to this object
        reservedTargetCoords[c] = o;
    }

    public void UnreserveTargetCoord(Coord c, ObjectData o)
    {
        // The entry is removed whichever object holds it; o is not compared.
        reservedTargetCoords.Remove(c);
    }


    /// <summary>
    /// Returns null when the destination is unwalkable, when either coordinate has no sector (as
    /// before the first sector map), or when no sector path exists. Otherwise the path starts at
    /// start, holds one crossing coord per intermediate sector, and ends at destination.
    /// </summary>
    public CoordPath GetPathBetween(Coord start, Coord destination, Parameters parameters = Parameters.None)
    {
        // need to check if we can go to the destination at all, otherwise we may get a path that borders the destination which we can't actually go to.
        if (!IsWalkable(destination))
        {
            return null;
        }

        Sector destinationSector = GetSectorForCoord(destination);
        Sector startSector = GetSectorForCoord(start);
        if (startSector != null && destinationSector != null)
        {
            Stack<Sector> sectorPath = pathfinder.FindPath(startSector, destinationSector, parameters, false);
            if (sectorPath != null)
            {
                CoordPath path = new CoordPath();
                path.SetStartingCoord(start);

                Coord lastCoord = start;

                // sectorPath: last one is the start sector
                Sector last = sectorPath.Pop();
                // Trace for sectors popped as S, A, B, D: last = S and middle = A. B yields a
                // coord in A chosen from the previous coord and the neighbours S and B, D yields a
                // coord in B, and then destination is added. With only S and D, no crossing coord
                // is added.
                if (sectorPath.Count > 0)
                {
                    Sector middle = sectorPath.Pop();
                    foreach (Sector current in sectorPath)
                    {
                        Coord pathCoord = middle.GetBestCoord(lastCoord, last, current);
                        path.Enqueue(pathCoord);

                        lastCoord = pathCoord;
                        last = middle;
                        middle = current;
                    }
                }
                path.Enqueue(destination);
                return path;
            }
        }
        return null;
    }

    /// <summary>
    /// Walks the grid line from a to b with an integer error term, stepping along m or n but never
    /// both at once. Each step therefore crosses one edge, and both that edge and the entered tile
    /// are checked. For example, (0,0) to (2,1) starts with error 1 and visits (1,0), (1,1), (2,1).
    /// </summary>
    public bool IsWalkableBetweenCoords(Coord a, Coord b)
    {
        int deltaX = Mathf.Abs(b.m - a.m);
        int deltaY = -Mathf.Abs(b.n - a.n);
        int stepM = a.m < b.m ? 1 : -1;
        int stepN = a.n < b.n ? 1 : -1;
        int error = deltaX + deltaY;

        int currentM = a.m;
        int currentN = a.n;

        if (!IsWalkable(currentM, currentN))
        {
            return false;
        }

        while (currentM != b.m || currentN != b.n)
        {
            if (2 * error - deltaY > deltaX - 2 * error)
            {
                error += deltaY;
                currentM += stepM;
                if (stepM > 0)
                {
                    // An edge's flag is stored on its lower cell, here the tile just left.
                    if (grid.ContainsFlag(currentM - 1, currentN, Grid.MASK_NOTWALKABLE_EAST))
                    {
                        return false;
                    }
                }
                else
                {
                    // Moving to lower m enters the tile whose east edge was just crossed, so the
                    // flag is read on the current tile.
                    if (grid.ContainsFlag(currentM, currentN, Grid.MASK_NOTWALKABLE_EAST))
                    {
                        return false;
                    }
                }
            }
            else
            {
                error += deltaX;
                currentN += stepN;

                if (stepN > 0)
                {
                    if (grid.ContainsFlag(currentM, currentN - 1, Grid.MASK_NOTWALKABLE_NORTH))
                    {
                        return false;
                    }
                }
                else
                {
                    if (grid.ContainsFlag(currentM, currentN, Grid.MASK_NOTWALKABLE_NORTH))
                    {
                        return false;
                    }
                }

            }
            if (!IsWalkable(currentM, currentN))
            {
                return false;
            }
        }

        return true;
    }

    internal void SetHeight(Coord coord, int height)
    {
        // No resize happens here, so the coordinate must already lie inside the grid.
        grid.SetHeight(coord.m, coord.n, height);
    }

    internal int GetHeight(Coord coord)
    {
        // Gives -99 for coordinates outside the grid.
        return grid.GetHeight(coord.m, coord.n);
    }
}
