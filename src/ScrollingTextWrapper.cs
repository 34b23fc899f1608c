/*
 * Text wrapper that instantiates a copy of its TextMeshProUGUI as a child of the original, with
 * the copy's minimum anchor at the middle of the right edge and unit scale.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScrollingTextWrapper: TextWrapper{

TextMeshProUGUI clone;
  public override void CreateUI(){
    // Instantiate on a component clones its whole GameObject and returns the matching component on
    // the copy.
    clone = Object.Instantiate(text);
    RectTransform cloneRectTransform = clone.rectTransform;
    cloneRectTransform.SetParent(text.rectTransform);
    cloneRectTransform.anchorMin = new Vector2(1, .5f);
    cloneRectTransform.localScale = Vector3.one;
  }
  public override void Style(){
  }
}
