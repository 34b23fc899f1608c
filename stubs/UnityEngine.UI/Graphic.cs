// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, Image and RawImage (Unity UI package):
// they hold colour, sprite/texture and settings; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;
        private bool m_RaycastTarget = true;

        /// <summary>The tint a CrossFade asks for (Unity keeps it on the CanvasRenderer, apart from color).</summary>
        internal Color crossFadeColor = Color.white;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            // duration and ignoreTimeScale are ignored and the target is taken at once, whereas
            // Unity tweens the CanvasRenderer colour over the duration.
            Color c = crossFadeColor;
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            crossFadeColor = c;
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
        public bool fillCenter = true;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }
}
