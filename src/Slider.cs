/*
 * Horizontal slider over 0 to 1 built from image children: two end circles, a track, a filled part
 * and a knob, all placed by anchors at the current value. Left pointer down records the value to
 * revert to and jumps to the pointer, and dragging moves the knob. Release or click fires
 * OnValueChanged once with the final value, while OnValueChangedVisualOnly fires on every visible
 * change and drives the optional label. Releasing the right mouse button mid-drag restores the
 * starting value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class Slider : UIObject, IDragHandler, IPointerDownHandler, IEndDragHandler, IPointerClickHandler {

  private static Color DisabledColor = Utility.ColorFromHex(0x777777FF);

  ImageWrapper minKnob;
  ImageWrapper maxKnob;
  ImageWrapper knob;
  ImageWrapper knobCenter;
  ImageWrapper background;
  ImageWrapper position;

  /// <summary>
  /// -1 means no drag is in progress; any other value is the 0 to 1 value to restore.
  /// </summary>
  float startDragValue = -1;
  /// <summary>
  /// Last applied clamped value, sent by EndDrag and used to skip repeat visual callbacks.
  /// </summary>
  float lastDragValue;

  Action<float> OnValueChangedVisualOnly;
  Action<float> OnValueChanged;

  public Color sliderColor;

  bool isDisabled;
  /// <summary>
  /// Blocks SetPositionExternal while true; it is cleared only after EndDrag's nested callbacks
  /// run.
  /// </summary>
  bool currentlyDragging;
  TextWrapper label;
  string labelCode;
  Func<float, string> GetStringValueFromValue;

  public override void CreateUI(){
    Pivot(UIAnchor.LowerLeft);

    Image background = gameObject.AddComponent<Image>();
    background.color = Utility.ColorFromHex(0x00000000); //TransparentColor

    Add(out minKnob)
    .Image("circle")
    .PreserveAspectRatio()
    .Anchor(new Vector2(0, 0.2f), new Vector2(0, 0.8f))
    .Pivot(UIAnchor.Center)
    .Width(30)
    .Finish()

    .Add(out maxKnob)
    .Image("circle")
    .PreserveAspectRatio()
    .Anchor(new Vector2(1, 0.2f), new Vector2(1, 0.8f))
    .Pivot(UIAnchor.Center)
    .Width(30)
    .Finish()

    .Add(out this.background)
    .Anchor(new Vector2(0, 0.42f), new Vector2(1, 0.58f))
    .Finish()

    .Add(out position)
    .Finish()
    .Add(out knob)
    .Image("circle")
    .PreserveAspectRatio()
    .Anchor(new Vector2(0.5f, 0.2f), new Vector2(0.5f, 0.8f))
    .Width(30)
    .Add(out knobCenter)
    .Image("circle")
    .PreserveAspectRatio()
    .Anchor(Vector2.one * 0.25f, Vector2.one * 0.75f)
    .Finish()
    .Finish();

    // The label text is SS.Get with labelCode and the formatted value colored in sliderColor.
    SetValueChangedVisualOnly((float value) => {
      if(this.label != null){
        this.label.Text(SS.Get(labelCode, GetStringValueFromValue(value).SetColor(sliderColor.ToHex())));
      }
    });
  }

  public override void Style(){
    maxKnob.Color(style.backgroundColor);
    knobCenter.Color(style.foregroundColor);
    background.Color(style.backgroundColor);
    SetColor(style.toggleOnColor);
    this.sliderColor = style.toggleOnColor;
  }

  void SetColor(Color color){
    minKnob.Color(color);
    knob.Color(color);
    position.Color(color);
  }

  void Update(){
    // Only SetPosition runs here, so the visual callback fires but OnValueChanged does not.
    if(Input.GetMouseButtonUp(1) && startDragValue != -1){
      SetPosition(startDragValue);
      startDragValue = -1;
      currentlyDragging = false;
    }
  }

  public Slider SetValueChanged(Action<float> onValueChanged){
    OnValueChanged += onValueChanged;
    return this;
  }

  public Slider SetValueChangedVisualOnly(Action<float> onValueChangedVisualOnly){
    OnValueChangedVisualOnly += onValueChangedVisualOnly;
    return this;
  }

  public void SetPositionExternal(float v) {
    // Ignored during a drag so that outside updates don't move the knob under the pointer.
    if(!currentlyDragging){
      SetPosition(v);
    }
  }

  void SetPosition(float v){
    v = Mathf.Clamp01(v);
    // The fill runs from 0 to v, and the knob's anchors collapse to x = v.
    position.Anchor(new Vector2(0, 0.42f), new Vector2(v, 0.58f));
    knob.Anchor(new Vector2(v, 0.2f), new Vector2(v, 0.8f));
    if(OnValueChangedVisualOnly != null && lastDragValue != v){ //dont call if no actual change occured
      OnValueChangedVisualOnly(v); //send out intermediary value
    }
    this.lastDragValue = v;
  }

  public void OnPointerDown(PointerEventData eventData) {
    if(!isDisabled && eventData.button ==  PointerEventData.InputButton.Left){
      startDragValue = lastDragValue;
      SetSliderWithMousePos(eventData.position);
      currentlyDragging = true;
    }
  }

  public void OnPointerClick(PointerEventData eventData) {
    if(!isDisabled && eventData.button ==  PointerEventData.InputButton.Left){
      EndDrag();
    }
  }

  public void OnDrag(PointerEventData eventData){
    if(!isDisabled && startDragValue != -1 && eventData.button == PointerEventData.InputButton.Left){
      SetSliderWithMousePos(eventData.position);
    }
  }

  void SetSliderWithMousePos(Vector2 position) {

    // Ratio of the pointer's x past the rect's screen position to the rect's width; 150 past it on
    // a 300-wide slider gives 0.5. SetPosition clamps values outside 0 to 1.
    float relativeToSlider = position.x - rectTransform.GetPositionInScreenSpace(UIKit.uiCanvas.worldCamera).x;
    float ratio = relativeToSlider/rectTransform.rect.width;
    SetPosition(ratio);
  }

  public void OnEndDrag(PointerEventData eventData) {
    if(!isDisabled && eventData.button ==  PointerEventData.InputButton.Left){
      EndDrag();
    }
  }

  void EndDrag(){
    // Fires only if a drag began and then resets the marker, so a click and an end-drag on the
    // same release fire once.
    if(startDragValue != -1){
      if(OnValueChanged != null){
        OnValueChanged(lastDragValue);
      }
      startDragValue = -1;
    }
    // currentlyDragging is cleared inside ModelThread.Do and then RenderThread.Do, so it stays
    // true until both callbacks have run.
    ModelThread.Do(() => {
      RenderThread.Do(() => {
        currentlyDragging = false;
      });
    });
  }

  /// <summary>
  /// While disabled, pointer input is ignored; Enable restores sliderColor, which Style sets.
  /// </summary>
  public void Disable(){
    SetColor(DisabledColor);
    isDisabled = true;
  }

  public void Enable(){
    SetColor(sliderColor);
    isDisabled = false;
  }

  public Slider SetLabel(TextWrapper label, string text){
    this.label = label;
    labelCode = text;
    // The default formatter shows the value as a whole percentage, so 0.456 becomes 46.
    GetStringValueFromValue += value => Mathf.RoundToInt(value*100).ToString();
    return this;
  }

  /// <summary>
  /// Replaces the formatter rather than adding to it.
  /// </summary>
  public Slider SetLabel(TextWrapper label, string text, Func<float, string> getStringValueFromValue){
    this.label = label;
    labelCode = text;
    GetStringValueFromValue = getStringValueFromValue;
    return this;
  }

}
