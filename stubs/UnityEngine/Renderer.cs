// Stand-in for Unity's renderers and mesh filter (Renderer, MeshRenderer, SkinnedMeshRenderer,
// MeshFilter, TrailRenderer, ParticleSystemRenderer), written for the scripts under src/. Not the
// engine's code: nothing is drawn; a renderer keeps what scripts set on it, and hands out
// per-renderer material and mesh copies as the engine does.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { SetFirst(value); }
        }

        /// <summary>The first material, replaced on first get by a copy of its own for this renderer.</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null) return null;
                if (m_Materials[0].m_InstanceOwner != this) SetFirst(Instanced(m_Materials[0]));
                return m_Materials[0];
            }
            set { SetFirst(value); }
        }

        /// <summary>All materials, each replaced on first get by a copy of its own for this renderer.</summary>
        public Material[] materials
        {
            get
            {
                var own = (Material[])m_Materials.Clone();
                for (int i = 0; i < own.Length; i++)
                    if (own[i] != null) own[i] = Instanced(own[i]);
                m_Materials = own;
                return (Material[])own.Clone();
            }
            set { sharedMaterials = value; }
        }

        Material Instanced(Material m)
        {
            if (m.m_InstanceOwner == this) return m;
            var copy = Instantiate(m);
            copy.name = m.name + " (Instance)";
            copy.m_InstanceOwner = this;
            return copy;
        }

        // The array is replaced, never changed in place: a cloned renderer may share it.
        void SetFirst(Material value)
        {
            if (m_Materials.Length == 0) m_Materials = new[] { value };
            else { m_Materials = (Material[])m_Materials.Clone(); m_Materials[0] = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] m_Bones = new Transform[0];

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }

        public Transform[] bones
        {
            get { return (Transform[])m_Bones.Clone(); }
            set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// This filter's own mesh: on first get a copy of the shared mesh (or a new empty one), which
        /// then is the shared mesh too. A mesh assigned here is taken as the filter's own.
        /// </summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && sharedMesh.m_InstanceOwner == this) return sharedMesh;
                Mesh own;
                if (sharedMesh != null)
                {
                    own = Instantiate(sharedMesh);
                    own.name = sharedMesh.name + " Instance";
                }
                else own = new Mesh();
                own.m_InstanceOwner = this;
                sharedMesh = own;
                return own;
            }
            set
            {
                sharedMesh = value;
                if (value != null) value.m_InstanceOwner = this;
            }
        }
    }

    public class TrailRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }
}
