/*
 * Background image panel with a centred TextWrapper child and chainable setters that forward to
 * that child.
 */
using System.Linq.Expressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextWrapperPanel : ImageWrapper
{
  public TextWrapper text;

  public override void CreateUI()
  {
    base.CreateUI();
    // CreateUI must run before Text, Margin or Alignment, because it is what assigns text.
    this.Add<TextWrapper>(out this.text).Anchor(UIAnchor.MiddleCenter).Finish();
  }

  public override void Style()
  {
    base.Style();
    this.image.color = this.style.backgroundColor;
  }

  public void SetBackgroundColor(Color color) => this.image.color = color;

  public TextWrapperPanel Text(string t)
  {
    this.text.Text(t);
    return this;
  }

  public TextWrapperPanel Margin(float left, float right, float top, float bottom)
  {
    this.text.Margin(left, right, top, bottom);
    return this;
  }

  public TextWrapperPanel Alignment(TextAlignmentOptions textAnchor)
  {
    this.text.Alignment(textAnchor);
    return this;
  }
}
