/*
 * Visual object collection that can move single objects into one of two highlight sub-collections,
 * each drawn on its own outline layer. Highlighting hides an object in the base collection and
 * re-adds it, with the same info and materials, to highlight collection 0 or 1; an object is never
 * in both. Updates, removals, material switches and property changes go to whichever collection
 * holds the object, and shadow casting is kept the same across all three.
 */
using UnityEngine;

public class HighlightableVOCollection : VOCollection
{
  /// <summary>
  /// Indexed by highlight number n, which must be 0 or 1; entries are created lazily by
  /// GetHighlightCollection.
  /// </summary>
  private VOCollection[] highlightCollections = new VOCollection[2];
  private bool currentlyCastingShadows;
  public int shadowDetailLevel;

  public void HighlightVO(VisualObject vo, int n)
  {
    VOCollection.Info info;
    // Only objects already in this collection can be highlighted, and highlighting again with the
    // same n does nothing.
    if (this.infoByVO.TryGetValue(vo, out info) && !this.GetHighlightCollection(n).ContainsVisualObject(vo))
    {
      // 1 - n picks the other collection, so moving an object from 0 to 1 first removes it from 0.
      this.RemoveFromHighlightCollection(1 - n, vo);
      this.HideVO(vo);
      this.GetHighlightCollection(n).AddVOWithInfo(vo, info, this.materials);
    }
  }

  public void UnhighlightVO(VisualObject vo)
  {
    VOCollection.Info info;
    if (this.infoByVO.TryGetValue(vo, out info))
    {
      for (int n = 0; n < 2; ++n)
        this.RemoveFromHighlightCollection(n, vo);
      // forceDraw redraws the object in the base collection, where HighlightVO hid it.
      base.UpdateVO(vo, true);
    }
  }

  private void RemoveFromHighlightCollection(int n, VisualObject vo)
  {
    if (this.highlightCollections[n] == null)
      return;
    this.highlightCollections[n].RemoveVO(vo);
    this.highlightCollections[n].RemoveInfoForVO(vo);
  }

  private VOCollection GetHighlightCollection(int n)
  {
    if (this.highlightCollections[n] == null)
    {
      GameObject gameObject = new GameObject();
      gameObject.name = "highlight_" + n + "_" + this.name;
      this.highlightCollections[n] = gameObject.AddComponent<VOCollection>();
      this.highlightCollections[n].SetRendererCastShadows(this.currentlyCastingShadows);
      gameObject.transform.SetParent(this.transform);
      // The layer is "Outline" plus n, that is Outline0 or Outline1.
      gameObject.SetLayerRecursively(LayerMask.NameToLayer("Outline" + n));
    }
    return this.highlightCollections[n];
  }

  public void SetShadowDetailLevel(int value)
  {
    this.shadowDetailLevel = value;
    this.ShadowSettingUpdated();
  }

  public void ShadowSettingUpdated()
  {
    // Shadows are cast when this level is at least 2 minus the global level; with a global level
    // of 1, levels 1 and up cast shadows and level 0 does not.
    if (-GlobalSave.instance.shadowDetailLevel + 2 > this.shadowDetailLevel)
      this.SetAllRendererCastShadows(false);
    else
      this.SetAllRendererCastShadows(true);
  }

  public override void UpdateVO(VisualObject vo, bool forceDraw)
  {
    for (int n = 0; n < 2; ++n)
    {
      // A highlighted object is updated only in its highlight collection, not in the base.
      if (this.highlightCollections[n] != null && this.highlightCollections[n].ContainsVisualObject(vo))
      {
        this.highlightCollections[n].UpdateVO(vo, forceDraw);
        return;
      }
    }
    base.UpdateVO(vo, forceDraw);
  }

  internal override void RemoveVO(VisualObject vo)
  {
    for (int n = 0; n < 2; ++n)
      this.RemoveFromHighlightCollection(n, vo);
    base.RemoveVO(vo);
  }

  public override void SwitchToDefaultMaterials(VisualObject vo)
  {
    for (int n = 0; n < 2; ++n)
    {
      if (this.highlightCollections[n] != null && this.highlightCollections[n].ContainsVisualObject(vo))
        this.highlightCollections[n].SwitchToDefaultMaterials(vo);
    }
    base.SwitchToDefaultMaterials(vo);
  }

  public override void SetDynamicPropertiesIfGeometryNameSatisfies(
    VisualObject vo,
    System.Func<string, bool> satisfies,
    float hueShift,
    string mainTexture,
    string patternTexture,
    bool desaturated)
  {
    // Properties go to the base and to any highlight copy, so they still match after
    // unhighlighting.
    base.SetDynamicPropertiesIfGeometryNameSatisfies(vo, satisfies, hueShift, mainTexture, patternTexture, desaturated);
    for (int n = 0; n < 2; ++n)
    {
      if (this.highlightCollections[n] != null && this.highlightCollections[n].ContainsVisualObject(vo))
        this.highlightCollections[n].SetDynamicPropertiesIfGeometryNameSatisfies(vo, satisfies, hueShift, mainTexture, patternTexture, desaturated);
    }
  }

  public void SetAllRendererCastShadows(bool value)
  {
    this.SetRendererCastShadows(value);
    for (int index = 0; index < 2; ++index)
    {
      if (this.highlightCollections[index] != null)
        this.highlightCollections[index].SetRendererCastShadows(value);
    }
    // Remembered so highlight collections created later start with the same shadow setting.
    this.currentlyCastingShadows = value;
  }

  public override void ClearEverything()
  {
    base.ClearEverything();
    for (int n = 0; n < 2; ++n)
    {
      if (this.highlightCollections[n] != null)
        this.highlightCollections[n].ClearEverything();
    }
  }
}
