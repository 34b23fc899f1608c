// Stand-in for UnityEngine.Transform and RectTransform: the parent/child hierarchy with sibling order, local/world
// position, rotation and scale, and a RectTransform holding anchors, pivot, sizeDelta and anchoredPosition.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        /// <summary>Root transforms in sibling order.</summary>
        internal static readonly List<Transform> roots = new List<Transform>();
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }
        internal virtual Vector3 GetLocalPosition() => m_LocalPosition;
        internal virtual void SetLocalPosition(Vector3 v) => m_LocalPosition = v;
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = Quaternion.Normalize(value); }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }
        public Vector3 position { get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        public Quaternion rotation { get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Multiplies scales axis by axis without regard to rotation, unlike Unity's lossyScale,
        /// which comes from the world matrix: a child turned 90° about z under a parent scaled
        /// (2,1,1) gives (2,1,1) here but about (1,2,1) in Unity.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + localPosition;
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            return Unscale(Quaternion.Inverse(m_LocalRotation) * (p - localPosition), m_LocalScale);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        static Vector3 Unscale(Vector3 v, Vector3 s) => new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public bool IsChildOf(Transform parent) { for (Transform t = this; t != null; t = t.m_Parent) if (t == parent) return true; return false; }
        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves this transform under parent (last sibling); worldPositionStays keeps its world position, rotation and scale.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p != null && p.destroyed) p = null;
            if (p == m_Parent) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent: a transform cannot be parented under its own child."); return; }
            GameObject go = gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Siblings.Remove(this);
            m_Parent = p;
            Siblings.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = Unscale(scale, ps);
            }
            if (wasActive != go.activeInHierarchy) go.PropagateActive(go.activeInHierarchy);
        }

        internal List<Transform> Siblings => m_Parent == null ? roots : m_Parent.m_Children;
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings;
            s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(Siblings.Count);

        /// <summary>Finds a child by name, or a descendant by a "a/b" path; inactive children are found too.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.m_Children) if (!c.destroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        /// <summary>
        /// Enumerates a copy of the child list, so children reparented during a foreach are still
        /// visited; Unity's enumerator reads the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        /// <summary>Swaps this Transform for another kind (RectTransform), keeping parent, children, sibling index and local values.</summary>
        internal void ReplaceWith(Transform t)
        {
            GameObject go = gameObject;
            t.m_GameObject = go;
            t.m_Parent = m_Parent;
            List<Transform> s = Siblings;
            s[s.IndexOf(this)] = t;
            t.m_Children = m_Children;
            foreach (Transform c in m_Children) c.m_Parent = t;
            m_Children = new List<Transform>();
            t.m_LocalPosition = m_LocalPosition;
            t.m_LocalRotation = m_LocalRotation;
            t.m_LocalScale = m_LocalScale;
            t.SetLocalPosition(m_LocalPosition);
            go.components[go.components.IndexOf(this)] = t;
            go.m_Transform = t;
            destroyed = true;
        }
    }

    /// <summary>UI transform. Layout values are held; rect is computed from sizeDelta and the parent's rect (anchors stretch).
    /// A root RectTransform with a non-world-space Canvas takes the screen size divided by the canvas's scaleFactor.</summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }
        public Vector3 anchoredPosition3D { get => new Vector3(anchoredPosition.x, anchoredPosition.y, m_LocalPosition.z); set { anchoredPosition = value; m_LocalPosition.z = value.z; } }

        internal Vector2 ParentSize()
        {
            if (m_Parent is RectTransform pr) return pr.rect.size;
            Canvas canvas = gameObject.GetComponent<Canvas>();
            if (canvas != null && canvas.renderMode != RenderMode.WorldSpace)
                return new Vector2(Screen.width, Screen.height) / (canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f);
            return Vector2.zero;
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(ParentSize(), anchorMax - anchorMin) + sizeDelta;
                if (!(m_Parent is RectTransform) && gameObject.GetComponent<Canvas>() is Canvas c && c.renderMode != RenderMode.WorldSpace) size = ParentSize();
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Local position from the anchor reference point in the parent's rect plus anchoredPosition.</summary>
        internal override Vector3 GetLocalPosition()
        {
            Vector2 r = AnchorReference();
            return new Vector3(r.x + anchoredPosition.x, r.y + anchoredPosition.y, m_LocalPosition.z);
        }
        internal override void SetLocalPosition(Vector3 v)
        {
            Vector2 r = AnchorReference();
            anchoredPosition = new Vector2(v.x - r.x, v.y - r.y);
            m_LocalPosition.z = v.z;
        }
        Vector2 AnchorReference()
        {
            if (!(m_Parent is RectTransform pr)) return Vector2.zero;
            Rect p = pr.rect;
            return new Vector2(p.x + p.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x), p.y + p.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 sd = sizeDelta;
            sd[i] = size - ParentSize()[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = sd;
        }
    }
}
