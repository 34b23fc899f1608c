using UnityEngine;

/// <summary>
/// Item state, including its slot in a box's layout.
/// </summary>
public class ItemData : ObjectDataChild {

	/// <summary>
	/// The 1-index position in the list of items something is holding.
	/// 0 IFF the item is not held in a container.
	/// </summary>
	public int itemPosition;

	private ItemSpec spec;

	public override void RegisterCallbacks () {
		this.o.RegisterDo(this, Events.PostAssignToGameScene, this.PostAssignToGameScene);
		this.o.RegisterDo<VisualObject>(this, Events.PostEditVisualObject, PostEditVisualObject);
		this.spec = this.o.GetSpec().item;
	}

	private void PostAssignToGameScene() {
		if (this.o.hosting.hostObject == null) {
			//We're being carried, don't do anything.
		} else if (this.o.hosting.hostObject.immobile != null) {
			//stick it on top.
			this.o.Do(Events.SetAnimation, AnimationData.Create("home"));
		} else if (this.o.hosting.hostObject.free != null) {
			//stick in paw.
			this.o.Do(Events.SetAnimation, AnimationData.Create("carry"));
		}

		// itemPosition is 1-based, so slot 1 reads index 0. Each entry needs at least six values:
		// x, y, z, yaw, pitch and tilt.
		if (this.itemPosition != 0 && this.o.hosting.hostObject != null && this.o.hosting.hostObject.itemBox != null && this.o.hosting.hostObject.GetSpec().itemBox.itemPositions != null) {
			float[] itemPosition = this.o.hosting.hostObject.GetSpec().itemBox.itemPositions[this.itemPosition - 1];
			this.o.contained.offset[0] = new Vector3(itemPosition[0], itemPosition[1], itemPosition[2]);
			this.o.contained.angle[0] = Mathf.RoundToInt(itemPosition[3]);
			this.o.contained.tilt[0] = Mathf.RoundToInt(itemPosition[5]);
			// Yaw combines the slot angle with the host's angle. The offset is rotated by the host
			// angle only.
			Vector3 rot = new Vector3(itemPosition[4], itemPosition[3] + this.o.hosting.hostObject.Get<int>(Events.GetAngle), itemPosition[5]);

			//set position here so there's no bad animations when shown.
			this.o.Do(Events.ViewPositionUpdated, this.o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + Quaternion.Euler(0f, this.o.hosting.hostObject.Get<int>(Events.GetAngle), 0f) * this.o.contained.offset[0]);
			this.o.Do(Events.ViewRotationUpdated, Quaternion.Euler(rot));
		}
	}

	private void PostEditVisualObject(VisualObject vo) {
		vo.boxCollider.enabled = false;
	}

	internal bool IsDroppedOnFloor() {
		return this.spec.droppedOnFloor;
	}

	internal ObjectSpec GetRubbishSpec() {
		return SingletonPrefab<Backbone>.instance.store.allObjectSpecs[this.spec.rubbishSpec];
	}

	/// <summary>
	/// p is 0-based from the caller and is stored 1-based, so 0 still means not placed.
	/// </summary>
	internal void SetPosition(int p) {
		this.itemPosition = p + 1;
		this.PostAssignToGameScene();
	}
}
