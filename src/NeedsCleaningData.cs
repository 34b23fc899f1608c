/*
 * Counts views of an attraction. Once viewCount reaches usesBeforeDirty, it registers a cleaning
 * task and pushes a dirtiness level to the view. Guests who view it past the too-dirty multiplier
 * get a negative thought. Finishing the task resets the count and marks the task complete.
 */
using UnityEngine;

public class NeedsCleaningData : ObjectDataChild {

	public int viewCount;

	NeedsCleaningSpec spec;

	public NeedsCleaningData() : base() { }

	public override void RegisterCallbacks () {
		o.RegisterDo (this, Events.Load, Load);
		o.RegisterDo<ObjectData> (this, Events.AttractionViewedBy, AttractionViewedBy);
		o.RegisterDo (this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo (this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo<ObjectData> (this, Events.Clean, Clean);
		o.RegisterDo<string, ObjectData> (this, Events.TaskFinished, TaskFinished);
		o.RegisterDo<VisualObject> (this, Events.EditVisualObject, EditVisualObject);

		spec = o.GetSpec().needsCleaning;
	}

	void Load() {
		CheckDirty ();
	}

	void AddedToGameWorld () {
		CheckDirty ();
	}

	void AttractionViewedBy (ObjectData viewingObject) {
		viewCount++;
		CheckDirty ();
		if (viewCount > spec.usesBeforeDirty * o.model.gameParameters.GetTooDirtyMultiplier () && viewingObject.guest != null) {
			viewingObject.guest.AddThought (-1, SS.Get ("isDisgusting", o.name));
		}
	}

	/// <summary>
	/// Runs on load, on entering the world and on every view at or past the limit.
	/// </summary>
	void CheckDirty() {
		if (viewCount >= spec.usesBeforeDirty) {
			o.model.tasking.RegisterTask (new Tasking.Task (o, Events.Clean, "cleaning", Events.Clean, "27_sponge"));
			UpdateDirtyness ();
		}
	}

	void Clean(ObjectData taskfinder) {
		o.Do (Events.BeingCleaned, true);
		taskfinder.Do (Events.StartTask, Events.Clean, 600, spec.cleaningDifficulty, "cleaning");
	}

	void TaskFinished(string taskId, ObjectData taskfinder) {
		o.Do (Events.BeingCleaned, false);
		viewCount = 0;
		UpdateDirtyness ();
		o.model.tasking.MarkTaskComplete (o, taskId);
	}

	void RemovedFromGameWorld () {
		o.model.tasking.RemoveAllTasksAssociatedWithObject (o);
	}

	void EditVisualObject (VisualObject vo) {
		vo.SetDirtyness (GetDirtyness ());
	}

	void UpdateDirtyness() {
		o.Do (Events.SetDirtyness, GetDirtyness());
	}

	/// <summary>
	/// Zero below the limit, just above zero at it, and 1 at double it, e.g. a limit of 10 with 15
	/// views gives about 0.5.
	/// </summary>
	float GetDirtyness() {
		return Mathf.Clamp01 ((viewCount - spec.usesBeforeDirty + 0.001F) / spec.usesBeforeDirty);
	}
}
