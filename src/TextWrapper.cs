/*
 * Wraps a TextMeshProUGUI with fluent setters, and Style applies the current style's font, color,
 * flags, size, spacing and wrapping to it. Font sizes and margins are scaled through UIKit unless
 * DontScale was called first. The text ignores raycasts unless RaycastTarget(true) is called.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TextWrapper: UIObject{

public TextMeshProUGUI text;
bool dontScale;

public override void CreateUI(){
	Pivot(UIAnchor.LowerLeft);
	text = gameObject.AddComponent<TextMeshProUGUI>();
	text.raycastTarget = false;
}

public override void Style(){
    text.font = style.font;
		text.fontSharedMaterial = style.fontMaterial;
		text.color = style.fontColor;
	// Style flags are OR-ed in and never cleared, so restyling keeps any flag set earlier.
	if(style.fontBold){
		text.fontStyle |= FontStyles.Bold;
	}
	if(style.fontSmallCaps){
		text.fontStyle |= FontStyles.SmallCaps;
	}
	if(style.fontAllCaps){
		text.fontStyle |= FontStyles.UpperCase;
	}
	float fontSize;
	if(dontScale){
		fontSize = style.unscaledFontSize;
	} else {
		fontSize = style.scaledFontSize;
	}
	// A positive size is used as fixed; zero or less turns on auto-sizing between 1 and the
	// style's max size, which is scaled unless dontScale is set.
	if(fontSize > 0){
		text.fontSize = fontSize;
	} else {
		text.enableAutoSizing = true;
		if(dontScale){
			text.fontSizeMax = style.maxFontSize;
		} else {
			text.fontSizeMax = UIKit.ScaleFont(style.maxFontSize);
		}
		text.fontSizeMin = 1;
	}
	text.wordSpacing = style.wordSpacing;
	text.characterSpacing = style.charSpacing;
	text.enableWordWrapping = style.fontWrap;
}

internal TextWrapper RaycastTarget(bool v) {
  text.raycastTarget = v;
  return this;
}

public virtual TextWrapper Text(string s){
	text.text = s;
	return this;
}


public TextWrapper Margin(float left = 0, float right = 0, float top = 0, float bottom = 0){
	if(dontScale){
		// TextMeshPro margins are ordered left, top, right, bottom, hence the reordering of the
		// arguments.
		text.margin = new Vector4(left, top, right, bottom);
	} else {
		text.margin = new Vector4(UIKit.ScaleXDimension(left), UIKit.ScaleYDimension(top), UIKit.ScaleXDimension(right), UIKit.ScaleYDimension(bottom));
	}
	return this;
}

public TextWrapper Alignment(TextAlignmentOptions textAnchor){
	text.alignment = textAnchor;
	return this;
}

public TextWrapper LineSpacing(float scale){
	text.lineSpacing = scale;
	return this;
}

/// <summary>
/// Must be called before Style and Margin, which read the flag when they run.
/// </summary>
public TextWrapper DontScale(){
	dontScale = true;
	return this;
}

public TextWrapper Color(Color color){
	text.color = color;
	return this;
}

internal Color GetColor() {
	return text.color;
}

public TextWrapper EnableWordWrapping(bool enableWordWrapping){
	text.enableWordWrapping = enableWordWrapping;
	return this;
}

public TextWrapper OverflowMode(TextOverflowModes mode){
	text.overflowMode = mode;
	return this;
}

internal TextWrapper SetFont(string overrideFont) {
  // Replaces only the font asset, looked up by name through the current style; the material and
  // other style values are left unchanged.
  text.font = style.GetOverrideFont(overrideFont);
  return this;
}
}
