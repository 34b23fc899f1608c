/*
 * Empty data part with no callbacks, present only so unlockable objects carry one.
 */
using UnityEngine;
using Newtonsoft.Json;

public class UnlockableData : ObjectDataChild {
	public UnlockableData () {}
    public override void RegisterCallbacks () {}
}
