/*
 * Visits coordinates breadth-first from a start cell through non-diagonal neighbours, with each
 * Next call moving to the oldest queued cell.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoordWalk
{
    private Coord current;
    private HashSet<Coord> walked = new HashSet<Coord>();
    private Queue<Coord> queue = new Queue<Coord>();

    public CoordWalk(Coord startCoord)
    {
        this.current = startCoord;
    }

    public Coord GetCoord()
    {
        return this.current;
    }

    public void Next()
    {
        // A cell is marked walked when it is queued or left.
        this.walked.Add(this.current);
        foreach(Coord adjacent in this.current.NonDiagonalAdjacents())
        {
            // HashSet.Add returns false for seen cells, so each coordinate enters the queue at
            // most once.
            if(this.walked.Add(adjacent))
            {
                queue.Enqueue(adjacent);
            }
        }
        this.current = queue.Dequeue();
    }
}
