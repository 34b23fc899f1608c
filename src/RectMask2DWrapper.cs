/*
 * UI object that clips its children's graphics to its rect by means of a RectMask2D.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RectMask2DWrapper: UIObject{

public override void CreateUI(){
	gameObject.AddComponent<RectMask2D>();
}

public override void Style(){
}
}
