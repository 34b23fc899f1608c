/*
 * One grid cell that shows either an item model or a skill icon. It is switched on when the item
 * or skill is not allowed. Clicking it queues a change to the staff's allowed flag through
 * ModelThread.Do, and hovering shows a tooltip with the current state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TaskFilterToggle : FlatModelToggleButton
{
	ImageWrapper image;
	TaskFilterGrid.Data data;
	ObjectData staffObject;
	bool flipped;

	public override void CreateUI()
	{
		base.CreateUI();
		Add<ImageWrapper>(out image).Anchor(UIAnchor.Centred, false).Offset(4, 4, 4, 4)      .Finish();
		
		SetOnClick(OnClick);
		SetOnPointerEnter(ShowTooltip);
		SetOnPointerExit(HideTooltip);
	}

	internal void Setup(TaskFilterGrid.Data d, ObjectData staffObject)
	{
		if (d.itemSpec != null)
		{
			Model(d.itemSpec);
			image.gameObject.SetActive(false);
		}
		if (d.difficultyIcon != null)
		{
			image.gameObject.SetActive(true);
			image.Image(d.difficultyIcon);
			ClearModel();
		}
		// Being on means the item or skill is not allowed.
		isOn = !d.allowed;
		data = d;
		this.staffObject = staffObject;
	}

	public override void Style()
	{
		OpenStyle(StyleSheet.TaskFilterToggle);
		base.Style();
		CloseStyle();
	}

	void OnClick(bool v)
	{
		if (this.staffObject != null && this.data != null)
		{
			if (this.data.itemSpec != null)
			{
				ModelThread.Do(delegate {
					this.staffObject.staff.SetItemAllowed(this.data.itemSpec.id, v);
				});				
			}
			else if (this.data.difficultyIcon != null)
			{
				ModelThread.Do(delegate {
					this.staffObject.staff.SetSkillAllowed(this.data.difficultyIcon, v);
				});	
			}
			// data.allowed is not changed by a click, so flipped makes the tooltip describe the
			// state after the click.
			flipped = true;
			ShowTooltip();
			flipped = false;
		}
	}

	void ShowTooltip()
	{
		if (this.data != null)
		{
			if (data.itemSpec != null)
			{
				Backbone.instance.gameUI.tooltip.SetTooltipNow(SS.Get("currently" + GetAllowedInsert() + "Tooltip", SS.Get(data.itemSpec.id).ColoriseText(data.itemSpec.item.color)), this, false);
			}
			else if (data.difficultyIcon != null)
			{
				Backbone.instance.gameUI.tooltip.SetTooltipNow(SS.Get("currently" + GetAllowedInsert() + "SkillTooltip", SS.Get(data.difficultyIcon + "_Insert")), this, false);
			}
		}
	}

	string GetAllowedInsert()
	{
		// Example: allowed true with flipped true gives "NotAllowed"; with flipped false it gives
		// "Allowed".
		return (data.allowed ^ flipped) ? "Allowed" : "NotAllowed";
	}
	
	void HideTooltip()
	{
		Backbone.instance.gameUI.tooltip.HideTooltip(this);
	}
}
