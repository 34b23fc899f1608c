using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stretches groups of visual objects in and out along y (walls rising, objects being placed,
/// walls dropping away), one set per call, advanced every frame with eased quadratic timing. The
/// callback runs once the set is done.
/// </summary>
public class TransformationManager : MonoBehaviour
{
    private List<StretchSet> sets = new List<StretchSet>();

    private void Update()
    {
        for (int i = 0; i < sets.Count; i++)
        {
            if (sets[i].Update())
            {
                sets.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Drops every set without its callback; objects keep the height they have.
    /// </summary>
    public void Clear()
    {
        sets.Clear();
    }

    public void StretchIn(List<VisualObject> vos, float duration, Action callback)
    {
        sets.Add(new StretchSet(vos, 0f, 1f, duration, callback));
    }

    public void ShrinkOut(List<VisualObject> vos, float duration, Action callback)
    {
        sets.Add(new StretchSet(vos, 1f, 0f, duration, callback));
    }

    public void ShrinkFromTo(List<VisualObject> vos, float duration, float from, float to)
    {
        sets.Add(new StretchSet(vos, from, to, duration, null));
    }

    private class StretchSet
    {
        private List<VisualObject> vos;
        private float from;
        private float to;
        private float duration;
        private float timer;
        private Action callback;

        public StretchSet(List<VisualObject> vos, float from, float to, float duration, Action callback)
        {
            this.vos = vos;
            this.from = from;
            this.to = to;
            this.duration = duration;
            this.callback = callback;
            SetHeight(from);
        }

        /// <summary>
        /// True when the set has reached its end height (a zero duration ends on the first
        /// update).
        /// </summary>
        public bool Update()
        {
            timer = Mathf.Min(timer + Time.deltaTime, duration);
            SetHeight(duration <= 0f ? to : GoEaseQuadratic.EaseInOut(timer, from, to - from, duration));
            if (timer < duration)
            {
                return false;
            }
            if (callback != null)
            {
                callback();
            }
            return true;
        }

        /// <summary>
        /// Objects destroyed meanwhile are skipped.
        /// </summary>
        private void SetHeight(float y)
        {
            foreach (VisualObject vo in vos)
            {
                if (vo != null)
                {
                    vo.SetScale(vo.transform.localScale.SetY(y));
                }
            }
        }
    }
}
