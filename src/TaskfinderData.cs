/*
 * Runs an object that looks for and carries out tasks. When a move ends with no task, it slows to
 * 0.4 speed and asks the model's tasking for one; AssignTask accepts a task only while none is
 * held. If the task needs an item the object is not holding, it paths to the nearest reachable
 * in-world item box holding that item. Once the item is held, the next finished move sends it to
 * the task's object. Any failure to find a route hands the task back. The task pointer saves only
 * IDs and is resolved again in PostInit2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class TaskfinderData : ObjectDataChild {
	public TaskPointer currentTask;
	public int state;
	public int taskTimer;
	public int waitTimer;
	public string lastTaskTag;
	
	private TaskfinderSpec spec;
	public TaskfinderData () {}
	
	public override void RegisterCallbacks () {
		o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.PostInit2, PostInit2);
		o.RegisterDo(this, Events.FinishedMove, FinishedMove);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
    }

	void Create () {
		waitTimer = 120;
	}
	
	void Init () {
		spec = o.GetSpec().taskfinder;
    }

	void PostInit2 () {
		// After loading, the pointer holds only IDs; if the task can no longer be found, the task
		// and any saved pathfind are dropped, so the next finished move asks for new work.
		if (currentTask != null && !currentTask.Init(o)) {
			currentTask = null;
			o.free.move.currentPathfind = null;
		}
	}	

	void FinishedMove () {
		if (currentTask == null) {
			// Idle movement runs at 0.4 speed; a successful route to an item box or to the task
			// sets the speed back to 1.
			o.free.move.speedFactor = 0.4f;
			o.model.tasking.GetTaskForTaskFinder(o);
		} else {
			GetItemIfReq();
		}
	}	

	internal void AssignTask(Tasking.Task task) {
		if (currentTask == null) {
			// A second assignment while busy is ignored; the TaskPointer constructor registers
			// this object on the task.
			currentTask = new TaskPointer(task, o);
			lastTaskTag = currentTask.task.taskfinderTag;
			GetItemIfReq();
		}
	}

	private void GetItemIfReq () {
		// A fetch is needed only when the task names an item that differs from the currently held
		// item id.
		if (currentTask.task.item != null && (currentTask.task.item != o.Get<string>(Events.GetItem))) {
			List<ObjectData> itemBoxes = new List<ObjectData>();
			foreach (ObjectData oItemBox in o.model.GetObjectsByHasSpec("itemBox")) {
				if (oItemBox.itemBox.ContainsItem(currentTask.task.item) && oItemBox.inGameWorld) {
					itemBoxes.Add(oItemBox);
				}
			}
			if (itemBoxes.Count > 0) {
				Coord myPos = o.Get<Coord>(Events.GetPositionCoord);
				float minDistance = 0;
				ObjectData originAtMin = null;
				CoordAngle accessCoordAtMin = null;
				// Takes the shortest path over every access coord of every candidate box and skips
				// unreachable coords; the first reachable coord seeds the minimum, so path lengths
				// 7 then 4 choose the 4.
				foreach (ObjectData oItemBox in itemBoxes) {  
					List<CoordAngle> accessCoords = new List<CoordAngle>(oItemBox.map.GetAccessCoords());
					foreach (CoordAngle accessCoord in accessCoords) {
						CoordPath path = o.model.pathfinding.GetPathBetween(myPos, accessCoord);
						if (path != null) {
							float dist = path.GetDistance();
							if (originAtMin == null || dist < minDistance) {
								minDistance = dist;
								originAtMin = oItemBox;
								accessCoordAtMin = accessCoord;
							}
						}
					}
				}

				if (originAtMin != null && accessCoordAtMin != null) {
					if (originAtMin.isAlive && currentTask != null) {
						ICollection<CoordAngle> accessCoords = originAtMin.map.GetAccessCoords();
						if (o.free.move.PathfindTo(new MoveData.Pathfind(accessCoordAtMin, originAtMin, Events.CollectItem))) {
							o.free.move.speedFactor = 1;
							// The held item is cleared before walking to the box; arrival raises
							// CollectItem on that box.
							o.Do<string, int, int>(Events.SetItem, null, 0, 0);
						} else {
							TryUnassignTask();
						}
					} else {
						TryUnassignTask();
					}
				} else {
					TryUnassignTask();
				}
			} else {
				TryUnassignTask();
			}
		} else {
			if (currentTask.task.item == null) {		
				// A task needing no item also clears whatever is held before the object sets off.
				o.Do<string, int, int>(Events.SetItem, null, 0, 0);
			}
			GotoTask();
		}
	}

	public void TryUnassignTask () {
		if (currentTask != null) {
			currentTask.Unassign();
		}
	}

	void GotoTask () {
		ObjectData destinationObject;
		// A parent that cannot sit on the floor and has a host is reached through the host's
		// access coords.
		if ((currentTask.task.parent.hosting.CanBeHostedOnFloor() == false) && (currentTask.task.parent.hosting.hostObject != null)) {
			destinationObject = currentTask.task.parent.hosting.hostObject;
		} else {
			destinationObject = currentTask.task.parent;
		}
		ICollection<CoordAngle> accessCoords = destinationObject.map.GetAccessCoords();
		if (o.free.move.PathfindTo(new MoveData.Pathfind(accessCoords, destinationObject, currentTask.task.eventId))) {			
			o.free.move.speedFactor = 1;
		} else { 
			TryUnassignTask();
		}
	}

	internal string[] GetTags() {
		return spec.tags;
	}

	internal void RemoveTask(Tasking.Task task) {
		// Only the held task can be removed; any other task is logged and ignored, and the
		// pathfind is cleared along with the task.
		if (currentTask.task == task) {
			currentTask = null;
			o.free.move.currentPathfind = null;
		} else {
			Debug.LogWarning("Warning: Trying to remove task from taskfinder, but it's not the current task.");
		}
	}

	void RemovedFromGameWorld () {
		TryUnassignTask();
    }

    /// <summary>
    /// Only the parent object's UID and the task id are serialised; the live task reference is
    /// skipped by JSON and restored by Init.
    /// </summary>
    public class TaskPointer { 
		// Stored in state file
		public int objectUID;
		public string taskId;

		// Runtime
		[JsonIgnore] public Tasking.Task task;

		public TaskPointer () {}

		public TaskPointer (Tasking.Task task, ObjectData o) {
			objectUID = task.parent.uid;
			taskId = task.taskId;
			this.task = task;
			this.task.AssignTaskfinder(o);
		}

		public bool Init (ObjectData o) {		
			Dictionary<string, Tasking.Task> task;
			// Finds the task by object UID and then by task id, warning and returning false if
			// either lookup misses; on success it re-registers this object with the task.
			if (!o.model.tasking.tasksByObjectUIDAndTaskId.TryGetValue(objectUID, out task)) {
				Debug.LogWarning("TaskPointer.Init(). No task with object with UID = " + objectUID);
				return false;
			}
			if (!task.TryGetValue(taskId, out this.task)) {
				Debug.LogWarning("TaskPointer.Init(). No task with taskId " + taskId + " on object = " + objectUID);
				return false;
			}
			this.task.AssignTaskfinder(o);
			return true;
		}

		internal void Unassign() {
			task.Unassign(this);
		}
    }    
}
