/*
 * Runs timed alpha fades over groups of visual objects. Each fade is a FadeSet: its constructor
 * switches the objects to fade materials and applies the start alpha. The manager's Update then
 * advances every set once per frame and drops those that report completion. A finished set
 * restores default materials and destroys its fade materials, unless it was made for manual
 * finish; in that case the faded look stays until ManualFinish is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FadeManager : MonoBehaviour
{
  private List<FadeManager.FadeSet> fadeSets = new List<FadeManager.FadeSet>();

  private void Update()
  {
    for (int index = 0; index < this.fadeSets.Count; ++index)
    {
      if (this.fadeSets[index].Update())
      {
        // Stepping the index back after a removal keeps the next set from being skipped.
        this.fadeSets.RemoveAt(index);
        --index;
      }
    }
  }

  public void Clear() => this.fadeSets.Clear();

  /// <summary>
  /// The collection is stored, not copied, so objects that FadeSet drops for being inactive are
  /// also removed from the caller's collection.
  /// </summary>
  public void FadeIn(ICollection<VisualObject> toFade, float duration, Action callback) => this.fadeSets.Add(new FadeManager.FadeSet(this, toFade, 0.0f, 1f, duration, callback, false));

  public void FadeOut(ICollection<VisualObject> toFade, float duration, Action callback) => this.fadeSets.Add(new FadeManager.FadeSet(this, toFade, 1f, 0.0f, duration, callback, false));

  /// <summary>
  /// Unlike FadeTo, the returned set keeps its fade materials at the target alpha after the timer
  /// ends; the caller must call ManualFinish to restore default materials.
  /// </summary>
  public FadeManager.FadeSet FadeToManualFinish(
    ICollection<VisualObject> toFade,
    float startAlpha,
    float targetAlpha,
    float duration,
    Action callback)
  {
    FadeManager.FadeSet fadeSet = new FadeManager.FadeSet(this, toFade, startAlpha, targetAlpha, duration, callback, true);
    this.fadeSets.Add(fadeSet);
    return fadeSet;
  }

  public FadeManager.FadeSet FadeTo(
    ICollection<VisualObject> toFade,
    float startAlpha,
    float targetAlpha,
    float duration,
    Action callback)
  {
    FadeManager.FadeSet fadeSet = new FadeManager.FadeSet(this, toFade, startAlpha, targetAlpha, duration, callback, false);
    this.fadeSets.Add(fadeSet);
    return fadeSet;
  }

  /// <summary>
  /// Single-object overloads wrap the object in a new set, so removals never touch caller data.
  /// </summary>
  public void FadeOut(VisualObject toFade, float duration, Action callback = null) => this.fadeSets.Add(new FadeManager.FadeSet(this, new HashSet<VisualObject>()
  {
    toFade
  }, 1f, 0.0f, duration, callback, false));

  public void FadeIn(VisualObject toFade, float duration, Action callback = null) => this.fadeSets.Add(new FadeManager.FadeSet(this, new HashSet<VisualObject>()
  {
    toFade
  }, 0.0f, 1f, duration, callback, false));

  public class FadeSet
  {
    private FadeManager manager;
    private ICollection<VisualObject> set;
    /// <summary>
    /// Filled by each object's SwitchToFadeMaterials; each entry's value scales the fade alpha for
    /// its material.
    /// </summary>
    private HashSet<FadeManager.MaterialValue> fadeMats;
    private float startAlpha;
    private float targetAlpha;
    private float duration;
    private float timer;
    private Action callback;
    private bool stay;

    public FadeSet(
      FadeManager manager,
      ICollection<VisualObject> set,
      float startAlpha,
      float targetAlpha,
      float duration,
      Action callback,
      bool manualFinish)
    {
      this.manager = manager;
      this.set = set;
      this.fadeMats = new HashSet<FadeManager.MaterialValue>();
      foreach (VisualObject visualObject in set)
        visualObject.SwitchToFadeMaterials(this.fadeMats);
      this.startAlpha = startAlpha;
      this.targetAlpha = targetAlpha;
      foreach (FadeManager.MaterialValue fadeMat in this.fadeMats)
        fadeMat.m.color = fadeMat.m.color.SetAlpha(startAlpha * fadeMat.value);
      this.duration = duration;
      this.timer = 0.0f;
      this.callback = callback;
      this.stay = manualFinish;
    }

    public bool Update()
    {
      this.timer += Time.deltaTime;
      // Clamping makes the last step land exactly on targetAlpha; with duration 0.4, a timer that
      // overshoots to 0.41 is treated as 0.4.
      this.timer = Mathf.Min(this.timer, this.duration);
      // Quadratic ease-in-out from startAlpha by the change targetAlpha - startAlpha; halfway
      // through a fade from 0 to 1 it yields 0.5.
      float alpha = GoEaseQuadratic.EaseInOut(this.timer, this.startAlpha, this.targetAlpha - this.startAlpha, this.duration);
      foreach (FadeManager.MaterialValue fadeMat in this.fadeMats)
        fadeMat.m.color = fadeMat.m.color.SetAlpha(alpha * fadeMat.value);
      HashSet<VisualObject> visualObjectSet = null;
      foreach (VisualObject visualObject in this.set)
      {
        // Deactivated objects are gathered first and removed afterwards, because removing from set
        // while enumerating it would break the enumeration.
        if (!visualObject.gameObject.activeSelf)
        {
          if (visualObjectSet == null)
            visualObjectSet = new HashSet<VisualObject>();
          visualObjectSet.Add(visualObject);
        }
      }
      if (visualObjectSet != null)
      {
        foreach (VisualObject visualObject in visualObjectSet)
        {
          this.set.Remove(visualObject);
          visualObject.SwitchToDefaultMaterials();
        }
      }
      if (this.timer >= this.duration)
      {
        if (!this.stay)
        {
          // Default materials return before the callback runs, and fade materials are destroyed
          // after it.
          foreach (VisualObject visualObject in this.set)
            visualObject.SwitchToDefaultMaterials();
        }
        if (this.callback != null)
          this.callback();
        if (!this.stay)
        {
          foreach (FadeManager.MaterialValue fadeMat in this.fadeMats)
            UnityEngine.Object.Destroy(fadeMat.m);
          this.fadeMats = null;
        }
        // True tells FadeManager.Update to drop this set.
        return true;
      }
      return false;
    }

    /// <summary>
    /// Restores every remaining object, destroys the fade materials and unregisters the set, then
    /// returns the objects still in it.
    /// </summary>
    public ICollection<VisualObject> ManualFinish()
    {
      foreach (VisualObject visualObject in this.set)
        visualObject.SwitchToDefaultMaterials();
      foreach (FadeManager.MaterialValue fadeMat in this.fadeMats)
        UnityEngine.Object.Destroy(fadeMat.m);
      this.fadeMats = null;
      this.manager.fadeSets.Remove(this);
      return this.set;
    }
  }

  public class MaterialValue
  {
    public Material m;
    /// <summary>
    /// Multiplier on the fade alpha for this material; 0.5 keeps it at half the faded alpha.
    /// </summary>
    public float value;

    public MaterialValue(Material m, float v)
    {
      this.m = m;
      this.value = v;
    }
  }
}
