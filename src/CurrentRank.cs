/*
 * Shows the player's rank number and prestige rating in two stacked text panels.
 * UpdateValuesModelThread reads rank and rating from the model, then hands the text changes to the
 * render thread. Below the final rank the rating is shown against the next rank's threshold, and
 * at the final rank it is shown on its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CurrentRank : UIObject
{    
	private TextWrapperPanel rank;
	private TextWrapper rating;

	public override void CreateUI()
	{
		OpenStyle(StyleSheet.RankText).Add(out rank).Alignment(TextAlignmentOptions.Midline).BackgroundImage("rank_cube").PreserveAspectRatio().Anchor(0.25f, 0.75f, 0.25f, 0.9f).Finish().CloseStyle();
		OpenStyle(StyleSheet.RatingText).Add(out rating).Alignment(TextAlignmentOptions.Midline).Anchor(0.25f, 0.75f, 0.08f, 0.2f).Finish().CloseStyle();
	}

	public override void Style()
	{
	}

	public void UpdateValuesModelThread()
	{		
		int currentRating = ModelThread.model.playerData.resources.GetCurrentPrestigeRating();
		Rank r = ModelThread.model.playerData.resources.GetCurrentRank();
		int currentRank = r.rankNumber;
		int nextRankAtRating = r.nextRankAt;;
		
		// The check uses resources.rankNumber against maxRank - 1. With maxRank 10, rankNumber 8
		// shows the "rating/next" form and 9 shows the bare rating.
		if (ModelThread.model.playerData.resources.rankNumber < ModelThread.model.gameParameters.maxRank - 1)
		{
			RenderThread.Do(() =>
			{
				rank.Text("{0}".Insert(currentRank));				
				rating.Text(("{0}/{1}{2}").Insert(currentRating, nextRankAtRating, Utility.TextSprite("prestige")));		
			});
		}
		else
		{
			RenderThread.Do(() =>
			{
				rank.Text("{0}".Insert(currentRank));				
				rating.Text(("{0}{1}").Insert(currentRating.ToString(), Utility.TextSprite("prestige")));						
			});
		}
	}
}
