using System.Collections.Generic;

/// <summary>
/// A node of the graph that CyneNex.Pathfinder searches: the nodes reachable from it in one step.
/// </summary>
public interface IHasNeighbours<T>
{
    IEnumerable<T> neighbours { get; }
}
