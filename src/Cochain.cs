using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coroutines run one after another on a MonoBehaviour: owner.Cochain(A).Then(B).ThenAction(C)
/// runs A to its end, then B, then calls C. The chain starts on the next frame, so every link
/// added in the same statement is in place before the first runs.
/// </summary>
public class Cochain
{
    private readonly Queue<Func<IEnumerator>> links = new Queue<Func<IEnumerator>>();

    public Cochain(MonoBehaviour owner, Func<IEnumerator> first)
    {
        links.Enqueue(first);
        owner.StartCoroutine(Run());
    }

    public Cochain Then(Func<IEnumerator> next)
    {
        links.Enqueue(next);
        return this;
    }

    public Cochain ThenAction(Action action)
    {
        links.Enqueue(() => Call(action));
        return this;
    }

    private static IEnumerator Call(Action action)
    {
        action();
        yield break;
    }

    private IEnumerator Run()
    {
        yield return null;
        while (links.Count > 0)
        {
            yield return links.Dequeue()();
        }
    }
}
