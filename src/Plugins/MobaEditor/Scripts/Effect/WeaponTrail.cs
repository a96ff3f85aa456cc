/*
 * Builds a ribbon mesh that trails a weapon while the game runs, from the world positions of two
 * transforms sampled each frame. Each Update runs four steps in order: checkAnimator turns the
 * configured per-clip frame windows into normalized times on its first bound frame,
 * checkAnimationClip sets m_IsEmit from whether a listed clip is playing inside its window,
 * createTrail adds a section once the begin point has moved far enough, and updateTrail drops
 * expired sections and rebuilds the mesh. With m_MeshSubdivision on, the mesh comes from a second
 * list in which Catmull-Rom points overwrite placeholder entries. In edit mode Update only looks
 * up a parent Animator.
 */
using System.Collections.Generic;
using Plugins.MobaEditor.Scripts.BasicExtension;
using UnityEngine;

#pragma warning disable 1591
namespace Plugins.MobaEditor.Scripts.Effect
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    [ExecuteInEditMode]
    public class WeaponTrail : MonoBehaviour
    {
        /// <summary>
        /// Seconds a section lives before removal, and also the span over which its colour and U
        /// coordinate fade from start to end.
        /// </summary>
        public float m_LifeTime = 0.25f;

        public float m_MinVertexDistance = 0.1f;
        /// <summary>
        /// Set only in Awake, so changing m_MinVertexDistance during play has no effect; squared so
        /// it can be compared with sqrMagnitude.
        /// </summary>
        private float m_minVertexDistanceSqr;

        /// <summary>
        /// Each section stores this transform's world position as its begin point and
        /// m_EndTransform's as its end point.
        /// </summary>
        public Transform m_BeginTransform;
        public Transform m_EndTransform;

        public Color m_StartColor = Color.white;
        public Color m_EndColor = new Color(1, 1, 1, 0);

        public bool m_MeshSubdivision;

        /// <summary>
        /// When true, m_IsEmit is recomputed every frame from the animator; when false, m_IsEmit is
        /// left as set and drives emission by itself.
        /// </summary>
        public bool m_IsBindAnimationClip;
        public bool m_IsEmit;
        public Animator m_CurrentAnimator;
        /// <summary>
        /// Set once the normalized windows are built, so they are built only on the first bound
        /// frame; OnDestroy resets it.
        /// </summary>
        private bool m_checkCurrentAnimator;

        public int m_EmitClipCount;

        /// <summary>
        /// Parallel lists read at the same index: entry i is a clip name, the animator layer it
        /// plays on, and the first and last frame of emission.
        /// </summary>
        public List<string> m_EmitClipNameL = new List<string>();
        public List<int> m_EmitClipLayerL = new List<int>();
        public List<int> m_EmitStartFrameL = new List<int>();
        public List<int> m_EmitEndFrameL = new List<int>();
        /// <summary>
        /// Normalized-time forms of the frame windows, one entry per clip name, filled by
        /// checkAnimator.
        /// </summary>
        private List<float> m_emitStartNTL = new List<float>();
        private List<float> m_emitEndNTL = new List<float>();
        private List<int> m_foundLayerL = new List<int>();

        private Mesh m_mesh;
        private MeshRenderer m_meshRenderer;

        /// <summary>
        /// Raw sampled sections in creation order, oldest first.
        /// </summary>
        private List<TrailSection> m_baseSectionL = new List<TrailSection>();
        /// <summary>
        /// Used only with subdivision: the new section is added as one placeholder for the first
        /// section and five for each later one, and spline points then overwrite the newest slots.
        /// </summary>
        private List<TrailSection> m_smoothedSectionL = new List<TrailSection>();

        private void Awake()
        {
            // The mesh and squared distance are cached only in play mode, which is why Update and
            // OnDestroy also check isPlaying.
            if (Application.isPlaying)
            {
                m_minVertexDistanceSqr = m_MinVertexDistance * m_MinVertexDistance;
                var mf = transform.GetComponent<MeshFilter>();
                // MeshFilter.mesh gives this object its own mesh instance, which updateTrail
                // rewrites every frame.
                m_mesh = mf.mesh;
                m_meshRenderer = transform.GetComponent<MeshRenderer>();
            }
        }

        private void OnDestroy()
        {
            if (Application.isPlaying)
            {
                m_checkCurrentAnimator = false;
                m_emitStartNTL?.Clear();
                m_emitEndNTL?.Clear();
                m_foundLayerL?.Clear();
                if (m_mesh != null)
                {
                    m_mesh.Clear();
                    // The instance that .mesh made in Awake is this trail's own to destroy.
                    Destroy(m_mesh);
                }
                m_baseSectionL?.Clear();
                m_smoothedSectionL?.Clear();
            }
        }

        private void Update()
        {
            if (Application.isPlaying)
            {
                // Order matters: the windows must exist before the clip check reads them, and
                // emission must be decided before a section is added.
                checkAnimator();
                checkAnimationClip();
                createTrail(Time.time);
                updateTrail(Time.time, Time.deltaTime);
            }
            else
            {
                if (m_CurrentAnimator == null)
                {
                    // In edit mode the parent Animator is looked up, so the field is already
                    // filled when play starts.
                    m_CurrentAnimator = transform.GetComponentInParent<Animator>();
                }
            }
        }

        private void checkAnimator()
        {
            if (!m_IsBindAnimationClip)
            {
                return;
            }
            if (m_CurrentAnimator == null)
            {
                m_CurrentAnimator = transform.GetComponentInParent<Animator>();
            }
            if (!m_checkCurrentAnimator)
            {
                m_checkCurrentAnimator = true;
                m_emitStartNTL.Clear();
                m_emitEndNTL.Clear();
                // Frames become normalized time by dividing by the clip's frame count. Example: a
                // 1-second clip at 30 fps has 30 frames, so frames 6 to 15 become 0.2 to 0.5.
                for (var i = 0; i < m_EmitClipNameL.Count; i++)
                {
                    var name = m_EmitClipNameL[i];
                    var clip = m_CurrentAnimator.GetAnimationClipByClipName(name);
                    if (clip == null)
                    {
                        Debug.LogErrorFormat("控制器中没有叫 {0} 的动画片段", name);
                        // A window that never matches keeps these lists in step with m_EmitClipNameL.
                        m_emitStartNTL.Add(float.NaN);
                        m_emitEndNTL.Add(float.NaN);
                        continue;
                    }
                    var totolFrame = clip.frameRate * clip.length;
                    var startNormalizedTime = m_EmitStartFrameL[i] / totolFrame;
                    var endNormalizedTime = m_EmitEndFrameL[i] / totolFrame;
                    m_emitStartNTL.Add(startNormalizedTime);
                    m_emitEndNTL.Add(endNormalizedTime);
                }
            }
        }

        private void checkAnimationClip()
        {
            if (!m_IsBindAnimationClip)
            {
                return;
            }

            var foundIndex = -1;

            for (var i = 0; i < m_EmitClipNameL.Count; i++)
            {
                var name = m_EmitClipNameL[i];
                var layer = m_EmitClipLayerL[i];
                // Each entry is tested against the clips now playing on its own layer, and the
                // first matching entry index wins.
                var clipInfoA = m_CurrentAnimator.GetCurrentAnimatorClipInfo(layer);
                foreach (var clipInfo in clipInfoA)
                {
                    if (clipInfo.clip.name == name)
                    {
                        foundIndex = i;
                        break;
                    }
                }
                if (foundIndex >= 0)
                {
                    break;
                }
            }

            // Cleared on every bound frame, so emission stops as soon as no listed clip is playing
            // or time leaves the window.
            m_IsEmit = false;
            if (foundIndex >= 0)
            {
                var layer = m_EmitClipLayerL[foundIndex];
                var asi = m_CurrentAnimator.GetCurrentAnimatorStateInfo(layer);
                // normalizedTime counts completed loops in its integer part, so after the first
                // loop of a looping state it exceeds 1 and a window inside 0 to 1 no longer
                // matches.
                var curNTime = asi.normalizedTime;
                var emitStartNTime = m_emitStartNTL[foundIndex];
                var emitEndNTime = m_emitEndNTL[foundIndex];
                // Both ends are inclusive; the NaN window of a missing clip fails both
                // comparisons.
                if (curNTime >= emitStartNTime && curNTime <= emitEndNTime)
                {
                    m_IsEmit = true;
                }
            }
        }

        private void createTrail(float currentTime)
        {
            if (!m_IsEmit)
            {
                return;
            }

            var beginPosition = m_BeginTransform.position;
            var endPosition = m_EndTransform.position;

            // Movement is measured from the newest section's begin point only; the end point is
            // not checked.
            var sqrDistance = 0.0f;
            if (m_baseSectionL.Count > 0)
            {
                sqrDistance = (m_baseSectionL[m_baseSectionL.Count - 1].BeginPoint - beginPosition).sqrMagnitude;
            }

            // The first section is always added, later ones only after the begin point moves more
            // than m_MinVertexDistance. Example: a minimum of 0.1 gives 0.01 squared, so a move of
            // 0.05 (0.0025 squared) adds nothing.
            if (m_baseSectionL.Count == 0 || sqrDistance > m_minVertexDistanceSqr)
            {
                var trailSection = new TrailSection();
                trailSection.BeginPoint = beginPosition;
                trailSection.EndPoint = endPosition;
                trailSection.CreateTime = currentTime;
                m_baseSectionL.Add(trailSection);

                if (m_MeshSubdivision)
                {
                    // n base sections make 1 + 5(n-1) slots, so 4 sections give 16.
                    if (m_baseSectionL.Count == 1)
                    {
                        m_smoothedSectionL.Add(trailSection);
                    }
                    else if (m_baseSectionL.Count > 1)
                    {
                        for (int i = 0; i < 5; ++i)
                        {
                            m_smoothedSectionL.Add(trailSection);
                        }
                    }

                    // A Catmull-Rom segment needs four base sections; until then the slots keep
                    // the raw section.
                    if (m_baseSectionL.Count >= 4)
                    {
                        var arrayBeginPoint = new Vector3[4];
                        arrayBeginPoint[0] = m_baseSectionL[m_baseSectionL.Count - 4].BeginPoint;
                        arrayBeginPoint[1] = m_baseSectionL[m_baseSectionL.Count - 3].BeginPoint;
                        arrayBeginPoint[2] = m_baseSectionL[m_baseSectionL.Count - 2].BeginPoint;
                        arrayBeginPoint[3] = m_baseSectionL[m_baseSectionL.Count - 1].BeginPoint;
                        // Begin and end points are splined separately from the same four newest
                        // sections, and the two results are read at the same index below.
                        var catmulPointBegin = Interpolate.NewCatmullRom(arrayBeginPoint, 4, false);

                        var arrayEndPoint = new Vector3[4];
                        arrayEndPoint[0] = m_baseSectionL[m_baseSectionL.Count - 4].EndPoint;
                        arrayEndPoint[1] = m_baseSectionL[m_baseSectionL.Count - 3].EndPoint;
                        arrayEndPoint[2] = m_baseSectionL[m_baseSectionL.Count - 2].EndPoint;
                        arrayEndPoint[3] = m_baseSectionL[m_baseSectionL.Count - 1].EndPoint;
                        var catmulPointEnd = Interpolate.NewCatmullRom(arrayEndPoint, 4, false);

                        var catmulPointBeginL = new List<Vector3>(catmulPointBegin);
                        var catmulPointEndL = new List<Vector3>(catmulPointEnd);

                        // Times for the spline points are spread linearly from the oldest to the
                        // newest of the four sections.
                        var smoothedBeginTime = m_baseSectionL[m_baseSectionL.Count - 4].CreateTime;
                        var smoothedEndTime = m_baseSectionL[m_baseSectionL.Count - 1].CreateTime;

                        for (int i = 0; i < catmulPointBeginL.Count; ++i)
                        {
                            // Spline points fill the tail of the slot list in order, and indexes
                            // outside the list are skipped. Example: 16 slots and 5 points write
                            // slots 11 to 15.
                            var findIndex = m_smoothedSectionL.Count - (catmulPointBeginL.Count - i);
                            if (findIndex > -1 && findIndex < m_smoothedSectionL.Count)
                            {
                                var smoothedTrailSection = new TrailSection();
                                smoothedTrailSection.BeginPoint = catmulPointBeginL[i];
                                smoothedTrailSection.EndPoint = catmulPointEndL[i];
                                // Example: times 1.0 and 1.3 with 5 points give 1.0, 1.06, 1.12,
                                // 1.18 and 1.24, since i / Count never reaches 1.
                                smoothedTrailSection.CreateTime = Mathf.Lerp(smoothedBeginTime, smoothedEndTime, (float)i / catmulPointBeginL.Count);
                                m_smoothedSectionL[findIndex] = smoothedTrailSection;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every section older than m_LifeTime from the given list; matches are collected
        /// first because a list cannot be changed while foreach walks it.
        /// </summary>
        private void removeOldSection(float currentTime, List<TrailSection> tsList)
        {
            var removeSectionTsL = new List<TrailSection>();
            foreach (var ts in tsList)
            {
                if (currentTime > ts.CreateTime + m_LifeTime)
                {
                    removeSectionTsL.Add(ts);
                }
            }
            foreach (var ts in removeSectionTsL)
            {
                tsList.Remove(ts);
            }
        }

        private void updateTrail(float currentTime, float deltaTime)
        {
            // The mesh is cleared every frame, so it stays empty while fewer than two sections
            // remain.
            m_mesh.Clear();

            removeOldSection(currentTime, m_baseSectionL);
            removeOldSection(currentTime, m_smoothedSectionL);

            var actualSectionL = m_MeshSubdivision ? m_smoothedSectionL : m_baseSectionL;

            if (actualSectionL.Count < 2)
            {
                return;
            }

            // Two vertices per section: the begin point at the even index and the end point at the
            // odd one.
            var vertices = new Vector3[actualSectionL.Count * 2];
            var colors = new Color[actualSectionL.Count * 2];
            var uvs = new Vector2[actualSectionL.Count * 2];

            // Sections hold world points; converting them to this object's local space keeps the
            // ribbon where it was sampled even as the object moves.
            var toLocal = transform.worldToLocalMatrix;

            for (int i = 0; i < actualSectionL.Count; ++i)
            {
                var section = actualSectionL[i];

                var time = 0.0f;
                if (i != actualSectionL.Count - 1)
                {
                    // The newest section, the last, stays at 0, which keeps the start colour. Others
                    // fade with age. Example: lifetime 0.25 and age 0.1 give 0.4.
                    time = Mathf.Clamp01((currentTime - section.CreateTime) / m_LifeTime);
                }

                vertices[i * 2 + 0] = toLocal.MultiplyPoint(section.BeginPoint);
                vertices[i * 2 + 1] = toLocal.MultiplyPoint(section.EndPoint);
                // U follows section age, and V runs from 0 on the begin edge to 1 on the end edge.
                uvs[i * 2 + 0] = new Vector2(time, 0);
                uvs[i * 2 + 1] = new Vector2(time, 1);

                var color = Color.Lerp(m_StartColor, m_EndColor, time);
                colors[i * 2] = color;
                colors[i * 2 + 1] = color;
            }

            var triangles = new int[(actualSectionL.Count - 1) * 2 * 3];                            //(section个数-1)*矩形个数*两个三角形的顶点数
            // Each adjacent pair of sections forms a quad of two triangles sharing vertices i*2+1
            // and i*2+2. Example: 3 sections give 6 vertices and triangles 0,1,2 / 2,1,3 / 2,3,4 /
            // 4,3,5.
            for (var i = 0; i < triangles.Length / 6; ++i)
            {
                triangles[i * 6] = i * 2;
                triangles[i * 6 + 1] = i * 2 + 1;
                triangles[i * 6 + 2] = i * 2 + 2;

                triangles[i * 6 + 3] = i * 2 + 2;
                triangles[i * 6 + 4] = i * 2 + 1;
                triangles[i * 6 + 5] = i * 2 + 3;
            }

            // The mesh was cleared above, and vertices are set before triangles so every new index
            // refers to a vertex that exists.
            m_mesh.vertices = vertices;
            m_mesh.colors = colors;
            m_mesh.uv = uvs;
            m_mesh.triangles = triangles;
        }
    }
}
