/*
 * Empty UI object pivoted at the lower left, with nothing to draw and no styling.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Spacer: UIObject{

public override void CreateUI(){
  Pivot(UIAnchor.LowerLeft);
}

public override void Style(){
}
}
