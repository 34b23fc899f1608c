/*
 * Stacks speech-bubble UI elements above the objects they belong to. Each ObjectData gets a pooled
 * Spacer root, parented under this object, that holds its bubbles. AssignBubble and RemoveBubble
 * keep the per-object lists and restack the bubbles vertically by height priority.
 * UpdateBubbleWorldPositions is called repeatedly: it moves each root to its object's position
 * and, over two calls, sorts the roots by camera distance on the thread pool and then reorders
 * them as siblings. orderedObjectList and bubblesByObject are kept in step by GetBubbleList and
 * RemoveBubbleList.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BubblePositioner : UIObject {
	
	Dictionary<ObjectData, List<IBubble>> bubblesByObject = new Dictionary<ObjectData, List<IBubble>>();
	
	/// <summary>
	/// Insertion-ordered keys of bubblesByObject; it is iterated on each update and copied for
	/// sorting.
	/// </summary>
	List<ObjectData> orderedObjectList = new List<ObjectData>();
	Dictionary<ObjectData, Spacer> rootByObject = new Dictionary<ObjectData, Spacer>();

	Dictionary<ObjectData, Vector3> positionByObject = new Dictionary<ObjectData, Vector3>();
	/// <summary>
	/// Squared camera distances, written only while no sort job is pending, so the thread-pool sort
	/// reads a dictionary that does not change under it.
	/// </summary>
	Dictionary<ObjectData, float> lastDistanceFromCamera = new Dictionary<ObjectData, float>();
	
	ObjectPoolContainer rootPool;
	
	/// <summary>
	/// Base height used by the next UpdateBubbleHeights call; it holds whatever the most recent
	/// AssignBubble computed, whichever object that was.
	/// </summary>
	float startHeight;
	float heightIncrement;

	int objectCycler;

	Job<List<ObjectData>> sortingJob;
	
	public BubblePositioner () {
	}
	
	public override void CreateUI () {
		heightIncrement = Parameters.values.bubbleSpacing;
		Add(out rootPool).SetCreateMethod(CreateRoot).Finish();
	}

	public override void Style () {
		
	}

	public void AssignBubble (IBubble bubble) {
		ObjectData o = bubble.GetObjectData();
		var addHeight = o.Get<float>(Events.GetBubbleAddHeight);

		VisualObject vo = o.GetVisualObject();
		// With no visual object yet, the work is deferred through the model thread and then the
		// render thread, and the visual object is looked up again there; if it is still missing, a
		// fixed 1.3 is used instead of the collider top.
		if (vo == null) {
			ModelThread.Do(() => {
				RenderThread.Do(() => {

					vo = o.GetVisualObject();
					if (vo != null) {
						startHeight = vo.boxCollider.bounds.max.y - 0.5f + addHeight;
					} else {
						startHeight = 1.3f + addHeight;
					}
					var list = GetBubbleList(o);
					list.Add(bubble);

					bubble.GetUIObject().rectTransform.SetParent(GetRoot(o).rectTransform);
					// A zero local position marks the bubble as new, so UpdateBubbleHeights snaps
					// it into place instead of tweening it.
					bubble.GetUIObject().rectTransform.localPosition = Vector3.zero;
					UpdateBubbleHeights(list);
				});
			});
		} else {
			// Start height is 0.5 below the collider top plus the object's extra height; for
			// example, bounds max y 2.0 and addHeight 0.2 give 1.7.
			startHeight = o.GetVisualObject().boxCollider.bounds.max.y - 0.5f + addHeight;
			var list = GetBubbleList(o);
			list.Add(bubble);

			bubble.GetUIObject().rectTransform.SetParent(GetRoot(o).rectTransform);
			bubble.GetUIObject().rectTransform.localPosition = Vector3.zero;
			UpdateBubbleHeights(list);
		}

		

	}

	
	List<IBubble> GetBubbleList (ObjectData o) {
		List<IBubble> list;
		
		if (!bubblesByObject.TryGetValue(o, out list)) {
			list = new List<IBubble>();
			bubblesByObject[o] = list;
			orderedObjectList.Add(o);
		}
		return list;
	}
	

	void RemoveBubbleList (ObjectData o) {
		bubblesByObject.Remove(o);
		orderedObjectList.Remove(o);
	}


	public void RemoveBubble (IBubble bubble) {

		ObjectData o = bubble.GetObjectData();

		// For an object with no list, GetBubbleList creates one, which is empty after the removal
		// and is dropped again together with its root.
		List<IBubble> list = GetBubbleList(o);
		
		list.Remove(bubble);
		if (list.Count == 0) {
			// With its last bubble gone, the object leaves both tracking collections and its root
			// goes back to the pool, so a later bubble gets a root from the pool again.
			RemoveBubbleList(o);
			rootPool.ReturnToPool(GetRoot(o));
			rootByObject.Remove(o);
		} else {
			UpdateBubbleHeights(list);
		}

	}

	public void UpdateBubbleWorldPositions () {

		Vector3 cameraPosition = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.position;
		#region Bubble positions

		positionByObject.Clear();
		
		if (sortingJob == null)
			lastDistanceFromCamera.Clear();

		
		foreach (ObjectData o in orderedObjectList) {
			Vector3 pos;

			if (o.inGameWorld) {
				// In-world objects use position plus center, flattened to y = 0; other objects
				// keep their root where it already is.
				pos = (o.Get<Vector3>(Events.GetPosition) + o.Get<Vector3>(Events.GetCenter)).SetY(0);
			} else {
				pos = GetRoot(o).rectTransform.position;
			}

			positionByObject[o] = pos;

			Spacer root = GetRoot(o);
			root.rectTransform.position = positionByObject[o];

			if (sortingJob == null)
				lastDistanceFromCamera[o] = (pos - cameraPosition).sqrMagnitude;
		}

		if (orderedObjectList.Count > 0) {

			// On the first call, the list is copied and sorted by distance off the main thread; a
			// later call collects the result.
			if (sortingJob == null) {
				var listToSort = new List<ObjectData>(orderedObjectList);

				sortingJob = Job<List<ObjectData>>.Create(() => {
					listToSort.Sort((x, y) => lastDistanceFromCamera[x].CompareTo(lastDistanceFromCamera[y]));

					return listToSort;
				});

				sortingJob.DoOnThreadPool();
			} else if (sortingJob.complete) {
				var sortedOrderedObjectList = sortingJob.result;

				// Moving each root to sibling index 1 pushes the earlier ones down, so the nearest
				// root, sorted first, ends up after all the farther ones; index 0 is left alone.
				foreach (var o in sortedOrderedObjectList) {
					var root = GetRoot(o);
					root.rectTransform.SetSiblingIndex(1);
				}

				sortingJob = null;
			}
		}
		#endregion
	}

	void UpdateBubbleHeights (List<IBubble> list) {
		// Lowest height priority first, so that bubble sits lowest and the later siblings come
		// after it.
		list.Sort((b1, b2) => b1.GetHeightPriority().CompareTo(b2.GetHeightPriority()));
		
		// The step per bubble is heightIncrement / ScaleFactor times the bubble's x scale; for
		// example, start 2, increment 1, ScaleFactor 2 and scale 1 give 2.5, 3, 3.5. list[0] needs
		// a non-empty list, which both callers ensure.
		float height = startHeight + heightIncrement / WorldUI.ScaleFactor * list[0].GetUIObject().rectTransform.localScale.x;

		foreach (IBubble bubble in list) {
			var rectTransform = bubble.GetUIObject().rectTransform;
			rectTransform.SetAsLastSibling();
			if (rectTransform.localPosition == Vector3.zero) {
				rectTransform.localPosition = new Vector3(0, height, 0);
			} else {
				// Bubbles already placed slide to their new slot over 0.3 seconds.
				Go.to(rectTransform, 0.3f, new GoTweenConfig().localPosition(new Vector3(0, height, 0), false).setEaseType(GoEaseType.QuadInOut));
			}
			
			height += heightIncrement / WorldUI.ScaleFactor * bubble.GetUIObject().rectTransform.localScale.x;
		}

	}

	Spacer GetRoot (ObjectData o) {
		Spacer spacer;
		// A root is taken from the pool the first time an object needs one, then reused until
		// RemoveBubble returns it.
		if (!rootByObject.TryGetValue(o, out spacer)) {
			spacer = rootPool.GetInstance<Spacer>();
			spacer.rectTransform.SetParent(rectTransform);
			rootByObject[o] = spacer;
		}
		return spacer;
	}

	Spacer CreateRoot () {
		Spacer spacer;

		Add(out spacer);
		
		spacer.Finish();

		return spacer;
	}

	
}
