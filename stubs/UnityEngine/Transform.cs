// Stand-in for Unity's Transform and RectTransform, written for the scripts under src/: a plain
// hierarchy with local and world position, rotation and scale. Not the engine's code.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a hierarchy of local position, rotation and scale plus parent and child links, and
    /// works out the world values on request by walking up the parents, with nothing cached.
    /// Setting a local value marks that transform and every descendant as changed. SetParent
    /// relinks the child lists, converts the saved world pose into the new parent's space when
    /// asked, and then reports the move to EngineLoop. RectTransform works out its rect and
    /// anchored position from the parent's rect, its anchors, pivot and sizeDelta on top of
    /// localPosition, and broadcasts OnRectTransformDimensionsChange when a setter changes the
    /// rect's size.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;
        Transform m_Parent;
        readonly List<Transform> m_Children = new List<Transform>();

        public bool hasChanged { get; set; } = true;

        void Changed()
        {
            hasChanged = true;
            foreach (var c in m_Children) c.Changed();
        }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; Changed(); } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; Changed(); } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; Changed(); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        /// <summary>
        /// This multiplies the local scales axis by axis and ignores every rotation, so a rotated
        /// child under a parent that is scaled unevenly gets a plain product here. Unity works the
        /// value out from the world rotation and scale matrix, so it can differ in that case.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                var s = m_LocalScale;
                for (var p = m_Parent; p != null; p = p.m_Parent)
                    s = new Vector3(s.x * p.m_LocalScale.x, s.y * p.m_LocalScale.y, s.z * p.m_LocalScale.z);
                return s;
            }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public int childCount { get { return m_Children.Count; } }
        public Transform GetChild(int index) { return m_Children[index]; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent)) return;
            var pos = position; var rot = rotation; var scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            var old = m_Parent;
            if (old != null) old.m_Children.Remove(this);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Changed();
            EngineLoop.ParentChanged(this, old, p, wasActive);
        }

        static float Div(float a, float b) { return b == 0 ? a : a / b; }

        /// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform found = null;
                foreach (var c in t.m_Children) if (c.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { return new List<Transform>(m_Children).GetEnumerator(); }
        internal List<Transform> Children() { return m_Children; }

        /// <summary>Hands this transform's place and children to the transform replacing it.</summary>
        internal void MoveTo(Transform other)
        {
            other.m_LocalPosition = m_LocalPosition; other.m_LocalRotation = m_LocalRotation; other.m_LocalScale = m_LocalScale;
            other.m_Parent = m_Parent;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = other;
            foreach (var c in m_Children) { c.m_Parent = other; other.m_Children.Add(c); }
            m_Children.Clear();
        }

        /// <summary>A cloned transform starts without children under the given parent.</summary>
        internal void ResetHierarchy(Transform p)
        {
            m_Children.Clear();
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100, 100);

        public Vector2 anchorMin { get { return m_AnchorMin; } set { var r = rect; var a = anchoredPosition; m_AnchorMin = value; anchoredPosition = a; DimensionsChanged(r); } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { var r = rect; var a = anchoredPosition; m_AnchorMax = value; anchoredPosition = a; DimensionsChanged(r); } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; hasChanged = true; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { var r = rect; m_SizeDelta = value; hasChanged = true; DimensionsChanged(r); } }

        /// <summary>Tells the scripts on this object when its rect's size has changed, as Unity does.</summary>
        void DimensionsChanged(Rect before)
        {
            if (rect.size != before.size) EngineLoop.Broadcast(gameObject, "OnRectTransformDimensionsChange", false);
        }

        Rect ParentRect { get { var p = parent as RectTransform; return p == null ? new Rect(0, 0, 0, 0) : p.rect; } }

        /// <summary>The point the anchors reference in the parent's space, between the anchors by the pivot.</summary>
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var t = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
                return new Vector2(pr.xMin + pr.width * t.x, pr.yMin + pr.height * t.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get { var l = localPosition; return new Vector2(l.x, l.y) - AnchorReference; }
            set { var r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, localPosition.z); }
        }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                var size = new Vector2(m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * pr.width,
                                       m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * pr.height);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { var a = anchoredPosition; return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y); }
            set
            {
                var d = value - offsetMin;
                var r = rect;
                m_SizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1 - m_Pivot.x), d.y * (1 - m_Pivot.y));
                DimensionsChanged(r);
            }
        }

        public Vector2 offsetMax
        {
            get { var a = anchoredPosition; return new Vector2(a.x + m_SizeDelta.x * (1 - m_Pivot.x), a.y + m_SizeDelta.y * (1 - m_Pivot.y)); }
            set
            {
                var d = value - offsetMax;
                var r = rect;
                m_SizeDelta += d;
                anchoredPosition += new Vector2(d.x * m_Pivot.x, d.y * m_Pivot.y);
                DimensionsChanged(r);
            }
        }
    }
}
