/*
 * Shows a dropdown list at the mouse pointer. SetOptions activates it, fills and opens the list,
 * and parks it off-screen; then a deferred coroutine places it beside the cursor once its height
 * can be read. Update hides it on a right-button release, or on a left-button release in any frame
 * other than the one that opened it.
 */
using UnityEngine;
using System.Collections.Generic;

public class DropdownAtHand : DropdownWrapper {

	private bool openedThisTurn;

	public override void CreateUI()
	{
		OpenStyle(StyleSheet.MainMenu);
		OpenStyle(StyleSheet.MainMenuTabs);

		base.CreateUI();
		SetDropdownButtonStyle(StyleSheet.WindowDropdownButtonBackground)
			.SetItemStyle(StyleSheet.OptionsDropdown)
			.SetItemHeight(35)
			.HideTopBit()
			.Width(200)
			.Anchor(UIAnchor.BottomCenter)
			.Pivot(UIAnchor.TopLeft);

		CloseStyle();
		CloseStyle();
	}

	public override void Style()
	{
		OpenStyle(StyleSheet.MainMenu);
		OpenStyle(StyleSheet.MainMenuTabs);
		
		base.Style();

		CloseStyle();
		CloseStyle();
	}

	private void Update()
	{
		if (Input.GetMouseButtonUp(1) || (Input.GetMouseButtonUp(0) && !openedThisTurn))
		{
			SetOpen(false);
			gameObject.SetActive(false);
		}
		openedThisTurn = false;
	}

    public void SetOptions(List<DropdownData> options)
    {
		gameObject.SetActive(true);
		SetCurrentDropdownData(new DropdownData(string.Empty, string.Empty));
		base.SetOptions(options);
		SetOpen(true);
		openedThisTurn = true;
		rectTransform.anchoredPosition = new Vector2(-1000f, -1000f);

		StartCoroutine(Utility.DoInOneFrame(delegate
		{
			Vector2 pos = Input.mousePosition;
			// Worked case: with a list 450 tall and the mouse at y 200, 200 < 450, so y becomes
			// 550.
			float height = Mathf.Min(600f, GetHeightOfDropdown());
			if (pos.y < height)
			{
				//probably needs to be shifted up above the mouse
				pos.y = height + 100f;
			}
			rectTransform.anchoredPosition = pos + new Vector2(UIKit.ScaleXDimension(30f), 0f);
		}));
	}
}
