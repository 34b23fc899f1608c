/*
 * Treats a queue of grid coordinates as a walking path and measures its length once, on first
 * request: each step's length from a starting coordinate, plus a turn penalty.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoordPath : Queue<Coord>
{
    Coord startingCoord;
    float distance;
    public CoordPath()
    {
    }

    public void SetStartingCoord(Coord c)
    {
        startingCoord = c;
    }

    public float GetDistance()
    {
        // Zero means not yet measured, so an empty path is re-measured on every call.
        if (distance == 0f)
        {
            CalculateDistance();
        }
        return distance;
    }

    private void CalculateDistance()
    {
        Coord lastCoord = startingCoord;
        float? lastAngle = null;
        foreach (var coord in this)
        {
            var delta = coord - lastCoord;
            distance += delta.magnitude;
            float angle = delta.ToVector().ToAngle();
            if (lastAngle != null)
            {
                // A 90-degree heading change adds one TurnCost; a reversal adds two.
                var turn = Sector.TurnCost * Mathf.Abs(Mathf.DeltaAngle((float)lastAngle, angle)) / 90f;
                if (turn != 0)
                {
                    distance += turn;
                }
            }
            lastAngle = angle;
            lastCoord = coord;
        }
    }
}
