// Stand-in for Unity's Mesh, CombineInstance and BoneWeight, written for the scripts under src/.
// Not the engine's code: a mesh is plain vertex data (positions and their channels, bone weights,
// bind poses, triangles per submesh) with the engine's Get/Set calls and CombineMeshes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Color[] m_Colors = new Color[0];
        Vector2[][] m_UVs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
        BoneWeight[] m_BoneWeights = new BoneWeight[0];
        Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        /// <summary>The MeshFilter this mesh was instanced for by MeshFilter.mesh.</summary>
        internal Component m_InstanceOwner;

        public Mesh() { }

        public int vertexCount { get { return m_Vertices.Length; } }

        /// <summary>
        /// A new vertex count resizes the channels that hold data (new entries are zero), as the
        /// engine's vertex buffer does.
        /// </summary>
        public Vector3[] vertices
        {
            get { return Copy(m_Vertices); }
            set
            {
                m_Vertices = Copy(value);
                int n = m_Vertices.Length;
                Fit(ref m_Normals, n); Fit(ref m_Tangents, n); Fit(ref m_Colors, n); Fit(ref m_BoneWeights, n);
                for (int i = 0; i < 4; i++) Fit(ref m_UVs[i], n);
            }
        }

        public Vector3[] normals { get { return Copy(m_Normals); } set { SetChannel(ref m_Normals, value, "normals"); } }
        public Vector4[] tangents { get { return Copy(m_Tangents); } set { SetChannel(ref m_Tangents, value, "tangents"); } }
        public Color[] colors { get { return Copy(m_Colors); } set { SetChannel(ref m_Colors, value, "colors"); } }
        public Color32[] colors32
        {
            get { return m_Colors.Select(c => (Color32)c).ToArray(); }
            set { SetChannel(ref m_Colors, value?.Select(c => (Color)c).ToArray(), "colors32"); }
        }
        public Vector2[] uv { get { return Copy(m_UVs[0]); } set { SetChannel(ref m_UVs[0], value, "uv"); } }
        public Vector2[] uv2 { get { return Copy(m_UVs[1]); } set { SetChannel(ref m_UVs[1], value, "uv2"); } }
        public BoneWeight[] boneWeights { get { return Copy(m_BoneWeights); } set { SetChannel(ref m_BoneWeights, value, "boneWeights"); } }
        public Matrix4x4[] bindposes { get { return Copy(m_Bindposes); } set { m_Bindposes = Copy(value); } }

        public void GetVertices(List<Vector3> vertices) { Fill(vertices, m_Vertices); }
        public void GetNormals(List<Vector3> normals) { Fill(normals, m_Normals); }
        public void GetTangents(List<Vector4> tangents) { Fill(tangents, m_Tangents); }
        public void GetColors(List<Color32> colors) { Fill(colors, colors32); }
        /// <summary>
        /// This stub keeps four UV channels, so a channel from 4 to 7 throws
        /// IndexOutOfRangeException here, where Unity accepts channels 0 to 7.
        /// </summary>
        public void GetUVs(int channel, List<Vector2> uvs) { Fill(uvs, m_UVs[channel]); }
        public void GetBoneWeights(List<BoneWeight> weights) { Fill(weights, m_BoneWeights); }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }
        public void SetTangents(List<Vector4> inTangents) { tangents = inTangents.ToArray(); }
        public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }
        /// <summary>
        /// As with GetUVs, only channels 0 to 3 exist in this stub. Any other channel throws here,
        /// where Unity accepts up to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { SetChannel(ref m_UVs[channel], uvs.ToArray(), "uv" + channel); }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
            }
        }

        /// <summary>All submeshes' triangles one after another; setting makes one submesh.</summary>
        public int[] triangles
        {
            get { return m_SubMeshes.SelectMany(t => t).ToArray(); }
            set
            {
                if (!CheckIndices(value)) return;
                m_SubMeshes = new List<int[]> { Copy(value) };
            }
        }

        public int[] GetTriangles(int submesh) { return Copy(m_SubMeshes[submesh]); }
        public void GetTriangles(List<int> triangles, int submesh) { Fill(triangles, m_SubMeshes[submesh]); }
        /// <summary>
        /// applyBaseVertex is ignored because submeshes here have no base vertex. The indices come
        /// back as stored.
        /// </summary>
        public void GetTriangles(List<int> triangles, int submesh, bool applyBaseVertex) { GetTriangles(triangles, submesh); }

        /// <summary>
        /// calculateBounds is ignored, since this stub keeps no bounds. Unity recalculates them
        /// when it is true.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (!CheckIndices(triangles)) return;
            m_SubMeshes[submesh] = Copy(triangles);
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) { SetTriangles(triangles.ToArray(), submesh, calculateBounds); }

        /// <summary>Empties the vertex data and the triangles, leaving one empty submesh.</summary>
        public void Clear(bool keepVertexLayout = true)
        {
            // keepVertexLayout is not read. Every channel and the bind poses are emptied either
            // way.
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            for (int i = 0; i < 4; i++) m_UVs[i] = new Vector2[0];
            m_BoneWeights = new BoneWeight[0];
            m_Bindposes = new Matrix4x4[0];
            m_SubMeshes = new List<int[]> { new int[0] };
        }

        /// <summary>
        /// Each instance adds all of its mesh's vertices with their channels (a channel some meshes
        /// lack is zero there, white for colours) and the triangles of its submesh, offset to the
        /// added vertices: all in one submesh when merging, else one submesh per instance. With
        /// useMatrices the instance's transform moves positions, normals and tangents. Each instance
        /// brings its own bones: its mesh's bind poses are appended and its bone indices offset past
        /// all bind poses before it, so a mesh given once per submesh brings them once per submesh.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var tangents = new List<Vector4>();
            var colors = new List<Color>();
            var uvs = new[] { new List<Vector2>(), new List<Vector2>(), new List<Vector2>(), new List<Vector2>() };
            var weights = new List<BoneWeight>();
            var poses = new List<Matrix4x4>();
            var subMeshes = new List<int[]>();
            var merged = new List<int>();
            var meshes = combine.Select(c => c.mesh).Where(m => m != null).ToList();
            bool hasNormals = meshes.Any(m => m.m_Normals.Length > 0), hasTangents = meshes.Any(m => m.m_Tangents.Length > 0);
            bool hasColors = meshes.Any(m => m.m_Colors.Length > 0), hasWeights = meshes.Any(m => m.m_BoneWeights.Length > 0);
            var hasUV = Enumerable.Range(0, 4).Select(i => meshes.Any(m => m.m_UVs[i].Length > 0)).ToArray();

            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null) continue;
                int offset = verts.Count, n = m.vertexCount;
                var matrix = ci.transform;
                var normalMatrix = matrix.inverse.transpose;
                int poseStart = poses.Count;
                poses.AddRange(m.m_Bindposes);
                for (int v = 0; v < n; v++)
                {
                    verts.Add(useMatrices ? matrix.MultiplyPoint3x4(m.m_Vertices[v]) : m.m_Vertices[v]);
                    if (hasNormals)
                    {
                        var normal = m.m_Normals.Length > 0 ? m.m_Normals[v] : Vector3.zero;
                        normals.Add(useMatrices ? normalMatrix.MultiplyVector(normal).normalized : normal);
                    }
                    if (hasTangents)
                    {
                        var t = m.m_Tangents.Length > 0 ? m.m_Tangents[v] : Vector4.zero;
                        if (useMatrices)
                        {
                            var d = matrix.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
                            t = new Vector4(d.x, d.y, d.z, t.w);
                        }
                        tangents.Add(t);
                    }
                    if (hasColors) colors.Add(m.m_Colors.Length > 0 ? m.m_Colors[v] : Color.white);
                    for (int i = 0; i < 4; i++)
                        if (hasUV[i]) uvs[i].Add(m.m_UVs[i].Length > 0 ? m.m_UVs[i][v] : Vector2.zero);
                    if (hasWeights)
                    {
                        var w = m.m_BoneWeights.Length > 0 ? m.m_BoneWeights[v] : new BoneWeight();
                        w.boneIndex0 += poseStart; w.boneIndex1 += poseStart;
                        w.boneIndex2 += poseStart; w.boneIndex3 += poseStart;
                        weights.Add(w);
                    }
                }
                var tris = m.m_SubMeshes[ci.subMeshIndex].Select(t => t + offset).ToArray();
                if (mergeSubMeshes) merged.AddRange(tris); else subMeshes.Add(tris);
            }

            Clear();
            m_Vertices = verts.ToArray();
            m_Normals = normals.ToArray();
            m_Tangents = tangents.ToArray();
            m_Colors = colors.ToArray();
            for (int i = 0; i < 4; i++) m_UVs[i] = uvs[i].ToArray();
            m_BoneWeights = weights.ToArray();
            m_Bindposes = poses.ToArray();
            m_SubMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : subMeshes;
            if (m_SubMeshes.Count == 0) m_SubMeshes.Add(new int[0]);
        }

        internal override Object CloneObject()
        {
            var copy = (Mesh)base.CloneObject();
            copy.m_UVs = m_UVs.Select(Copy).ToArray();
            copy.m_SubMeshes = m_SubMeshes.Select(Copy).ToList();
            copy.m_InstanceOwner = null;
            return copy;
        }

        bool CheckIndices(int[] indices)
        {
            if (indices.All(i => i >= 0 && i < m_Vertices.Length)) return true;
            Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
            return false;
        }

        /// <summary>A channel is empty or one entry per vertex; other sizes are refused with an error, as in the engine.</summary>
        void SetChannel<T>(ref T[] channel, T[] value, string what)
        {
            if (value == null || value.Length == 0) { channel = new T[0]; return; }
            if (value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return;
            }
            channel = Copy(value);
        }

        static void Fit<T>(ref T[] channel, int count)
        {
            if (channel.Length > 0 && channel.Length != count) Array.Resize(ref channel, count);
        }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        static void Fill<T>(List<T> list, IEnumerable<T> values)
        {
            list.Clear();
            list.AddRange(values);
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public struct BoneWeight : IEquatable<BoneWeight>
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;

        public bool Equals(BoneWeight o) =>
            boneIndex0 == o.boneIndex0 && boneIndex1 == o.boneIndex1 && boneIndex2 == o.boneIndex2 && boneIndex3 == o.boneIndex3 &&
            weight0.Equals(o.weight0) && weight1.Equals(o.weight1) && weight2.Equals(o.weight2) && weight3.Equals(o.weight3);
        public override bool Equals(object other) => other is BoneWeight w && Equals(w);
        public override int GetHashCode() => HashCode.Combine(boneIndex0, boneIndex1, boneIndex2, boneIndex3, weight0, weight1, weight2, weight3);
        public static bool operator ==(BoneWeight a, BoneWeight b) => a.Equals(b);
        public static bool operator !=(BoneWeight a, BoneWeight b) => !a.Equals(b);
    }
}
