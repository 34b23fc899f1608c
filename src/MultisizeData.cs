/*
 * Empty data component for multisize objects; it registers no callbacks.
 */
using UnityEngine;

public class MultisizeData : ObjectDataChild {

	public MultisizeData() : base() { }

	public override void RegisterCallbacks () {
		
	}
}
