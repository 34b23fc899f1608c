/*
 * Represents one skeleton joint: its parent, its offset and rotation relative to that parent, and
 * its animation curves grouped by animation name and curve type. The bind pose and per-frame
 * global transforms are computed by recursing up the parent chain. Each global value becomes the
 * parent's global value combined with this joint's local value. Per-frame results are memoized per
 * animation and frame. AssignJoint derives a child's local offset and rotation from both joints'
 * globalPosition and globalRotation, so those must be set before the hierarchy is linked.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace ZalsaRix.Fbx {

	public class JointData {

		/// <summary>
		/// Null for a root joint; every recursive transform method stops at the joint whose parent
		/// is null.
		/// </summary>
		public JointData parent;

		public string name;
		public Vector3 localOffset;
		internal Vector3 globalPosition;
		internal Vector3 bindPosition;
		/// <summary>
		/// Set by CacheBindPositionAndRotation so children can tell whether this joint's bind pose
		/// still has to be computed first.
		/// </summary>
		internal bool bindSet;
		public Quaternion localRotation = Quaternion.Euler(0, 0, 0);
		public AutoDictionary<string, Dictionary<AnimationCurveNode.Type, AnimationCurveNode>> animationCurveNodeByNameThenType =
			new AutoDictionary<string, Dictionary<AnimationCurveNode.Type, AnimationCurveNode>>();

		internal Quaternion globalRotation = Quaternion.Euler(0, 0, 0);
		internal Quaternion bindRotation = Quaternion.Euler(0, 0, 0);

		/// <summary>
		/// Global results keyed by animation name, then frame; nothing here clears them, so
		/// changing local data after a lookup leaves earlier frames stale.
		/// </summary>
		private AutoDictionary<string, Dictionary<int, Vector3>> positionCache = new AutoDictionary<string, Dictionary<int, Vector3>>();
		private AutoDictionary<string, Dictionary<int, Quaternion>> rotationCache = new AutoDictionary<string, Dictionary<int, Quaternion>>();
		/*
        	When a FBX model acts on [x,y,z], it has apply Rxyz.
        	Our deformation method acts on [x,y,z] with Rzyx.
	        */

		public const string REGEX = "[^g]Model: (\\d*), \"Model::(.*)\", \"(?:LimbNode|Null)\"(?:[^}]*?\"Lcl Translation\", \"Lcl Translation\", \"\", \"A\\+?\",(.*))?(?:[^}]*\"Lcl Rotation\", \"Lcl Rotation\", \"\", \"A\\+?\",(.*))?";

		public const string JOINT_TO_SUBDEFORMER =
			";Model::.*" +
			"SubDeformer::.*\\n" +
			".*C: \"OO\",(\\d*),(\\d*)";

		public const string JOINT_TO_JOINT =
			";Model::.*" +
			"Model::.*\\n" +
			".*C: \"OO\",(\\d*),(\\d*)";

		public JointData(string name, Vector3 translation, Vector3 rotation) {
			this.name = name;
		}

		/// <summary>
		/// Curves are filed under the animation name the node reports, and a second node with the
		/// same name and type replaces the first.
		/// </summary>
		internal void AddAnimationCurveNode(AnimationCurveNode animationCurveNode, AnimationCurveNode.Type type, bool flipZ) {
			animationCurveNodeByNameThenType[animationCurveNode.GetAnimationName()][type] = animationCurveNode;
			animationCurveNode.SetType(type, flipZ);
		}

		/// <summary>
		/// The parent is resolved first, so the bind pose accumulates from the root down; a root's
		/// bind pose is just its local values.
		/// </summary>
		public void CacheBindPositionAndRotation() {
			if (parent != null) {
				if (!parent.bindSet) {
					parent.CacheBindPositionAndRotation();
				}
				// Parent at (1,0,0) with identity bind rotation and localOffset (0,2,0) gives
				// bindPosition (1,2,0).
				bindPosition = parent.bindPosition + parent.bindRotation * localOffset;
				bindRotation = parent.bindRotation * localRotation;
			} else {
				bindPosition = localOffset;
				bindRotation = localRotation;
			}
			bindSet = true;
		}

		/// <summary>
		/// Returns 0 for a null or unknown name, and for a name with neither a translation curve
		/// nor a rotation curve.
		/// </summary>
		public int GetAnimationLengthInFrames(string animationName) {
			int maxLength = 0;
			if (animationName == null || !animationCurveNodeByNameThenType.ContainsKey(animationName)) {
				return maxLength;
			}
			// The length is the longest of the translation and rotation curves.
			if (animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalTranslation)) {
				maxLength = Mathf.Max(maxLength, animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalTranslation].GetMaximumLengthInFrames());
			}
			if (animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalRotation)) {
				maxLength = Mathf.Max(maxLength, animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalRotation].GetMaximumLengthInFrames());
			}
			return maxLength;
		}

		/// <summary>
		/// Merges into a dictionary shared across joints, keeping the longest length per name;
		/// joint A at 30 frames and joint B at 45 frames leaves 45.
		/// </summary>
		internal void GetAnimations(Dictionary<string, int> lengthByAnimation) {
			foreach (var animationName in animationCurveNodeByNameThenType.Keys) {
				int currentLength = 0;
				if (!lengthByAnimation.TryGetValue(animationName, out currentLength)) {
					lengthByAnimation[animationName] = GetAnimationLengthInFrames(animationName);
				} else {
					lengthByAnimation[animationName] = Mathf.Max(currentLength, GetAnimationLengthInFrames(animationName));
				}
			}
		}

		/// <summary>
		/// The name "bind", or an animation with no translation curve, falls back to localOffset,
		/// giving the rest pose for that joint.
		/// </summary>
		internal Vector3 GetPosition(string animationName, int frame) {
			Vector3 globalPosition = Vector3.zero;
			if (positionCache[animationName].TryGetValue(frame, out globalPosition)) {
				return globalPosition;
			}

			Vector3 localPosition;

			if (animationName != "bind"
				&& animationCurveNodeByNameThenType.ContainsKey(animationName)
				&& animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalTranslation)) {
				localPosition = animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalTranslation].GetTransformation(frame) * FBXModel.ScaleFactor;
			} else {
				localPosition = localOffset;
			}

			if (parent != null) {
				globalPosition = parent.GetPosition(animationName, frame);
				// The local position is rotated by the parent's animated global rotation before it
				// is added, so a parent's turn swings the whole subtree.
				globalPosition += parent.GetRotation(animationName, frame) * localPosition;
			} else {
				globalPosition = localPosition;
			}

			positionCache[animationName][frame] = globalPosition;
			return globalPosition;
		}

		/// <summary>
		/// The local variable first receives any cached global rotation; on a miss it holds the
		/// local rotation, which is then turned into a global one by premultiplying the parent's
		/// global rotation.
		/// </summary>
		internal Quaternion GetRotation(string animationName, int frame) {
			Quaternion localRotation;
			if (rotationCache[animationName].TryGetValue(frame, out localRotation)) {
				return localRotation;
			}
			if (animationName != "bind" && animationCurveNodeByNameThenType.ContainsKey(animationName) && animationCurveNodeByNameThenType[animationName].ContainsKey(AnimationCurveNode.Type.LocalRotation)) {
				localRotation = Utility.QuaternionAnyOrder(animationCurveNodeByNameThenType[animationName][AnimationCurveNode.Type.LocalRotation].GetTransformation(frame), Utility.RotSeq.zyx);
			} else {
				localRotation = this.localRotation;
			}

			if (parent != null) {
				var parentRotation = parent.GetRotation(animationName, frame);
				localRotation = parentRotation * localRotation;
			}
			rotationCache[animationName][frame] = localRotation;
			return localRotation;
		}

		/// <summary>
		/// With parent globalRotation identity at (0,1,0) and child at (0,3,0), the child's
		/// localOffset becomes (0,2,0) and its localRotation equals its global rotation.
		/// </summary>
		internal void AssignJoint(JointData child) {
			child.parent = this;
			child.localRotation = Quaternion.Inverse(globalRotation) * child.globalRotation;
			child.localOffset = Quaternion.Inverse(globalRotation) * (child.globalPosition - globalPosition);
		}
	}

}
