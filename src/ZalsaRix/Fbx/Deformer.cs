/*
 * Skins a mesh. A deformer owns sub-deformers, each tying a joint to weighted vertices, and it
 * bends vertices by the joints' pose at a given animation frame. Index remapping, bind-pose
 * caching, joint positions and animation lists are all delegated to the sub-deformers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZalsaRix.Fbx {
    public class Deformer {

        public const string REGEX = "Deformer: (\\d*), \"Deformer::[\\s\\S]*?}";

        public const string DEFORMER_TO_GEOMETRY = ";Deformer::.*Geometry::.*\\n.*C: \"OO\",(\\d*),(\\d*)";

        /// <summary>
        /// A set, so adding the same sub-deformer twice keeps a single entry.
        /// </summary>
        public HashSet<SubDeformer> subDeformers = new HashSet<SubDeformer>();

        public Deformer() { }

        internal void AddSubDeformer(SubDeformer subDeformer) {
            subDeformers.Add(subDeformer);
            // Adding the sub-deformer to another deformer later overwrites this back-reference.
            subDeformer.parent = this;
        }

        internal void UpdateVertexIndexes(Dictionary<int, List<int>> indexConverter) {
            foreach (SubDeformer subDeformer in subDeformers) {
                subDeformer.UpdateVertexIndexes(indexConverter);
            }
        }

        internal void Scale(float scaleFactor) {}

        internal Vector3[] TransformVerticesBasedOnAnimation(Vector3[] localVertices, string animation, int frame, Quaternion rotToGlobal, Quaternion rotToLocal, Vector3 translateToGlobal) {
            Vector3[] globalVertices = new Vector3[localVertices.Length];
            for (var i = 0; i < localVertices.Length; i++) {
                globalVertices[i] = rotToGlobal * localVertices[i] + translateToGlobal;
            }

            // Holds a per-vertex offset summed over all sub-deformers. Vertices that no
            // sub-deformer weights keep a zero offset and are not moved.
            var translation = new Vector3[localVertices.Length];

            Vector3 bindPosition;
            Quaternion bindRotation;
            Quaternion invRotation;
            Vector3 animPosition;
            Quaternion animRot;

            foreach (SubDeformer subDeformer in subDeformers) {
                bindPosition = subDeformer.joint.bindPosition;
                bindRotation = subDeformer.joint.bindRotation;

                invRotation = Quaternion.Inverse(bindRotation);

                animPosition = subDeformer.joint.GetPosition(animation, frame);
                animRot = subDeformer.joint.GetRotation(animation, frame);

                foreach (int vertexIndex in subDeformer.weightByVertexIndex.Keys) {

                    Vector3 jointToJointTranslation = animPosition - bindPosition;
                    Quaternion jointToJointRotation = invRotation * animRot;

                    // Every vertex index in weightByVertexIndex must be below
                    // localVertices.Length, or this throws IndexOutOfRangeException.
                    Vector3 originToVertexTranslation = globalVertices[vertexIndex] - bindPosition;
                    Vector3 originToVertexInOriginSpace = invRotation * originToVertexTranslation;

                    Vector3 vertexInJointSpace = jointToJointRotation * originToVertexInOriginSpace;
                    Vector3 originToVertex = vertexInJointSpace - originToVertexInOriginSpace;
                    Vector3 rotatedOriginToVertex = bindRotation * originToVertex;

                    // The offset is weight * (bindRotation * (R*v - v) + animPosition -
                    // bindPosition), where v is the vertex in bind-joint space and R =
                    // inverse(bindRotation) * animRot. Example: with identity rotations, a joint
                    // moved from (0,0,0) to (0,1,0) and weight 0.5, the offset is (0,0.5,0).
                    translation[vertexIndex] +=  subDeformer.weightByVertexIndex[vertexIndex] * (rotatedOriginToVertex + jointToJointTranslation);
                }
            }

            var transformedVertices = new Vector3[localVertices.Length];
            for (var i = 0; i < localVertices.Length; i++) {
                // Removes the global translation and applies rotToLocal. If rotToLocal inverts
                // rotToGlobal, vertices with a zero offset come back unchanged.
                transformedVertices[i] = (rotToLocal * (globalVertices[i] + translation[i] - translateToGlobal));
            }

            return transformedVertices;
        }

        internal Dictionary<string, int> GetAnimations() {
            // A single dictionary is handed to every sub-deformer in turn and is returned with
            // whatever they put in it.
            var dictionary = new Dictionary<string, int>();
            foreach (SubDeformer subDeformer in subDeformers) {
                subDeformer.GetAnimations(dictionary);
            }
            return dictionary;
        }

        internal void CacheBindPositionAndRotations() {
            foreach (SubDeformer subDeformer in subDeformers) {
                // A joint shared by several sub-deformers is cached once per sub-deformer.
                subDeformer.joint.CacheBindPositionAndRotation();
            }
        }

        internal IEnumerable<Vector3[]> GetJointPositionsForAnimationAndTime(string animationName, int frame) {
            // A HashSet of arrays compares by reference, so every returned array is kept, in no
            // guaranteed order.
            var positions = new HashSet<Vector3[]>();
            foreach (SubDeformer subDeformer in subDeformers) {
                positions.Add(subDeformer.GetJointPositionForAnimationAndTime(animationName, frame));
            }
            return positions;
        }
    }
}
