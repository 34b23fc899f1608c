/*
 * Runs a two-stage rank-up screen inside the prestige window. UpdateValuesModelThread reads a rank
 * from the model, stores its number and threshold, and shows the rank cube with a flashing button.
 * A click plays a scale pulse, a horizontal shake and a number swap on the cube. After a delay,
 * GoToNewlyAvailable applies the rank-up in the model and lists the unlocked and researchable
 * objects in two grids filled from one pool. Model reads and writes go through ModelThread.Do and
 * view changes through RenderThread.Do, and Close hands control back to the prestige window.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.UI;

public class RankUp : UIObject {
  private ObjectPoolContainer modelTextPool;
  private Spacer clickRankUp;
  private TextWrapperPanel rank;
  private TextWrapper rating;
  private FlatTextButton rankUpButton;
  public ScrollViewWrapper newlyAvailablescrollView;
  private OnceLayout newlyAvailable;
  private TextWrapper newlyUnlockedLabel;
  private OnceGridLayout unlockedGrid;
  private TextWrapper availableToResearchLabel;
  private OnceGridLayout availableGrid;
  private FlatTextButton letsGoButton;

  /// <summary>
  /// Set by UpdateValuesModelThread and read by the animation and by GoToNewlyAvailable, which
  /// compares it with the model's rank to decide whether the rank-up still has to be applied.
  /// </summary>
  private int currentRankNumber;
  /// <summary>
  /// Shown as both numbers of the rating before the rank-up, and as the first number after it.
  /// </summary>
  private int currentRatingNumber;

  public override void CreateUI() {
    Add(out modelTextPool);
    modelTextPool.SetCreateMethod(CreateModelText);
    modelTextPool.Finish();

    // Each pair of OpenStyle calls is closed by CloseStyle().CloseStyle() before the next element
    // is added, so the rank, rating and button styles stay separate.
    Add(out clickRankUp).Anchor(UIAnchor.Centre).OpenStyle(StyleSheet.RankText).OpenStyle(StyleSheet.RankTextRankUp);
    clickRankUp.Add(out rank).Alignment(TextAlignmentOptions.Midline).BackgroundImage("rank_cube").PreserveAspectRatio().Anchor(0.25f, 0.75f, 0.4f, 0.85f).Finish();
    clickRankUp.CloseStyle().CloseStyle();
    clickRankUp.OpenStyle(StyleSheet.RatingText).OpenStyle(StyleSheet.RatingTextRankUp);
    clickRankUp.Add(out rating).Alignment(TextAlignmentOptions.Midline).Anchor(0.25f, 0.75f, 0.25f, 0.37f).Finish();
    clickRankUp.CloseStyle().CloseStyle();
    clickRankUp.OpenStyle(StyleSheet.OutlineButton).OpenStyle(StyleSheet.RankUpButton);
    clickRankUp.Add(out rankUpButton).Text(SS.Get("rankUpButton")).OnClick(DoRankUp).SoundId("rank_up").Anchor(0.35f, 0.65f, 0.05f, 0.15f).Finish();
    clickRankUp.CloseStyle().CloseStyle();
    clickRankUp.Finish();


    OpenStyle(StyleSheet.RankUpScrollBar);
    // Only the labels, grids and button are created here; the order and spacing of the list are
    // built later by GoToNewlyAvailable.
    Add(out newlyAvailablescrollView).AddScrollBar(14).SetMovementType(ScrollRect.MovementType.Clamped).Anchor(0.05f, 1, 0, 1);
    newlyAvailablescrollView.Add(out newlyAvailable).Anchor(UIAnchor.TopRight).OpenStyle(StyleSheet.AvailableAtNextRank);
    newlyAvailable.Add(out newlyUnlockedLabel).Text(SS.Get("newlyUnlocked")).Alignment(TextAlignmentOptions.TopLeft).Anchor(UIAnchor.TopRight).Finish();
    newlyAvailable.CloseStyle();
    newlyAvailable.Add(out unlockedGrid).CellSize(110, 115).Columns(7).Anchor(UIAnchor.TopRight).Finish();

    newlyAvailable.OpenStyle(StyleSheet.AvailableAtNextRank);
    newlyAvailable.Add(out availableToResearchLabel).Text(SS.Get("availableToResearch")).Alignment(TextAlignmentOptions.TopLeft).Anchor(UIAnchor.TopRight).Finish();
    newlyAvailable.CloseStyle();
    newlyAvailable.Add(out availableGrid).CellSize(110, 115).Columns(7).Anchor(UIAnchor.TopRight).Finish();

    newlyAvailable.OpenStyle(StyleSheet.OutlineButton).OpenStyle(StyleSheet.RankUpButton);
    newlyAvailable.Add(out letsGoButton).Text(SS.Get("letsgo")).OnClick(Close).SoundId("prestige_resume_game").Pivot(UIAnchor.BottomCentre).Anchor(UIAnchor.BottomCentre).Width(220).Height(54).Finish();
    newlyAvailable.CloseStyle().CloseStyle();
    newlyAvailable.Finish();
    newlyAvailablescrollView.Finish();
    CloseStyle();
    // Called after both Finish calls, so the scroll range follows the rect of the newlyAvailable
    // layout.
    newlyAvailablescrollView.SetScrollableArea(newlyAvailable.rectTransform);
  }

  /// <summary>
  /// Pool factory: every pooled item is first created under availableGrid with the item styles, and
  /// AddToGrid later places it in whichever grid needs it.
  /// </summary>
  private ModelTextWrapper CreateModelText() {
    OpenStyle(StyleSheet.GameUI);
    OpenStyle(StyleSheet.NewlyAvailableItems);
    availableGrid.Add(out ModelTextWrapper item);
    item.OnHoverOver(() => OnHoverOverModelText(item));
    item.OnHoverOut(() => OnHoverOutModelText(item));
    item.Finish();
    CloseStyle();
    CloseStyle();
    item.SetMaskable();
    return item;
  }

  /// <summary>
  /// The tooltip appears only when a ".desc" string exists for the spec's modified id; item.id, set
  /// in AddToGrid, is the key into allObjectSpecs.
  /// </summary>
  private void OnHoverOverModelText(ModelTextWrapper item) {
    if (SS.Exists(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[item.id].GetModifiedId() + ".desc")) {
      SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[item.id].GetModifiedId() + ".desc"), item, true);
    }
  }

  private void OnHoverOutModelText(ModelTextWrapper item) {
    SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(item);
  }

  public override void Style() {
  }

  public void UpdateValuesModelThread() {
    var rank = ModelThread.model.playerData.resources.GetCurrentRank();
    // When the prestige rating is still below this rank's nextRankAt, the rank at index rankNumber
    // - 1 is used instead, and its number and threshold drive the display.
    if (ModelThread.model.playerData.resources.GetCurrentPrestigeRating() < rank.nextRankAt) {
      rank = ModelThread.model.playerData.resources.GetRankByIndex(ModelThread.model.playerData.resources.rankNumber - 1);
    }
    currentRatingNumber = rank.nextRankAt;
    currentRankNumber = rank.rankNumber;
    RenderThread.Do(() => {
      newlyAvailablescrollView.gameObject.SetActive(false);
      clickRankUp.gameObject.SetActive(true);
      this.rank.Text(currentRankNumber.ToString());
      // The same threshold fills both numbers, so a threshold of 500 reads as 500/500 followed by
      // the prestige sprite.
      this.rating.Text("{0}/{1}{2}".Insert(currentRatingNumber, currentRatingNumber, Utility.TextSprite("prestige")));
      // The flash runs until PlayAnimationThenGoToNewlyAvailable stops the tweens on this text.
      UITransitions.FlashForever(rankUpButton.textWrapper);
    });
  }

  void DoRankUp() {
    PlayAnimationThenGoToNewlyAvailable();
  }


  void PlayAnimationThenGoToNewlyAvailable() {
    // Dismissal stays disabled for the animation and the list; Close later reports FinishedRankUp
    // to the window.
    SingletonPrefab<Backbone>.instance.gameUI.prestigeWindow.DisableDismiss();
    UITransitions.StopTweens(rankUpButton.textWrapper);
    // The button is faded out here and reactivated by CleanUpClickRankUp, so it shows again the
    // next time the cube appears.
    UITransitions.FadeOut(rankUpButton.gameObject);

    // Pulse chain: grow to 1.1x over 1.165s, shrink to 0.96x over 0.1s, return to 1x over 0.066s,
    // then wait 1s, so GoToNewlyAvailable runs about 2.33s after the click.
    Go.to(rank.rectTransform, 1.165f, new GoTweenConfig().scale(Vector3.one * 1.1f).setEaseType(GoEaseType.CubicOut)).setOnCompleteHandler(t => {
      Go.to(rank.rectTransform, 0.1f, new GoTweenConfig().scale(Vector3.one * 0.96f).setEaseType(GoEaseType.QuadOut)).setOnCompleteHandler(t2 => {
        Go.to(rank.rectTransform, 0.066f, new GoTweenConfig().scale(Vector3.one).setEaseType(GoEaseType.QuadIn)).setOnCompleteHandler(t3 => {
          StartCoroutine(Utility.DoWithDelay(1f, () => {
            GoToNewlyAvailable();
          }));
        });
      });
    });

    // The trailing 1.165f equals the duration of the first scale tween, so the swap to
    // currentRankNumber + 1 lines up with the end of the grow.
    UITransitions.FadeOut(rank.text.gameObject, 0.11f, () => {
      rank.Text((currentRankNumber + 1).ToString());
      UITransitions.FadeIn(rank.text.gameObject, 0.066f);
    }, 1.165f);

    // Index currentRankNumber is passed to get the rank after the one shown; its nextRankAt
    // becomes the new target, so 500/500 turns into something like 500/800.
    var newRank = ModelThread.model.playerData.resources.GetRankByIndex(currentRankNumber);

    UITransitions.FadeOut(rating.text.gameObject, 0.11f, () => {
      rating.Text("{0}/{1}{2}".Insert(currentRatingNumber, newRank.nextRankAt, Utility.TextSprite("prestige")));
      UITransitions.FadeIn(rating.text.gameObject, 0.066f);
    }, 1.165f);

    // Shake built from relative anchoredPosition steps of -1.5, +3, -4.5, +6, -8, +10 and -5
    // scaled units. Each ping-pong run has an odd number of iterations and ends on its offset, so
    // the steps sum to zero and the cube ends where it started. The durations 0.05 + 3×0.09 + 0.04
    // + 3×0.08 + 0.04 + 7×0.07 + 0.035 also add up to 1.165s, the same as the grow tween.
    Go.to(rank.rectTransform, 0.05f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(-1.5f), 0), true).setEaseType(GoEaseType.CubicOut)).setOnCompleteHandler(t => {
      Go.to(rank.rectTransform, 0.09f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(3), 0), true).setIterations(3, GoLoopType.PingPong).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(t2 => {
        Go.to(rank.rectTransform, 0.04f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(-4.5f), 0), true).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(t3 => {
          Go.to(rank.rectTransform, 0.08f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(6), 0), true).setIterations(3, GoLoopType.PingPong).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(t4 => {
            Go.to(rank.rectTransform, 0.04f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(-8f), 0), true).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(t5 => {
              Go.to(rank.rectTransform, 0.07f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(10f), 0), true).setIterations(7, GoLoopType.PingPong).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(t6 => {
                Go.to(rank.rectTransform, 0.035f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(UIKit.ScaleXDimension(-5f), 0), true).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(t7 => {

                });
              });
            });
          });
        });
      });
    });

    SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("rank_up_animation"));
  }

  void GoToNewlyAvailable() {
    ModelThread.Do(() => {
      List<ObjectSpec> unlockedSpecs;
      List<ObjectSpec> availableSpecs;
      // If the model's rank number is still below currentRankNumber + 1, the rank-up has not
      // happened yet, so the lists for the next rank are read before RankUp is called. Otherwise
      // the rank has already advanced, and the lists for the current rank are read with the last
      // argument false.
      if (ModelThread.model.playerData.resources.GetCurrentRank().rankNumber < currentRankNumber + 1) {
        unlockedSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber + 1, true, false, true);
        availableSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber + 1, false, false, true);

        ModelThread.model.playerData.resources.RankUp();
      }
      else {
        unlockedSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber, true, false, false);
        availableSpecs = ModelThread.model.playerData.unlockableManager.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber, false, false, false);

      }

      // With nothing to list, the cube is faded out and the window is told the rank-up finished,
      // without showing the scroll view.
      if (unlockedSpecs.Count == 0 && availableSpecs.Count == 0) {
        RenderThread.Do(() => {
          CleanUpClickRankUp();
          Close();
        });
      }
      else {
        RenderThread.Do(() => {
          CleanUpClickRankUp();
          UITransitions.FadeIn(newlyAvailablescrollView.gameObject);

          // The list is rebuilt from scratch each time: reset the layout, return every pooled
          // item, then append the sections from top to bottom. Returning all items first lets
          // AddToGrid reuse them for either grid.
          newlyAvailable.ResetLayout();
          newlyAvailable.AddSpace(30);
          modelTextPool.ReturnAllToPool();

          unlockedGrid.ResetLayout();
          // An empty section only hides its label; its grid is still appended below with its
          // height plus 48.
          if (unlockedSpecs.Count == 0) {
            newlyUnlockedLabel.gameObject.SetActive(false);
          }
          else {
            newlyUnlockedLabel.gameObject.SetActive(true);
            newlyAvailable.AddUIObject(newlyUnlockedLabel, 48);
            foreach (ObjectSpec spec in unlockedSpecs) {
              AddToGrid(spec, unlockedGrid);
            }
          }
          // The grid height is read after all its items are added, so the reserved space fits
          // every row.
          newlyAvailable.AddUIObject(unlockedGrid, unlockedGrid.GetHeight() + 48);

          availableGrid.ResetLayout();
          if (availableSpecs.Count == 0) {
            availableToResearchLabel.gameObject.SetActive(false);
          }
          else {
            availableToResearchLabel.gameObject.SetActive(true);
            newlyAvailable.AddUIObject(availableToResearchLabel, 48);
            foreach (ObjectSpec spec in availableSpecs) {
              AddToGrid(spec, availableGrid);
            }
          }

          newlyAvailable.AddUIObject(availableGrid, availableGrid.GetHeight() + 48);

          newlyAvailable.AddUIObject(letsGoButton, 48, true);
          newlyAvailable.AddSpace(10);
          // Scroll speed scales with content height: a list 600 units tall gives RoundToInt(19.8)
          // = 20.
          newlyAvailablescrollView.SetScrollSpeed(Mathf.RoundToInt(newlyAvailable.rectTransform.rect.size.y * 0.033f));
        });
      }
    });
  }

  /// <summary>
  /// Fades the cube panel out, and once it has faded, reactivates the rank-up button that the
  /// animation hid.
  /// </summary>
  void CleanUpClickRankUp() {
    UITransitions.FadeOut(clickRankUp.gameObject, () => {
      rankUpButton.gameObject.SetActive(true);
    });
  }

  void PopulateNewlyAvailable() {

  }

  /// <summary>
  /// spec.id is stored on the item so the hover handlers can look up the spec's description.
  /// </summary>
  void AddToGrid(ObjectSpec spec, OnceGridLayout grid) {
    var item = modelTextPool.GetInstance<ModelTextWrapper>();
    item.Model(spec);
    item.id = spec.id;
    item.Text(SS.Get(spec.GetModifiedId()));
    grid.AddUIObject(item);
  }

  /// <summary>
  /// Reached from the "let's go" button, and directly when both lists are empty.
  /// </summary>
  void Close() {
    SingletonPrefab<Backbone>.instance.gameUI.prestigeWindow.FinishedRankUp();
  }
}
