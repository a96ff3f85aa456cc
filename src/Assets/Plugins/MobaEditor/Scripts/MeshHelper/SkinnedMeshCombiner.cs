/*
 * Merges skinned meshes into one mesh with one material whose main texture is an atlas of the
 * source textures, and rebinds bones by name onto a given bone hierarchy. Every combining entry
 * point starts with Reset, then fills the shared scratch lists in order: renderers, bone name
 * cache, remapped bones, one texture and one vertex marker per submesh. UVs are then rescaled into
 * each submesh's atlas rect. CombineMaterialsForSubMeshes instead flattens the submeshes of a
 * single renderer into one submesh in place. Generated assets carry fixed names, so CleanRender
 * can destroy them before a renderer is refilled.
 */
namespace Assets.Plugins.MobaEditor.Scripts.MeshHelper
{
    using Assets.Plugins.MobaEditor.Scripts.BasicExtension;

    using System.Collections.Generic;
    using UnityEngine;

    public class SkinnedMeshCombiner
    {
        private SkinnedMeshCombiner() { }

        /// <summary>
        /// The only instance, since the constructor is private; its lists are reused, and each
        /// call's Reset clears the state of the previous one.
        /// </summary>
        public static readonly SkinnedMeshCombiner Shared = new SkinnedMeshCombiner();
        /// <summary>
        /// These names mark generated assets. CleanRender destroys any material, texture or mesh
        /// with these names, so a source asset given one of them would be destroyed too.
        /// </summary>
        public static readonly string COMBINED_MESH_NAME = "CombinedMesh";
        public static readonly string COMBINED_TEXTURE_NAME = "CombinedTexture";
        public static readonly string COMBINED_MATERIAL_NAME = "CombinedMaterial";

        /// <summary>
        /// Being readonly and false, the MeshDumpper calls guarded by it do not run.
        /// </summary>
        public static readonly bool EnableLogging = false;

        /// <summary>
        /// Transforms under boneRoot; the name cache keeps only the first one found for each name.
        /// </summary>
        private List<Transform> mSupportBones = new List<Transform>(64);
        private Dictionary<string, Transform> mSupportBoneNameCache = new Dictionary<string, Transform>();

        /// <summary>
        /// Remapped bones of all renderers, concatenated in renderer order, with null where no name
        /// matched.
        /// </summary>
        private List<Transform> mBones = new List<Transform>(1024);
        private List<CombineInstance> mCombineInstances = new List<CombineInstance>(16);
        private List<Texture2D> mTextures = new List<Texture2D>(8);
        private List<SkinnedMeshRenderer> mRenderers = new List<SkinnedMeshRenderer>(16);

        /// <summary>
        /// One entry per combine instance, holding the vertex count of its source mesh; the UV
        /// remap walks these to know when to move to the next atlas rect.
        /// </summary>
        private List<int> mMeshVertexMarkers = new List<int>(4096);
        private List<Vector2> mAtalasUVs = new List<Vector2>(4096);
        private List<int> mAllTriangles = new List<int>(4096);
        private List<int> mTempTriangles = new List<int>(2048);
        private List<Vector2> mTempCombinedMeshUVs = new List<Vector2>(4096);
        private List<int> mSubMeshTriangles = new List<int>(2048);

        /// <summary>
        /// Copies render's mesh and materials onto target's SkinnedMeshRenderer, which is added if
        /// missing. Bones and root bone are swapped for the same-named transforms under boneRoot,
        /// and the copy's submeshes are then merged when it has more than one material.
        /// </summary>
        public void CloneSkinnedMeshRenderer(SkinnedMeshRenderer render, Transform target, Transform boneRoot)
        {
            Reset();
            this.AddSkinedMeshRender(render);
            this.SearchBoneRoot(boneRoot);
            this.ProcessBones();

            var outerSmr = target.GetComponent<SkinnedMeshRenderer>();
            if (null == outerSmr)
            {
                outerSmr = target.gameObject.AddComponent<SkinnedMeshRenderer>();
            }

            if (null != outerSmr)
            {
                outerSmr.sharedMesh = render.sharedMesh;
                outerSmr.bones = this.mBones.ToArray();
                // Null when no transform under boneRoot has the root bone's name.
                outerSmr.rootBone = this.FindSupportBoneWithName(render.rootBone.name);
                outerSmr.sharedMaterials = render.sharedMaterials;
                // This runs its own Reset, which is harmless here because mBones was already
                // copied into outerSmr.bones above.
                this.CombineMaterialsForSubMeshes(outerSmr);
            }
        }

        private void AddSkinedMeshRender(SkinnedMeshRenderer renderer)
        {
            this.mRenderers.Add(renderer);
        }

        private void SearchBoneRoot(Transform boneRoot)
        {
            this.mSupportBones.Clear();
            this.mSupportBoneNameCache.Clear();
            boneRoot.GetComponentsInChildren(this.mSupportBones);

            foreach (var trans in this.mSupportBones)
            {
                // With duplicate names the first transform in GetComponentsInChildren order wins,
                // so every bone of that name maps to it.
                if (!this.mSupportBoneNameCache.ContainsKey(trans.name))
                {
                    this.mSupportBoneNameCache.Add(trans.name, trans);
                }
            }
        }

        private Transform FindSupportBoneWithName(string name)
        {
            Transform trans = null;
            this.mSupportBoneNameCache.TryGetValue(name, out trans);
            return trans;
        }

        /// <summary>
        /// A bone with no same-named transform under boneRoot is left null with a warning, so every
        /// entry keeps the index of its bone in r.bones.
        /// </summary>
        private void ProcessBones()
        {
            this.mBones.Clear();
            foreach (var r in this.mRenderers)
            {
                foreach (var bone in r.bones)
                {
                    var trans = this.FindSupportBoneWithName(bone.name);
                    if (null != trans)
                    {
                        this.mBones.Add(trans);
                    }
                    else
                    {
                        this.mBones.Add(null);
                        Debug.LogWarning(string.Format("Bone [{0}] not support", bone.name));
                    }
                }
            }
        }

        /// <summary>
        /// One texture per submesh, in the order of the vertex markers, so atlas rects follow the
        /// submeshes. A submesh without a material or a Texture2D main texture takes a white one.
        /// </summary>
        private void ProcessTextures()
        {
            this.mTextures.Clear();
            foreach (var r in this.mRenderers)
            {
                var materials = r.sharedMaterials;
                for (var i = 0; i < r.sharedMesh.subMeshCount; ++i)
                {
                    var t2d = i < materials.Length && null != materials[i] ? materials[i].mainTexture as Texture2D : null;
                    this.mTextures.Add(null != t2d ? t2d : Texture2D.whiteTexture);
                }
            }
        }

        private void AddCombineTargetMesh(Mesh curMesh, int subMeshIndex, Transform transfrom)
        {
            var ci = new CombineInstance();
            ci.mesh = curMesh;
            ci.subMeshIndex = subMeshIndex;
            // The marker holds the whole mesh's vertex count, one entry per submesh instance, so
            // markers, instances and mTextures line up one for one.
            this.mMeshVertexMarkers.Add(curMesh.vertexCount);
            // The matrix is stored, but CombineMeshes below is called with useMatrices false, so
            // it is not applied.
            ci.transform = transfrom.localToWorldMatrix;
            this.mCombineInstances.Add(ci);
        }

        private void ProcessCombineInstances(Transform target)
        {
            this.mCombineInstances.Clear();
            this.mMeshVertexMarkers.Clear();
            // Walks renderers and submeshes in the same order as ProcessTextures, so instance k
            // and texture k describe the same submesh.
            foreach (var r in this.mRenderers)
            {
                var mesh = r.sharedMesh;
                for (var i = 0; i < mesh.subMeshCount; ++i)
                {
                    this.AddCombineTargetMesh(mesh, i, r.transform);
                }

                if (EnableLogging)
                {
                    MeshDumpper.DumpMesh(mesh);
                }
            }
        }

        private CombineResult CombineMeshAndTexture()
        {
            // The atlas reuses the format of the first renderer's main texture, or RGBA32 when it
            // is no Texture2D.
            var originMaterial = this.mRenderers[0].sharedMaterial;
            var format = TextureFormat.RGBA32;
            if (null != originMaterial && originMaterial.mainTexture is Texture2D)
            {
                format = (originMaterial.mainTexture as Texture2D).format;
            }

            // PackTextures with padding 0 and its default maximum of 2048 resizes the atlas and
            // returns one rect per texture, in input order, in 0..1 atlas coordinates.
            var texture = new Texture2D(2048, 2048, format, false);
            texture.name = COMBINED_TEXTURE_NAME;
            var mesh = new Mesh();
            mesh.name = COMBINED_MESH_NAME;
            // mergeSubMeshes true yields a single submesh; useMatrices false keeps each mesh's
            // vertices in its own space.
            mesh.CombineMeshes(this.mCombineInstances.ToArray(), true, false);
            var rects = texture.PackTextures(this.mTextures.ToArray(), 0);

            // Remaps UV channels 0 to 3; channels the merged mesh lacks come back empty and are
            // skipped.
            for (var i = 0; i < 4; ++i)
            {
                this.mAtalasUVs.Clear();
                this.mTempCombinedMeshUVs.Clear();
                mesh.GetUVs(i, this.mTempCombinedMeshUVs);
                if (this.mTempCombinedMeshUVs.Count == 0)
                {
                    continue;
                }

                var meshIdx = 0;
                var curMeshMarkerVertexCount = 0;
                for (var j = 0; j < this.mTempCombinedMeshUVs.Count; ++j)
                {
                    var rect = rects[meshIdx];
                    var oriPos = this.mTempCombinedMeshUVs[j];
                    // A UV is placed inside its rect by interpolation. For example, rect x
                    // 0.5..1.0 and u 0.2 give atlas u 0.5 + 0.2 * 0.5 = 0.6.
                    var atalasU = Mathf.LerpUnclamped(rect.xMin, rect.xMax, oriPos.x);
                    var atalasV = Mathf.LerpUnclamped(rect.yMin, rect.yMax, oriPos.y);
                    this.mAtalasUVs.Add(new Vector2(atalasU, atalasV));

                    // Advances to the next rect once j reaches the running total. With markers
                    // [100, 50]: j 99 gives 100, so meshIdx becomes 1 with base 100; j 149 gives
                    // 150, so meshIdx becomes 2 as the loop ends.
                    if (j + 1 >= this.mMeshVertexMarkers[meshIdx] + curMeshMarkerVertexCount)
                    {
                        curMeshMarkerVertexCount += this.mMeshVertexMarkers[meshIdx];
                        ++meshIdx;
                    }
                }

                mesh.SetUVs(i, this.mAtalasUVs);
                this.mAtalasUVs.Clear();
            }

            if (EnableLogging)
            {
                MeshDumpper.DumpMesh(mesh);
            }

            // The copy keeps every setting of the first renderer's first material; only its main
            // texture is swapped for the atlas.
            var material = Object.Instantiate(originMaterial);
            material.name = COMBINED_MATERIAL_NAME;
            material.mainTexture = texture;
            return new CombineResult(mesh, material, this.mBones.ToArray());
        }
        /// <summary>
        /// SearchBoneRoot must come before ProcessBones, which reads the name cache, and textures
        /// and instances are built from the same renderer order so rects match markers. It does not
        /// Reset; the public callers do.
        /// </summary>
        private CombineResult Combine(Transform target, Transform boneRoot)
        {
            this.SearchBoneRoot(boneRoot);
            this.ProcessBones();
            this.ProcessTextures();
            this.ProcessCombineInstances(target);
            return this.CombineMeshAndTexture();
        }

        /// <summary>
        /// Bundles the merged mesh, the atlas material and the remapped bones for a caller to
        /// assign to a renderer.
        /// </summary>
        public class CombineResult
        {
            public readonly Transform[] Bones;
            public readonly Material Material;
            public readonly Mesh Mesh;

            public CombineResult(Mesh mesh, Material material, Transform[] bones)
            {
                this.Mesh = mesh;
                this.Material = material;
                this.Bones = bones;
            }
        }

        /// <summary>
        /// Empties the scratch lists so a call never mixes renderers, bones or markers left by an
        /// earlier call.
        /// </summary>
        private void Reset()
        {
            this.mSupportBoneNameCache.Clear();
            this.mSupportBones.Clear();
            this.mBones.Clear();
            this.mCombineInstances.Clear();
            this.mTextures.Clear();
            this.mRenderers.Clear();
            this.mMeshVertexMarkers.Clear();
            this.mAtalasUVs.Clear();
            this.mTempTriangles.Clear();
            this.mAllTriangles.Clear();
            this.mTempCombinedMeshUVs.Clear();
        }

        /// <summary>
        /// 删除由合并操作创建的图集贴图与合并的Mesh，用于还原原有的SkinnedMeshRenderer
        /// </summary>
        public void CleanRender(SkinnedMeshRenderer render)
        {
            if (null == render)
            {
                return;
            }

            if (render.sharedMaterials != null)
            {
                foreach (var material in render.sharedMaterials)
                {
                    // A texture is destroyed only through a material with the combined name, and
                    // only if it has the combined texture name itself. Passing true lets
                    // DestroyImmediate remove them even when they are assets.
                    if (null != material && material.name == COMBINED_MATERIAL_NAME)
                    {
                        if (null != material.mainTexture && material.mainTexture.name == COMBINED_TEXTURE_NAME)
                        {
                            Object.DestroyImmediate(material.mainTexture, true);
                        }

                        Object.DestroyImmediate(material, true);
                    }
                }
            }

            // The renderer still refers to the destroyed objects afterwards; callers assign new
            // ones straight after.
            if (null != render.sharedMesh && render.sharedMesh.name == COMBINED_MESH_NAME)
            {
                Object.DestroyImmediate(render.sharedMesh, true);
            }
        }

        /// <summary>
        /// Builds the combination from combineSource and writes it into target's
        /// SkinnedMeshRenderer, adding one if missing. It returns false only when Combine returns
        /// null.
        /// </summary>
        public bool CombineAndMakeSkinnedMeshRender(Transform combineSource, Transform boneRoot, GameObject target, bool includeInactive)
        {
            var result = this.Combine(combineSource, boneRoot, includeInactive);
            if (result != null)
            {
                var render = target.GetComponent<SkinnedMeshRenderer>();
                if (null == render)
                {
                    render = target.AddComponent<SkinnedMeshRenderer>();
                }

                // Drops the atlas, material and mesh an earlier run left on this renderer before
                // its references are overwritten.
                this.CleanRender(render);
                render.bones = result.Bones;
                render.sharedMesh = result.Mesh;
                // One material, because the merged mesh has a single submesh.
                render.sharedMaterials = new Material[1] { result.Material };
                return true;
            }

            return false;
        }
        public CombineResult Combine(Transform combineSource, Transform boneRoot, bool includeInactive)
        {
            this.Reset();

            // Every SkinnedMeshRenderer under combineSource is collected, inactive ones only with
            // includeInactive.
            var smrs = combineSource.GetComponentsInChildren<SkinnedMeshRenderer>(includeInactive);
            foreach (var smr in smrs)
            {
                this.AddSkinedMeshRender(smr);
            }

            return this.Combine(combineSource, boneRoot);
        }

        /// <summary>
        /// 将SkinnedMeshRenderer中的子模型合并为一个Mesh，并合并所有材质球中的贴图为图集
        /// </summary>
        public void CombineMaterialsForSubMeshes(SkinnedMeshRenderer sourceRenderer)
        {
            // A single material means there is nothing to merge, so the renderer is left as it is.
            if (sourceRenderer.sharedMaterials != null && sourceRenderer.sharedMaterials.Length == 1)
            {
                return;
            }

            this.Reset();
            var mesh = sourceRenderer.sharedMesh;
            // Only submeshes that have a material are merged. For example, 3 submeshes with 2
            // materials give 2, and the third submesh's triangles are dropped.
            var subMeshCount = Mathf.Min(mesh.subMeshCount, sourceRenderer.sharedMaterials.Length);
            for (var i = 0; i < subMeshCount; ++i)
            {
                var subMaterial = sourceRenderer.sharedMaterials[i];
                // A material without a Texture2D main texture takes a white one, keeping rect i for
                // submesh i.
                var t2d = subMaterial.mainTexture as Texture2D;
                this.mTextures.Add(null != t2d ? t2d : Texture2D.whiteTexture);
            }
            
            // As in CombineMeshAndTexture, the atlas takes the format of the first material's
            // Texture2D, or RGBA32 otherwise.
            var originMaterial = sourceRenderer.sharedMaterials[0];
            var format = TextureFormat.RGBA32;
            if (null != originMaterial && originMaterial.mainTexture is Texture2D)
            {
                format = (originMaterial.mainTexture as Texture2D).format;
            }

            var texture = new Texture2D(2048, 2048, format, false);
            texture.name = COMBINED_TEXTURE_NAME;
            var rects = texture.PackTextures(this.mTextures.ToArray(), 0);

            var origin = mesh.GetMeshVertices(1);
            // combined starts empty with as many UV channels as origin supports.
            var combined = new MeshExtension.Vertices(origin.SupportUVChannels);
            
            this.mAllTriangles.Clear();
            // For each submesh i, each triangle index ti is copied from origin through Add. The
            // returned index has its UVs in every channel moved into rect i and becomes the new
            // triangle index.
            for (var i = 0; i < subMeshCount; ++i)
            {
                this.mTempTriangles.Clear();
                mesh.GetTriangles(this.mTempTriangles, i, false);
                var rect = rects[i];
                combined.ExtendCapacity(this.mTempTriangles.Count);

                foreach (var ti in this.mTempTriangles)
                {
                    var resIdx = combined.Add(origin, ti);
                    for (var j = 0; j < combined.SupportUVChannels; ++j)
                    {
                        var uvs = combined.UVS[j];
                        var uv = uvs[resIdx];
                        uv.x = Mathf.LerpUnclamped(rect.xMin, rect.xMax, uv.x);
                        uv.y = Mathf.LerpUnclamped(rect.yMin, rect.yMax, uv.y);
                        uvs[resIdx] = uv;
                    }

                    this.mAllTriangles.Add(resIdx);
                }
            }

            var combinedMesh = new Mesh();
            combinedMesh.name = COMBINED_MESH_NAME;
            combined.AssignTo(combinedMesh);
            // All triangles go into one submesh, kept in the order of the source submeshes.
            combinedMesh.subMeshCount = 1;
            combinedMesh.SetTriangles(this.mAllTriangles, 0);
            // Bindposes are copied from the source mesh because the renderer keeps its existing
            // bones array.
            combinedMesh.bindposes = mesh.bindposes;
            var material = Object.Instantiate(originMaterial);
            material.mainTexture = texture;
            material.name = COMBINED_MATERIAL_NAME;

            if (EnableLogging)
            {
                MeshDumpper.DumpMesh(combinedMesh);
            }

            // This runs only after the atlas, the material copy and the vertex reads, because it
            // can destroy the renderer's current mesh and materials when they carry the combined
            // names.
            this.CleanRender(sourceRenderer);
            sourceRenderer.sharedMesh = combinedMesh;
            sourceRenderer.sharedMaterials = new Material[1] { material };
        }
    }
}
