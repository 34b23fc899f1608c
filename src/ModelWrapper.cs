/*
 * Hosts a 3D VisualObject inside a UI rect. CreateUI builds a child "offset" RectTransform that
 * holds the VisualObject. Model loads a spec's FBX or prefab into it and reads the GUI scale,
 * rotation and offset from the spec. The layout callbacks then scale and shift the offset
 * transform in proportion to the rect's smaller side. Model reloads only when the spec id differs
 * from the one last loaded (or the spec demands it), and otherwise just re-activates the object;
 * fading, desaturation and the wriggle animation all act on the same VisualObject, so CreateUI
 * must run first.
 */
using UnityEngine;
using UnityEngine.UI;
public class ModelWrapper: UIObject, ILayoutSelfController{
  /// <summary>
  /// Divisor that turns the spec's GUI offset into a share of the rect's smaller side; an offset of
  /// (90, 0) in a 360-wide square moves the model 90 * 360 / 180 = 180 units.
  /// </summary>
  private const float OffsetFactor = 180f;
  public VisualObject vo;
  public float modelGuiScale;
  public Vector2 basicOffset;
  /// <summary>
  /// Read only when an FBX is assigned in ModelInternal, where it picks the "UIMaskable" layer name
  /// over "UI", so it must be set before Model is called.
  /// </summary>
  bool maskable;
  RectTransform offsetTransform;
  /// <summary>
  /// Id of the spec last loaded; it stays null until the first Model call, and WriggleIfAppropriate
  /// does nothing while it is null.
  /// </summary>
  string specId;

  public override void CreateUI(){
    Pivot(UIAnchor.Center);
    // Pushes the wrapper 10 units along negative z, using OffsetConstant declared at the bottom of
    // the class.
    rectTransform.anchoredPosition3D = OffsetConstant;
    GameObject offsetHolder = new GameObject();
    offsetHolder.name = "offset";
    offsetTransform = offsetHolder.AddComponent<RectTransform>();
    offsetTransform.SetParent(rectTransform);
    offsetTransform.anchoredPosition3D = Vector3.zero;
    GameObject go = new GameObject();
    go.transform.parent = offsetTransform;
    vo = go.AddComponent<VisualObject>();
    vo.transform.localPosition = new Vector3(0, 0, 0);
    // Squashes depth to 0.05 so the model's z extent is compressed while x and y keep full scale.
    rectTransform.localScale = new Vector3(1, 1, 0.05f);
  }

  public override void Style(){
  }

  public ModelWrapper SetMaskable(bool maskable = true){
    this.maskable = maskable;
    return this;
  }

  public ModelWrapper Model(string spec){
    return Model(Backbone.instance.store.allObjectSpecs[spec]);
  }

  public ModelWrapper Model(ObjectSpec objectSpec){
    // Reloads and re-edits only when the spec changes; the same spec just shows again an object
    // that Clear hid.
    if(specId != objectSpec.id){
      ModelInternal(objectSpec);
      objectSpec.Do(EventsSpec.EditVisualObject, vo);
    } else {
      vo.gameObject.SetActive(true);
    }
    return this;
  }

  public ModelWrapper Model(ObjectData o){
    // AlwaysReloadModel lets a spec force a reload even when its id matches, so the per-object
    // EditVisualObject step runs again.
    if(o.GetSpec().Get<bool>(EventsSpec.AlwaysReloadModel) || specId != o.GetSpec().id){
      ModelInternal(o.GetSpec());
      o.Do(Events.EditVisualObject, vo);
      return this;
    }
    vo.gameObject.SetActive(true);
    return this;
  }

  bool ModelInternal(ObjectSpec objectSpec){
    vo.gameObject.SetActive(true);

    // FBX models get a layer name and are posed on their default animation's first frame; other
    // specs use a prefab.
    if(objectSpec.fbx != null){
      vo.AssignFBXModel(objectSpec, maskable ? "UIMaskable" : "UI", true);
      GoToFrameOne(objectSpec);
    } else {
      vo.AssignPrefabModel(objectSpec);
    }

    specId = objectSpec.id;
    vo.name = specId;
    // Copies this wrapper's layer onto the model and all of its children, so the model is drawn on
    // the same layer as the UI that holds it.
    vo.gameObject.layer = gameObject.layer;
    vo.gameObject.SetLayerRecursively(gameObject.layer);
    modelGuiScale = objectSpec.Get<float>(EventsSpec.GetGUIScale);
    vo.transform.localEulerAngles = objectSpec.Get<Vector3>(EventsSpec.GetGUIRotation);
    // The Vector3 from the spec is narrowed to a Vector2 here, which drops its z.
    Vector2 offset = objectSpec.Get<Vector3>(EventsSpec.GetGUIOffset);
    basicOffset = new Vector2(offset.x, offset.y);
    // Asks the layout system to call SetLayoutHorizontal and SetLayoutVertical again, so the new
    // scale and offset take effect.
    LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
    return true;
  }

  public ModelWrapper SetEulerAngles(Vector3 v){
    vo.transform.localEulerAngles = v;
    return this;
  }

  /// <summary>
  /// Scales the offset holder to modelGuiScale times the rect's smaller side; for example, scale
  /// 0.5 in a 200x100 rect gives 50. The model's own scale is reset to one so that only the holder
  /// carries the size.
  /// </summary>
  public void SetLayoutHorizontal() {
    float smallestDimension =  Mathf.Min(rectTransform.rect.width, rectTransform.rect.height);
    offsetTransform.localScale = modelGuiScale * smallestDimension * Vector3.one;
    vo.transform.localScale = Vector3.one;
    offsetTransform.transform.localPosition = (Vector3) basicOffset * smallestDimension / OffsetFactor;
  }

  /// <summary>
  /// Same computation as SetLayoutHorizontal, so either layout pass leaves the same result.
  /// </summary>
  public void SetLayoutVertical() {
    float smallestDimension =  Mathf.Min(rectTransform.rect.width, rectTransform.rect.height);
    offsetTransform.localScale = modelGuiScale * smallestDimension * Vector3.one;
    vo.transform.localScale = Vector3.one;
    offsetTransform.transform.localPosition = (Vector3) basicOffset * smallestDimension / OffsetFactor;
  }

  internal void FadeIn(float d){
    Backbone.instance.gameScene.fadeManager.FadeIn(vo, d);
  }

  internal void FadeOut(float d){
    Backbone.instance.gameScene.fadeManager.FadeOut(vo, d);
  }

  protected override void OnEnable() {
    base.OnEnable();
    LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
  }

  protected override void OnDisable() {
    base.OnDisable();
  }

  internal ModelWrapper Desaturate() {
    vo.SwitchToDesaturatedMaterials();
    return this;
  }

  internal ModelWrapper Resaturate() {
    vo.SwitchToDefaultMaterials();
    return this;
  }

  internal void WriggleIfAppropriate() {
    if(vo != null && specId != null){
      ObjectSpec objectSpec = Backbone.instance.store.allObjectSpecs[specId];
      if(objectSpec.fbx != null){
        string animation = objectSpec.fbx.defaultAnimation;
        // Plays the animation only when the loaded model's voId contains the FBX name. IgnorePause
        // lets it run even while the game is paused.
        if(animation != null && vo.voId.Contains(objectSpec.fbx.name)){
          vo.DoAnimation(AnimationData.Create(animation).IgnorePause());
        }
      }
    }
  }

  internal void StopWrigglingIfAppropriate() {
    if(vo != null){
      vo.DoAnimation(null);
    }
  }

  void GoToFrameOne(ObjectSpec spec) {
    string animation = spec.fbx.defaultAnimation;
    if(animation != null){
      // Poses the model on the first frame of its default animation instead of playing it.
      vo.DoAnimation(AnimationData.Create(animation).FirstFrame());
    }
  }

  public void Clear() {
    // Only hides the object; specId is kept, so a later Model call with the same spec shows it
    // again without a reload.
    vo.gameObject.SetActive(false);
  }
  static Vector3 OffsetConstant = new Vector3(0, 0, -10f);
}
