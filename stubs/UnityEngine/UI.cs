// Stand-in for Unity's UI (UnityEngine.UI), written for the scripts under src/. Not the engine's
// code: nothing is drawn, but a Graphic builds its mesh as Unity's canvas update does (at the end of
// the frame, when marked dirty: OnPopulateMesh, then each active BaseMeshEffect) and keeps it for
// the host to read.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly List<Graphic> s_RebuildQueue = new List<Graphic>();
        static Material s_DefaultGraphicMaterial;

        static Graphic()
        {
            EngineLoop.EndOfFrame += RebuildQueued;
            EngineLoop.Resetting += () => { s_RebuildQueue.Clear(); s_DefaultGraphicMaterial = null; };
        }

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        bool m_VertsDirty;
        readonly List<UIVertex> m_BuiltVertices = new List<UIVertex>();
        readonly List<int> m_BuiltIndices = new List<int>();

        protected Graphic() { useLegacyMeshGeneration = true; }

        /// <summary>Recorded only: the mesh is always built through OnPopulateMesh(VertexHelper).</summary>
        protected bool useLegacyMeshGeneration { get; set; }

        /// <summary>The material the UI draws with when a graphic has none of its own.</summary>
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultGraphicMaterial == null) s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default"));
                return s_DefaultGraphicMaterial;
            }
        }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        /// <summary>The material set, or the default material when none is (setting null goes back to it).</summary>
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value) return;
                m_Material = value;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color.Equals(value)) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        /// <summary>The nearest active and enabled Canvas at or above this object.</summary>
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.isActiveAndEnabled) return c;
                }
                return null;
            }
        }

        /// <summary>Host side: the vertices of the last built mesh (the one handed on to be drawn).</summary>
        public IReadOnlyList<UIVertex> BuiltVertices { get { return m_BuiltVertices; } }
        /// <summary>Host side: the triangle list of the last built mesh, three indices into BuiltVertices each.</summary>
        public IReadOnlyList<int> BuiltIndices { get { return m_BuiltIndices; } }
        /// <summary>Host side: how many times the mesh has been built.</summary>
        public int RebuildCount { get; private set; }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
        }

        public virtual void SetVerticesDirty()
        {
            if (!IsActive()) return;
            m_VertsDirty = true;
            Queue(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            s_RebuildQueue.Remove(this);
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            s_RebuildQueue.Remove(this);
            base.OnDestroy();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            SetVerticesDirty();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            SetAllDirty();
        }

        /// <summary>By default one quad over the rect in the graphic's colour, uv0 from (0,0) to (1,1).</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform.rect;
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        static void Queue(Graphic g)
        {
            if (!s_RebuildQueue.Contains(g)) s_RebuildQueue.Add(g);
        }

        /// <summary>The canvas update: each graphic marked dirty since the last one rebuilds, once.</summary>
        static void RebuildQueued()
        {
            var queued = new List<Graphic>(s_RebuildQueue);
            s_RebuildQueue.Clear();
            foreach (var g in queued)
                if (g != null) g.Rebuild();
        }

        void Rebuild()
        {
            if (!m_VertsDirty) return;
            m_VertsDirty = false;
            UpdateGeometry();
        }

        void UpdateGeometry()
        {
            var vh = new VertexHelper();
            var r = rectTransform.rect;
            if (r.width >= 0f && r.height >= 0f) OnPopulateMesh(vh);
            // Every mesh effect on the object, enabled or not, as Unity does; an effect that is to
            // skip while disabled checks IsActive() itself.
            foreach (var effect in GetComponents<BaseMeshEffect>()) effect.ModifyMesh(vh);
            vh.CopyTo(m_BuiltVertices, m_BuiltIndices);
            RebuildCount++;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] float m_FillAmount = 1f;

        /// <summary>Kept between 0 and 1. Recorded only: the mesh stays the simple quad.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                value = Mathf.Clamp01(value);
                if (m_FillAmount == value) return;
                m_FillAmount = value;
                SetVerticesDirty();
            }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        /// <summary>No font engine here: a text builds no glyphs, so its mesh is empty.</summary>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        /// <summary>Interactable, and no CanvasGroup at or above it turns interaction off.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        /// <summary>In Unity the press shows the pressed look; nothing is drawn here.</summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }

        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        /// <summary>A left-button click on an active, interactable button raises onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            UISystemProfilerApi.AddMarker("Button.onClick", this);
            m_OnClick.Invoke();
        }

        /// <summary>A copy starts with its own event: listeners added in code are not copied, as in Unity.</summary>
        internal override Component CloneComponent()
        {
            var copy = (Button)base.CloneComponent();
            copy.m_OnClick = new ButtonClickedEvent();
            return copy;
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] float m_Value;

        /// <summary>Kept in the default range, 0 to 1.</summary>
        public virtual float value { get { return m_Value; } set { m_Value = Mathf.Clamp01(value); } }
    }

    /// <summary>Changes a Graphic's mesh after it is populated; enabling or disabling it rebuilds the mesh.</summary>
    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected BaseMeshEffect() { }

        protected Graphic graphic { get { return GetComponent<Graphic>(); } }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) graphic.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            if (graphic != null) graphic.SetVerticesDirty();
            base.OnDisable();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>A mesh being built: vertices and a triangle list of indices into them.</summary>
    public class VertexHelper
    {
        readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount { get { return m_Vertices.Count; } }

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Vertices[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Vertices[i] = vertex; }

        public void AddVert(UIVertex v) { m_Vertices.Add(v); }

        /// <summary>A vertex with the default normal (back) and tangent.</summary>
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position;
            v.color = color;
            v.uv0 = uv0;
            m_Vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        /// <summary>Fills the list with the mesh as a triangle list: three vertices per triangle.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var i in m_Indices) stream.Add(m_Vertices[i]);
        }

        /// <summary>Appends a triangle list: every three vertices make one triangle.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            int start = m_Vertices.Count;
            m_Vertices.AddRange(verts);
            for (int i = 0; i + 2 < verts.Count; i += 3) AddTriangle(start + i, start + i + 1, start + i + 2);
        }

        internal void CopyTo(List<UIVertex> vertices, List<int> indices)
        {
            vertices.Clear();
            vertices.AddRange(m_Vertices);
            indices.Clear();
            indices.AddRange(m_Indices);
        }
    }
}
