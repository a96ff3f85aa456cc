/*
 * Draws planar shadows for registered objects. A second camera, kept in step with the main camera,
 * draws each nearby object's body renderers with a tinted material into a render texture. A mesh
 * with one quad per object, drawn by the main camera through its own command buffer, samples that
 * texture. Each LateUpdate pass syncs the shadow camera and rebuilds the entry list from the
 * registered objects inside the visibility box. It redraws the shadow buffer on change, renders
 * the shadow camera, and then rebuilds the quad mesh. Start sets up the texture and buffers, and
 * disabling or destroying releases them.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System.Linq;


public class ShadowGenerator : MonoBehaviour
{
    /// <summary>
    /// Static, so every generator reads the same registrations, and they outlive any one generator.
    /// </summary>
    public static LinkedList<GameObject> renderObject = new LinkedList<GameObject>() ;
    public static readonly string shadowGeneratorPath = "scenecommon/prefab/ShadowGenerator";

    [HideInInspector]
    public Camera shadowCamera ;
    private Camera bindingCamera = null;

    [HideInInspector]
    public Material shadowMat;

    [HideInInspector]
    public Material blurMat;

    private CommandBuffer shadowCommandBuffer;
    private CommandBuffer mainShadowCommandBuffer;

    [HideInInspector]
    public RenderTexture textureOrginal;

    [HideInInspector]
    public GameObject shadowQuadObj;
    [HideInInspector]
    public MeshRenderer shadowQuad;
    [HideInInspector]
    public MeshFilter shadowMesh;
    Vector3[] shadowVertexs = null;
    int[] shadowIndices = null;

    
    /// <summary>
    /// Entries taken out of RenderList wait here with their materials, and GenerateRenderObj reuses
    /// them before creating new ones.
    /// </summary>
    private LinkedList<RenderObject> RenderCacheList = new LinkedList<RenderObject>();

    /// <summary>
    /// Entries that currently cast shadows, in draw order. When any alpha changes, fully opaque
    /// entries move to the front.
    /// </summary>
    private  LinkedList<RenderObject> RenderList = new LinkedList<RenderObject>() ;
    /// <summary>
    /// The point where the shadow camera's forward ray meets the ground. It is the origin of the
    /// visibility box and of its gizmo.
    /// </summary>
    private Vector3 shadowQuadPosition = new Vector3() ;

    private Color shadowColor = Color.black;

    [Range(0.0f, 80.0f)]
    public float ShadowDirectionScaleX = 15.0f;

    [Range(0.0f, 80.0f)]
    public float ShadowDirectionScaleZ = 30.0f;

    [Range(0.0f, 3.0f)]
    public float ShadowStrength = 1.0f;

    public float quadHalfWidth = 1.0f;
    public float distance = 50.0f;
    int noShadowLayer;

    public List<GameObject> DefaultRenderObj = new List<GameObject>();

    public Vector2 maxRenderVerticalRange = new Vector2(-5.0f, 15.0f);
    public Vector2 maxRenderHorizontalRange = new Vector2(-10, 10);

    float renderTime;
    /// <summary>
    /// delta is never assigned in this class, so it stays 0, and LateUpdate does its full pass
    /// every frame.
    /// </summary>
    float delta;
    bool started;

    private float lightscalez = 1.0f;
    private float lightscalex = 1.0f;

    /// <summary>
    /// Horizontal shift of a shadow per unit of object height, set by CalculateLightScale.
    /// </summary>
    private Vector3 lightOffset = Vector3.one ; 
    /// <summary>
    /// The y given to every shadow quad vertex.
    /// </summary>
    private float shadowheight = 0.2f;
    
    private void CalculateLightScale()
    {
        if (Camera.main != null)
        {
            // The downward component is fixed at -30, so the two scales only set the slant. With X
            // 15 and Z 30 the direction normalizes to (1/3, -2/3, 2/3), which gives lightscalex
            // -0.5 and lightscalez -1. Both flip sign when the main camera faces -z.
            Vector3 worldLightDir = new Vector3(ShadowDirectionScaleX , -30.0f ,ShadowDirectionScaleZ).normalized;
            float worldDotY = Vector3.Dot(worldLightDir, Vector3.down);
            float worldDotZ = Vector3.Dot(worldLightDir, Vector3.back);
            float worldDotX = Vector3.Dot(worldLightDir, Vector3.left);

            if (!Mathf.Approximately(worldDotY , 0.0f))
            {
                float zsign = Mathf.Sign(Camera.main.transform.forward.z);
                lightscalez = worldDotZ / worldDotY;
                lightscalex = worldDotX / worldDotY;

                lightOffset.x = lightscalex * zsign;
                lightOffset.y = 0.0f;
                lightOffset.z = lightscalez * zsign;
            }
        }
    }

    /// <summary>
    /// Registers an object with every generator. A repeat call has no effect.
    /// </summary>
    public static void AddRenderObject(GameObject obj)
    {
        if (!renderObject.Contains(obj))
        {
            renderObject.AddLast(obj);
        }
    }

    /// <summary>
    /// Each generator drops the matching entry on its next pass.
    /// </summary>
    public static void RemoveRenderObject(GameObject obj)
    {
        renderObject.Remove(obj);
    }
    private void UpdateQuad()
    {
        if (shadowQuad != null && shadowMesh != null)
        {
            // With no entries, the quad is hidden and the main buffer is emptied. The enabled flag
            // tracks whether that buffer holds the quad draw, so the two are always switched
            // together.
            if (RenderList.Count == 0)
            {
                if (shadowQuad.enabled)
                {
                    shadowQuad.enabled = false;
                    mainShadowCommandBuffer.Clear();
                }
                return;
            }

            if (!shadowQuad.enabled)
            {
                mainShadowCommandBuffer.DrawRenderer(shadowQuad, shadowQuad.material);
                shadowQuad.enabled = true;
            }
            // The arrays are rebuilt only when the entry count changes. Each entry owns 4 vertices
            // and 6 indices.
            if (shadowVertexs != null && shadowVertexs.Length != RenderList.Count * 4)
            {
                shadowVertexs = null;
                shadowIndices = null;
            }

            var it = RenderList.First;
            int count = 0;

            if (shadowVertexs == null)
            {
                shadowVertexs = new Vector3[RenderList.Count * 4];
            }

            if (shadowIndices == null)
            {
                shadowIndices = new int[RenderList.Count * 6];
            }

            while (it != null)
            {
                var itNext = it.Next;
                var obj = it.Value.body;

                if (obj == null)
                {
                    it = itNext;
                    continue;
                }
                // All four corners start at the object's position relative to the quad, pushed
                // along lightOffset in proportion to its height. Taller objects therefore cast
                // shadows further from their base.
                shadowVertexs[count * 4 ] = shadowVertexs[count * 4 + 1] = shadowVertexs[count * 4 + 2] = shadowVertexs[count * 4 + 3] = obj.transform.position - shadowQuad.transform.position + lightOffset * obj.transform.position.y;

                Vector3 forward = Camera.main.transform.forward;
                // Corners sit at fractions of this span. With half width 1, scale 1 and the camera
                // facing +z, x runs from +0.33 to -0.67 and z from +0.3 to -0.7, a 1 by 1 square.
                // Facing -z mirrors it.
                float rangeMinXZ = quadHalfWidth * it.Value.quadWidhtScale * Mathf.Sign(forward.z);
                shadowVertexs[count * 4].x += rangeMinXZ * 0.33f;
                shadowVertexs[count * 4].y = shadowheight;
                shadowVertexs[count * 4].z += rangeMinXZ * 0.3f;

                shadowVertexs[count * 4 + 1].x -= rangeMinXZ * 0.67f;
                shadowVertexs[count * 4 + 1].y = shadowheight;
                shadowVertexs[count * 4 + 1].z += rangeMinXZ * 0.3f;

                shadowVertexs[count * 4 + 2].x += rangeMinXZ * 0.33f;
                shadowVertexs[count * 4 + 2].y = shadowheight;
                shadowVertexs[count * 4 + 2].z -= rangeMinXZ * 0.7f;

                shadowVertexs[count * 4 + 3].x -= rangeMinXZ * 0.67f;
                shadowVertexs[count * 4 + 3].y = shadowheight;
                shadowVertexs[count * 4 + 3].z -= rangeMinXZ * 0.7f;

                // Two triangles, (1,0,2) and (1,2,3), cover each entry's four corners.
                shadowIndices[count * 6] = 1 + count * 4;
                shadowIndices[count * 6 + 1] = count * 4;
                shadowIndices[count * 6 + 2] = 2 + count * 4;

                shadowIndices[count * 6 + 3] = 1 + count * 4;
                shadowIndices[count * 6 + 4] = 2 + count * 4;
                shadowIndices[count * 6 + 5] = 3 + count * 4;
                ++count;
                    it = itNext;
            }
            // Slots left by skipped entries are zeroed, so they draw nothing of an earlier frame.
            System.Array.Clear(shadowVertexs, count * 4, shadowVertexs.Length - count * 4);
            System.Array.Clear(shadowIndices, count * 6, shadowIndices.Length - count * 6);
            // Clearing first lets the vertex array shrink without the old triangles pointing at
            // vertices that no longer exist.
            shadowMesh.mesh.Clear();
            
            shadowMesh.mesh.vertices = shadowVertexs;
            shadowMesh.mesh.triangles = shadowIndices;
        }
    }
    /// <summary>
    /// Releases both command buffers and the render texture, and destroys every per-object
    /// material. Of the shared static list, only this generator's DefaultRenderObj are taken out.
    /// </summary>
    private void Clear()
    {
        if (shadowCamera != null)
        {
            shadowCamera.RemoveAllCommandBuffers();
            shadowCamera.targetTexture = null;
        }
        if (textureOrginal != null)
        {
            RenderTexture.ReleaseTemporary(textureOrginal);
            textureOrginal = null;
        }
        if (shadowCommandBuffer != null)
        {
            shadowCommandBuffer.Release();
            shadowCommandBuffer = null;
        }
        if (Camera.main != null && mainShadowCommandBuffer != null)
        {
            Camera.main.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, mainShadowCommandBuffer);
        }

        if (mainShadowCommandBuffer != null)
        {
            mainShadowCommandBuffer.Release();
            mainShadowCommandBuffer = null;
        }
        {
            var it = RenderList.First;
            while (it != null)
            {

                var itNext = it.Next;
                DestroyImmediate(it.Value.mat);
                it = itNext;
            }
        }
        RenderList.Clear();

        {
            var it = RenderCacheList.First;
            while (it != null)
            {
                var itNext = it.Next;
                DestroyImmediate(it.Value.mat);
                it = itNext;
            }
        }
        RenderCacheList.Clear();
        for (int i = 0; i < DefaultRenderObj.Count; ++i)
        {
            renderObject.Remove(DefaultRenderObj[i]);
        }
    }
    private void CopyCamera()
    {
        if (textureOrginal == null)
        {
            // The texture matches the screen, capped at 1280 wide with the aspect kept. For
            // example, a 1920×1080 screen gives 1280×720.
            int width = Screen.width * 4 / 4;
            int height = Screen.height * 4 / 4;
            if (width > 1280)
            {
                width = 1280;
                height = 1280 * Screen.height / Screen.width;
            }
            textureOrginal = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 1);
            textureOrginal.name = "ShadowOriginal";
        }

        if (shadowQuad != null)
        {
            // The same texture fills both slots of the quad material.
            shadowQuad.material.SetTexture("_MainTex", textureOrginal) ;
            shadowQuad.material.SetTexture("_BlurTex", textureOrginal);
            shadowQuad.material.SetFloat("_AlphaStrength" , ShadowStrength);
        }
        
        if (shadowMat != null)
        {
            shadowMat.SetFloat("_DirectionScaleX", ShadowDirectionScaleX);
            shadowMat.SetFloat("_DirectionScaleZ", ShadowDirectionScaleZ);
        }

        if (blurMat != null)
        {
            // distance is scaled down for the blur material, so 50 becomes 0.05.
            blurMat.SetFloat("_Distance", distance * 0.001f);
        }

        if (shadowCamera != null)
        {
            // Whichever camera is main at this moment becomes the one UpdateCamera follows.
            bindingCamera = Camera.main;

            // The buffers are created once and kept until Clear releases them, so later Start
            // calls do not attach duplicates.
            if (shadowCommandBuffer == null)
            {
                shadowCommandBuffer = new CommandBuffer();
                shadowCommandBuffer.name = "ShadowGenerator";
                shadowCamera.AddCommandBuffer(CameraEvent.BeforeImageEffects, shadowCommandBuffer);
            }
        }

        if (mainShadowCommandBuffer == null)
        {
            mainShadowCommandBuffer = new CommandBuffer();
            mainShadowCommandBuffer.name = "MainShadow";
            mainShadowCommandBuffer.DrawRenderer(shadowQuad, shadowQuad.material);
            // UpdateQuad keeps the quad enabled exactly while this buffer holds its draw.
            shadowQuad.enabled = true;
            Camera.main.AddCommandBuffer(CameraEvent.BeforeImageEffects, mainShadowCommandBuffer);
        }
    }
    private void UpdateCamera()
    {
        if (shadowCamera != null && bindingCamera != null)
        {
            shadowCamera.transform.position = bindingCamera.transform.position;
            if (shadowQuadObj != null)
            {
                shadowQuadPosition = shadowCamera.transform.position;
                // The small addend keeps the division finite for a level camera. Looking 45° down
                // from y 10, dot ≈ 0.708, and the quad lands about 14.1 units along forward, near
                // y 0.
                float dot = Vector3.Dot(shadowCamera.transform.forward, Vector3.down) + 0.001f;
                shadowQuadPosition = shadowCamera.transform.position + shadowCamera.transform.forward * (shadowCamera.transform.position.y  / dot);
                shadowQuadObj.transform.position = shadowQuadPosition;
            }
            // CopyFrom overwrites everything. The shadow camera's own mask, clear flags and
            // background are saved and restored, and its target and render options are set again
            // afterwards.
            int mask = shadowCamera.cullingMask;
            CameraClearFlags flags = shadowCamera.clearFlags;
            Color color = shadowCamera.backgroundColor;

            shadowCamera.CopyFrom(bindingCamera);

            shadowCamera.cullingMask = mask;
            shadowCamera.clearFlags = flags;
            shadowCamera.backgroundColor = color;
            shadowCamera.allowDynamicResolution = false;
            shadowCamera.allowHDR = false;
            shadowCamera.allowMSAA = false;
            shadowCamera.useOcclusionCulling = false;
            shadowCamera.depth = 10.0f;
            shadowCamera.targetTexture = textureOrginal;
            shadowCamera.transform.localRotation = bindingCamera.transform.localRotation;
            shadowCamera.nearClipPlane = bindingCamera.nearClipPlane;
            shadowCamera.orthographic = bindingCamera.orthographic;
            shadowCamera.orthographicSize = bindingCamera.orthographicSize;
        }
    }
    private bool IsVisibleDis(GameObject obj)
    {
        if (obj == null)
        {
            return false;
        }

        // A box test on the x and z offsets from the quad position, with inclusive bounds. With
        // the defaults, an object 20 units ahead or 11 to the side is outside.
        float dis = obj.transform.position.z  - shadowQuadPosition.z;
        float x = obj.transform.position.x - shadowQuadPosition.x;

        if (dis >= maxRenderVerticalRange.x && dis <= maxRenderVerticalRange.y &&
            x >= maxRenderHorizontalRange.x && x <= maxRenderHorizontalRange.y
        )
        {
            return true;
        }
        return false;
    }


    private float GetAlpha(Renderer[] renderers)
    {
        if (renderers != null && renderers.Length > 0)
        {
            var opacityPro = "_Opacity";
            // Only the first renderer's shared material decides the alpha: _Opacity if it has one,
            // otherwise 1. No renderers gives 0.
            if (renderers[0].sharedMaterial.HasProperty(opacityPro))
            {
                return renderers[0].sharedMaterial.GetFloat(opacityPro);
            }
            return 1.0f;
        }
        return 0.0f;
    }

    /// <summary>
    /// Returns true whenever any renderer's own object is inactive, not only when that changes.
    /// Such entries mark the list changed on every pass.
    /// </summary>
    private bool ActiveChanged(Renderer[] renderers)
    {
        if (renderers  != null && renderers.Length > 0)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                if (!renderers[i].gameObject.activeSelf)
                {
                    return true;
                }
            }
        }
        return false;
    }
    private void OnRenderChange()
    {
        if (shadowCommandBuffer != null && shadowMat != null)
        {
            // The buffer is rebuilt from scratch. Each active body renderer is drawn again with
            // its entry's material, tinted black at that entry's alpha.
            shadowCommandBuffer.Clear();

            var it  = RenderList.First;

            while (it != null)
            {
                var itNext = it.Next;
                var obj = it.Value.body;

                if (obj == null)
                {
                    it = itNext;
                    continue;
                }


                for (int i = 0; i < it.Value.bodyRenderer.Length; i++)
                {
                    var childobj = it.Value.bodyRenderer[i];
                    if (childobj.gameObject.activeSelf)
                    {
                        // shadowColor is shared, so its alpha is set just before each entry's
                        // material copies it.
                        shadowColor.a = it.Value.alpha;
                        it.Value.mat.color = shadowColor;
                        shadowCommandBuffer.DrawRenderer(childobj, it.Value.mat);
                    }
                }
                it = itNext;
            }
        }
    }
    bool Contains(GameObject obj)
    {
        var it = RenderList.First;
        while (it != null)
        {
            var next = it.Next;
            // Matches on the registered object, not the body. Callers only reach this with a
            // non-null object.
            if (obj.Equals(it.Value.obj))
            {
                return true;
            }

            it = next;
        }
        return false;
    }

    /// <summary>
    /// A scratch list reused by GenerateRenderObj, so filtering renderers needs no new list per
    /// call.
    /// </summary>
    List<Renderer> bodyTmpRenderList = new List<Renderer>();
    class RenderObject
    {
        public GameObject obj;
        public GameObject body;
        public Renderer[] bodyRenderer;
        public Material mat;

        public float alpha = 1.0f;
        public float quadWidhtScale = 1.0f;
    }
    /// <summary>
    /// Reuses a cached entry when one exists. Only the entry's material carries over, and its body
    /// and renderers are refreshed from the child named "body". Without that child, the entry has
    /// no body and casts no shadow.
    /// </summary>
    private RenderObject GenerateRenderObj(GameObject obj)
    {
        RenderObject rb = null;
        if (RenderCacheList.Count == 0)
        {
            rb = new RenderObject();
            rb.obj = obj;
            rb.mat = new Material(shadowMat);
            rb.mat.name = "ShadowMat";
        }
        else
        {
            var first = RenderCacheList.First;
            RenderCacheList.RemoveFirst();
            first.Value.obj = obj;
            first.Value.body = null;
            first.Value.bodyRenderer = null;

            rb = first.Value;
        }
        rb.quadWidhtScale = 1.0f;

        float shadowDirScaleX = 1.0f;
        float shadowDirScaleZ = 1.0f;
        var body = rb.obj.transform.Find("body");
        if (body != null)
        {
            rb.body = body.gameObject;
            // An optional ShadowWidthScale on the body sizes this entry's quad in UpdateQuad.
            var widthscale = body.GetComponent<ShadowWidthScale>();
            if (widthscale != null)
            {
                rb.quadWidhtScale = widthscale.Scale;
            }
            // Only active renderers are collected, and those on the NoShadow layer are left out.
            // If several carry the direction properties, the last one found wins.
            var bodyrenderer = body.GetComponentsInChildren<Renderer>(false);
            bodyTmpRenderList.Clear();
            for (int i = 0; i < bodyrenderer.Length; ++i)
            {
                var r = bodyrenderer[i];
                if (r.gameObject.layer != noShadowLayer)
                {
                    bodyTmpRenderList.Add(r);
                    if (r.sharedMaterial.HasProperty("_DirectionScaleX"))
                    {
                        shadowDirScaleX = r.sharedMaterial.GetFloat("_DirectionScaleX");
                    }
                    if (r.sharedMaterial.HasProperty("_DirectionScaleZ"))
                    {
                        shadowDirScaleZ = r.sharedMaterial.GetFloat("_DirectionScaleZ");
                    }

                }
            }
            rb.bodyRenderer = bodyTmpRenderList.ToArray();
        }
        // The entry's direction is the generator's scale times the body's. For example, 15 × 2
        // gives 30.
        rb.mat.SetFloat("_DirectionScaleX", ShadowDirectionScaleX * shadowDirScaleX);
        rb.mat.SetFloat("_DirectionScaleZ", ShadowDirectionScaleZ * shadowDirScaleZ);
        return rb;
    }
    private void DecideRenderList()
    {
        // Set by any removal, addition, or alpha or activity change. Only then is the shadow
        // buffer rebuilt.
        bool change = false;
        {
            var it = RenderList.First;

            while (it != null)
            {
                var itNext = it.Next;
                // An entry leaves when it is out of the box or unregistered. The node itself moves
                // to the cache and keeps its material.
                if (!IsVisibleDis(it.Value.obj) || !renderObject.Contains(it.Value.obj))
                {
                    RenderList.Remove(it);
                    RenderCacheList.AddLast(it);
                    change = true; 
                }
                it = itNext;
            }
        }

        {
            var it = renderObject.First;

            while (it != null)
            {
                var itNext = it.Next;

                var obj = it.Value;
                // IsVisibleDis is checked first, so null registrations never reach Contains.
                if (IsVisibleDis(obj) && !Contains(obj))
                {
                    RenderList.AddLast(GenerateRenderObj(obj));
                    change = true;
                }
                it = itNext;
            }
        }

        {
            var it = RenderList.First;
            var changeAlpha = false;
            while (it != null)
            {
                var itNext = it.Next;

                float alpha = GetAlpha(it.Value.bodyRenderer);
                if (!alpha.Equals(it.Value.alpha) || ActiveChanged(it.Value.bodyRenderer))
                {
                    it.Value.alpha = alpha;
                    change = true;
                    changeAlpha = true;
                }
                it = itNext;
            }
            if (changeAlpha)
            {
                {
                    var it1 = RenderList.First;

                    while (it1 != null)
                    {
                        var itNext = it1.Next;

                        // Fully opaque entries move to the front so they are drawn first. The next
                        // node was taken before the move, so a moved entry is not visited again.
                        if (Mathf.Approximately(1.0f, it1.Value.alpha))
                        {
                            RenderList.Remove(it1);
                            RenderList.AddFirst(it1.Value);
                        }

                        it1 = itNext;
                    }
                }
            }
        }


        if (change)
        {
            OnRenderChange();
        }
    }
    private void Start()
    {
        started = true;
        // NameToLayer returns -1 when no NoShadow layer exists. In that case no renderer is left
        // out.
        noShadowLayer = LayerMask.NameToLayer("NoShadow");
        CopyCamera();
        if (DefaultRenderObj.Count > 0)
        {
            for (int i = 0; i < DefaultRenderObj.Count; ++i)
            {
                // These are added without the duplicate check of AddRenderObject. Clear removes
                // them again.
                renderObject.AddLast(DefaultRenderObj[i]);
            }
        }
    }
    private void LateUpdate()
    {
        var now = Time.realtimeSinceStartup;
        var dt = now - renderTime;

        if (dt >= delta)
        {
            
            renderTime = Time.realtimeSinceStartup;
            // The order matters. The camera is synced before visibility is judged from the new
            // quad position, and the texture is rendered before the quad mesh that shows it is
            // rebuilt.
            UpdateCamera();
            DecideRenderList();
            if (shadowCamera != null)
            {
                shadowCamera.Render();
            }
            CalculateLightScale();
            UpdateQuad();
        }
    }

    void OnEnable()
    {
        // Clear released what Start set up, so a re-enabled generator sets it up again.
        if (started)
        {
            Start();
        }
    }

    void OnDisable()
    {
        // Releases the buffers, texture and materials. OnEnable sets them up again through Start.
        Clear();
    }
    void OnDestroy()
    {
        Clear();
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;

        // Draws the visibility box. With the default ranges it is 20 by 20, centred 5 units ahead
        // in z of the quad position.
        float width = maxRenderHorizontalRange.y - maxRenderHorizontalRange.x;
        float offsetX = maxRenderHorizontalRange.x + width * 0.5f;

        float length = maxRenderVerticalRange.y - maxRenderVerticalRange.x;
        float offsetZ = maxRenderVerticalRange.x + length * 0.5f;
        var centerPos = shadowQuadPosition + new Vector3(offsetX, 0, offsetZ);
        Gizmos.DrawWireCube(centerPos, new Vector3(width, 1.0f, length));
    }
}
