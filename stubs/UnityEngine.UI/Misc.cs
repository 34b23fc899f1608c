// Stand-in for UnityEngine.UI.RectMask2D, CanvasScaler and GraphicRaycaster (Unity UI package):
// they hold their settings; nothing clips, scales or draws.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour { }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor = 1f;
        public float referencePixelsPerUnit = 100f;
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster { }
}
