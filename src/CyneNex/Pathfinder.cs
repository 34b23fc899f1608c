using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneNex
{
    // Where Node are the classes representing the node (each step in the path)
    // You can manually specify the way the pathfinder estimates how much a node will cost
    // to get to the destination, which is the heuristic.
    // CalculateDistance: A function to calculate the distance between each node.
    // EstimateToDestination: A function to estimate the distance left to travel from where the node is
    // to the destination.
    // IsPathable: A function to decide whether a node is able to continue along the path it is exploring
    public class Pathfinder<Node, ParameterEnum>
        where Node : class, IHasNeighbours<Node>
        where ParameterEnum : struct, IConvertible
    {
        private Func<Node, Node, Node, float> CalculateDistance;
        private Func<Node, Node, float> EstimateToDestination;
        private Func<Node, Node, ParameterEnum, bool> IsPathable;

        public Pathfinder(Func<Node, Node, Node, float> CalculateDistance,
                          Func<Node, Node, float> EstimateToDestination,
                          Func<Node, Node, ParameterEnum, bool> IsPathable)
        {
            this.CalculateDistance = CalculateDistance;
            this.EstimateToDestination = EstimateToDestination;
            this.IsPathable = IsPathable;
        }

        // Returns a Stack<Node> instead of a list because we will
        // expect the pop the top node to get the next step in the path.
        public Stack<Node> FindPath(Node start, Node destination, ParameterEnum parameters, bool printToLog = false)
        {
            // contains all the nodes we have already visited so as to not infinite loop
            var visited = new HashSet<Node>();

            // all paths that have yet to be extended, ordered by priority in min-first order
            var pathQueue = new PriorityQueue<float, Path<Node>>();
            pathQueue.Enqueue(0, new Path<Node>(start));

            while (!pathQueue.IsEmpty)
            {
                var path = pathQueue.Dequeue();
                var n = path.lastStep;

                // A node can be queued several times by different paths. The first dequeue is the
                // cheapest if the estimate never overestimates; later copies are dropped.
                if (visited.Contains(n)) // ignore this path if it visited the node before since we are BFS-ing and if it took the longest path we can just ignore it
                    continue;

                // The destination is tested when dequeued, not when queued, so a cheaper path
                // still waiting in the queue can win.
                if (n.Equals(destination))
                {
                    return ConvertToStack(path);
                }

                visited.Add(n);

                // find all possible paths from the node's outgoing edges / neighbours
                foreach (var child in n.neighbours)
                {
                    if (IsPathable(n, child, parameters))
                    {
                        // The previous node is passed too, so the cost can depend on turning; it
                        // is null on the first step.
                        var distToNode = CalculateDistance(path.previousSteps != null ? path.previousSteps.lastStep : null, path.lastStep, child);
                        Path<Node> possiblePath = path.AddStep(child, distToNode);

                        // Priority is the cost so far plus the estimate, which makes this an A*
                        // search.
                        var estimate = possiblePath.totalCost + EstimateToDestination(child, destination);

                        if (printToLog)
                            UnityEngine.Debug.Log("Priority = " + estimate + ", path: " + possiblePath.ToString());
                        pathQueue.Enqueue(estimate, possiblePath);
                    }
                }
            }

            // Null means the destination cannot be reached under the given parameters.
            return null;
        }

        // Converts the path into a Stack<Node> so it can be taken off the top
        // one-by-one to get to the destination.
        private Stack<Node> ConvertToStack(Path<Node> path)
        {
            var stack = new Stack<Node>();

            // The path enumerates from the end back to the start, so pushing leaves the start node
            // on top; the first Pop returns the start itself.
            foreach (var node in path)
            {
                stack.Push(node);
            }

            return stack;
        }
    } 
}
