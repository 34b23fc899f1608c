/*
 * Spec for task-finding objects: holds the tag list returned by TaskfinderData.GetTags and creates
 * that data only if the object has none.
 */
using UnityEngine;


[System.Serializable]
public class TaskfinderSpec : AbstractObjectSpec {
    public string[] tags; 

	public TaskfinderSpec () {}
	
	public override void Load (ObjectSpec spec) {
	}
	
	public override void CreateData (ObjectData o) {
		if (o.taskfinder == null) {
			o.taskfinder = new TaskfinderData();
		}
	}
	
}
