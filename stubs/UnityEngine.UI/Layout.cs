// Stand-in for the layout components of UnityEngine.UI (Unity UI package): the layout interfaces,
// LayoutGroup, Horizontal/VerticalLayoutGroup, GridLayoutGroup, ContentSizeFitter, LayoutElement,
// AspectRatioFitter and LayoutRebuilder. They hold their settings; there is no layout pass, so sizes
// stay as set, except that an AspectRatioFitter keeps its own rect at its ratio.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutSelfController : ILayoutController { }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment = TextAnchor.UpperLeft;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;
        public bool childControlWidth = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
        public Constraint constraint;
        public int constraintCount = 2;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit;
        public FitMode verticalFit;

        /// <summary>No layout pass: the size stays as set.</summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
    }

    /// <summary>Keeps its RectTransform's height (or width) at the aspect ratio of the other side.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth }

        private AspectMode m_AspectMode;
        private float m_AspectRatio = 1f;

        public AspectMode aspectMode { get { return m_AspectMode; } set { m_AspectMode = value; Apply(); } }
        public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; Apply(); } }

        protected override void OnEnable() { Apply(); }
        private void LateUpdate() { Apply(); }
        public virtual void SetLayoutHorizontal() { Apply(); }
        public virtual void SetLayoutVertical() { Apply(); }

        private void Apply()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || !IsActive() || m_AspectRatio <= 0f)
                return;
            if (m_AspectMode == AspectMode.WidthControlsHeight)
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio);
            else if (m_AspectMode == AspectMode.HeightControlsWidth)
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio);
        }
    }

    /// <summary>Unity rebuilds layouts here; with no layout pass a rebuild leaves every size as set.</summary>
    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
