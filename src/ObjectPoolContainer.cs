/*
 * Keeps a stack of inactive UI objects built on demand by a supplied factory, and a set of the
 * objects currently handed out. CreateUI must run before use because it creates the stack, and
 * SetCreateMethod must be called before the first GetInstance on an empty pool. GetInstance pops
 * or creates an object and records it as in use. ReturnToPool and ReturnAllToPool deactivate
 * objects and push them back for the next GetInstance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ObjectPoolContainer : UIObject
{
    Stack<UIObject> stack;
    Func<UIObject> create;
    bool hideDontMove;
    HashSet<UIObject> objectsInUse = new HashSet<UIObject>();

    public override void CreateUI()
    {
        stack = new Stack<UIObject>();
        // The container itself is inactive, so objects reparented under it are hidden along with
        // it.
        gameObject.SetActive(false);
        name = "ObjectPoolContainer";
    }

    internal ObjectPoolContainer SetHideDontMove()
    {
        hideDontMove = true;
        return this;
        
    }

    public override void Style()
    {
    }

    public ObjectPoolContainer SetCreateMethod(Func<UIObject> create)
    {
        this.create = create;
        return this;
    }

    public T GetInstance<T>() where T : UIObject
    {
        T result;

        if (stack.Count > 0) {
            // The cast throws InvalidCastException if the popped object is not a T, so each pool
            // should hold a single type.
            result = (T)stack.Pop();
            result.gameObject.SetActive(true);
        }
        else {
            result = (T)create();
        }


        objectsInUse.Add(result);

        return result;
    }

    public void ReturnToPool(UIObject o)
    {
        o.gameObject.SetActive(false);
        // With hideDontMove set, a single returned object is only deactivated and keeps its
        // parent; ReturnAllToPool reparents in every case.
        if (!hideDontMove)
            o.rectTransform.SetParent(this.rectTransform, false);
        objectsInUse.Remove(o);
        stack.Push(o);
    }

    public void ReturnAllToPool()
    {
        foreach (UIObject o in objectsInUse) {
            o.gameObject.SetActive(false);
            o.rectTransform.SetParent(this.rectTransform, false);
            stack.Push(o);
        }
        objectsInUse.Clear();
    }

    public HashSet<UIObject> GetObjectsInUse()
    {
        return objectsInUse;
    }
}
