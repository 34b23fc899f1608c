/*
 * Lists the objects tied to the rank after the player's current one, as a grid of model-and-name
 * items under a heading inside a scroll view. Grid items come from an object pool whose create
 * method builds each one inside the grid, and every refresh returns them all and lays them out
 * again. UpdateValuesModelThread runs on the model thread, reads the lists there, and applies all
 * layout changes through RenderThread.Do.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NextRank : BackgroundImage
{
	private ObjectPoolContainer modelTextPool;
	private ScrollViewWrapper scrollView;
	private OnceLayout onceLayout;
	private OnceGridLayout availableGrid;
	private TextWrapper availableAtNextRank;
	
	public override void CreateUI()
	{
		base.CreateUI();       

        Add(out modelTextPool).SetCreateMethod(CreateModelText).Finish();
		
		OpenStyle(StyleSheet.WindowTopLine).Add<BackgroundImage>().FixedHeight(2).Anchor(UIAnchor.TopStretch).Finish().CloseStyle();
		
		OpenStyle(StyleSheet.RankUpScrollBar);
		Add(out scrollView).AddScrollBar().SetMovementType(ScrollRect.MovementType.Clamped)
			.Anchor(0.04f, 1, 0, 1f)
				.Add(out onceLayout).Anchor(UIAnchor.StretchTop)
					.OpenStyle(StyleSheet.AvailableAtNextRank)
						.Add(out availableAtNextRank).Alignment(TextAlignmentOptions.Top).Text(SS.Get("availableAtNextRank"))
							.Margin(0, 0, 5, 0).Height(50).Anchor(UIAnchor.TopStretch).Offset(-30, 0, 0, 0).Pivot(UIAnchor.TopLeft)
						.Finish()
					.CloseStyle()
					.Add(out availableGrid).CellSize(90, 88).Columns(9).Finish()
				.Finish()
			.Finish()
		.CloseStyle();

		scrollView.SetScrollableArea(onceLayout.rectTransform);
		availableGrid.contentSizeFitter.enabled = false;
	}

	public override void Style()
	{
		OpenStyle(StyleSheet.AvailableAtNextRank);
		base.Style();
		CloseStyle();
	}
	
	/// <summary>
	/// Pool create method: builds the item as a child of availableGrid under both styles, closes
	/// those styles in reverse order, and makes the item maskable.
	/// </summary>
	private ModelTextWrapper CreateModelText()
	{
		OpenStyle(StyleSheet.GameUI);
		OpenStyle(StyleSheet.NewlyAvailableItems);
		ModelTextWrapper mtw;
		availableGrid.Add(out mtw).Finish();
		CloseStyle();
		CloseStyle();
		mtw.SetMaskable();
		return mtw;
	}
	
	internal void UpdateValuesModelThread()
	{
		// Below the final rank the grid is rebuilt. At the final rank all items are returned to
		// the pool and the grid is left empty.
		if (ModelThread.model.playerData.resources.rankNumber < ModelThread.model.gameParameters.maxRank - 1)
		{
			PopulateNewlyAvailable();
		}
		else
		{
			RenderThread.Do(() =>
			{
				modelTextPool.ReturnAllToPool();
			});
		}
	}
	
	private void PopulateNewlyAvailable()
	{
		// Both lists are for rankNumber + 1 and differ only in the first flag. Items from the
		// first list are placed in the grid before those from the second.
		List<ObjectSpec> unlockedSpecs = ModelThread.model.playerData.unlockableManager
			.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber + 1, true, false, false);
		List<ObjectSpec> availableSpecs = ModelThread.model.playerData.unlockableManager
			.GetUnlockedOrAvailableAtRank(ModelThread.model.playerData.resources.rankNumber + 1, false, false, false);

		RenderThread.Do(() =>
		{
			modelTextPool.ReturnAllToPool();
			// The layouts are reset before items are added: the heading takes a 50-high slot, then
			// the filled grid is added.
			onceLayout.ResetLayout();
			onceLayout.AddUIObject(availableAtNextRank, 50);
			availableGrid.ResetLayout();
			foreach (ObjectSpec s in unlockedSpecs)
			{
				AddToGrid(s, availableGrid);			
			}

			foreach (ObjectSpec s in availableSpecs)
			{
				AddToGrid(s, availableGrid);			
			}
			onceLayout.AddUIObject(availableGrid);
			// Scroll speed follows content height, so content 600 units tall gives round(19.8) =
			// 20.
			scrollView.SetScrollSpeed(Mathf.RoundToInt(onceLayout.rectTransform.rect.size.y * 0.033f));
		});   
	}


	private void AddToGrid(ObjectSpec spec, OnceGridLayout grid)
	{
		ModelTextWrapper item = modelTextPool.GetInstance<ModelTextWrapper>();
		item.Model(spec);
		item.Text(SS.Get(spec.GetModifiedId()));
		grid.AddUIObject(item);
	}
}
