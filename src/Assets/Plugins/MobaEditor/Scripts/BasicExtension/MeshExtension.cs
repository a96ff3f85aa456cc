/*
 * Extracts one submesh of a Unity mesh into a standalone Mesh. Vertices holds per-vertex attribute
 * lists: positions, normals, tangents, colors, up to four UV channels and bone weights. GetSubmesh
 * loads these lists from the source mesh into one Vertices. It then walks the submesh's triangle
 * indices and copies each distinct referenced vertex once into a fresh Vertices through Add,
 * remapping the indices as it goes. Finally AssignTo writes the compacted attributes to a new
 * Mesh, and the remapped triangles are set on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Plugins.MobaEditor.Scripts.BasicExtension
{

    public static class MeshExtension
    {

        public class Vertices
        {
            public List<Vector3> Verts { get; private set; } = new List<Vector3>();
            public List<Vector3> Normals { get; private set; } = new List<Vector3>();
            public List<Vector4> Tangents { get; private set; } = new List<Vector4>();
            public List<Color32> Colors { get; private set; } = new List<Color32>();
            /// <summary>
            /// The array has four slots and only the first SupportUVChannels get lists, so the
            /// constructors need a channel count of at most four.
            /// </summary>
            public List<Vector2>[] UVS { get; private set; } = new List<Vector2>[4];
            public List<BoneWeight> BoneWeights { get; private set; } = new List<BoneWeight>();

            public int SupportUVChannels { get; private set; } = 1;

            /// <summary>
            /// Creates empty attribute lists, used as the destination that Add appends to.
            /// </summary>
            public Vertices(int supportUVChannels)
            {
                SupportUVChannels = supportUVChannels;
                for (int i = 0; i < SupportUVChannels; ++i)
                {
                    UVS[i] = new List<Vector2>();
                }
            }

            /// <summary>
            /// Fills each list from the mesh; an attribute list shorter than Verts, such as an
            /// empty one, is later skipped by Copy for the indices it lacks.
            /// </summary>
            public Vertices(Mesh aMesh, int supportUVChannels)
            {
                SupportUVChannels = supportUVChannels;

                int capacity = aMesh.vertexCount;
                aMesh.GetVertices(Verts);

                for (int i = 0; i < SupportUVChannels; ++i)
                {
                    UVS[i] = new List<Vector2>(capacity);
                    aMesh.GetUVs(i, UVS[i]);
                }

                aMesh.GetNormals(Normals);
                aMesh.GetTangents(Tangents);
                aMesh.GetColors(Colors);
                aMesh.GetBoneWeights(BoneWeights);
            }

            /// <summary>
            /// Appends the source element at aIndex, or nothing when that list is null or too
            /// short, so destination attribute lists can end up shorter than Verts.
            /// </summary>
            void Copy<T>(List<T> aDest, List<T> aSource, int aIndex)
            {
                if (aSource == null || aIndex >= aSource.Count)
                    return;

                aDest.Add(aSource[aIndex]);
            }

            /// <summary>
            /// Appends vertex aIndex of aOther and returns its index here, which is the Verts count
            /// before the append: 0 for the first copied vertex, 1 for the next.
            /// </summary>
            public int Add(Vertices aOther, int aIndex)
            {
                int newIndex = Verts.Count;

                Copy(Verts, aOther.Verts, aIndex);

                // Only channels both instances hold are copied, keeping each UV slot index valid
                // for both arrays.
                int minSupport = Mathf.Min(SupportUVChannels, aOther.SupportUVChannels);
                for (int i = 0; i < minSupport; ++i)
                {
                    Copy(UVS[i], aOther.UVS[i], aIndex);
                }

                Copy(Normals, aOther.Normals, aIndex);
                Copy(Tangents, aOther.Tangents, aIndex);
                Copy(Colors, aOther.Colors, aIndex);
                Copy(BoneWeights, aOther.BoneWeights, aIndex);

                return newIndex;
            }

            /// <summary>
            /// Reserves room for more vertices beyond the current count, with a negative value
            /// treated as zero; for example, 10 vertices and more = 5 set capacity 15 on every
            /// list.
            /// </summary>
            public int ExtendCapacity(int more)
            {
                int capacity = Verts.Count + Math.Max(more, 0);
                Verts.Capacity = capacity;
                for (int i = 0; i < SupportUVChannels; ++i)
                {
                    UVS[i].Capacity = capacity;
                }
                Normals.Capacity = capacity;
                Tangents.Capacity = capacity;
                Colors.Capacity = capacity;
                BoneWeights.Capacity = capacity;

                return capacity;
            }

            /// <summary>
            /// Writes positions first, then each held UV channel and the other attributes; bone
            /// weights go through an array because that mesh property takes an array.
            /// </summary>
            public void AssignTo(Mesh aTarget)
            {
                aTarget.SetVertices(Verts);

                for (int i = 0; i < SupportUVChannels; ++i)
                {
                    if (UVS[i] != null)
                    {
                        aTarget.SetUVs(i, UVS[i]);
                    }
                }

                if (Normals != null)
                {
                    aTarget.SetNormals(Normals);
                }

                if (Tangents != null)
                {
                    aTarget.SetTangents(Tangents);
                }

                if (Colors != null)
                {
                    aTarget.SetColors(Colors);
                }

                if (BoneWeights != null)
                {
                    aTarget.boneWeights = BoneWeights.ToArray();
                }
            }
        }

        public static Vertices GetMeshVertices(this Mesh mesh, int supportUVChannels)
        {
            return new Vertices(mesh, supportUVChannels);
        }

        /// <summary>
        /// Returns null for an out-of-range submesh index; otherwise it returns a new Mesh with
        /// only that submesh's triangles and the vertices they use, carrying UV channel 0 only.
        /// </summary>
        public static Mesh GetSubmesh(this Mesh aMesh, int aSubMeshIndex)
        {
            if (aSubMeshIndex < 0 || aSubMeshIndex >= aMesh.subMeshCount)
            {
                return null;
            }

            int[] triangles = aMesh.GetTriangles(aSubMeshIndex);

            Vertices sourceVertices = new Vertices(aMesh, 1);
            Vertices verts = new Vertices(sourceVertices.SupportUVChannels);

            // Maps a source vertex index to its index in verts, so a vertex shared by several
            // triangles is copied once; for example, indices 7,3,9,3,9,12 become 0,1,2,1,2,3.
            Dictionary<int, int> indexMapping = new Dictionary<int, int>();
            int[] newTriangles = new int[triangles.Length];
            for (int i = 0; i < triangles.Length; ++i)
            {
                var index = triangles[i];
                int newIndex;
                if (!indexMapping.TryGetValue(index, out newIndex))
                {
                    newIndex = verts.Add(sourceVertices, index);
                    indexMapping.Add(index, newIndex);
                }

                newTriangles[i] = newIndex;
            }

            Mesh newMesh = new Mesh();
            verts.AssignTo(newMesh);
            // Triangles are set after AssignTo so every remapped index already refers to a vertex
            // present in the new mesh.
            newMesh.triangles = newTriangles;
            return newMesh;
        }

    }
}
