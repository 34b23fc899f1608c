/*
 * Scroll view with an Image on its own object; the image is colored with the style's background
 * color after the base scrollbar styling.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScrollViewWrapperPanel: ScrollViewWrapper{

Image background;

public override void CreateUI(){
  base.CreateUI();
  background = gameObject.AddComponent<Image>();
}

public override void Style(){
  base.Style();
  background.color = style.backgroundColor;
}
}
