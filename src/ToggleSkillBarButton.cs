/*
 * Builds a 20-unit-high horizontal row holding a SkillToggle followed by a SkillBarButton. The
 * row's chainable setters (label, value, max, tooltip, click) are passed on to the bar. CreateUI
 * must run before any setter, because both children are assigned only there. SetupToggle shows the
 * toggle by setting its alpha to 1, and ShowBar hides it with alpha 0, so whichever of the two
 * runs last decides whether the toggle is visible.
 */
using UnityEngine;

public class ToggleSkillBarButton : Layout {
	private SkillToggle skillToggle;
	private SkillBarButton skillBar;

	public ToggleSkillBarButton () {}
		
	public override void CreateUI () {
		base.CreateUI ();
		Horizontal ().DisableChildForceExpandHeight().DisableChildForceExpandWidth().Pivot(UIAnchor.Center).Height(20);
		Add<SkillToggle>(out skillToggle).Height(20).Finish();
		Add<SkillBarButton>(out skillBar).Height(20).Finish();
	}

	public override void Style () {
		base.Style ();
	}

	public ToggleSkillBarButton Label(string v){
		skillBar.Label(v);
		return this;
	}

	public ToggleSkillBarButton Value(int value){
		skillBar.Value (value);
		return this;
	}

	public ToggleSkillBarButton SetupToggle(ObjectData cachedObject, int priority, string skillName){
		skillToggle.SetupToggle(cachedObject, priority, skillName);
		skillToggle.canvasGroup.alpha = 1;
		return this;
	}

	public ToggleSkillBarButton Max(int max){
		skillBar.Max(max);
		return this;
	}

	public ToggleSkillBarButton Tooltip(string tooltip){
		skillBar.Tooltip (tooltip);
		return this;
	}

	public ToggleSkillBarButton OnClick(System.Action onClick){
		skillBar.OnClick (onClick);
		return this;
	}

	internal ToggleSkillBarButton ShowBar (bool v)
	{
		skillBar.ShowBar (v);
		// Hides the toggle while the bar is used, whatever value is passed.
		skillToggle.canvasGroup.alpha = 0;
		return this;
	}
}
