/*
 * Shows a set of stickers, each an image or a model with an optional label and tooltip, in a grid
 * that sizes its cells to fit the available width. StickerGrid takes Sticker instances from one
 * static pool shared by every grid, and parks idle ones under an inactive object on the UI canvas.
 * Spec and SetObject fetch StickerData lists and pass them to ShowStickers. ShowStickers rebuilds
 * only when a list differs from the last one, sorting it by order. UpdateCellSize picks rows, cell
 * size and spacing whenever the content or the grid's width changes. StickerData's equality is
 * what lets unchanged lists skip the rebuild.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;

//A sticker in the sticker grid
public class Sticker : UIObject, IPointerEnterHandler, IPointerExitHandler {
  /// <summary>
  /// The default anchors leave room for the label below the image; SetStickerData adjusts the image
  /// anchors for each sticker.
  /// </summary>
  public override void CreateUI() {
    Add(out image)
      .Anchor(new Vector2(0.1f, 0.35f), new Vector2(0.75f, 0.9f))
      .Finish();
    Add(out model)
      .Anchor(new Vector2(0, 0), new Vector2(1, 1))
      .Finish();
    Add(out text)
      .Alignment(TextAlignmentOptions.Midline)
      .Anchor(new Vector2(0.15f, 0f), new Vector2(1f, 0.5f))
      .Z(-20)
      .Finish();
  }

  public override void Style() {}

  /// <summary>
  /// Image data takes precedence over model data. With an image, the model child is hidden;
  /// otherwise the model is shown and the image is tinted with Transparent rather than deactivated.
  /// A null label gives the image almost the whole cell, from 0.1 to 0.9 on both axes.
  /// </summary>
  internal void SetStickerData(StickerData s) {
    if (s.image != null) {
      image.Image(s.image);
      image.Color(s.color);
      model.gameObject.SetActive(false);
    } else {
      model.Model(s.model);
      model.gameObject.SetActive(true);
      image.Color(Transparent);
    }
    if (s.label != null) {
      text.Text(s.label);
      image.Anchor(new Vector2(0.1f, 0.35f), new Vector2(0.75f, 0.9f));
    } else {
      text.Text(string.Empty);
      image.Anchor(new Vector2(0.1f, 0.1f), new Vector2(0.9f, 0.9f));
    }
    this.tooltip = s.tooltip;
  }

  public Sticker SetMaskable(bool maskable) {
    model.SetMaskable(maskable);
    return this;
  }

  /// <summary>
  /// Shows the tooltip at once and plays a hover sound, but only when the sticker has a tooltip.
  /// </summary>
  public void OnPointerEnter(PointerEventData eventData) {
    if (tooltip != null) {
      SingletonPrefab<Backbone>.instance.gameUI.tooltip.
        SetTooltipNow(tooltip, this);
      SingletonPrefab<Backbone>.instance.PlaySound(
          SoundData.Create("hover_stat_grid"));
    }
  }

  public void OnPointerExit(PointerEventData eventData) {
    // The Backbone null check matters because OnDisable calls this handler as well.
    if (tooltip != null && SingletonPrefab<Backbone>.instance != null)
      SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
  }

  protected override void OnDisable() {
    // Returned stickers are moved under an inactive parent, which disables them, so this stops a
    // tooltip from outliving its sticker.
    OnPointerExit(null);
  }

  ImageWrapper image;
  ModelWrapper model;
  TextWrapper text;
  string tooltip;
  private static Color Transparent = Utility.ColorFromHex(0xffffff00);
  const float StartTextX = 0.15f;
  const float EndText = 1f;
  const float StartTextY = 0f;
  const float EndTextY = 0.5f;
  const float StartImageX = 0.1f;
  const float EndImageX = 0.75f;
  const float StartImageY = 0.35f;
  const float EndImageY = 0.9f;
  const float EndFullImageX = 0.9f;
  const float StartFullImageY = 0.1f;
}

public class StickerGrid : GridLayoutWrapper {
  /// <summary>
  /// Applied to each sticker taken from the pool, because a pooled sticker may last have served a
  /// grid with a different setting.
  /// </summary>
  private bool maskable;
  /// <summary>
  /// Last measured rect width. It stays 0 until the first dimensions change.
  /// </summary>
  private float width;
  /// <summary>
  /// Upper limit on cell size, already scaled by screen height.
  /// </summary>
  private float cellCap;
  private float spacingFactor;
  private HashSet<Sticker> currentStickers = new HashSet<Sticker>();
  /// <summary>
  /// The unsorted list from the last rebuild. Later lists are compared to it by content to skip
  /// rebuilds that would change nothing.
  /// </summary>
  List<StickerData> lastStickerData;

  public override void CreateUI() {
    base.CreateUI();
    SetupGlobalStickerPool();
    ChildAlignment(TextAnchor.MiddleCenter)
        .DisableContentSizeFitter();
  }

  public override void Style() {
    base.Style();
  }

  /// <summary>
  /// Runs on every CreateUI but builds the pool and its hidden parent only once; every StickerGrid
  /// reuses them.
  /// </summary>
  static void SetupGlobalStickerPool() {
    if (stickerPool == null) {
      stickerPool = new ObjectPool<Sticker>(CreateSticker);
    }
    if (stickerPoolParent == null) {
      GameObject stickerParent = new GameObject();
      stickerPoolParent = stickerParent.AddComponent<RectTransform>();
      stickerPoolParent.SetParent(UIKit.uiCanvas.transform);
      // An inactive parent keeps idle stickers out of rendering and layout.
      stickerParent.SetActive(false);
      stickerParent.name = "UnusedStickers";
    }
  }

  static Sticker CreateSticker() {
    UIKit.OpenStyle(StyleSheet.GameUI);
    UIKit.OpenStyle(StyleSheet.StickerItem);
    var sticker = UIKit.CreateUI<Sticker>(stickerPoolParent);
    sticker.Finish();
    UIKit.CloseStyle();
    UIKit.CloseStyle();
    return sticker;
  }

  static ObjectPool<Sticker> stickerPool;
  static RectTransform stickerPoolParent;

  //So we render only what we need, update only when they're
  //different.
  internal void Spec(ObjectSpec spec) {
    // Reads stickers directly from ModelThread.model and redraws in the same call, unlike
    // SetObject, which posts the redraw to the render thread.
    List<StickerData> data = spec.GetMany<Model, StickerData>(
        EventsSpec.GetStickers, ModelThread.model);
    ShowStickers(data);
  }

  public void SetObject(ObjectData o) {
    var data = o.GetMany<StickerData>(Events.GetStickers);
    RenderThread.Do(() => {
      ShowStickers(data);
    });
  }

  void ShowStickers(List<StickerData> stickers) {
    // Whether a list counts as unchanged depends on ContentEquals, which in turn relies on
    // StickerData.Equals.
    if (lastStickerData == null || !lastStickerData.ContentEquals(stickers)) {
      lastStickerData = stickers;
      //Return all the stickers to the pool.
      foreach (var s in currentStickers) {
        stickerPool.ReturnToPool(s);
        // Moving each sticker under the inactive parent also fires its OnDisable, which hides any
        // tooltip it was showing.
        s.rectTransform.SetParent(stickerPoolParent, false);
      }
      currentStickers.Clear();
      // Sorting happens after lastStickerData is stored, so the cached list keeps the caller's
      // order.
      stickers = stickers.OrderBy(d => d.order).ToList();
      foreach (var sd in stickers) {
        var s = stickerPool.GetInstance();
        s.SetMaskable(maskable);
        s.SetStickerData(sd);
        s.rectTransform.SetParent(rectTransform, false);
        currentStickers.Add(s);
      }
      UpdateCellSize();
    }
  }

  //Spacing factor should be 0-1.
  public StickerGrid SetCellCapAndSpacingFactor(int cellCap,
      float spacingFactor) {
    // cellCap is given in unscaled units and scaled by screen height here. Call this before
    // stickers are shown; otherwise cellCap stays 0 and Mathf.Min caps every cell at 0.
    this.cellCap = UIKit.ScaleYDimension((float)cellCap);
    this.spacingFactor = spacingFactor;
    return this;
  }

  /// <summary>
  /// Up to 4 stickers use 1 row, up to 10 use 2 rows, and more use 3. Example: width 300, factor
  /// 0.2 and 7 stickers give 2 rows of 4, a cell of 240/4 = 60 before the cellCap limit, spacing
  /// 12, and vertical spacing 18 because two rows get 1.5x. The already-scaled setter is used
  /// because width and cellCap are already in scaled units.
  /// </summary>
  void UpdateCellSize() {
    //Figure out # rows we have to build to exactly fit current width
    //with our spacing factor
    var numStickers = currentStickers.Count;
    if (numStickers == 0) {
      CellSize(37, 37);
    }
    int numRows;
    if (numStickers <= 4) {
      numRows = 1;
    } else if (numStickers <= 10) {
      numRows = 2;
    } else {
      numRows = 3;
    }
    int cellsPerRow = Mathf.CeilToInt((float)numStickers / numRows);
    float cellSize = (width * (1 - spacingFactor)) / cellsPerRow;
    cellSize = Mathf.Min(cellSize, cellCap);
    // Spacing is derived from the final, capped cell size, so capping shrinks the gaps as well.
    float spacing = cellSize * spacingFactor,
        vspacing = (numRows == 2) ?
          cellSize * spacingFactor * 1.5f :
          cellSize * spacingFactor;

    //Set the spacing
    Spacing(spacing, vspacing);
    ////Set the cell size
    CellSizeAlreadyScaled(cellSize, cellSize);
    ////Set our guessed number of rows.
    Contraint(GridLayoutGroup.Constraint.FixedRowCount, numRows);
  }

  internal StickerGrid SetMaskable() {
    // Only sets the flag. Stickers already on screen keep their old setting until the next
    // rebuild.
    maskable = true;
    return this;
  }

  protected override void OnRectTransformDimensionsChange() {
    // A width change resizes the cells without rebuilding the set of stickers.
    base.OnRectTransformDimensionsChange();
    width = this.rectTransform.rect.width;
    UpdateCellSize();
  }
}

//A sticker to render
public class StickerData : System.IEquatable<object> {
  private StickerData() {}
  /// <summary>
  /// Builds a model-based sticker with a string label. It is a named factory because a public
  /// constructor with the same parameter types already exists for image stickers.
  /// </summary>
  public static StickerData Model(string number, string tooltip, string model,
      int order, bool unhappy = false) {
    var r = new StickerData();
    r.model = model;
    r.label = number;
    r.tooltip = tooltip;
    r.color = Color.white;
    r.order = order;
    r.unhappy = unhappy;
    return r;
  }
  public StickerData(string image, string number, string tooltip,
      int order, bool unhappy = false) {
    this.image = image;
    label = number;
    this.tooltip = tooltip;
    color = Color.white;
    this.order = order;
    this.unhappy = unhappy;
  }
  /// <summary>
  /// A number of -1 leaves label null, so Sticker gives the image nearly the whole cell.
  /// </summary>
  public StickerData(string image, int number, string tooltip, int order) {
    this.image = image;
    if (number != -1)
      label = number.ToString();
    this.tooltip = tooltip;
    color = Color.white;
    this.order = order;
  }

  public StickerData(int number, string tooltip, string model, int order) {
    this.model = model;
    if (number != -1)
      label = number.ToString();
    this.tooltip = tooltip;
    color = Color.white;
    this.order = order;
  }

  public StickerData(string image, int number, string tooltip, Color color,
      int order) {
    this.image = image;
    if (number != -1)
      label = number.ToString();
    this.tooltip = tooltip;
    this.color = color;
    this.order = order;
  }

  public string image;
  public string model;
  public string label;
  public string tooltip;
  public Color color;
  public int order;
  public bool unhappy;

  /// <summary>
  /// Compares every field except unhappy, so two stickers that differ only in unhappy count as
  /// equal.
  /// </summary>
  public override bool Equals(object other) {
    var o = other as StickerData;
    if (o == null)
      return false;
    return (image == o.image && model == o.model && label == o.label &&
        tooltip == o.tooltip && color == o.color && order == o.order);
  }

  /// <summary>
  /// Hashes exactly the fields Equals compares, so equal objects always get equal hashes.
  /// </summary>
  public override int GetHashCode() {
    int hash = 17;
    hash = hash * 23 + (image==null ? 0 : image.GetHashCode());
    hash = hash * 23 + (model==null ? 0 : model.GetHashCode());
    hash = hash * 23 + (label == null ? 0 : label.GetHashCode());
    hash = hash * 23 + (tooltip == null ? 0 : tooltip.GetHashCode());
    hash = hash * 23 + color.GetHashCode();
    hash = hash * 23 + order.GetHashCode();
    return hash;
  }
}
