/*
 * Builds paths as an immutable linked list: each instance holds one node plus a reference to the
 * shorter path before it, so AddStep makes a longer path without copying and many paths can share
 * the same earlier steps. totalCost adds up the step costs. Enumeration walks from the last step
 * back to the start, so nodes come out in reverse order. ToString recurses first, so it prints the
 * nodes start-first, separated by commas.
 */
using System.Collections;
using System.Collections.Generic;

namespace CyneNex
{
    // A generic immutable linked list representing a path formed by nodes.
    public class Path<Node> : IEnumerable<Node> where Node : class
    {
        // Use AddStep() to construct new instances since this is only meant to be a private constructor:
        private Path(Node lastStep, Path<Node> previousSteps, float totalCost)
        {
            this.lastStep = lastStep;
            this.previousSteps = previousSteps;
            this.totalCost = totalCost;
        }

        /// <summary>
        /// A start path has no previous steps and a cost of 0, which ends both enumeration and the
        /// ToString recursion.
        /// </summary>
        public Path(Node start) : this(start, null, 0) { }

        public Node lastStep { get; private set; }
        public Path<Node> previousSteps { get; private set; }
        public float totalCost { get; private set; }

        /// <summary>
        /// Example: starting from a at cost 0, AddStep(b, 2.5) and then AddStep(c, 1) give c,b,a
        /// with cost 3.5, and the earlier paths stay as they were.
        /// </summary>
        public Path<Node> AddStep(Node step, float stepCost)
        {
            return new Path<Node>(step, this, totalCost + stepCost);
        }

        public IEnumerator<Node> GetEnumerator()
        {
            for (Path<Node> p = this; p != null; p = p.previousSteps)
            {
                yield return p.lastStep;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            if (previousSteps != null)
                return previousSteps.ToString() + "," + lastStep.ToString();
            else
                return lastStep.ToString();
        }
    } 
}
