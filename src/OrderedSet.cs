using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A set that keeps its items in the order they were first added; enumeration and first follow
/// that order.
/// </summary>
public class OrderedSet<T> : IEnumerable<T>
{
    private readonly LinkedList<T> items = new LinkedList<T>();
    private readonly Dictionary<T, LinkedListNode<T>> nodeByItem = new Dictionary<T, LinkedListNode<T>>();

    public int Count
    {
        get { return nodeByItem.Count; }
    }

    /// <summary>
    /// The oldest item, or default(T) when the set is empty.
    /// </summary>
    public T first
    {
        get { return items.Count > 0 ? items.First.Value : default(T); }
    }

    /// <summary>
    /// False when the item is already in the set; its place is then kept.
    /// </summary>
    public bool Add(T item)
    {
        if (nodeByItem.ContainsKey(item))
        {
            return false;
        }
        nodeByItem[item] = items.AddLast(item);
        return true;
    }

    public bool Remove(T item)
    {
        LinkedListNode<T> node;
        if (!nodeByItem.TryGetValue(item, out node))
        {
            return false;
        }
        nodeByItem.Remove(item);
        items.Remove(node);
        return true;
    }

    public IEnumerator<T> GetEnumerator()
    {
        return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
