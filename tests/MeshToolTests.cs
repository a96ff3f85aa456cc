/*
 * Exercises the mesh-combining tools on scenes built in code: small skinned meshes with known
 * vertices, UVs and bone weights, red materials with square RGB24 textures, and bone chains made
 * of nested transforms. Most tests run these through SkinnedMeshCombiner.Shared or an
 * AutoSkinnedMeshCombiner component, then compare the result with values rebuilt from the inputs.
 * Each expected UV is the source UV mapped into the rect that PackTextures gives for the same
 * textures in the same order. Other tests cover cleanup by name, cutting one submesh out of a
 * mesh, and a file logger that dumps meshes into folders stamped to the second.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Assets.Plugins.MobaEditor.Scripts.BasicExtension;
using Assets.Plugins.MobaEditor.Scripts.MeshHelper;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MeshToolTests : SceneTest
    {
        /// <summary>
        /// Attaches with worldPositionStays false, so the new node keeps its identity local pose
        /// under the parent; with a null parent it stays unparented.
        /// </summary>
        static Transform Node(string name, Transform parent = null)
        {
            var t = new GameObject(name).transform;
            if (parent != null) t.SetParent(parent, false);
            return t;
        }

        /// <summary>
        /// Each texture is size by size RGB24 and named tex, and its material is named tex plus
        /// Mat. Every material is red; the first test expects that colour on the combined material
        /// and RGB24 on the atlas.
        /// </summary>
        static Material Mat(string tex, int size)
        {
            var t = new Texture2D(size, size, TextureFormat.RGB24, false) { name = tex };
            return new Material(new Shader("Skin")) { name = tex + "Mat", mainTexture = t, color = Color.red };
        }

        /// <summary>n vertices at (v, 2v, 0), uv (v%2, v/2%2), uv2 half that, bone v/3, then one submesh per triangle list.</summary>
        static Mesh Skinned(int n, params int[][] subMeshes)
        {
            var m = new Mesh { name = "M" + n };
            var v = Enumerable.Range(0, n);
            m.vertices = v.Select(i => new Vector3(i, 2 * i, 0)).ToArray();
            m.uv = v.Select(i => new Vector2(i % 2, i / 2 % 2)).ToArray();
            m.uv2 = v.Select(i => new Vector2(i % 2, i / 2 % 2) * 0.5f).ToArray();
            // Bone index is i/3 with full weight, so vertices 0 to 2 use bone 0 and 3 to 5 use
            // bone 1. A 9-vertex mesh names bones 0 to 2, and a 4-vertex mesh names bones 0 and 1.
            m.boneWeights = v.Select(i => new BoneWeight { boneIndex0 = i / 3, weight0 = 1 }).ToArray();
            // Only two bind poses are set, enough for meshes of up to six vertices; the first test
            // gives its 9-vertex mesh three poses to match bones 0 to 2.
            m.bindposes = new[] { Matrix4x4.Translate(new Vector3(n, 0, 0)), Matrix4x4.Translate(new Vector3(0, n, 0)) };
            m.subMeshCount = subMeshes.Length;
            for (int i = 0; i < subMeshes.Length; i++) m.SetTriangles(subMeshes[i], i);
            return m;
        }

        /// <summary>
        /// rootBone is taken from bones[0], so callers must pass at least one bone.
        /// </summary>
        static SkinnedMeshRenderer Renderer(Transform at, Mesh mesh, Transform[] bones, params Material[] mats)
        {
            var r = at.gameObject.AddComponent<SkinnedMeshRenderer>();
            r.sharedMesh = mesh;
            r.bones = bones;
            r.rootBone = bones[0];
            r.sharedMaterials = mats;
            return r;
        }

        /// <summary>
        /// Maps a 0..1 UV into an atlas rect by linear interpolation. For a rect spanning x 0.5 to
        /// 1 and y 0 to 0.5, uv (1, 0) becomes (1, 0) and uv (0, 1) becomes (0.5, 0.5).
        /// </summary>
        static Vector2 InRect(Rect r, Vector2 uv) => new Vector2(Mathf.LerpUnclamped(r.xMin, r.xMax, uv.x), Mathf.LerpUnclamped(r.yMin, r.yMax, uv.y));

        /// <summary>
        /// Packs the main textures in the given order with no padding and returns one rect per
        /// texture. The expected UVs depend on this layout matching the one behind the combined
        /// mesh's UVs.
        /// </summary>
        static Rect[] Rects(params Material[] mats) =>
            new Texture2D(1, 1).PackTextures(mats.Select(m => (Texture2D)m.mainTexture).ToArray(), 0);

        /// <summary>
        /// Builds a single chain with each named bone a child of the one before, so
        /// GetComponentsInChildren lists the root first and then the bones in the order given.
        /// </summary>
        static Transform Skeleton(string name, params string[] bones)
        {
            var root = Node(name);
            var parent = root;
            foreach (var b in bones) parent = Node(b, parent);
            return root;
        }

        [Fact]
        public void CombineMergesPreparedPartsIntoOneAtlasedSkinnedMesh()
        {
            var source = Node("source");
            var boneRoot = Skeleton("boneRoot", "hip", "spine", "head");
            // Adds a second branch, thigh then foot, after hip, so a depth-first walk below
            // boneRoot gives hip, spine, head, thigh, foot.
            Node("foot", Node("thigh", boneRoot));
            // own holds the same five names in one chain after its root, so own[1..3] are hip,
            // spine, head and own[4..5] are thigh and foot.
            var own = Skeleton("own", "hip", "spine", "head", "thigh", "foot").GetComponentsInChildren<Transform>(true);
            Material a0 = Mat("a0", 64), a1 = Mat("a1", 64), b = Mat("b", 128);
            var meshA = Skinned(9, new[] { 0, 4, 8 }, new[] { 8, 4, 7 });
            meshA.bindposes = new[] { Matrix4x4.Translate(Vector3.right), Matrix4x4.Translate(Vector3.up), Matrix4x4.Translate(Vector3.forward) };
            var rA = Renderer(Node("A", source), meshA, new[] { own[1], own[2], own[3] }, a0, a1);
            // Parts are prepared with one submesh each, as the program does.
            rA.gameObject.AddComponent<AutoSkinnedMeshCombiner>();
            var meshB = Skinned(4, new[] { 0, 1, 2 });
            var rB = Renderer(Node("B", source), meshB, new[] { own[4], own[5] }, b);
            // B is inactive, yet with the third argument true the test expects its four vertices
            // after A's; the inactive-part test passes false and expects such a part left out.
            rB.gameObject.SetActive(false);
            var parts = new[] { rA, rB };
            // Read after the component has merged A's two submeshes, so partA has six vertices,
            // one per index of {0,4,8,8,4,7}, and this is the mesh the combine sees.
            var partA = rA.sharedMesh;

            var result = SkinnedMeshCombiner.Shared.Combine(source, boneRoot, true);

            var mesh = result.Mesh;
            Assert.Equal("CombinedMesh", mesh.name);
            Assert.Equal(1, mesh.subMeshCount);
            Assert.Equal(partA.vertices.Concat(meshB.vertices), mesh.vertices);
            // A's six indices stay 0 to 5, and B's triangle {0,1,2} is shifted by A's vertex count
            // to {6,7,8}.
            Assert.Equal(Enumerable.Range(0, 9), mesh.triangles);
            // Bones are boneRoot's own transforms, each part's in turn, with each part's bind poses.
            Assert.Equal(boneRoot.GetComponentsInChildren<Transform>().Skip(1), result.Bones);
            // Three poses from A and two from B give five, one per bone in result.Bones.
            Assert.Equal(partA.bindposes.Concat(meshB.bindposes), mesh.bindposes);
            // rA.sharedMaterial is now A's own combined material, so A's rect covers that first
            // atlas, and A's UVs, already inside it, are mapped a second time.
            var rects = Rects(rA.sharedMaterial, b);
            for (int v = 0; v < 10; v++)
            {
                // Vertices 0 to 5 come from A and 6 to 9 from B, so v = 7 gives part 1 and i = 1.
                // Bones are checked by name and bind pose because indices are renumbered in the
                // merged list.
                int part = v / 6, i = v % 6;
                var src = part == 0 ? partA : meshB;
                Assert.Equal(InRect(rects[part], src.uv[i]), mesh.uv[v]);
                BoneWeight w = src.boneWeights[i], combined = mesh.boneWeights[v];
                Assert.Equal(parts[part].bones[w.boneIndex0].name, result.Bones[combined.boneIndex0].name);
                Assert.Equal(src.bindposes[w.boneIndex0], mesh.bindposes[combined.boneIndex0]);
                Assert.Equal(w.weight0, combined.weight0);
            }

            Assert.Equal("CombinedMaterial", result.Material.name);
            Assert.Equal(Color.red, result.Material.color);
            var atlas = (Texture2D)result.Material.mainTexture;
            Assert.Equal("CombinedTexture", atlas.name);
            Assert.Equal(TextureFormat.RGB24, atlas.format);
            // Source textures keep their names; only the new atlas is named CombinedTexture.
            Assert.Equal("a0", a0.mainTexture.name);

            var target = new GameObject("target");
            Assert.True(SkinnedMeshCombiner.Shared.CombineAndMakeSkinnedMeshRender(source, boneRoot, target, true));
            var made = target.GetComponent<SkinnedMeshRenderer>();
            var first = made.sharedMaterial;
            Assert.Equal(new[] { "CombinedMaterial" }, made.sharedMaterials.Select(m => m.name));
            Assert.Equal(10, made.sharedMesh.vertexCount);
            Assert.Equal(result.Bones, made.bones);
            var firstMesh = made.sharedMesh;
            var firstAtlas = first.mainTexture;
            // A second call on the same target must destroy the mesh, material and atlas made by
            // the first. Destroyed engine objects compare equal to null, which the next assertion
            // checks.
            SkinnedMeshCombiner.Shared.CombineAndMakeSkinnedMeshRender(source, boneRoot, target, true);
            Assert.True(firstMesh == null && first == null && firstAtlas == null);
            Assert.True(made.sharedMesh != null && made.sharedMaterial != null);
            // Neither call may destroy any source mesh, material or texture.
            Assert.True(partA != null && meshB != null && a0 != null && a0.mainTexture != null && b.mainTexture != null);
        }

        [Fact]
        public void AutoCombinerMergesSubmeshMaterialsOnAwake()
        {
            var go = new GameObject("body");
            Material a0 = Mat("a0", 64), a1 = Mat("a1", 32);
            var mesh = Skinned(4, new[] { 0, 1, 2 }, new[] { 2, 1, 3 });
            var r = Renderer(go.transform, mesh, new[] { go.transform }, a0, a1);

            // The assertions right after AddComponent expect the merge to be finished by then,
            // with no further call.
            go.AddComponent<AutoSkinnedMeshCombiner>();

            var combined = r.sharedMesh;
            Assert.Equal("CombinedMesh", combined.name);
            Assert.Equal(1, combined.subMeshCount);
            // Vertices are no longer shared: each of the six triangle corners gets its own vertex,
            // so the triangles read 0 to 5 and vertex k copies source vertex from[k].
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, combined.triangles);
            var from = new[] { 0, 1, 2, 2, 1, 3 };
            Assert.Equal(from.Select(i => mesh.vertices[i]), combined.vertices);
            Assert.Equal(from.Select(i => mesh.boneWeights[i]), combined.boneWeights);
            var rects = Rects(a0, a1);
            // Corner k belongs to submesh k/3, so the first three UVs map into a0's rect and the
            // last three into a1's.
            Assert.Equal(from.Select((i, k) => InRect(rects[k / 3], mesh.uv[i])), combined.uv);
            Assert.Equal(mesh.bindposes, combined.bindposes);
            // The source mesh keeps its two submeshes, so the result is a new mesh rather than an
            // edit of this one.
            Assert.Equal(2, mesh.subMeshCount);
            var mat = Assert.Single(r.sharedMaterials);
            Assert.Equal("CombinedMaterial", mat.name);
            Assert.Equal("CombinedTexture", mat.mainTexture.name);
        }

        [Fact]
        public void CloneCopiesTheRendererOntoBonesFoundByName()
        {
            var own = Skeleton("own", "hip", "tail", "spine").GetComponentsInChildren<Transform>();
            var boneRoot = Skeleton("boneRoot", "hip", "spine").GetComponentsInChildren<Transform>();
            Material a0 = Mat("a0", 64), a1 = Mat("a1", 64);
            var mesh = Skinned(4, new[] { 0, 1, 2 }, new[] { 2, 1, 3 });
            var r = Renderer(Node("src"), mesh, new[] { own[1], own[2], own[3] }, a0, a1);
            var target = Node("target");

            // Bones are looked up by name under boneRoot[0]: own's chain of hip, tail, spine is
            // matched against hip, spine.
            SkinnedMeshCombiner.Shared.CloneSkinnedMeshRenderer(r, target, boneRoot[0]);

            var clone = target.GetComponent<SkinnedMeshRenderer>();
            // "tail" has no transform under boneRoot; its slot stays empty so "spine" keeps its index.
            Assert.Equal(new[] { boneRoot[1], null, boneRoot[2] }, clone.bones);
            Assert.Contains(EngineLoop.Logs, l => l.Key == LogType.Warning && l.Value == "Bone [tail] not support");
            // The source root bone was own's hip, so the clone's root is the transform of the same
            // name under boneRoot.
            Assert.Same(boneRoot[1], clone.rootBone);
            Assert.Equal("CombinedMesh", clone.sharedMesh.name);
            Assert.Equal(6, clone.sharedMesh.vertexCount);
            Assert.Equal("CombinedMaterial", Assert.Single(clone.sharedMaterials).name);
            // Cloning leaves the source renderer's mesh and both materials as they were.
            Assert.Same(mesh, r.sharedMesh);
            Assert.Equal(new[] { a0, a1 }, r.sharedMaterials);
        }

        [Fact]
        public void CombineLeavesInactivePartsOutAndGivesUntexturedSubmeshesAWhiteRect()
        {
            var source = Node("source");
            var bones = Skeleton("boneRoot", "hip").GetComponentsInChildren<Transform>();
            // This material's texture is a RenderTexture, not a Texture2D, and the expected rects
            // treat it as Texture2D.whiteTexture.
            var rt = new Material(new Shader("Skin")) { mainTexture = new RenderTexture(64, 64, 0) };
            var b = Mat("b", 64);
            Mesh meshA = Skinned(3, new[] { 0, 1, 2 }), meshB = Skinned(4, new[] { 0, 1, 2 });
            Renderer(Node("A", source), meshA, bones, rt);
            Renderer(Node("B", source), meshB, bones, b);
            // C is inactive and the third argument is false, so only A's three UVs and B's four
            // are expected.
            Renderer(Node("C", source), Skinned(5, new[] { 0, 1, 2 }), bones, b).gameObject.SetActive(false);
            var white = Texture2D.whiteTexture;
            var tex = (Texture2D)b.mainTexture;

            var mesh = SkinnedMeshCombiner.Shared.Combine(source, bones[0], false).Mesh;

            var rects = new Texture2D(1, 1).PackTextures(new[] { white, tex }, 0);
            Assert.Equal(meshA.uv.Select(uv => InRect(rects[0], uv)).Concat(meshB.uv.Select(uv => InRect(rects[1], uv))), mesh.uv);

            var go = new GameObject("body");
            var m = Skinned(4, new[] { 0, 1, 2 }, new[] { 2, 1, 3 });
            // The second material has no texture, so its submesh is expected to map into a white
            // rect packed after b's texture.
            var r = Renderer(go.transform, m, new[] { go.transform }, b, new Material(new Shader("Skin")));
            SkinnedMeshCombiner.Shared.CombineMaterialsForSubMeshes(r);
            rects = new Texture2D(1, 1).PackTextures(new[] { tex, white }, 0);
            // Skip(3) drops the corners of the first submesh, leaving the three from triangle
            // {2,1,3}.
            Assert.Equal(new[] { 2, 1, 3 }.Select(i => InRect(rects[1], m.uv[i])), r.sharedMesh.uv.Skip(3));
        }

        [Fact]
        public void OneMaterialIsLeftAloneAndCleanRenderDestroysOnlyCombinedNames()
        {
            var go = new GameObject("single");
            var mat = Mat("a0", 64);
            var mesh = Skinned(4, new[] { 0, 1, 2 }, new[] { 2, 1, 3 });
            var r = Renderer(go.transform, mesh, new[] { go.transform }, mat);
            go.AddComponent<AutoSkinnedMeshCombiner>();
            // With one material there is nothing to merge, so the mesh and material are expected
            // unchanged.
            Assert.Same(mesh, r.sharedMesh);
            Assert.Same(mat, Assert.Single(r.sharedMaterials));

            var combinedMat = Mat("kept", 8);
            combinedMat.name = "CombinedMaterial";
            var keptTex = combinedMat.mainTexture;
            // plain's texture is named CombinedTexture but its material is CombinedTextureMat,
            // while keptTex sits on a CombinedMaterial under the name kept.
            var plain = Mat("CombinedTexture", 8);
            r.sharedMaterials = new[] { combinedMat, plain };
            r.sharedMesh = new Mesh { name = "CombinedMesh" };
            var combinedMesh = r.sharedMesh;
            SkinnedMeshCombiner.Shared.CleanRender(r);
            // Only the material named CombinedMaterial and the mesh named CombinedMesh are
            // expected to be destroyed.
            Assert.True(combinedMat == null && combinedMesh == null);
            // Both textures survive: a combined name on the texture alone, or on its material
            // alone, does not get it destroyed.
            Assert.True(keptTex != null && plain != null && plain.mainTexture != null);
            // A null renderer must not throw.
            SkinnedMeshCombiner.Shared.CleanRender(null);
        }

        [Fact]
        public void GetSubmeshKeepsOnlyTheSubmeshVertices()
        {
            var m = new Mesh();
            var v = Enumerable.Range(0, 10);
            m.vertices = v.Select(i => new Vector3(i, 0, 0)).ToArray();
            m.uv = v.Select(i => new Vector2(i, 1)).ToArray();
            m.uv2 = v.Select(i => new Vector2(i, 2)).ToArray();
            m.normals = v.Select(i => new Vector3(0, i, 0)).ToArray();
            m.tangents = v.Select(i => new Vector4(i, 0, 0, 1)).ToArray();
            m.colors32 = v.Select(i => new Color32((byte)i, 0, 0, 255)).ToArray();
            m.boneWeights = v.Select(i => new BoneWeight { boneIndex0 = i, weight0 = 1 }).ToArray();
            m.subMeshCount = 2;
            m.SetTriangles(new[] { 0, 1, 2 }, 0);
            // Submesh 1 uses vertices 5, 9, 2 and 7, with 9 and 5 used by both of its triangles.
            m.SetTriangles(new[] { 5, 9, 2, 9, 5, 7 }, 1);

            var sub = m.GetSubmesh(1);

            // Kept vertices appear once each, in order of first use in the triangle list.
            var kept = new[] { 5, 9, 2, 7 };
            Assert.Equal(kept.Select(i => m.vertices[i]), sub.vertices);
            Assert.Equal(kept.Select(i => m.uv[i]), sub.uv);
            Assert.Equal(kept.Select(i => m.normals[i]), sub.normals);
            Assert.Equal(kept.Select(i => m.tangents[i]), sub.tangents);
            Assert.Equal(kept.Select(i => m.colors32[i]), sub.colors32);
            Assert.Equal(kept.Select(i => m.boneWeights[i]), sub.boneWeights);
            // Triangles are renumbered to the new order (5→0, 9→1, 2→2, 7→3), so {5,9,2,9,5,7}
            // becomes {0,1,2,1,0,3}.
            Assert.Equal(new[] { 0, 1, 2, 1, 0, 3 }, sub.triangles);
            // A submesh index past the last one or below zero gives null instead of throwing.
            Assert.Null(m.GetSubmesh(2));
            Assert.Null(m.GetSubmesh(-1));

            // The argument bounds how many UV channels are filled. With 2, channel 1 holds uv2 and
            // channel 2 stays null; with 1, channel 1 is null as well.
            var two = m.GetMeshVertices(2);
            Assert.Equal(m.uv2, two.UVS[1]);
            Assert.Null(two.UVS[2]);
            Assert.Null(m.GetMeshVertices(1).UVS[1]);
        }

        [Fact]
        public void DumpWritesNumberedSectionsIntoAStampedFolder()
        {
            var logger = MeshFileStreamLogger.Instance;
            var root = Path.Combine(Application.persistentDataPath, "SCLogger");
            // Records whether SCLogger existed beforehand, so the cleanup removes it only if this
            // test created it.
            bool hadRoot = Directory.Exists(root);
            logger.Reset();
            var mesh = Skinned(3, new[] { 0, 1, 2 });
            string first = null, second = null;
            try
            {
                MeshDumpper.DumpMesh(mesh);
                logger.LogFormat(MeshFileStreamLogger.LoggerCategory.Combine, "combined {0}", 7);
                first = logger.LogRootDir;
                // The folder name is an eight-digit date followed by the time to the second.
                Assert.Matches(@"SCLogger[/\\]Mesh[/\\]\d{8}_\d\d_\d\d_\d\d$", first);
                // Sleeps until just past the next whole second (11 to 1010 ms), so the folder
                // opened after Reset gets a different stamp from the first.
                Thread.Sleep(1010 - DateTime.Now.Millisecond);
                logger.Reset();

                var lines = File.ReadAllLines(Path.Combine(first, "MeshDump"));
                // Takes the lines strictly between one section's begin and end markers; M3 is the
                // name Skinned(3) gave the mesh.
                string[] Section(string name) => lines.SkipWhile(l => l != "Dump mesh " + name + ".begin:M3").Skip(1)
                    .TakeWhile(l => l != "Dump mesh " + name + ".end:M3").ToArray();
                void Numbered(string name, string prefix, string[] items)
                {
                    // Keeps the lines that start with the prefix, a number and a colon, and
                    // expects them numbered from 0 in item order; vertex i prints as i,2i,0.
                    var numbered = Section(name).Where(l => Regex.IsMatch(l, "^" + prefix + @"\d+:")).ToArray();
                    Assert.Equal(items.Select((item, i) => prefix + i + ":" + item), numbered);
                }
                Numbered("vertices", "VERTICES ", new[] { "0,0,0", "1,2,0", "2,4,0" });
                Numbered("boneWeights", "boneWeights", mesh.boneWeights.Select(w => w.ToString()).ToArray());
                // A matrix prints on four lines; its item line starts with its number and first row.
                Numbered("bindposes", "bindposes ", mesh.bindposes.Select(p => p.ToString().Split('\n')[0]).ToArray());
                // Once the lines are joined with newlines, the full multi-line text of bind pose 1
                // must follow its label.
                Assert.Contains("bindposes 1:" + mesh.bindposes[1], string.Join("\n", lines));
                Assert.Equal(new[] { "combined 7" }, File.ReadAllLines(Path.Combine(first, "Combine")));

                logger.LogFormat(MeshFileStreamLogger.LoggerCategory.Combine, "after {0}", "reset");
                second = logger.LogRootDir;
                logger.Reset();
                Assert.NotEqual(first, second);
                // After Reset, logging opens a new stamped folder, and the first folder's Combine
                // file is left as it was.
                Assert.Equal(new[] { "after reset" }, File.ReadAllLines(Path.Combine(second, "Combine")));
                Assert.Equal(new[] { "combined 7" }, File.ReadAllLines(Path.Combine(first, "Combine")));
            }
            finally
            {
                logger.Reset();
                foreach (var dir in new[] { first, second })
                    if (dir != null && Directory.Exists(dir)) Directory.Delete(dir, true);
                if (!hadRoot && Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}
