/*
 * A hoverable button card for one object, showing its model, name, cost and a sticker grid. It
 * also has an info icon whose hover shows a description tooltip, and a count label that appears on
 * hover. Spec fills every part from an ObjectSpec and must run before the hover and tooltip
 * handlers, which read spec. In build-menu mode the cost is money, and the object's count in the
 * world is read on the model thread and applied on the render thread. Otherwise the cost is the
 * unlock cost in points.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectInfoButton : BasicButton
{
	private const float StartI = 0.04f;
	private const float EndI = 0.10f;
	private const float StartTitleX = 0.14f;
	private const float MidTextX = 0.7f;
	private const float EndTextAndGridX = 0.95f;
	private const float StartTextY = 0.77f;
	private const float EndTextY = 0.96f;

	private const float StartModelX = 0.04f;
	private const float EndModelStartGridX = 0.35f;
	private const float StartModelAndGridY = 0.07f;
	private const float EndModelAndGridY = 0.74f;

	private const float StartProgressX = 0f;
	private const float EndProgressX = 1f;
	private const float StartProgressY = 0f;
	private const float EndProgressY = 0.02f;

	private ModelWrapper model;
	private TextWrapper title;
	private TextWrapper cost;
	private FlatImageButton info;
	private StickerGrid grid;
	private HoverTextWrapper count;
	public ObjectSpec spec;
	private bool showCount;

    private static Color defaultHighlightColor = Utility.ColorFromHex(0xFFB300FF);
    private static Color normalColor = Utility.ColorFromHex(0x43A4E812);
    private static Color selectedColor = Utility.ColorFromHex(0x43A4E822);

	public override void CreateUI()
	{
		base.CreateUI();
        Add(out model).Anchor(new Vector2(0.04f, 0.07f), new Vector2(0.35f, 0.74f)).Finish();

		OpenStyle(StyleSheet.InfoButton);
        Add(out info).Image("info", 0.6f).OnHoverOver(ShowDesc).OnHoverOut(HideDesc)
            .Anchor(new Vector2(0.04f, StartTextY), new Vector2(EndI, EndTextY)).Finish();
        CloseStyle();
        
        Add(out title)
            .Alignment(TextAlignmentOptions.MidlineLeft)
            .Anchor(new Vector2(0.14f, 0.77f), new Vector2(0.7f, 0.96f)).Finish();
		
        Add(out cost)
            .Alignment(TextAlignmentOptions.MidlineRight)
            .Anchor(new Vector2(0.7f, 0.77f), new Vector2(0.95f, 0.96f)).Finish();

        Add(out grid).SetCellCapAndSpacingFactor(48, EndI).Anchor(new Vector2(0.35f, 0.07f), new Vector2(0.95f, 0.74f)).Finish();

        OpenStyle(StyleSheet.AnimalCount);
		Add(out count).Alignment(TextAlignmentOptions.Midline).Anchor(0.04f, 0.35f, 0.05f, 0.15f).Finish();
        CloseStyle();

        SetBorderOnlyOnHover();
        OnHoverOver(DoOnHover);
        OnHoverOut(DoOnHoverOut);
    }

	public override void Style()
	{
		base.Style();
	}
    
    /// <summary>
    /// Hides the card through alpha rather than deactivation whenever IsOnScreen with 0.12 returns
    /// false. The object stays active and keeps its place in the layout.
    /// </summary>
    void Update()
    {
		if (SingletonPrefab<Backbone>.instance.uiCamera.IsOnScreen(rectTransform.position, 0.12f))
        {
            canvasGroup.alpha = 1;
        }
        else
        {
            canvasGroup.alpha = 0;
        }	
	}

	public ObjectInfoButton Spec(ObjectSpec spec, bool currentlyBeingResearched = false, bool interactable = true, bool buildMenu = false)
    {
		this.spec = spec;

		model.Model(spec);
        title.Text(SS.Get(spec.GetModifiedId()));
        if (buildMenu)
        {
            cost.Text(Utility.GetMoneyString(ModelThread.model.costData.GetCost(spec, null), 1));
        }
        else
        {
            cost.Text("{0}{1}".Insert(spec.unlockable.GetCost(ModelThread.model).ToString(), Utility.PointSprite(spec.unlockable.type)));
        }
		Interactable(interactable);
        // The disabled color marks research state: selectedColor when currentlyBeingResearched,
        // normalColor otherwise.
        if (currentlyBeingResearched)
        {
            SetDisabled(selectedColor);
        }
        else
        {
            SetDisabled(normalColor);
        }

        grid.Spec(spec);
		SetHighlightColor(defaultHighlightColor);
		
		// The info icon appears only if an SS entry with the id plus ".desc" exists. ShowDesc
		// later reads that same entry.
		if (SS.Exists(spec.GetModifiedId() + ".desc"))
		{
			info.gameObject.SetActive(true);
		}
		else
		{
			info.gameObject.SetActive(false);
		}

        count.gameObject.SetActive(false);
		// showCount starts equal to buildMenu and is cleared below if the world count turns out to
		// be zero. The label itself stays hidden until a hover.
		showCount = buildMenu;
		if (buildMenu)
		{
			// The tooltip reads the count each time it is shown, so it can differ from the number
			// fetched below.
			count.SetTooltip(() => SS.Get("animalCountTooltip", ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()]));
			
			ModelThread.Do(() =>
			{
				// The count is read on the model thread, and the UI change is posted to the render
				// thread with that captured value.
				int c = ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()];
				RenderThread.Do(() =>
				{
					if (c == 0)
					{
						showCount = false;
					}
					else
					{
						count.Text(SS.Get("animalCount", c));
					}
				});				
			});
        }
		
		return this;
    }

	public ObjectInfoButton SetMaskable()
	{
		model.SetMaskable();
		grid.SetMaskable();		
		return this;		
	}

	private void DoOnHover()
	{
		model.WriggleIfAppropriate();
        // The count label follows the hover only when showCount is set, so a zero count never
        // appears.
        if (showCount)
        {
		    count.gameObject.SetActive(true);
        }
    }

	private void DoOnHoverOut()
	{
		model.StopWrigglingIfAppropriate();
        if (showCount)
        {
		    count.gameObject.SetActive(false);
        }
    }

	private void ShowDesc()
	{
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(SS.Get(spec.GetModifiedId() + ".desc"), this, false);
	}

	private void HideDesc()
	{
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
	}

	internal void ShowPrice(bool v)
	{
		cost.gameObject.SetActive(v);
	}

	/// <summary>
	/// Fetches the world count again as Spec does, but also sets showCount back to true when the
	/// count is nonzero. A card that once had zero can therefore show its count again after the
	/// count rises. Nothing runs while spec or the model is null.
	/// </summary>
	internal void UpdateCount()
	{
		ModelThread.Do(() =>
		{
			if (spec != null && ModelThread.model != null)
			{
				int c = ModelThread.model.objectsInGameWorldCounts[spec.GetModifiedId()];
				RenderThread.Do(() =>
				{
					if (c == 0)
					{
						showCount = false;
					}
					else
					{
						showCount = true;
						count.Text(SS.Get("animalCount", c));
					}
				});				
			}
		});
	}
}
