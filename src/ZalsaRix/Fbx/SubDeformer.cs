/*
 * Represents one skin cluster read from FBX text, linking a joint to weighted vertices and
 * producing per-vertex displacements for animation frames. Construction keeps the raw cluster
 * arrays. AssignJoint then sets the joint's rest pose from transformLink, and UpdateVertexIndexes
 * fills weightByVertexIndex. GetTransformForVertex needs both of these first, because it reads the
 * joint and the weight map. It caches the joint's bind pose on its first call.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalsaRix.Fbx {
    public class SubDeformer {
        /// <summary>
        /// Groups capture, in order: deformer id, index list, weight list, Transform,
        /// TransformLink. The index and weight groups are optional, so a cluster without them still
        /// matches.
        /// </summary>
        public const string REGEX = @"\tDeformer: (\d*), \""SubDeformer::[\s\S]*?(?:Indexes:[^{]*{[^a]*a:([^}]*)[\s\S]*?Weights:[^{]*{[^a]*a:([^}]*)[\s\S]*?)?Transform:.*{[^a]*a:([^}]*)[\s\S]*?TransformLink:.*{[^a]*a:([^}]*)";
        /// <summary>
        /// Captures the two ids in a connection line that joins a SubDeformer to a Deformer.
        /// </summary>
        public const string SUBDEFORMER_TO_DEFORMER = @";SubDeformer::.*Deformer::.*\n.*C: ""OO"",(\d*),(\d*)";

        public JointData joint;
        public Deformer parent;
        public Dictionary<int, float> weightByVertexIndex = new Dictionary<int, float>();
        public List<int> indexes = new List<int>();
        public List<float> weights = new List<float>();
        public int[] oldIndexes;
        public float[] oldWeights;
        public float[] transform;
        public float[] transformLink;

        private bool bindsSet;
        private Vector3 bindPosition;
        private Quaternion bindRotation;
        private Quaternion inverseBindRotation;

        public SubDeformer(int[] indexes, float[] weights, float[] transform, float[] transformLink) {
            this.oldIndexes = indexes;
            this.oldWeights = weights;
            this.transform = transform;
            this.transformLink = transformLink;
        }

        internal void AssignJoint(JointData jointData, bool flipZ) {
            joint = jointData;
            // Elements 12–14 are read as translation, with z negated when flipZ is set, then
            // scaled by FBXModel.ScaleFactor. The same value becomes both the global position and
            // the local offset.
            joint.globalPosition = joint.localOffset = new Vector3(transformLink[12], transformLink[13], transformLink[14] * (flipZ? -1 : 1)) * FBXModel.ScaleFactor;
            Quaternion q = Utility.QuaternionFromMatrix(Utility.CreateRotationMatrix(transformLink));
            if (flipZ) {
                // Mirroring across z is done by negating the x and y Euler angles.
                Vector3 euler = q.eulerAngles;
                euler.x = -euler.x;
                euler.y = -euler.y;
                q = Quaternion.Euler(euler);
            }
            joint.globalRotation = joint.localRotation = q;
        }

        /// <summary>
        /// Each old index may expand to several new indexes, and all of them get that index's
        /// weight. Old indexes missing from indexConverter are dropped. A new index reached twice
        /// keeps the last weight written.
        /// </summary>
        internal void UpdateVertexIndexes(Dictionary<int, List<int>> indexConverter) {
            if (oldIndexes != null)
                for (int i = 0; i < oldIndexes.Length; i++) {
                    if (indexConverter.ContainsKey(oldIndexes[i]))
                        foreach (int newIndex in indexConverter[oldIndexes[i]]) {
                            weightByVertexIndex[newIndex] = oldWeights[i];
                        }
                }
        }

        internal Vector3 GetTransformForVertex(Vector3 v, int vertexIndex, string animationName, int frame) {
            // The bind pose is read once, from frame 0 of the "bind" animation, and reused on
            // later calls.
            if (!this.bindsSet) {
                this.bindPosition = joint.GetPosition("bind", 0);
                this.bindRotation = joint.GetRotation("bind", 0);
                this.inverseBindRotation = Quaternion.Inverse(bindRotation);
                this.bindsSet = true;
            }
            Vector3 position = joint.GetPosition(animationName, frame);
            Quaternion rotation = joint.GetRotation(animationName, frame);
            // The result is a displacement, not a position: the translation delta plus the
            // rotation delta applied about the bind position, scaled by the weight. Example:
            // weight 0.5, joint moved (2,0,0) with no rotation, so v4 is zero and the result is
            // (1,0,0).
            Vector3 d1 = position - bindPosition;
            Quaternion d2 = inverseBindRotation * rotation;
            Vector3 v1 = v - bindPosition;
            Vector3 v2 = inverseBindRotation * v1;
            Vector3 v3 = d2 * v2;
            Vector3 v4 = v3 - v2;
            Vector3 v5 = bindRotation * v4;
            // The indexer throws if the vertex has no weight here, so callers check ContainsVertex
            // first.
            Vector3 transformed = (weightByVertexIndex[vertexIndex]) * (d1 + v5);
            return transformed;
        }

        internal bool ContainsVertex(int vertexIndex) {
            return weightByVertexIndex.ContainsKey(vertexIndex);
        }

        internal Vector3[] GetJointPositionForAnimationAndTime(string animationName, int frame) {
            // The pair is position, then rotation as Euler angles in degrees.
            return new Vector3[]{ joint.GetPosition(animationName, frame), joint.GetRotation(animationName, frame).eulerAngles };
        }

        internal void GetAnimations(Dictionary<string, int> set) {
            joint.GetAnimations(set);
        }
    }
}
