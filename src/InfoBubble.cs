/*
 * Shows a small world-space bubble for one game object, holding text, an icon or a rendered model,
 * with the content supplied by optional callbacks that the chained Set methods install.
 * UpdateValues runs the callbacks on the model thread, then passes the results to the render
 * thread, which picks a layout and toggles the background. The pointer handlers apply the same
 * substitute-object callback before they request a tooltip or invoke the click callback. ShowHide
 * fades the canvas group in or out, and Update copies the world camera's rotation onto the bubble
 * every frame.
 */
using InfoBubbleComponents;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class InfoBubble : Panel, IBubble, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	private ImageWrapper icon;

	private TextWrapper text;

	public ModelWrapper model;

	/// <summary>
	/// UpdateValues takes its object as a parameter that shadows this field and does not write it;
	/// the pointer handlers and GetObjectData read this field.
	/// </summary>
	public ObjectData cachedObject;

	// Callbacks
	private System.Func<ObjectData, ObjectData> GetSubstituteObject;
	private System.Func<ObjectData, string> GetIcon;
	/// <summary>
	/// The returned array is read as four floats, passed in order to icon.Anchor, and only in the
	/// model layout.
	/// </summary>
	private System.Func<ObjectData, float[]> GetIconAnchor;
	private System.Func<ObjectData, string> GetModel;
	private System.Func<ObjectData, int> GetBarValue;
	private System.Func<ObjectData, Color> GetIconColor;
	private System.Func<ObjectData, string> GetText;
	private System.Func<ObjectData, string> GetTooltip;
	/// <summary>
	/// Unlike the other getters, this one takes no object.
	/// </summary>
	private System.Func<bool> GetShowBackground;
	private System.Action<ObjectData> OnClick;

	public override void CreateUI()
	{
		base.CreateUI();
		rectTransform.localScale = Vector3.one * WorldUI.ScaleFactor;

		Pivot(UIAnchor.BottomCenter)
			.FixedWidth(Parameters.values.bubbleSize)
			.FixedHeight(Parameters.values.bubbleSize);

		Add(out model) // Model render
			.Anchor(Vector2.one * 0.00f, Vector2.one * 1.00f)
			.Finish();

		Add(out icon) // Icon
			.PreserveAspectRatio()
			.Anchor(new Vector2(0, 0.5f), new Vector2(1.00f, 1.00f))
			.Finish();

		// Both styles apply to the text element added while they are open; the two CloseStyle
		// calls below pop them again.
		OpenStyle(StyleSheet.BestFit);
		OpenStyle(StyleSheet.NoWrap);

		Add(out text) // Upper Right Text
			.Alignment(TextAlignmentOptions.Top)
			.Anchor(new Vector2(0, 0.00f), new Vector2(1.00f, 1.00f))
			.Finish();

		CloseStyle();
		CloseStyle();

		// Starts with no background, icon or model, so nothing shows until UpdateValues picks a
		// layout.
		image.enabled = false;
		icon.gameObject.SetActive(false);
		model.gameObject.SetActive(false);
	}

	public override void Style()
	{
		base.Style();
		Image("bubble");
	}

	public InfoBubble SetGetSubstituteObject(System.Func<ObjectData, ObjectData> GetSubstituteObject) { this.GetSubstituteObject = GetSubstituteObject; return this; }
	public InfoBubble SetGetIcon(System.Func<ObjectData, string> GetIcon) { this.GetIcon = GetIcon; return this; }
	public InfoBubble SetGetIconAnchor(System.Func<ObjectData, float[]> GetIconAnchor) { this.GetIconAnchor = GetIconAnchor; return this; }
	public InfoBubble SetGetIconColor(System.Func<ObjectData, Color> GetIconColor) { this.GetIconColor = GetIconColor; return this; }
	public InfoBubble SetGetModel(System.Func<ObjectData, string> GetModel) { this.GetModel = GetModel; return this; }
	public InfoBubble SetGetBarValue(System.Func<ObjectData, int> GetBarValue) { this.GetBarValue = GetBarValue; return this; }
	public InfoBubble SetGetText(System.Func<ObjectData, string> GetText) { this.GetText = GetText; return this; }
	public InfoBubble SetGetTooltip(System.Func<ObjectData, string> GetTooltip) { this.GetTooltip = GetTooltip; return this; }
	public InfoBubble SetOnClick(System.Action<ObjectData> OnClick) { this.OnClick = OnClick; return this; }
	public InfoBubble SetGetShowBackground(System.Func<bool> GetShowBackground) { this.GetShowBackground = GetShowBackground; return this; }

	/// <summary>
	/// Clears all ten callbacks so that a reused bubble keeps none of its earlier behaviour;
	/// cachedObject is left as it is.
	/// </summary>
	internal void ResetCallbacks()
	{
		GetSubstituteObject = null;
		GetText = null;
		GetIcon = null;
		GetIconAnchor = null;
		GetModel = null;
		GetBarValue = null;
		GetIconColor = null;
		GetTooltip = null;
		OnClick = null;
		GetShowBackground = null;
	}

	void Update()
	{
		// Matching the camera's rotation, rather than looking at its position, keeps every bubble
		// parallel to the screen.
		transform.eulerAngles = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.eulerAngles;
	}

	public void UpdateValues(ObjectData cachedObject)
	{
		// The callbacks run on the model thread, and the UI is changed only inside the nested
		// RenderThread.Do.
		ModelThread.Do(() =>
		{
			if (cachedObject == null || !cachedObject.isAlive) return;

			// Preparing data
			if (GetSubstituteObject != null)
			{
				// The substitute replaces the object for every later callback, and the update
				// stops if it is null or no longer alive.
				cachedObject = GetSubstituteObject(cachedObject);
				if (cachedObject == null || !cachedObject.isAlive) return;
			}

			// An empty string means no icon; the layout checks below compare against it.
			string iconName = string.Empty;
			if (GetIcon != null)
				iconName = GetIcon(cachedObject);

			float[] iconAnchor = null;
			if (GetIconAnchor != null)
				iconAnchor = GetIconAnchor(cachedObject);

			Color iconColor = UnityEngine.Color.white;
			if (GetIconColor != null) // Getting Icon Color
				iconColor = GetIconColor(cachedObject);

			string textString = string.Empty;
			if (GetText != null) // Getting Text
				textString = GetText(cachedObject);

			bool showBackground = true;
			if (GetShowBackground != null) // Getting background
				showBackground = GetShowBackground();

			// Here null, not an empty string, means no model, so GetModel returning "" still
			// selects the model layout.
			string modelName = null;
			if (GetModel != null) // Getting Center model
				modelName = GetModel(cachedObject);

			// To render thread
			RenderThread.Do(() =>
			{
				try
				{
					text.gameObject.SetActive(true);

					text.Text(textString); // Give the bubble the string

					// Model layout: text is hidden, the icon is optional and keeps its anchor
					// unless GetIconAnchor supplies one, and iconColor is not applied.
					if (modelName != null) // Do we have a model?
					{
						model.Model(modelName); // Give the bubble the model name

						if (iconName != string.Empty)
						{
							icon.gameObject.SetActive(true); // Show the sprite
							icon.BackgroundImage(iconName); // Give the bubble the name for the sprite

							if (iconAnchor != null)
								icon.Anchor(iconAnchor[0], iconAnchor[1], iconAnchor[2], iconAnchor[3]);
						}
						else icon.gameObject.SetActive(false);

						text.gameObject.SetActive(false);
						model.gameObject.SetActive(true);
					}
					else if (iconName != string.Empty && textString != string.Empty) // Icon and text but no object
					{
						icon.gameObject.SetActive(true); // Show the sprite
						icon.Anchor(new Vector2(0.15f, 0.50f), new Vector2(0.85f, 0.82f));
						icon.BackgroundImage(iconName); // Give the bubble the name for the sprite
						icon.Color(iconColor); // Give the bubble a color
						text.Anchor(new Vector2(0.10f, 0.10f), new Vector2(0.90f, 0.50f));
						text.Alignment(TextAlignmentOptions.Top);

						model.gameObject.SetActive(false);
					}
					else if (iconName != string.Empty) // Icon but no text
					{
						icon.gameObject.SetActive(true); // Show the sprite
						icon.Anchor(new Vector2(0.15f, 0.15f), new Vector2(0.85f, 0.82f));
						icon.BackgroundImage(iconName); // Give the bubble the name for the sprite
						icon.Color(iconColor); // Give the bubble a color

						model.gameObject.SetActive(false);
					}
					else if (textString != string.Empty) // Text but no icon
					{
						icon.gameObject.SetActive(false);
						text.Anchor(new Vector2(0.10f, 0.10f), new Vector2(0.90f, 0.90f));
						text.Alignment(TextAlignmentOptions.Midline);

						model.gameObject.SetActive(false);
					}

					// Applied after whichever branch ran, including the case where none did.
					image.enabled = showBackground; // Background?
				}
				catch (System.Exception error)
				{
					Debug.LogException(new System.Exception($"InfoBubble.UpdateValues()->RenderThread bit. Probably NullReferenceException. Can't see what causes it.", error));
				}
			});
		});
	}

	internal void ShowHide(bool value)
	{
		// Fades alpha over 0.3 seconds; showing activates the object at once so that the fade-in
		// is visible.
		GoTween b = Go.to(canvasGroup, .3f, new GoTweenConfig().floatProp("alpha", value ? 1.00f : 0.00f).setEaseType(GoEaseType.QuadInOut));
		b.interruptable = true;
		if (value)
		{
			gameObject.SetActive(true);
			return;
		}

		// Hiding deactivates the object only when the fade-out finishes.
		b.setOnCompleteHandler((AbstractGoTween t) => { gameObject.SetActive(false); return; });
	}

	float GetHeightFromCameraAngle()
	{
		return 2.5f;
	}

	public ObjectData GetObjectData()
	{
		return cachedObject;
	}

	public UIObject GetUIObject()
	{
		return this;
	}

	public int GetHeightPriority() { return 0; }

	public void OnPointerEnter(PointerEventData eventData)
	{
		// The tooltip slot is reserved at once, and its text arrives later from the model thread.
		if (GetTooltip != null && cachedObject != null && cachedObject.isAlive)
		{
			SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetPreReference(this);
			ObjectData closureObject = cachedObject;

			if (this.GetSubstituteObject != null)
				closureObject = this.GetSubstituteObject(closureObject);

			ModelThread.Do(() =>
			{
				string value = GetTooltip(closureObject);
				RenderThread.Do(() => { SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipLater(value, this); });
			});
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (OnClick != null && cachedObject != null && cachedObject.isAlive)
		{
			if (this.GetSubstituteObject != null)
			{
				ObjectData closureObject = cachedObject;
				// The substitute is resolved on the model thread and OnClick then runs on the
				// render thread; without a substitute, OnClick runs right away on the calling
				// thread.
				ModelThread.Do(() => { closureObject = this.GetSubstituteObject(closureObject); if (closureObject == null || !closureObject.isAlive) return; RenderThread.Do(() => OnClick(closureObject)); });
				return;
			}

			OnClick(cachedObject);
		}
	}

	public void SetInteractable(bool value)
	{
		// When false, the bubble stops receiving raycasts, so its pointer handlers get no events.
		canvasGroup.blocksRaycasts = value;
	}
}
