/*
 * Links objects to the objects that host them. A child stores its host's UID for saving and a live
 * reference that Load rebuilds. A host keeps an ordered set of its children, plus a map from local
 * coord to its immobile children. Attaching, detaching and removal keep both sides in step and
 * notify each other. Adding to or removing from the game world spreads down through every level of
 * children and keeps the per-id counts of objects in the world.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

public class HostingData : ObjectDataChild
{
	/// <summary>
	/// UID of the host, 0 when there is none; this is the value that gets saved.
	/// </summary>
	public int host;
	[JsonIgnore] public ObjectData hostObject;
	private HostingSpec spec;
	/// <summary>
	/// Immobile children keyed by coord in the host's own unrotated frame.
	/// </summary>
	private Dictionary<Coord, ObjectData> hostedObjectByOffset;
	private OrderedSet<ObjectData> objectsHostedOnMe;
	[JsonIgnore] public Func<ObjectSpec, ObjectData, string> OtherHostingChecks;
	public override void RegisterCallbacks()
	{
		spec = o.GetSpec ().hosting;

		o.RegisterDo(this, Events.Init, Init);
		o.RegisterDo(this, Events.Load, Load);
		o.RegisterDo<ObjectData>(this, Events.AttachToHost, AttachToHost);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.Remove, Remove);

		if(IsExternallyHosted()) {
			o.RegisterGet<ObjectData, bool>(this, Events.CanConnectTo, CanConnectTo);
			o.RegisterGet<int>(this, Events.GetPumpRange, GetPumpRange);
			o.RegisterDo<ObjectData>(this, Events.ConnectTo, ConnectTo);
		}

		o.RegisterDo(this, Events.SystemUpdated, SystemUpdated);

		if(spec.hostedOnTop)
			o.RegisterGet<int>(this, Events.GetAccessHeight, GetAccessHeight);
	}

	void Init() {
		if(o.tank != null) { // Is an Aquatic Habitat
			// A tank marks each coord shown as 'b' in its map as occupied by the tank itself.
			var set = o.GetSpec().map.GetCoords(0, 'b');
			if(set.Count > 0) {
				foreach(var coord in set) {
					AssignImmobileChildAtCoord(o, coord);
				}
			}
		}
	}

	void Load() {
		if(host != 0) {
			// Here we have an externally hosted object
			hostObject = o.model.GetObjectByUID(host);
			if(hostObject != null) {
				hostObject.hosting.AssignChild(o);
			} else {
				// A host that can't be found is cleared and the child is removed, so no child
				// stays behind without its host.
				host = 0;
				Debug.LogWarning("Host does not exist. Deleting object to avoid bad behaviour");
				o.model.RemoveObject(o);
			}
		}
	}

	void AddedToGameWorld() {
		if(spec.hostedAdjacent != null && hostObject == null) {
			// An adjacent-hosted object that was placed with no host makes the pipe connector the
			// current tool, starting from this object, and runs this on the render thread.
			RenderThread.Do(() => {
				PipeConnectorTool.instance.SetStartObjectAndTool(o, SingletonPrefab<Backbone>.instance.control.currentTool);
				SingletonPrefab<Backbone>.instance.control.currentTool = PipeConnectorTool.instance;
			});
		}
	}

	void AttachToHost(ObjectData hostObject) {
		if(hostObject != null) {
			this.hostObject = hostObject;
			host = hostObject.uid;
			hostObject.hosting.AssignChild(o);
			o.Do(Events.AfterBeingAttached);
			// The host is told about the child later in the tick, after the child's own
			// AfterBeingAttached.
			ModelThread.DoLate(() => {
				hostObject.Do(Events.ObjectAttachedToMe, o);
				hostObject.hosting.HostUpdated();
			});
		} else {
			Debug.LogWarning("Warning: AssignToHost(ObjectData hostObject) called, but null passed in.");
		}
	}

	void AssignChild(ObjectData child) {
		if(objectsHostedOnMe == null)
			objectsHostedOnMe = new OrderedSet<ObjectData>();
		objectsHostedOnMe.Add(child);
	}

	void SystemUpdated() {
		HostUpdated();
	}

	void HostUpdated() {
		if(objectsHostedOnMe != null)
			foreach(var hosted in GetObjectsHostedOnMe())
				hosted.Do(Events.HostUpdated);
	}

	public void AssignImmobileChildAtCoord(ObjectData child, Coord localCoord) {
		if(hostedObjectByOffset == null)
			hostedObjectByOffset = new Dictionary<Coord, ObjectData>();
		hostedObjectByOffset[localCoord] = child;
	}

	public void UnassignImmobileChildAtCoord(ObjectData child, Coord localCoord) {
		if(hostedObjectByOffset == null)
			hostedObjectByOffset = new Dictionary<Coord, ObjectData>();
		hostedObjectByOffset.Remove(localCoord);
	}

	internal bool HasNonItemChildren() {
		foreach(var child in GetObjectsHostedOnMe()) {
			if(child.item == null)
				return true;
		}
		return false;
	}

	public void DetachFromHost() {
		if(host != 0) {
			o.Do(Events.BeforeBeingDetached);
			// The child is removed from the host's set before the event that follows; the old host
			// is notified only once both links are cleared.
			hostObject.hosting.objectsHostedOnMe.Remove(o);
			var oldHost = hostObject;
			hostObject = null;
			host = 0;
			o.Do(Events.AfterBeingDetached);
			oldHost.Do(Events.ObjectDetachedFromMe, o);
			oldHost.hosting.HostUpdated();
		}
	}

	public bool IsExternallyHosted() {
		return spec.IsExternallyHosted();
	}

	public OrderedSet<ObjectData> GetObjectsHostedOnMe() {
		if(objectsHostedOnMe == null)
			objectsHostedOnMe = new OrderedSet<ObjectData>();
		return objectsHostedOnMe;
	}

	internal bool HostedObjectSatisfied(Func<ObjectData, bool> satisfies) {
		foreach(var child in GetObjectsHostedOnMe()) {
			if(satisfies(child)) {
				return true;
			}
		}
		return false;
	}
	public bool IsHostedOnTop() {
		return spec.hostedOnTop;
	}

	internal int GetLowestHealth() {
		// Returns -1 when no child is an animal. Example: bars 40 and 25 give 25.
		int ret = -1;
		foreach(var child in GetObjectsHostedOnMe()) {
			if(child.animal != null) {
				if(ret == -1)
					ret = child.animal.GetBarValue();
				else
					ret = Mathf.Min(ret, child.animal.GetBarValue());
			}
		}
		return ret;
	}

	internal ObjectData GetLowestHealthObject() {
		int lowest = -1;
		ObjectData lowestObject = null;
		foreach(var child in GetObjectsHostedOnMe()) {
			if(child.animal != null) {
				int healthBar = child.animal.GetBarValue();
				if((lowestObject == null) || healthBar < lowest) {
					lowest = healthBar;
					lowestObject = child;
				}
			}
		}
		return lowestObject;
	}

	public bool IsOccupied(Coord offset) {
		// The offset is turned by minus the host's angle, so it is looked up in the same local
		// frame that the map stores.
		return hostedObjectByOffset != null && hostedObjectByOffset.ContainsKey(offset.Rotate(-o.Get<int>(Events.GetAngle)));
	}

	public bool CanBeHostedOn(ObjectData o, Coord c = null) {
		return spec.CanBeHostedOn(o, c);
	}

	public bool CanBeHostedOnFloor() {
		return spec.CanBeHostedOnFloor();
	}

	public void HandleAdditionToGameWorld() {
		AddChildrenToGameWorld();
	}

	private void AddChildrenToGameWorld() {
		if(GetObjectsHostedOnMe().Count > 0)
			foreach(var child in GetObjectsHostedOnMe()) {
				child.AssignToGameScene();
				child.PostAssignToGameScene();
				child.PostAssignToGameScene2();
				child.Do(Events.AddedToGameWorld);
				child.inGameWorld = true;
				child.hosting.AddChildrenToGameWorld();
				if(!child.HasTag ("unselectable")) {
					// Objects tagged unselectable are left out of the per-id counts, both here and
					// on removal.
					o.model.objectsInGameWorldCounts[child.GetModifiedId()]++;
				}
			}
	}

	public void HandleRemovalFromGameWorld() {
		if(host != 0)
			DetachFromHost();
		RemoveChildrenFromGameWorld();
	}

	private void RemoveChildrenFromGameWorld() {
		foreach(var child in GetObjectsHostedOnMe()) {
			child.UnassignFromGameScene();
			child.Do(Events.RemovedFromGameWorld);
			child.inGameWorld = false;
			child.hosting.RemoveChildrenFromGameWorld();
			if(!child.HasTag ("unselectable")) {
				o.model.objectsInGameWorldCounts[child.GetModifiedId()]--;
			}
		}
	}

	private void Remove() {
		// Loops over a copy, so the loop is unaffected if removing a child takes it out of
		// objectsHostedOnMe, as DetachFromHost does.
		var copy = new HashSet<ObjectData>(GetObjectsHostedOnMe());
		foreach(var child in copy)
			o.model.RemoveObject(child);
	}

	private int GetAccessHeight() {
		// Only objects hosted on top take their access height from the host; all others return 0.
		if(!spec.hostedOnTop || o.hosting.hostObject == null) {
			return 0;
		}
		return hostObject.Get<int>(Events.GetAccessHeight);
	}

	private bool CanConnectTo(ObjectData other) {
		return spec.CanConnectTo(other);
	}

	private int GetPumpRange() {
		return spec.GetPumpRange();
	}

	private void ConnectTo(ObjectData newHost) {
		AttachToHost(newHost);
		// After attaching, the object is placed again at its own coord and angle.
		o.Do<Coord,int>(Events.PlaceAtCoordWithAngle, o.immobile.coord, o.immobile.angle);
	}
}
