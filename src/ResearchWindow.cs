/*
 * Builds and drives a research picker window for one PointType. The window has a title bar with a
 * show-all checkbox, a row of twelve rank tabs above a grid of research buttons, and a "newly
 * researched" panel that takes the grid's place when the current research has finished. Open
 * decides which panel to show and fills the grid once per initialisation. Tab toggles and the
 * checkbox call PopulateRank, which rebuilds the grid from pooled buttons and spacers. Model
 * queries run through ModelThread.Do, and UI changes are posted back with RenderThread.Do.
 * Clicking a research button either asks for confirmation or sets the new research at once, then
 * clears the forced pause and closes through CloseFinal.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class ResearchWindow : Layout {
  /// <summary>
  /// Caps the grid at 16 entries in total, counted across both the available-button pass and the
  /// spacer pass in PopulateRank.
  /// </summary>
  const int researchDisplayCount = 16;
  TitleBar titleBar;
  Spacer gridParent;
  Layout rankTabParent;
  GridLayoutWrapper grid;
  ObjectPoolContainer researchButtonPool;
  ObjectPoolContainer alreadyUnlockedPool;
  ObjectPoolContainer rankTabPool;
  /// <summary>
  /// The rank tabs share this group, and allowSwitchOff is false, so clicking the tab that is
  /// already open cannot turn it off.
  /// </summary>
  ToggleGroup rankToggleGroup;

  BackgroundImage newlyResearchedTab;
  TextWrapper newlyResearchedTitle;
  ObjectInfoButton newlyResearched;
  FlatTextButton pickNextResearch;
  TextWrapper unlockedEverything;

  /// <summary>
  /// Tab i gets the id i.ToString(), and that id is read back with int.Parse, so ids double as rank
  /// numbers starting at 0.
  /// </summary>
  List<FlatTextToggleButton> rankTabs = new List<FlatTextToggleButton>();

  PointType pointType;
  /// <summary>
  /// False means the next Open must rebuild both panels. It is set true only inside Open's
  /// render-thread callback, and cleared by CloseFinal or by a switch from an unforced to a forced
  /// opening.
  /// </summary>
  bool initialised;
  /// <summary>
  /// Records whether the current opening came from a forced pause. It selects the pick-next title,
  /// and it makes DismissClicked ask before closing.
  /// </summary>
  bool forcedPause;
  bool showUnlockedAndUnavailable;

  //Last picked tab, will be zero at init.
  int lastPickedTab;

  public override void CreateUI() {
    base.CreateUI();
    rankToggleGroup = gameObject.AddComponent<ToggleGroup>();
    rankToggleGroup.allowSwitchOff = false;

    // Each pool builds its items lazily through the Create methods below, which wire the click and
    // toggle handlers once per pooled instance.
    Add(out researchButtonPool)
      .SetCreateMethod(CreateObjectInfoButton)
      .Finish();
    Add(out alreadyUnlockedPool)
      .SetCreateMethod(CreateAlreadyUnlocked)
      .Finish();
    Add(out rankTabPool)
      .SetCreateMethod(CreateFlatTextButton)
      .Finish();
    // The background holds gridParent, with the rank tab row and the grid placed apart by their
    // offsets. newlyResearchedTab covers the same area, and Open makes only one of the two
    // visible.
    Anchor(UIAnchor.CenterTop)
      .Pivot(UIAnchor.CenterTop)
      .ScaleBy(UIKit.ScaleType.ScreenHeight)
      .Vertical()
      .Width(929)

   .OpenStyle(StyleSheet.WindowTopLine)
      .Add<BackgroundImage>()
      .FixedHeight(2)
      .Anchor(UIAnchor.BottomCenter)
      .Finish()
      .CloseStyle()

      .OpenStyle(StyleSheet.TitleBar)
      .Add(out titleBar)
      .OnDismiss(DismissClicked)
      .Height(73)
      .OpenStyle(StyleSheet.TitleBarCheckBox)
      .Add<TextCheck>()
      .Text(SS.Get("showUnlockedAndUnavailable"))
      .OnValueChanged(ShowUnlockedAndUnavailable)
      .Anchor(UIAnchor.Center)
      .Pivot(UIAnchor.CenterRight)
      .Width(175)
      .X(400)
      .Finish()
      .CloseStyle()
      .Finish()
      .CloseStyle()

      .OpenStyle(StyleSheet.ResearchWindowBackground)
      .Add<BackgroundImage>()
      .Height(540)
      .Add(out gridParent)
      .Anchor(UIAnchor.Stretch)

      .Add(out rankTabParent)
      .Horizontal()
      .Spacing(1)
      .ChildAlignment(TextAnchor.UpperLeft)
      .Anchor(UIAnchor.Stretch)
      .Offset(2, 2, 2, 506)
      .Finish()

      .Add(out grid)
      .CellSize(307, 166)
      .Spacing(2, 2)
      .ChildAlignment(TextAnchor.UpperLeft)
      .Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 3)
      .Anchor(UIAnchor.Stretch)
      .Offset(2, 2, 37, 2)
      .Finish()

      .Finish()

      .Add(out newlyResearchedTab)
      .Anchor(UIAnchor.Stretch)
      .OpenStyle(StyleSheet.AllCaps)
      .Add(out newlyResearchedTitle)
      .Alignment(TMPro.TextAlignmentOptions.Midline)
      .Anchor(UIAnchor.Bottom)
      .Pivot(UIAnchor.CenterTop)
      .Y(-70)
      .Width(617)
      .Height(50)
      .Finish()
      .CloseStyle()
      .OpenStyle(StyleSheet.ResearchObjectButton)
      .Add(out newlyResearched)
      .Anchor(UIAnchor.Bottom)
      .Pivot(UIAnchor.CenterTop)
      .Y(-216)
      .Width(307)
      .Height(166)
      .SoundId(pointType.ToString().ToLowerInvariant() + "_research_buttons")
      .Finish()
      .CloseStyle()
      .OpenStyle(StyleSheet.BestFit)
      .Add(out unlockedEverything)
      .Text(SS.Get("unlockedEverything"))
      .Alignment(TMPro.TextAlignmentOptions.Midline)
      .Anchor(UIAnchor.Bottom)
      .Pivot(UIAnchor.CenterTop)
      .Y(-365)
      .Width(518)
      .Height(50)
      .Finish()
      .CloseStyle()
      .OpenStyle(StyleSheet.ResearchNextButton)
      .Add(out pickNextResearch)
      .OnClick(ProceedToPickResearchPage)
      .Anchor(UIAnchor.Bottom)
      .Pivot(UIAnchor.CenterTop)
      .Y(-453)
      .Width(255)
      .Height(50)
      .SoundId("research_next_page")
      .Finish()
      .CloseStyle()
      .Finish()

      .Finish()
      .CloseStyle();


    // Creates all twelve rank tabs up front. The label uses i+1, so the tab with id 0 reads as
    // rank 1.
    for (int i = 0; i < 12; ++i) {
      var tab = rankTabPool.GetInstance<FlatTextToggleButton>();
      tab.rectTransform.SetParent(rankTabParent.rectTransform);
      tab.id = i.ToString();
      tab.Text(SS.Get("rank", i+1));
      rankTabs.Add(tab);
    }
  }

  public override void Style() {
    base.Style();
  }

  /// <summary>
  /// A tab stays usable only when the player's rank has reached it and either the checkbox is on or
  /// that rank still has something left to unlock. Otherwise it is switched off, made
  /// non-interactable and has its label hidden. Example: at rankNumber 3 with the checkbox off, tab
  /// 5 is disabled, and tab 2 is disabled too if everything at rank 2 is already unlocked.
  /// </summary>
  private void UpdateRankTab(FlatTextToggleButton b) {
    int i = int.Parse(b.id);
    if (ModelThread.model.playerData.resources.rankNumber >= i
        && (showUnlockedAndUnavailable ||
          !ModelThread.model.playerData.unlockableManager.
            EverythingUnlockedAtRank(i, pointType))) {
      b.textWrapper.gameObject.SetActive(true);
      b.toggle.interactable = true;
    } else {
      b.isOn = false;
      b.toggle.interactable = false;
      b.textWrapper.gameObject.SetActive(false);

      //Deal with the case where this tab is being hidden, make
      //sure we don't keep displaying it.
      if (lastPickedTab == i) {
        // Resetting to 0 makes Populate and ShowUnlockedAndUnavailable search again with
        // FindTabWithUnlockables, instead of reopening a rank whose tab is now hidden.
        lastPickedTab = 0;
      }
    }
  }

  /// <summary>
  /// Finds the highest rank that still has something to unlock and turns its tab on. The toggle's
  /// value-changed handler, SelectTab, then calls PopulateRank. If no rank qualifies, no tab
  /// changes and lastPickedTab is left as it was.
  /// </summary>
  private void FindTabWithUnlockables() {
    //Tabs added from lowest to highest, so reverse our search
    //because we want to show the highest first.
    for (int i = rankTabs.Count - 1; i >= 0; --i) {
      var b = rankTabs[i];
      int rank = int.Parse(b.id);
      if (!ModelThread.model.playerData.unlockableManager.
          EverythingUnlockedAtRank(rank, pointType)) {

        // Forcing the toggle off first turns the following true assignment into a real change, so
        // SelectTab fires even when this tab was already on.
        if (b.isOn) {
          //Clear our toggle so we know state is changing to true.
          b.isOn = false;
        }



        //Switch to this tab.
        b.isOn = true;

        break;
      }
    }
  }

  /// <summary>
  /// Checkbox handler. It reapplies the visibility rule to every tab, then refreshes the grid for
  /// the remembered tab or searches for one.
  /// </summary>
  private void ShowUnlockedAndUnavailable(bool v) {
    showUnlockedAndUnavailable = v;
    foreach (var r in rankTabs) {
      UpdateRankTab(r);
    }
    //Deal with initialization
    if (lastPickedTab == 0) {
      FindTabWithUnlockables();
    } else {
      PopulateRank(lastPickedTab);
    }
  }

  /// <summary>
  /// Fluent setter, called before opening. The point type also keys the title text, the sounds and
  /// the model lookups throughout the window.
  /// </summary>
  public ResearchWindow PointType(PointType pointType) {
    this.pointType = pointType;
    titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant()+"TitleBar"));
    return this;
  }

  /// <summary>
  /// With no forced pause the window just fades out. Under a forced pause, if nothing is left to
  /// research, EverythingUnlockedDismiss clears the research and the pause. Otherwise a dialog
  /// offers to choose now, whose action is null so the window stays open, or to choose later, which
  /// closes the window without picking.
  /// </summary>
  internal void DismissClicked() {
    if (forcedPause) {
      if (ModelThread.model.playerData.unlockableManager.
            EverythingUnlocked(pointType)) {
        EverythingUnlockedDismiss();
        return;
      }
      //If forced by someone pausing the game, show the confirmation dialog.
      var gameUI = SingletonPrefab<Backbone>.instance.gameUI;
      {
        // Three styles are opened before the dialog is built and three are closed after Finish,
        // which keeps the style stack balanced.
        UIKit.OpenStyle(StyleSheet.Global);
        UIKit.OpenStyle(StyleSheet.MainMenu);
        UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
        gameUI.Add(out gameUI.dialog)
       .Title(SS.Get("researchLaterTitle"))
        .Text(SS.Get("researchLaterText"))
        .FlatTextButton(SS.Get("researchChooseNow"), null, false)
        .FlatTextButton(SS.Get("researchChooseLater"), () => Close(), true)
        .Finish();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        UITransitions.FadeIn(gameUI.dialog.gameObject);
      }
    } else {
      Close();
    }
  }

  internal void Close() {
    // Fades out only. initialised stays true, so a later Open reuses the grid that is already
    // built.
    UITransitions.FadeOut(gameObject);
  }

  internal void CloseFinal() {
    // Clearing initialised makes the next Open query FinishedCurrent again and rebuild both
    // panels.
    initialised = false;
    Close();
  }

  public void Open(bool forcedPause) {
    // Reopening a window that is already visible only slides it back to its origin. The exception
    // is a forced pause arriving while the window is open unforced; that case falls through to a
    // full open.
    if (gameObject.activeSelf) {
      if (this.forcedPause || !forcedPause) {
        Go.to(rectTransform, 0.4f,
            new GoTweenConfig()
            .vector2Prop("anchoredPosition", new Vector2(0, 0))
            .setEaseType(GoEaseType.QuadOut));
        return;
      }
    }
    // Going from an unforced to a forced opening discards the built state, so the newly researched
    // panel can be shown.
    if (forcedPause && !this.forcedPause) {
      initialised = false;
    }
    rectTransform.anchoredPosition = Vector2.zero;
    // The position is snapped to zero, and Go.from then animates the window in from a start offset
    // 300 scaled units lower.
    Go.from(rectTransform, 0.4f,
        new GoTweenConfig()
        .vector2Prop("anchoredPosition", new
          Vector2(0, -UIKit.ScaleYDimension(300)), true)
        .setEaseType(GoEaseType.QuadOut));
    UITransitions.FadeIn(gameObject, 0.4f);
    SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();

    // Both flags are checked because this.forcedPause is only updated at the end of Open.
    if (this.forcedPause || forcedPause) {
      titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant() +
            "TitleBarPickNext"));
    } else {
      titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant()+"TitleBar"));
    }

    //Only populate grid once.
    if (!initialised) {
      // Both panels stay hidden until the model thread answers, so neither one flashes stale
      // content.
      newlyResearchedTab.gameObject.SetActive(false);
      gridParent.gameObject.SetActive(false);
      ModelThread.Do(() => {
      bool finishedCurrent = ModelThread.model.playerData.unlockableManager.
                                         FinishedCurrent(pointType);
      RenderThread.Do(() => {
        newlyResearchedTab.gameObject.SetActive(finishedCurrent);
        gridParent.gameObject.SetActive(!finishedCurrent);

        // When the current research has finished, its first tag goes into the heading, so
        // spec.tags must hold at least one entry.
        if (finishedCurrent) {
        titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant() +
              "TitleBar"));
        newlyResearchedTab.canvasGroup.alpha = 1;
        newlyResearchedTab.canvasGroup.blocksRaycasts = true;
        var spec = ModelThread.model.playerData.unlockableManager.
          GetCurrentResearch(pointType);
        newlyResearchedTitle.Text(SS.Get("newlyResearched",
              SS.Get(spec.tags[0])));
        newlyResearched.Spec(spec, false, false, false);
        // With nothing left to research, the next button ends in EverythingUnlockedDismiss through
        // ProceedToPickResearchPage. The "unlocked everything" note shows only while the player is
        // below max rank.
        if (ModelThread.model.playerData.unlockableManager.
            EverythingUnlocked(pointType)) {
              pickNextResearch.Text(SS.Get("nothingLeftToResearch"));
              if (!ModelThread.model.playerData.resources.IsAtMaxRank()) {
                unlockedEverything.gameObject.SetActive(true);
              } else {
                unlockedEverything.gameObject.SetActive(false);
              }
            } else {
              pickNextResearch.Text(SS.Get("pickNextResearch"));
              unlockedEverything.gameObject.SetActive(false);
            }
        SingletonPrefab<Backbone>.instance.PlaySound(
          SoundData.Create("research_complete_"+
            pointType.ToString().ToLowerInvariant()));
        }
        // Populate runs in both cases, so the grid is ready behind the newly researched panel when
        // ProceedToPickResearchPage fades it in.
        Populate();
        initialised = true;
      });
      });
    }

    SingletonPrefab<Backbone>.instance.PlaySound(
        SoundData.Create("research_open_"+
          pointType.ToString().ToLowerInvariant()));
    // Stored last, so the checks above compare the new request against the previous one.
    this.forcedPause = forcedPause;
  }

  /// <summary>
  /// Pool factory for research buttons. Each click handler captures its own button instance, so it
  /// stays correct when the button is reused.
  /// </summary>
  UIObject CreateObjectInfoButton() {
    OpenStyle(StyleSheet.GameUI);
    OpenStyle(StyleSheet.ResearchObjectButton);
    researchButtonPool.Add(out ObjectInfoButton button).Finish();
    button.OnClick(() => DoOnClick(button));
    CloseStyle();
    CloseStyle();
    return button;
  }

  AlreadyUnlockedSpacer CreateAlreadyUnlocked() {
    OpenStyle(StyleSheet.GameUI);
    OpenStyle(StyleSheet.AlreadyUnlockedSpacer);
    alreadyUnlockedPool.Add(out AlreadyUnlockedSpacer spacer).Finish();
    CloseStyle();
    CloseStyle();
    return spacer;
  }

  /// <summary>
  /// Pool factory for rank tabs. Each tab joins the shared toggle group and sends every value
  /// change to SelectTab.
  /// </summary>
  FlatTextToggleButton CreateFlatTextButton() {
    OpenStyle(StyleSheet.GameUI);
    OpenStyle(StyleSheet.ResearchRankTab);
    rankTabPool.Add(out FlatTextToggleButton button).Finish();
    button.SetToggleGroup(rankToggleGroup);
    button.OnValueChanged((bool b) => {
      SelectTab(button, b);
    });
    button.SetBorderOnlyOnHover();
    CloseStyle();
    CloseStyle();
    return button;
  }

  /// <summary>
  /// Only the tab being turned on repopulates the grid; the tab the group turns off is ignored.
  /// </summary>
  void SelectTab(FlatTextToggleButton button, bool b) {
    if (b) {
      int rankNumber = int.Parse(button.id);
      PopulateRank(rankNumber);
    }
  }

  /// <summary>
  /// Applies the visibility rule to every tab. It then rebuilds the grid for the remembered tab, or
  /// looks for the highest rank with unlockables when none is remembered.
  /// </summary>
  void Populate() {
    foreach (var r in rankTabs) {
      UpdateRankTab(r);
    }

    //Deal with initialization
    if (lastPickedTab == 0) {
      FindTabWithUnlockables();
      //Still haven't found a picked tab, just reset.
      if (lastPickedTab == 0) {
        // If the search picked nothing, the grid is emptied rather than left showing an old rank.
        researchButtonPool.ReturnAllToPool();
        alreadyUnlockedPool.ReturnAllToPool();
      }
    } else {
      PopulateRank(lastPickedTab);
    }
  }

  /// <summary>
  /// Empties the grid, then fetches the rank's unlockables and the current research on the model
  /// thread. Back on the render thread it refills the grid in two passes: available,
  /// not-yet-unlocked specs become buttons first. Only with the checkbox on, spacers are then added
  /// for specs that are unlocked or unavailable.
  /// </summary>
  void PopulateRank(int rankNumber) {
    //Used to reselect the rank if we have to rebuild the
    //research buttons.
    lastPickedTab = rankNumber;

    researchButtonPool.ReturnAllToPool();
    alreadyUnlockedPool.ReturnAllToPool();
    ModelThread.Do(() => {
      var l = ModelThread.model.playerData.unlockableManager.
      GetUnlockablesAtRank(rankNumber, pointType);
      var currentlyResearching = ModelThread.model.playerData.unlockableManager.
        GetCurrentResearch(pointType);
      RenderThread.Do(() => {
      int count = 0;
      foreach (var spec in l) {
        if (count == researchDisplayCount) {
          break;
        }
        bool a = ModelThread.model.playerData.unlockableManager.
          IsAvailable(spec);
        bool u = ModelThread.model.playerData.unlockableManager.
          IsUnlocked(spec);
        if (a && !u) {
          var button = researchButtonPool.GetInstance<ObjectInfoButton>();
          button.SoundId(pointType.ToString().ToLowerInvariant()+
              "_research_buttons");
          // The second argument marks the spec being researched now, and the third marks every
          // other spec.
          button.Spec(spec, spec == currentlyResearching,
              spec != currentlyResearching, false);
          button.GetRectTransform().SetParent(grid.transform, false);
          count++;
        }
      }
      if (showUnlockedAndUnavailable) {
        // Unlocked and unavailable spacers fill whatever slots the first pass left over, so they
        // always come after the available buttons.
        foreach (var spec in l) {
          if (count == researchDisplayCount) {
            break;
          }
          bool a = ModelThread.model.playerData.unlockableManager.
            IsAvailable(spec);
          bool u = ModelThread.model.playerData.unlockableManager.
            IsUnlocked(spec);

          if (u || !a) {
            var s = alreadyUnlockedPool.GetInstance<AlreadyUnlockedSpacer>();
            s.Spec(spec, u);
            s.rectTransform.SetParent(grid.transform, false);
            // SetAsLastSibling keeps the spacers after the buttons in grid order.
            s.rectTransform.SetAsLastSibling();
            count++;
          }
        }
      }
      //Show more buttons if we have them.
      if (count > 9) {
        // Example: 10 entries switch the grid to four columns of 230x124 cells, giving three rows.
        // Nine or fewer keep three columns of 307x166 cells, which is at most a 3x3 layout.
        grid
          .CellSize(230, 124)
          .Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 4);
      } else {
        grid
          .CellSize(307, 166)
          .Contraint(GridLayoutGroup.Constraint.FixedColumnCount, 3);
      }
      });
      });
  }

  /// <summary>
  /// Runs on the model thread. If the player has points of the spec's type and the game is not
  /// force-paused, it asks for confirmation. Otherwise it switches research at once and closes the
  /// window registered for that type with CloseFinal.
  /// </summary>
  void DoOnClick(ObjectInfoButton button) {
    ModelThread.Do(() => {
      var spec = button.spec;
      if (ModelThread.model.playerData.resources.GetPoints(
            spec.unlockable.type) > 0 &&
          !ModelThread.model.dateAndTimeData.IsForcedPaused()) {
        RenderThread.Do(() => {
          //Confirm dialog to change unlockable
          ConfirmChangeResearch(spec);
        } );
      } else {
        ChangeResearch(spec);
        RenderThread.Do(() => {
          SingletonPrefab<Backbone>.instance.gameUI.
            researchWindowByPointType[spec.unlockable.type].CloseFinal();
        } );
      }
    } );
  }

  /// <summary>
  /// Confirm closes the window before queueing ChangeResearch on the model thread. Cancel has no
  /// action, so the window stays open.
  /// </summary>
  void ConfirmChangeResearch(ObjectSpec spec) {
    OpenStyle(StyleSheet.Global);
    OpenStyle(StyleSheet.GameUI);
    OpenStyle(StyleSheet.ConfirmationDialog);
    SingletonPrefab<Backbone>.instance.gameUI.Add(out ConfirmationDialog c)
      .Title(SS.Get("switchResearchTitle"))
      .Text(SS.Get("switchResearch", spec.unlockable.type.ToString().
            ToLowerInvariant()))
      .FlatTextButton(SS.Get("cancel"), null, false)
      .FlatTextButton(SS.Get("confirm"),
          () => {
            SingletonPrefab<Backbone>.instance.gameUI.
              researchWindowByPointType[spec.unlockable.type].CloseFinal();
             ModelThread.Do(() => { ChangeResearch(spec); });
          }, true)
      .Finish();
    CloseStyle();
    CloseStyle();
    CloseStyle();
    UITransitions.FadeIn(c.gameObject);
  }

  void ChangeResearch(ObjectSpec spec) {
    // Writes model state, so it is only called from the model thread. It also ends the forced
    // pause after a pick.
    ModelThread.model.playerData.unlockableManager.SetCurrentResearch(spec);
    ModelThread.model.dateAndTimeData.ClearForcedPause();
  }

  void ProceedToPickResearchPage() {
    // Click handler on the newly researched panel. With nothing left to research it dismisses;
    // otherwise it cross-fades to the grid and switches the title to pick-next.
    if (ModelThread.model.playerData.unlockableManager.
        EverythingUnlocked(pointType)) {
      EverythingUnlockedDismiss();
      return;
    }
    UITransitions.FadeOut(newlyResearchedTab.gameObject,
        () => UITransitions.FadeIn(gridParent.gameObject));
    titleBar.Text(SS.Get(pointType.ToString().ToLowerInvariant() +
          "TitleBarPickNext"));
  }
  private void EverythingUnlockedDismiss() {
    // Closes this type's window. Then, on the model thread, it records that nothing is being
    // researched and clears the forced pause.
    SingletonPrefab<Backbone>.instance.gameUI.researchWindowByPointType[
      pointType].CloseFinal();
    ModelThread.Do(() => {
      ModelThread.model.playerData.unlockableManager.
        SetResearchingNothing(pointType);
      ModelThread.model.dateAndTimeData.ClearForcedPause();
    });
  }
}
