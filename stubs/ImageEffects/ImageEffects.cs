// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects):
// PostEffectsBase, BlurOptimized and ColorCorrectionCurves hold their settings; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
        /// <summary>A capability question (can this machine run the effect), not a licence: yes.</summary>
        public bool IsSupported() { return true; }
    }

    public class BlurOptimized : PostEffectsBase
    {
        public enum BlurType { StandardGauss = 0, SgxGauss = 1 }

        public int downsample = 1;
        public float blurSize = 3f;
        public int blurIterations = 2;
        public BlurType blurType = BlurType.StandardGauss;
    }

    public class ColorCorrectionCurves : PostEffectsBase
    {
        public enum ColorCorrectionMode { Simple = 0, Advanced = 1 }

        public float saturation = 1f;
        public bool selective;
        public Color selectiveFromColor = Color.white;
        public Color selectiveToColor = Color.white;
        public ColorCorrectionMode mode;
    }
}
