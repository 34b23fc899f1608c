/*
 * Keeps a held object in the hand of the object that hosts it. Each movement step moves it to the
 * host's position plus its offset turned by the host's angle, and gives it the host's angle. A
 * small sine bob is added when the host allows it and the current animation is not "use".
 */
using UnityEngine;

public class HeldData : ObjectDataChild
{
	private HeldSpec spec;
	private float timer;
	private bool bob;
	public override void RegisterCallbacks()
	{
		o.RegisterDo (this, Events.DoMovement, DoMovement);
		o.RegisterDo (this, Events.PostAssignToGameScene, PostAssignToGameScene);
		o.RegisterGet<Bounds, Vector3, Vector3> (this, Events.ContainedGetStarting, ContainedGetStarting);
		o.RegisterDo<AnimationData> (this, Events.SetAnimation, SetAnimation);
		spec = o.GetSpec ().contained.held;
	}

	/// <summary>
	/// Both arguments are ignored; the start point is always the centre of the host container's
	/// bounds.
	/// </summary>
	Vector3 ContainedGetStarting(Bounds b, Vector3 p) {
		return o.hosting.hostObject.GetSpec ().container.bounds.center;
	}

	void PostAssignToGameScene() {
		// Adds the spec offset onto the first contained offset, so each call shifts the held
		// object again.
		o.contained.offset[0] += spec.offset;
		o.Do (Events.ViewPositionUpdated, o.hosting.hostObject.Get<Vector3> (Events.GetPosition) + Quaternion.Euler (0, o.hosting.hostObject.Get<int> (Events.GetAngle), 0) * o.contained.offset [0]);
		o.Do (Events.ViewAngleUpdated, o.hosting.hostObject.Get<int> (Events.GetAngle));
	}

	void DoMovement() {
		// Held objects on an immobile host do not follow it here.
		if(o.hosting.hostObject != null && o.hosting.hostObject.immobile == null) {
			float y = 0;

			if(o.hosting.hostObject.container.GetAddBobToHeld() && bob) {
				// The phase moves 0.1 per tick × game speed, and the bob height is at most ±0.01.
				timer = timer + 0.1f * ModelThread.GetGameSpeed();
				y = Mathf.Sin (timer) * 0.01f;
			}
			o.Do (Events.ViewPositionUpdated, o.hosting.hostObject.Get<Vector3> (Events.GetPosition) + Quaternion.Euler (0, o.hosting.hostObject.Get<int> (Events.GetAngle), 0) * o.contained.offset [0] + new Vector3 (0, y, 0));
			o.Do (Events.ViewAngleUpdated, o.hosting.hostObject.Get<int> (Events.GetAngle));
		}
	}

	void SetAnimation(AnimationData animationData) {
		if(animationData != null && animationData.id == "use")
			bob = false;
		else
			bob = true;
	}
}
