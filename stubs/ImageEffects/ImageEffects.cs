// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects):
// PostEffectsBase, BlurOptimized and ColorCorrectionCurves; nothing is rendered.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
        /// <summary>A capability question (can this machine run the effect), not a licence: yes.</summary>
        public bool IsSupported() { return true; }
    }

    public class BlurOptimized : PostEffectsBase { }

    public class ColorCorrectionCurves : PostEffectsBase { }
}
