/*
 * Draws corner-mounted lights at positions supplied by the host tank and keeps them from being
 * picked up. When the visual is edited outside canvas rendering, it is moved to the host's
 * position and angle and its meshes are duplicated once per light position. The box collider is
 * switched off after edits, GetDisableCollider reports true, and PickUpCheck returns the same
 * refusal message on every call.
 */
using UnityEngine;

public class CornerMountedData : ObjectDataChild
{
	private CornerMountedSpec spec;

	private float[][] positions;

	public override void RegisterCallbacks()
	{
		o.PickUpChecks += PickUpCheck;
		o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
		o.RegisterDo<VisualObject>(this, Events.PostEditVisualObject, PostEditVisualObject);
		o.RegisterGet(this, Events.GetDisableCollider, GetDisableCollider);
		spec = o.GetSpec().cornerMounted;
	}

	private void EditVisualObject(VisualObject vo)
	{
		if (!vo.usingCanvasRenderer)
		{
			SetLightPositions(vo);
			vo.boxCollider.enabled = false;
		}
	}

	private void SetLightPositions(VisualObject vo)
	{
		if (o.hosting.hostObject == null)
		{
			vo.ClearDuplicates();
			return;
		}
		vo.transform.position = o.hosting.hostObject.Get<Vector3>(Events.GetPosition);
		vo.transform.eulerAngles = new Vector3(0f, o.hosting.hostObject.Get<int>(Events.GetAngle), 0f);
		positions = o.hosting.hostObject.tank.GetPositionsOfLights();
		vo.DuplicateMeshes(spec.meshNames, positions, positions.Length);
	}

	private void PostEditVisualObject(VisualObject vo)
	{
		vo.boxCollider.enabled = false;
	}

	private string PickUpCheck()
	{
		return SS.Get("cannotRemoveLightsOnceInstalled");
	}

	private bool GetDisableCollider()
	{
		return true;
	}
}
