/*
 * Holds one parsed animation curve, meaning its key times and float values. It samples the values
 * by frame index with wrap-around and can negate them in place for mirroring.
 */
using UnityEngine;

namespace ZalsaRix.Fbx {
    public class AnimationCurve {

        /// <summary>
        /// Captures the curve id, the raw KeyTime array text and the raw KeyValueFloat array text,
        /// in that order.
        /// </summary>
        public const string REGEX = "\tAnimationCurve: (\\d*), \"[^\"]*\", \"\" {\n[\\s\\S]*?KeyTime:[^{]*{[^a]*a:([^}]*)[\\s\\S]*?KeyValueFloat:[^{]*{[^a]*a:([^}]*)";

        public const string ANIM_CURVE_TO_ANIM_CURVE_NODE = ";AnimCurve::.*\n.*C: \"OP\",(\\d*),(\\d*), \"(.*)\"";

        public long[] keyTime;

        public float[] keyValueFloat;

        public AnimationCurve(long[] keyTime, float[] keyValueFloat) {
            this.keyTime = keyTime;
            this.keyValueFloat = keyValueFloat;
        }

        internal float GetValue(int frame) {
            // Wraps past the end: with 30 values, frame 31 reads index 1. An empty array throws
            // DivideByZeroException.
            return keyValueFloat[frame % keyValueFloat.Length];
        }

        public void Flip() {
            for (var i = 0; i < keyValueFloat.Length; i++) {
                keyValueFloat[i] = -keyValueFloat[i];
            }
        }

        public int GetLengthInFrames() {
            return this.keyValueFloat.Length;
        }
    }
}
