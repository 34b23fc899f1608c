/*
 * Turns highlighting on and off for visual objects and tells per-object listeners about each
 * change. Callers register an Action in doOnHighlight keyed by ObjectData, and it is called with
 * true on add and false on remove. The VisualObject overloads also record the object window that
 * shows the object. The ObjectData overloads skip the window and do nothing when the object has no
 * visual object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HighlightManager {
	HashSet<VisualObject> currentlyHighlighted = new HashSet<VisualObject>();
	Dictionary<VisualObject, ObjectWindow> windowByVisualObject = new Dictionary<VisualObject, ObjectWindow>();

	/// <summary>
	/// Public so other code can register one callback per object; assigning the same key again
	/// replaces the earlier callback.
	/// </summary>
	public Dictionary<ObjectData, Action<ObjectData, bool>> doOnHighlight = new Dictionary<ObjectData, Action<ObjectData, bool>>();

	public HighlightManager () {

	}

	public void AddHighlight (VisualObject vo, int n = 0) {
		currentlyHighlighted.Add(vo);
		AddHighlightInternal(vo, n);
		var o = vo.GetAssignedObjectData();
		if (o != null) {
			// Listeners are told only when the visual object has an assigned ObjectData to key the
			// lookup on.
			UpdateUIStuff(o, true);
			HighlightWindowIfExists(o, vo);
		}
	}

	public void RemoveHighlight (VisualObject vo) {
		currentlyHighlighted.Remove(vo);
		RemoveHighlightInternal(vo);
		var o = vo.GetAssignedObjectData();
		if (o != null) {
			UpdateUIStuff(o, false);
		}
		ObjectWindow window;
		// Only a window recorded by AddHighlight(VisualObject) is unhighlighted and forgotten
		// here.
		if (windowByVisualObject.TryGetValue(vo, out window)) {
			RemoveHighlightInternal(window);
			windowByVisualObject.Remove(vo);
		}
	}

	//Highlight higher if the number is higher
	public void AddHighlight (ObjectData o, int n = 0) {
		VisualObject vo = o.GetVisualObject();
		if (vo != null) {
			currentlyHighlighted.Add(vo);
			UpdateUIStuff(o, true);
			AddHighlightInternal(vo, n);
		}
	}

	public void RemoveHighlight (ObjectData o) {
		VisualObject vo = o.GetVisualObject();
		if (vo != null) {
			currentlyHighlighted.Remove(vo);
			UpdateUIStuff(o, false);
			RemoveHighlightInternal(vo);
		}
	}

	void HighlightWindowIfExists (ObjectData o, VisualObject vo) {
		var window = SingletonPrefab<Backbone>.instance.gameUI.windowManager.GetObjectWindowAssociatedWithObject(o);
		if (window != null) {
			windowByVisualObject[vo] = window;
			AddHighlightInternal(window);
		}
	}

	void AddHighlightInternal (VisualObject vo, int n) {
		vo.Highlight(n);
	}

	void RemoveHighlightInternal (VisualObject vo) {
		// A null object is logged as an exception rather than thrown.
		if (vo != null) {
			vo.Unhighlight();
		} else {
			Debug.LogException(new Exception("Error: vo is null in RemoveHighlightInternal()"));
		}
	}

	void AddHighlightInternal (ObjectWindow w) {
	}

	void RemoveHighlightInternal (ObjectWindow w) {
	}



	void UpdateUIStuff (ObjectData o, bool isHighlighted) {
		Action<ObjectData, bool> a;
		if (doOnHighlight.TryGetValue(o, out a)) {
			a(o, isHighlighted);
		}
	}
}
