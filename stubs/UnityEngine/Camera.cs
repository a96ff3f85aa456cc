// Stand-in for Unity's Camera and its rendering surroundings (CommandBuffer, GL, SystemInfo, Light,
// lightmap and render settings, LayerMask), written for the scripts under src/. Not the engine's
// code: nothing is drawn. Cameras keep their settings and compute their matrices; command buffers
// record their calls; the device's formats, the lightmaps and the skybox are plain records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum CameraEvent
    {
        BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture,
        BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass,
        BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque,
        BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects,
        AfterImageEffects, AfterEverything, BeforeReflections, AfterReflections, BeforeHaloAndLensFlares,
        AfterHaloAndLensFlares,
    }

    public class Camera : Behaviour
    {
        float? m_Aspect;
        List<KeyValuePair<CameraEvent, CommandBuffer>> m_CommandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

        /// <summary>The first enabled camera on an active object tagged "MainCamera"; null when there is none.</summary>
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool allowDynamicResolution { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;

        /// <summary>Width over height of the target texture, or of the screen, unless set.</summary>
        public float aspect
        {
            get
            {
                if (m_Aspect.HasValue) return m_Aspect.Value;
                return targetTexture != null ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height;
            }
            set { m_Aspect = value; }
        }

        /// <summary>Draws nothing: a renderer is not rebuilt.</summary>
        public void Render() { }

        /// <summary>Takes the other camera's settings; this camera's transform stays where it is.</summary>
        public void CopyFrom(Camera other)
        {
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            fieldOfView = other.fieldOfView;
            m_Aspect = other.m_Aspect;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            cullingMask = other.cullingMask;
            depth = other.depth;
            targetTexture = other.targetTexture;
            allowDynamicResolution = other.allowDynamicResolution;
            allowHDR = other.allowHDR;
            allowMSAA = other.allowMSAA;
            useOcclusionCulling = other.useOcclusionCulling;
        }

        /// <summary>OpenGL-style projection from the camera's settings (it looks down -z in camera space).</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                float a = aspect;
                return orthographic
                    ? Matrix4x4.Ortho(-orthographicSize * a, orthographicSize * a, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                    : Matrix4x4.Perspective(fieldOfView, a, nearClipPlane, farClipPlane);
            }
        }

        /// <summary>World to camera space: the transform's inverse (scale left out) with z flipped, as in the engine.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                var world = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * world.inverse;
            }
        }

        /// <summary>The ray from the near plane through a pixel position.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }

        /// <summary>A pixel position (z: distance along the view) to the world point there.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float nx = position.x / PixelWidth * 2f - 1f, ny = position.y / PixelHeight * 2f - 1f;
            var inverse = projectionMatrix.inverse;
            // The view direction through the pixel at camera depth 1, scaled to the asked depth.
            Vector3 camera;
            if (orthographic)
            {
                var p = inverse * new Vector4(nx, ny, 0f, 1f);
                camera = new Vector3(p.x, p.y, -position.z);
            }
            else
            {
                var p = inverse * new Vector4(nx, ny, 1f, 1f);
                var dir = new Vector3(p.x / p.w, p.y / p.w, p.z / p.w);
                camera = dir * (position.z / -dir.z);
            }
            return worldToCameraMatrix.inverse.MultiplyPoint3x4(camera);
        }

        int PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        int PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            m_CommandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
        }

        /// <summary>Removes every occurrence of the buffer at that event; other buffers stay.</summary>
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            m_CommandBuffers.RemoveAll(p => p.Key == evt && p.Value == buffer);
        }

        public void RemoveAllCommandBuffers() { m_CommandBuffers.Clear(); }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            return m_CommandBuffers.Where(p => p.Key == evt).Select(p => p.Value).ToArray();
        }

        public int commandBufferCount { get { return m_CommandBuffers.Count; } }

        /// <summary>A copy keeps the settings; its command buffers start empty.</summary>
        internal override Component CloneComponent()
        {
            var copy = (Camera)base.CloneComponent();
            copy.m_CommandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();
            return copy;
        }
    }

    public static class GL
    {
        /// <summary>The device is OpenGL-like: the projection is already what the GPU takes.</summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) { return proj; }
    }

    public static class SystemInfo
    {
        /// <summary>Host side: the render texture formats the device supports (all unless the host removes some).</summary>
        public static readonly HashSet<RenderTextureFormat> SupportedRenderTextureFormats = new HashSet<RenderTextureFormat>();

        static SystemInfo()
        {
            ResetFormats();
            EngineLoop.Resetting += ResetFormats;
        }

        static void ResetFormats()
        {
            SupportedRenderTextureFormats.Clear();
            SupportedRenderTextureFormats.UnionWith((RenderTextureFormat[])Enum.GetValues(typeof(RenderTextureFormat)));
        }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return SupportedRenderTextureFormats.Contains(format); }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public enum LightmapsMode { NonDirectional = 0, CombinedDirectional = 1 }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
    }

    public static class LightmapSettings
    {
        static LightmapData[] s_Lightmaps = new LightmapData[0];

        static LightmapSettings()
        {
            EngineLoop.Resetting += () => { s_Lightmaps = new LightmapData[0]; lightmapsMode = LightmapsMode.NonDirectional; };
        }

        public static LightmapData[] lightmaps
        {
            get { return (LightmapData[])s_Lightmaps.Clone(); }
            set { s_Lightmaps = value == null ? new LightmapData[0] : (LightmapData[])value.Clone(); }
        }

        public static LightmapsMode lightmapsMode { get; set; }
    }

    public static class RenderSettings
    {
        static RenderSettings() { EngineLoop.Resetting += () => skybox = null; }

        public static Material skybox { get; set; }
    }

    /// <summary>
    /// Layers by name: the engine's built-in ones and the project's own, read from the layer
    /// settings file shipped with the project (Layers.txt next to the assemblies, "index name" per line).
    /// </summary>
    public struct LayerMask
    {
        static Dictionary<int, string> s_Layers;

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

        static Dictionary<int, string> Layers
        {
            get
            {
                if (s_Layers != null) return s_Layers;
                var layers = new Dictionary<int, string> { { 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" } };
                var file = Path.Combine(AppContext.BaseDirectory, "Layers.txt");
                if (File.Exists(file))
                    foreach (var line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                    {
                        int space = line.IndexOf(' ');
                        layers[int.Parse(line.Substring(0, space))] = line.Substring(space + 1).Trim();
                    }
                return s_Layers = layers;
            }
        }

        /// <summary>The layer's index, -1 for an unknown name.</summary>
        public static int NameToLayer(string layerName)
        {
            foreach (var pair in Layers) if (pair.Value == layerName) return pair.Key;
            return -1;
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Records the calls made on it, in order, for the host to read; nothing is drawn.</summary>
    public class CommandBuffer
    {
        /// <summary>Host side: one DrawRenderer call as recorded.</summary>
        public struct DrawRendererCall
        {
            public Renderer renderer;
            public Material material;
            public int submeshIndex;
            public int shaderPass;
        }

        /// <summary>Host side: the DrawRenderer calls since the last Clear.</summary>
        public readonly List<DrawRendererCall> DrawRendererCalls = new List<DrawRendererCall>();

        /// <summary>Host side: whether Release was called.</summary>
        public bool Released { get; private set; }

        public string name { get; set; } = "";

        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1)
        {
            DrawRendererCalls.Add(new DrawRendererCall { renderer = renderer, material = material, submeshIndex = submeshIndex, shaderPass = shaderPass });
        }

        public void Clear() { DrawRendererCalls.Clear(); }

        public void Release()
        {
            Clear();
            Released = true;
        }
    }
}
