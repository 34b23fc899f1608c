/*
 * Holds per-object bar state. RegisterCallbacks hooks Create and caches the bar spec, and showFace
 * is left out of JSON serialization.
 */
using UnityEngine;
using Newtonsoft.Json;

public class BarData : ObjectDataChild {
	private BarSpec spec;
	[JsonIgnore]
	public bool showFace;

	public BarData() {
	}

	public override void RegisterCallbacks() {
		o.RegisterDo(this, Events.Create, Create);
		spec = o.GetSpec().bar;
	}

	private void Create() {
	}

	public string GetTooltip() {
		return string.Empty;
	}

	public bool IsShowFace() {
		return showFace;
	}
}
