// Stand-in for Unity's Shader, Material and textures (Texture, Texture2D, RenderTexture), written
// for the scripts under src/. Not the engine's code: nothing is drawn or uploaded; materials keep
// their properties where scripts read them back, textures their size and format, and
// Texture2D.PackTextures lays the atlas out for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        static Shader() { EngineLoop.Resetting += () => s_Shaders.Clear(); }

        /// <summary>Host side: the properties the shader declares (Material.HasProperty is true for them).</summary>
        public readonly HashSet<string> Properties;

        /// <summary>Host side: a shader with the given declared properties, found by name from then on.</summary>
        public Shader(string name, params string[] properties)
        {
            this.name = name;
            Properties = new HashSet<string>(properties);
            s_Shaders[name] = this;
        }

        /// <summary>The shader of that name (one declaring no properties when the host made none).</summary>
        public static Shader Find(string name)
        {
            return s_Shaders.TryGetValue(name, out var shader) && shader ? shader : new Shader(name);
        }
    }

    public class Material : Object
    {
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        Dictionary<string, Matrix4x4> m_Matrices = new Dictionary<string, Matrix4x4>();
        /// <summary>The renderer this material was instanced for by Renderer.material(s).</summary>
        internal Renderer m_InstanceOwner;

        public Material(Shader shader) { this.shader = shader; }

        /// <summary>A copy of the source's shader, name and properties.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            CopyProperties(source, this);
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        /// <summary>True for a property that was set or that the shader declares.</summary>
        public bool HasProperty(string name)
        {
            return m_Floats.ContainsKey(name) || m_Vectors.ContainsKey(name) || m_Textures.ContainsKey(name)
                || m_Matrices.ContainsKey(name) || (shader != null && shader.Properties.Contains(name));
        }

        // Ints are kept as floats, as the engine does.
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { return m_Floats.TryGetValue(name, out var v) ? v : 0f; }
        public void SetInt(string name, int value) { m_Floats[name] = value; }
        public int GetInt(string name) { return (int)GetFloat(name); }

        // Colours and vectors share one table, as in the engine.
        public Vector4 GetVector(string name) { return m_Vectors.TryGetValue(name, out var v) ? v : Vector4.zero; }
        public void SetColor(string name, Color value) { m_Vectors[name] = new Vector4(value.r, value.g, value.b, value.a); }
        public Color GetColor(string name) { var v = GetVector(name); return new Color(v.x, v.y, v.z, v.w); }

        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name) { return m_Textures.TryGetValue(name, out var t) ? t : null; }

        public void SetMatrix(string name, Matrix4x4 value) { m_Matrices[name] = value; }
        public Matrix4x4 GetMatrix(string name) { return m_Matrices.TryGetValue(name, out var m) ? m : Matrix4x4.identity; }

        internal override Object CloneObject()
        {
            var copy = (Material)base.CloneObject();
            CopyProperties(this, copy);
            copy.m_InstanceOwner = null;
            return copy;
        }

        static void CopyProperties(Material from, Material to)
        {
            to.m_Floats = new Dictionary<string, float>(from.m_Floats);
            to.m_Vectors = new Dictionary<string, Vector4>(from.m_Vectors);
            to.m_Textures = new Dictionary<string, Texture>(from.m_Textures);
            to.m_Matrices = new Dictionary<string, Matrix4x4>(from.m_Matrices);
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT1 = 10,
        DXT5 = 12,
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        /// <summary>The engine's built-in 4x4 white texture, the same object on every get.</summary>
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };

        /// <summary>
        /// Lays the textures out on shelves (tallest first, padding between them) in the smallest
        /// power-of-two atlas that holds them, no larger than maximumAtlasSize either way, halving
        /// them all while they do not fit. The atlas takes that size; the result is one rect per
        /// texture, in order, in 0..1 atlas space. A null texture gets an empty rect.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048, bool makeNoLongerReadable = false)
        {
            var sizes = textures.Select(t => t == null ? Vector2.zero : new Vector2(t.width, t.height)).ToArray();
            for (float scale = 1f; ; scale *= 0.5f)
            {
                var scaled = sizes.Select(s => new Vector2(Mathf.Max(s.x > 0 ? 1 : 0, Mathf.FloorToInt(s.x * scale)),
                                                           Mathf.Max(s.y > 0 ? 1 : 0, Mathf.FloorToInt(s.y * scale)))).ToArray();
                if (TryPack(scaled, padding, maximumAtlasSize, out var places, out int atlasWidth, out int atlasHeight) || scale < 1e-3f)
                {
                    width = atlasWidth;
                    height = atlasHeight;
                    return places.Select((p, i) => new Rect(p.x / atlasWidth, p.y / atlasHeight,
                        scaled[i].x / atlasWidth, scaled[i].y / atlasHeight)).ToArray();
                }
            }
        }

        static bool TryPack(Vector2[] sizes, int padding, int maxSize, out Vector2[] best, out int bestWidth, out int bestHeight)
        {
            best = null;
            bestWidth = bestHeight = 1;
            int widest = sizes.Length == 0 ? 1 : (int)sizes.Max(s => s.x);
            for (int w = NextPowerOfTwo(widest); w <= maxSize; w *= 2)
            {
                var places = Shelves(sizes, padding, w, out int used);
                int h = NextPowerOfTwo(used);
                if (h > maxSize) continue;
                // The smallest area wins, then the squarer, then the wider.
                long area = (long)w * h, bestArea = (long)bestWidth * bestHeight;
                int side = Math.Max(w, h), bestSide = Math.Max(bestWidth, bestHeight);
                if (best == null || area < bestArea || (area == bestArea && (side < bestSide || (side == bestSide && w > bestWidth))))
                {
                    best = places; bestWidth = w; bestHeight = h;
                }
            }
            if (best != null) return true;
            // Does not fit: lay it out at the largest size anyway, for the last halving step.
            best = Shelves(sizes, padding, maxSize, out _);
            bestWidth = bestHeight = maxSize;
            return false;
        }

        /// <summary>Places the sizes, tallest first, left to right on rows of the given width.</summary>
        static Vector2[] Shelves(Vector2[] sizes, int padding, int width, out int usedHeight)
        {
            var places = new Vector2[sizes.Length];
            var order = Enumerable.Range(0, sizes.Length).OrderByDescending(i => sizes[i].y).ThenBy(i => i);
            float x = 0, y = 0, rowHeight = 0;
            foreach (int i in order)
            {
                var s = sizes[i];
                if (x > 0 && x + s.x > width)
                {
                    y += rowHeight + padding;
                    x = 0;
                    rowHeight = 0;
                }
                places[i] = new Vector2(x, y);
                x += s.x + padding;
                rowHeight = Mathf.Max(rowHeight, s.y);
            }
            usedHeight = (int)(y + rowHeight);
            return places;
        }

        static int NextPowerOfTwo(int n)
        {
            int p = 1;
            while (p < n) p *= 2;
            return p;
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        RGB565 = 4,
        Default = 7,
        DefaultHDR = 9,
        RHalf = 15,
        R8 = 16,
    }

    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public sealed class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_Temporaries = new List<RenderTexture>();
        static readonly List<RenderTexture> s_Released = new List<RenderTexture>();

        static RenderTexture() { EngineLoop.Resetting += () => { s_Temporaries.Clear(); s_Released.Clear(); }; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        /// <summary>Host side: the temporary textures handed out and not yet released.</summary>
        public static IReadOnlyList<RenderTexture> Temporaries { get { return s_Temporaries; } }

        /// <summary>A released temporary of the same size, depth and format when the pool holds one, else a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            var rt = s_Released.FirstOrDefault(t => t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
            if (ReferenceEquals(rt, null)) rt = new RenderTexture(width, height, depthBuffer, format);
            s_Released.Remove(rt);
            s_Temporaries.Add(rt);
            return rt;
        }

        /// <summary>Puts the texture back in the pool, from which GetTemporary hands it out again.</summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (s_Temporaries.Remove(temp)) s_Released.Add(temp);
        }
    }
}
