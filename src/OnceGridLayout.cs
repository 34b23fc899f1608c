/*
 * Places children in a grid of fixed-size cells, filled left to right with the top row first, and
 * grows its own height each time a new row starts. Columns and CellSize must be set before
 * AddUIObject, because each child takes the current cell size and cursor. ResetLayout rewinds the
 * cursor and height but keeps existing children and settings.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OnceGridLayout: UIObject{
  int spacing;
  float myHeight;
  int columns;
  float cellWidth;
  float cellHeight;
  int columnNumber;
  float x;
  float y;
  int rows;

  public override void CreateUI(){
    Pivot(UIAnchor.LowerLeft);
    // The grid's own Canvas and GraphicRaycaster let graphics under it receive pointer raycasts.
    this.AddComponent<Canvas>();
    this.AddComponent<GraphicRaycaster>();
  }

  public override void Style(){
  }

  public OnceGridLayout AddUIObject(UIObject uiObject){
    uiObject.rectTransform.SetParent(this.transform);
    uiObject.Anchor(UIAnchor.LowerLeft, false);
    uiObject.Pivot(UIAnchor.LowerLeft);
    uiObject
    .FixedWidth(cellWidth)
    .FixedHeight(cellHeight)
    .FixedX(x)
    .FixedY(y);

    // The first cell of the first row adds just cellHeight, and each later row adds spacing too;
    // three rows of 50 with spacing 10 give 50 + 60 + 60 = 170.
    if(columnNumber == 0){
      if(myHeight == 0){
        myHeight += cellHeight;
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, myHeight);
      } else {
        myHeight += cellHeight + spacing;
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, myHeight);
      }
    }
    x += cellWidth + spacing;
    columnNumber++;
    // After the last column, the cursor wraps to x 0 and moves down one cell plus spacing.
    if(columnNumber == columns){
      x = 0;
      columnNumber = 0;
      y -= cellHeight + spacing;
    }

    return this;
  }

  public OnceGridLayout ResetLayout(){
    columnNumber = 0;
    x = 0;
    y = 0;
    myHeight = 0;
    return this;
  }

  public OnceGridLayout FixedSpacing(int s){
    this.spacing = s;
    return this;
  }

  public OnceGridLayout Spacing(float s){
    // The scaled value is truncated to an int, unlike FixedSpacing, which takes pixels as given.
    this.spacing = (int)UIKit.ScaleYDimension(s);
    return this;
  }

  public OnceGridLayout Columns(int c){
    this.columns = c;
    return this;
  }

  public OnceGridLayout CellSize(float cellWidth, float cellHeight){
    this.cellWidth = UIKit.ScaleXDimension(cellWidth);
    this.cellHeight = UIKit.ScaleYDimension(cellHeight);
    return this;
  }

  public float GetHeight(){
    return myHeight;
  }
}
