/*
 * Stacks children top-down in one column. Each child is placed at the running y cursor, and the
 * layout's own height grows to match. Heights passed in are scaled by UIKit.ScaleYDimension, and a
 * zero height means the child keeps its current rect height.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OnceLayout: UIObject{
  float y;
  int spacing;
  float myHeight;

  public override void CreateUI(){
    Pivot(UIAnchor.LowerLeft);
  }

  public override void Style(){
  }

  public OnceLayout AddUIObject(UIObject uiObject, float height = 0, bool dontFillX = false){
    height = UIKit.ScaleYDimension(height);
    uiObject.rectTransform.SetParent(this.transform);
    if(height != 0){
      uiObject.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.rectTransform.rect.height);
    } else {
      height = uiObject.rectTransform.rect.height;
    }
    if(!dontFillX){
      // Without dontFillX, the child stretches across the layout's full width with zero offsets.
      uiObject.Anchor(UIAnchor.FillX, false);//set the anchor to be fill X
      uiObject.Offset(0, 0, 0, 0);
    }
    uiObject.FixedHeight(height);
    uiObject.FixedY(y);
    uiObject.FixedX(0);
    // Every child, including the last, adds trailing spacing; two 40-high children with spacing 5
    // give myHeight 90.
    y -= height + spacing;
    myHeight += height + spacing;
    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, myHeight);
    return this;
  }

  public OnceLayout ResetLayout(){
    y = 0;
    myHeight = 0;
    return this;
  }

  public OnceLayout Spacing(int s){
    this.spacing = s;
    return this;
  }

  /// <summary>
  /// Inserts a gap scaled like the heights, whereas Spacing is used unscaled.
  /// </summary>
  internal void AddSpace(int pixels) {
    float scaledPixels = UIKit.ScaleYDimension(pixels);
    y -= scaledPixels;
    myHeight += scaledPixels;
    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, myHeight);
  }
}
