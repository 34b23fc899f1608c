/*
 * Image-backed UI object whose image takes the style's background color after the base styling.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Panel: ImageWrapper{

public override void CreateUI(){
	base.CreateUI();
}

public override void Style(){
  base.Style();
  image.color = style.backgroundColor;
}
}
