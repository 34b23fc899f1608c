using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyneNex
{
    // This simulates a priority queue where P is the priority (i.e. the cost).
    // A lower cost means a higher priority.
    internal class PriorityQueue<P, V> where P : IComparable
    {
        private SortedDictionary<P, Queue<V>> list = new SortedDictionary<P, Queue<V>>();

        public void Enqueue(P priority, V value)
        {
            Queue<V> q;
            // Values with equal priority are kept in first-in, first-out order within their
            // bucket.
            if (!list.TryGetValue(priority, out q))
            {
                q = new Queue<V>();
                list.Add(priority, q);
            }
            q.Enqueue(value);
        }

        public V Dequeue()
        {
            // will throw an exception when empty, which is the same behavior of queue
            // since technically it is a Queue of Queues.
            var pair = list.First();
            var v = pair.Value.Dequeue();
            if (pair.Value.Count == 0) // nothing left of the top priority.
                list.Remove(pair.Key);
            return v;
        }

        public bool IsEmpty
        {
            get { return list.Count == 0; }
        }
    } 
}
