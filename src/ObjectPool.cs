using System;
using System.Collections.Generic;

/// <summary>
/// Reuses objects: GetInstance hands back the most recently returned one, or makes a new one with
/// the factory when none is waiting. Callers reset and reparent what they take and return.
/// </summary>
public class ObjectPool<T>
{
    private readonly Func<T> create;
    private readonly Stack<T> pool = new Stack<T>();

    public ObjectPool(Func<T> create)
    {
        this.create = create;
    }

    public T GetInstance()
    {
        return pool.Count > 0 ? pool.Pop() : create();
    }

    public void ReturnToPool(T item)
    {
        pool.Push(item);
    }
}
