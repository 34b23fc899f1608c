/*
 * Groups at most one curve per axis for a single transform property and samples them into a
 * Vector3 per frame. Curves are attached by axis, and the node links to a layer whose stack
 * supplies the animation name. Property names map to a Type, which decides which axes SetType
 * negates when mirroring.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace ZalsaRix.Fbx {
    public class AnimationCurveNode {

        public const string REGEX = "AnimationCurveNode: (\\d*)[\\s\\S]*?}";

        /// <summary>
        /// Captures the two ids of an OP connection line and its quoted property string.
        /// </summary>
        public const string ANIM_CURVE_NODE_TO_JOINT = ";AnimCurveNode::.*\\n.*C: \"OP\",(\\d*),(\\d*), \"(.*)\"";

        public const string ANIM_CURVE_NODE_TO_ANIM_LAYER = ";AnimCurveNode::.*AnimLayer::.*\\n.*C: \"OO\",(\\d*),(\\d*)";

        public enum Type {
            Ignore,
            LocalRotation,
            LocalTranslation,
            UNKNOWN,
        }

        public enum Axis {
            X,
            Y,
            Z,
        }

        /// <summary>
        /// A property name missing here makes ConvertToType throw KeyNotFoundException. Scaling
        /// maps to Ignore, and no entry yields UNKNOWN.
        /// </summary>
        private static Dictionary<string, Type> typeById = new Dictionary<string, Type>() {
            { "Lcl Rotation", Type.LocalRotation},
            { "Lcl Translation", Type.LocalTranslation},
            { "Lcl Scaling", Type.Ignore},
        };

        private AnimationLayer animationLayer;

        private Dictionary<Axis, AnimationCurve> animationCurveByType = new Dictionary<Axis, AnimationCurve>();

        public AnimationCurveNode() { }

        internal void AddAnimationCurve(AnimationCurve animationCurve, Axis axis) {
            // A second curve for the same axis replaces the first.
            animationCurveByType[axis] = animationCurve;
        }

        internal static Axis ConvertToAxis(string value) {
            // Takes the text after the first '|', so "d|X" gives Axis.X. Input without a '|'
            // throws IndexOutOfRangeException.
            var splitted = value.Split('|');
            return (Axis)Enum.Parse(typeof(Axis), splitted[1]);
        }

        internal string GetAnimationName() {
            // Throws NullReferenceException unless AssignAnimationLayer has run and that layer has
            // a stack assigned.
            return animationLayer.animationStack.name;
        }

        internal static Type ConvertToType(string value) {
            return typeById[value];
        }

        internal Vector3 GetTransformation(int frame) {
            // Axes with no curve stay 0, so a node with only X and Y curves yields z = 0.
            var transformation = new Vector3();
            if (animationCurveByType.ContainsKey(Axis.X)) {
                transformation.x = animationCurveByType[Axis.X].GetValue(frame);
            }
            if (animationCurveByType.ContainsKey(Axis.Y)) {
                transformation.y = animationCurveByType[Axis.Y].GetValue(frame);
            }
            if (animationCurveByType.ContainsKey(Axis.Z)) {
                transformation.z = animationCurveByType[Axis.Z].GetValue(frame);
            }
            return transformation;
        }

        public int GetMaximumLengthInFrames() {
            // Returns 0 when no curve is attached. Lengths count values, not key times.
            int currentMax = 0;
            if (animationCurveByType.ContainsKey(Axis.X)) {
                currentMax = Mathf.Max(currentMax, animationCurveByType[Axis.X].GetLengthInFrames());
            }
            if (animationCurveByType.ContainsKey(Axis.Y)) {
                currentMax = Mathf.Max(currentMax, animationCurveByType[Axis.Y].GetLengthInFrames());
            }
            if (animationCurveByType.ContainsKey(Axis.Z)) {
                currentMax = Mathf.Max(currentMax, animationCurveByType[Axis.Z].GetLengthInFrames());
            }
            return currentMax;
        }

        public void AssignAnimationLayer(AnimationLayer animationLayer) {
            this.animationLayer = animationLayer;
        }

        internal void SetType(Type type, bool flipZ) {
            // The type is not stored, and without flipZ the call does nothing.
            if (!flipZ) {
                return;
            }

            foreach (Axis axis in animationCurveByType.Keys) {
                // Negating Z translation and X and Y rotation mirrors the motion across the XY
                // plane. Calling this twice restores the original values.
                if ((type == Type.LocalTranslation && axis == Axis.Z) ||
                    (type == Type.LocalRotation && (axis == Axis.X || axis == Axis.Y))) {
                    animationCurveByType[axis].Flip();
                }
            }
        }
    }
}
