/*
 * A bottom-centred window with three tabs (an overview with current and next rank, recent
 * thoughts, and thought analysis) and a separate rank-up panel that replaces them. Open slides and
 * fades the window in and fills it once per initialisation. A forced-pause open shows the rank-up
 * panel, and finishing the rank-up closes the window, resets it and clears the forced pause on the
 * model thread. Panels read their data through ModelThread.Do.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PrestigeWindow : Layout
{
	private bool initialised;
	private bool forcedPause;

	private Spacer normalStuff;

	private Tabs tabs;
	private RecentThoughts recentThoughts;
	private ThoughtAnalysis thoughtAnalysis;
	private Spacer overview;
	private CurrentRank currentRank;
	private NextRank nextRank;
	private RankUp rankUp;
	
	private TitleBar titleBar;

	public override void CreateUI()
	{
		base.CreateUI();
		Anchor(UIAnchor.BottomCenter).Pivot(UIAnchor.BottomCenter).ScaleBy(UIKit.ScaleType.ScreenHeight).Vertical().Width(880);
		OpenStyle(StyleSheet.WindowTopLine).Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.TopStretch).Finish().CloseStyle();
    	OpenStyle(StyleSheet.TitleBar).Add(out titleBar).Text(SS.Get("prestigeTitleBar")).OnDismiss(DismissPressed).Height(73).Finish().CloseStyle();
		OpenStyle(StyleSheet.ResearchWindowBackground).Add<BackgroundImage>().Height(700)
			.Add(out normalStuff).Anchor(UIAnchor.StretchTop)
				.Add(out recentThoughts).Anchor(0, 1, 0, 0.94f).Finish()
				.Add(out thoughtAnalysis).Anchor(0, 1, 0, 0.94f).Finish()
				.Add(out overview).Anchor(0, 1, 0, 0.94f)
					.Add(out currentRank).Anchor(0, 1, 0.56f, 1f).Finish()
					.Add(out nextRank).Anchor(0, 1, 0, 0.56f).Finish()
				.Finish()
				.Add(out tabs).Horizontal().Spacing(1).Pivot(0.5f, 1f).Anchor(UIAnchor.StretchTop).Height(43).Finish()
			.Finish()
			.Add(out rankUp).Anchor(0, 1, 0, 1).Finish()
		.Finish().CloseStyle();

		// All panels start hidden. SelectTab(0) below selects the overview, the first tab added.
		rankUp.gameObject.SetActive(false);
		recentThoughts.gameObject.SetActive(false);
		thoughtAnalysis.gameObject.SetActive(false);
		overview.gameObject.SetActive(false);

		OpenStyle(StyleSheet.WindowTabs);
		tabs.AddTextTab(SS.Get("overview"), overview.rectTransform).AddTextTab(SS.Get("recentThoughts"), recentThoughts.rectTransform).AddTextTab(SS.Get("thoughtAnalysis"), thoughtAnalysis.rectTransform);
		CloseStyle();
		tabs.SelectTab(0);
	}

	public override void Style()
	{
		base.Style();
	}

	/// <summary>
	/// Periodic refresh runs only while the window is active and the model is not paused, and only
	/// for active panels. nextRank is refreshed only by Populate.
	/// </summary>
	public void UpdateValues()
	{
		if (gameObject.activeSelf && !ModelThread.IsPaused())
		{
			if (recentThoughts.gameObject.activeSelf)
			{
				ModelThread.Do(() => recentThoughts.UpdateValuesModelThread());
			}

			if (thoughtAnalysis.gameObject.activeSelf)
			{
				ModelThread.Do(() => thoughtAnalysis.UpdateValuesModelThread());
			}

			if (currentRank.gameObject.activeSelf)
			{
				ModelThread.Do(() => currentRank.UpdateValuesModelThread());
			}
		}
	}

	public void Open(bool forcedPause)
	{		
		// When the window is already open and this is not a switch from a normal to a forced open,
		// it slides back to rest and returns without repopulating. A normal open while a forced
		// open is showing takes this path and keeps the rank-up view.
		if (gameObject.activeSelf && (!forcedPause || this.forcedPause))
		{			
			Go.to(rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, 0), false).setEaseType(GoEaseType.QuadOut));
			return;	
		}

		// A forced open after a normal one must rebuild into the rank-up view, so initialisation
		// is reset.
		if (forcedPause && !this.forcedPause)
		{
			initialised = false;
		}

		// Snapping to zero first makes the tween start 300 scaled units below the resting place.
		rectTransform.anchoredPosition = Vector2.zero;
		Go.from(rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300)), true).setEaseType(GoEaseType.QuadOut));
		UITransitions.FadeIn(gameObject, 0.4f);
		SingletonPrefab<Backbone>.instance.gameUI.buildWindow.DeselectAllTools();
		
		if (!initialised)
        {
			if (forcedPause)
			{
				RankUp();
				SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("prestige_window_ready_to_rank_up"));
			}
			else
			{
				normalStuff.gameObject.SetActive(true);
				rankUp.gameObject.SetActive(false);
			}
			Populate();
			initialised = true;
		}
		
		SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("prestige_window_open"));

		// This is saved last so the checks above compare against the previous open.
		this.forcedPause = forcedPause;
	}
			
	private void Populate()
	{
		ModelThread.Do(() =>
		{
			recentThoughts.UpdateValuesModelThread();
			thoughtAnalysis.UpdateValuesModelThread();
			currentRank.UpdateValuesModelThread();
			nextRank.UpdateValuesModelThread();
		});
	}

	internal void DismissPressed()
	{
		// While the rank-up panel shows its newly available list, dismiss completes the rank-up.
		// Before that list appears, dismiss only closes the window.
		if (rankUp.gameObject.activeSelf && rankUp.newlyAvailablescrollView.gameObject.activeSelf)
		{
			FinishedRankUp();
		}
		else
		{
			Close();
		}
	}

    internal void Close()
    {
        UITransitions.FadeOut(gameObject);
        recentThoughts.OnDismiss();
        thoughtAnalysis.OnDismiss();
	
	}

	/// <summary>
	/// Clearing initialised makes the next Open repopulate, whereas a plain Close keeps the current
	/// content.
	/// </summary>
	internal void CloseFinal()
	{
		initialised = false;
		Close();
	}

	internal void RankUp()
	{
		normalStuff.gameObject.SetActive(false);
		rankUp.gameObject.SetActive(true);
		rankUp.newlyAvailablescrollView.gameObject.SetActive(false);
		ModelThread.Do(() =>
		{
			rankUp.UpdateValuesModelThread();
		});
	}

	internal void FinishedRankUp()
	{
		CloseFinal();
		titleBar.ShowDismiss(true);
		ModelThread.Do(() =>
		{
			ModelThread.model.dateAndTimeData.ClearForcedPause();
		});
	}

    internal void DisableDismiss()
    {
		titleBar.ShowDismiss(false);
    }
}
