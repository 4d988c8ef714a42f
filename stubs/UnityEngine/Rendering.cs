// Stand-in for Unity's rendering side (UnityEngine): textures with real pixels, render textures, materials, shaders, meshes, renderers, sprites, Graphics, Gizmos, GUI and Resources; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum FilterMode { Point = 0, Bilinear = 1 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        static int s_NextHandle;

        readonly int m_Handle = ++s_NextHandle;
        internal int m_Width;
        internal int m_Height;

        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

        public int width { get { return m_Width; } }

        public int height { get { return m_Height; } }

        /// <summary>
        /// The pointer is only this object's creation counter, not a graphics-API texture handle as
        /// in Unity, so native code given it has no texture to use.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return new IntPtr(m_Handle); }

        // Bottom row first, width * height entries; null for textures that hold no pixels.
        internal virtual Color32[] PixelStore { get { return null; } }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;
        TextureFormat m_Format;
        bool m_Readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false)
        {
        }

        /// <summary>
        /// The mipmap and linear arguments are ignored, so no mip levels are kept and no sRGB
        /// handling applies; Unity builds mip levels when mipmap is true and samples linear
        /// textures without sRGB conversion.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_Pixels = new Color32[width * height];
        }

        internal override Color32[] PixelStore { get { return m_Pixels; } }

        void CheckReadable()
        {
            if (!m_Readable)
                throw new InvalidOperationException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
        }

        bool HasAlpha
        {
            get { return m_Format != TextureFormat.RGB24; }
        }

        Color32 Stored(Color32 c)
        {
            if (!HasAlpha)
                c.a = 255;
            return c;
        }

        int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                v %= size;
                return v < 0 ? v + size : v;
            }
            return v < 0 ? 0 : (v >= size ? size - 1 : v);
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            if (m_Width == 0 || m_Height == 0)
                return Color.clear;
            return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        public Color[] GetPixels()
        {
            CheckReadable();
            return m_Pixels.Select(c => (Color)c).ToArray();
        }

        public Color32[] GetPixels32()
        {
            CheckReadable();
            return (Color32[])m_Pixels.Clone();
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
                return;
            m_Pixels[y * m_Width + x] = Stored(color);
        }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            for (int i = 0; i < m_Pixels.Length; i++)
                m_Pixels[i] = Stored(colors[i]);
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            for (int i = 0; i < m_Pixels.Length; i++)
                m_Pixels[i] = Stored(colors[i]);
        }

        public void Apply() { Apply(true, false); }

        public void Apply(bool updateMipmaps) { Apply(updateMipmaps, false); }

        /// <summary>
        /// Nothing is uploaded and updateMipmaps is ignored, because reads already see the pixel
        /// array; Unity copies the pixels to the GPU here, so there a texture shows changes only
        /// after Apply.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            CheckReadable();
            if (makeNoLongerReadable)
                m_Readable = false;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            CheckReadable();
            if (RenderTexture.active == null && !UnityHost.InDrawingFrame)
            {
                Debug.LogError("ReadPixels was called to read pixels from system frame buffer, while not inside drawing frame.");
                return;
            }
            RenderTexture target = RenderTexture.active ?? RenderTexture.ScreenTarget();
            int sx = Mathf.RoundToInt(source.x);
            int sy = Mathf.RoundToInt(source.y);
            int sw = Mathf.RoundToInt(source.width);
            int sh = Mathf.RoundToInt(source.height);
            if (sx < 0 || sy < 0 || sx + sw > target.width || sy + sh > target.height)
                Debug.LogError("Trying to read pixels out of bounds");
            if (destX < 0 || destY < 0 || destX + sw > m_Width || destY + sh > m_Height)
                Debug.LogError("Trying to write pixels out of bounds");
            Color32[] from = target.PixelStore;
            for (int row = 0; row < sh; row++)
            {
                int fy = sy + row;
                int ty = destY + row;
                if (fy < 0 || fy >= target.height || ty < 0 || ty >= m_Height)
                    continue;
                for (int col = 0; col < sw; col++)
                {
                    int fx = sx + col;
                    int tx = destX + col;
                    if (fx < 0 || fx >= target.width || tx < 0 || tx >= m_Width)
                        continue;
                    m_Pixels[ty * m_Width + tx] = Stored(from[fy * target.width + fx]);
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            CheckReadable();
            bool alpha = HasAlpha;
            int channels = alpha ? 4 : 3;
            byte[] data = new byte[m_Width * m_Height * channels];
            for (int y = 0; y < m_Height; y++)
            {
                int fileRow = m_Height - 1 - y;
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    int at = (fileRow * m_Width + x) * channels;
                    data[at] = c.r;
                    data[at + 1] = c.g;
                    data[at + 2] = c.b;
                    if (alpha)
                        data[at + 3] = c.a;
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                StbImageWriteSharp.ImageWriter writer = new StbImageWriteSharp.ImageWriter();
                writer.WritePng(data, m_Width, m_Height,
                    alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }
    }

    internal static class ImageDecoding
    {
        // Decodes an image file into pixels with the bottom row first, as Unity keeps them.
        internal static bool Decode(byte[] data, out Color32[] pixels, out int width, out int height, out bool hasAlpha)
        {
            pixels = null;
            width = height = 0;
            hasAlpha = false;
            if (data == null || data.Length == 0)
                return false;
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null)
                return false;
            width = image.Width;
            height = image.Height;
            hasAlpha = image.SourceComp == StbImageSharp.ColorComponents.GreyAlpha || image.SourceComp == StbImageSharp.ColorComponents.RedGreenBlueAlpha;
            pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int fileRow = height - 1 - y;
                for (int x = 0; x < width; x++)
                {
                    int at = (fileRow * width + x) * 4;
                    pixels[y * width + x] = new Color32(image.Data[at], image.Data[at + 1], image.Data[at + 2], image.Data[at + 3]);
                }
            }
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture s_Active;
        static RenderTexture s_Screen;

        readonly Color32[] m_Pixels;

        public bool isPowerOfTwo;
        public bool generateMips = true;
        public bool useMipMap;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        /// <summary>
        /// The depth and format arguments are ignored, so there is no depth buffer and every render
        /// texture holds 8-bit RGBA pixels, unlike Unity, which allocates the buffer they ask for.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            wrapMode = TextureWrapMode.Clamp;
            m_Pixels = new Color32[width * height];
        }

        public static RenderTexture active
        {
            get { return s_Active; }
            set { s_Active = value; }
        }

        internal override Color32[] PixelStore { get { return m_Pixels; } }

        // The back buffer that Graphics.Blit writes to with no destination and that ReadPixels reads with no active target.
        internal static RenderTexture ScreenTarget()
        {
            if (s_Screen == null || s_Screen.m_Width != Screen.width || s_Screen.m_Height != Screen.height)
                s_Screen = new RenderTexture(Screen.width, Screen.height, 24);
            return s_Screen;
        }

        internal static void ResetState()
        {
            s_Active = null;
            s_Screen = null;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        // Every name is found: the stand-in has no list of the shaders a build includes.
        public static Shader Find(string name)
        {
            if (name == null)
                return null;
            Shader shader;
            if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                s_Shaders[name] = shader;
            }
            return shader;
        }

        /// <summary>
        /// Fixed at 2000 for every shader, whereas Unity reads the queue from the shader's Queue
        /// tag.
        /// </summary>
        internal int renderQueue { get { return 2000; } }
    }

    public class Material : Object
    {
        Shader m_Shader;
        int m_RenderQueue = -1;
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            m_RenderQueue = source.m_RenderQueue;
            foreach (KeyValuePair<string, Texture> p in source.m_Textures)
                m_Textures[p.Key] = p.Value;
            foreach (KeyValuePair<string, float> p in source.m_Floats)
                m_Floats[p.Key] = p.Value;
            foreach (KeyValuePair<string, Vector4> p in source.m_Vectors)
                m_Vectors[p.Key] = p.Value;
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        // Until one is set, the queue is the shader's (2000, Geometry).
        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetTexture(string propertyName, Texture texture) { m_Textures[propertyName] = texture; }

        public Texture GetTexture(string propertyName)
        {
            Texture t;
            return m_Textures.TryGetValue(propertyName, out t) ? t : null;
        }

        public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }

        public float GetFloat(string propertyName)
        {
            float f;
            return m_Floats.TryGetValue(propertyName, out f) ? f : 0f;
        }

        // Colours and vectors share one store, as in Unity.
        public void SetColor(string propertyName, Color color) { m_Vectors[propertyName] = color; }

        public Color GetColor(string propertyName)
        {
            Vector4 v;
            return m_Vectors.TryGetValue(propertyName, out v) ? (Color)v : new Color(0f, 0f, 0f, 0f);
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];
        Bounds m_Bounds;

        public int vertexCount { get { return m_Vertices.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                Vector3[] v = value ?? new Vector3[0];
                int highest = m_Triangles.Length == 0 ? -1 : m_Triangles.Max();
                if (highest >= v.Length)
                {
                    Debug.LogError("Mesh.vertices is too small. An index buffer references vertex " + highest + " but only " + v.Length + " vertices were supplied.");
                    return;
                }
                if (v.Length != m_Vertices.Length)
                {
                    Array.Resize(ref m_Normals, m_Normals.Length == 0 ? 0 : v.Length);
                    Array.Resize(ref m_Tangents, m_Tangents.Length == 0 ? 0 : v.Length);
                    Array.Resize(ref m_Uv, m_Uv.Length == 0 ? 0 : v.Length);
                    Array.Resize(ref m_Colors, m_Colors.Length == 0 ? 0 : v.Length);
                }
                m_Vertices = (Vector3[])v.Clone();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { SetChannel(ref m_Normals, value, "normals"); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])m_Tangents.Clone(); }
            set { SetChannel(ref m_Tangents, value, "tangents"); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_Uv.Clone(); }
            set { SetChannel(ref m_Uv, value, "uv"); }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { SetChannel(ref m_Colors, value, "colors"); }
        }

        // Assigning triangles recalculates the bounds, as Unity documents.
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                int[] t = value ?? new int[0];
                if (t.Length % 3 != 0)
                {
                    Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                    return;
                }
                if (t.Any(i => i < 0 || i >= m_Vertices.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + t.Length + ", VertexCount: " + m_Vertices.Length);
                    return;
                }
                m_Triangles = (int[])t.Clone();
                RecalculateBounds();
            }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        void SetChannel<T>(ref T[] channel, T[] value, string channelName)
        {
            T[] v = value ?? new T[0];
            if (v.Length != 0 && v.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + channelName + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return;
            }
            channel = (T[])v.Clone();
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Uv = new Vector2[0];
            m_Colors = new Color[0];
            m_Triangles = new int[0];
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Does nothing, unlike Unity, which reorders the mesh's vertices and indices for the GPU
        /// cache.
        /// </summary>
        public void Optimize() { }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized]
        bool m_OwnsMesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set
            {
                m_Mesh = value;
                m_OwnsMesh = false;
            }
        }

        // Reading mesh gives this filter its own copy of a shared mesh, as Unity does.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_OwnsMesh = true;
                }
                else if (!m_OwnsMesh)
                {
                    Mesh copy = CopyOf(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_OwnsMesh = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_OwnsMesh = value != null;
            }
        }

        static Mesh CopyOf(Mesh source)
        {
            Mesh copy = new Mesh();
            copy.vertices = source.vertices;
            copy.normals = source.normals;
            copy.tangents = source.tangents;
            copy.uv = source.uv;
            copy.colors = source.colors;
            copy.triangles = source.triangles;
            copy.bounds = source.bounds;
            return copy;
        }
    }

    public partial class Renderer
    {
        Material m_Material;
        [NonSerialized]
        bool m_OwnsMaterial;
        string m_SortingLayerName = "Default";

        public int sortingOrder;
        public bool castShadows = true;
        public bool receiveShadows = true;

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set { m_SortingLayerName = value ?? "Default"; }
        }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set
            {
                m_Material = value;
                m_OwnsMaterial = false;
            }
        }

        // Reading material gives this renderer its own copy of a shared material, as Unity does.
        public Material material
        {
            get
            {
                if (m_Material != null && !m_OwnsMaterial)
                {
                    Material copy = new Material(m_Material);
                    copy.name = m_Material.name + " (Instance)";
                    m_Material = copy;
                    m_OwnsMaterial = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                m_OwnsMaterial = value != null;
            }
        }

        // Whether an enabled camera that renders this layer has the renderer's bounds in view; worked out on demand.
        public bool isVisible
        {
            // Unity also counts a renderer as visible when it must be drawn only for shadows, or
            // when a Scene view camera sees it in the editor; this test covers neither case.
            get
            {
                Bounds local;
                if (!enabled || !gameObject.activeInHierarchy || !LocalBounds(out local))
                    return false;
                List<Vector3> corners = Corners(local).Select(c => transform.TransformPoint(c)).ToList();
                foreach (Camera cam in Object.FindObjectsOfType<Camera>())
                {
                    if ((cam.cullingMask & (1 << gameObject.layer)) != 0 && InView(cam, corners))
                        return true;
                }
                return false;
            }
        }

        // The bounds of what the renderer draws, in its own space; false when it has nothing to draw.
        internal virtual bool LocalBounds(out Bounds local)
        {
            local = new Bounds(Vector3.zero, Vector3.zero);
            return true;
        }

        static IEnumerable<Vector3> Corners(Bounds b)
        {
            Vector3 min = b.min;
            Vector3 max = b.max;
            for (int i = 0; i < 8; i++)
                yield return new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
        }

        static bool InView(Camera cam, List<Vector3> corners)
        {
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
            foreach (Vector3 corner in corners)
            {
                Vector3 s = cam.WorldToScreenPoint(corner);
                minX = Mathf.Min(minX, s.x);
                minY = Mathf.Min(minY, s.y);
                minZ = Mathf.Min(minZ, s.z);
                maxX = Mathf.Max(maxX, s.x);
                maxY = Mathf.Max(maxY, s.y);
                maxZ = Mathf.Max(maxZ, s.z);
            }
            return maxX >= 0f && minX <= cam.pixelWidth && maxY >= 0f && minY <= cam.pixelHeight
                && maxZ >= cam.nearClipPlane && minZ <= cam.farClipPlane;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool LocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            local = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            return mesh != null;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        public SpriteRenderer()
        {
            castShadows = false;
            receiveShadows = false;
        }

        /// <summary>
        /// Sprites have no size here, so visibility tests only the renderer's origin point; Unity
        /// uses the sprite's own bounds.
        /// </summary>
        internal override bool LocalBounds(out Bounds local)
        {
            local = new Bounds(Vector3.zero, Vector3.zero);
            return sprite != null;
        }
    }

    /// <summary>
    /// Empty, unlike Unity's Sprite, which carries its texture, rect, pivot and bounds.
    /// </summary>
    public sealed class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        byte[] m_Bytes;

        internal TextAsset(byte[] bytes, string assetName)
        {
            m_Bytes = bytes ?? new byte[0];
            name = assetName;
        }

        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }
    }

    public static class Graphics
    {
        // Without a material the source's pixels are copied (scaled to the nearest pixel); dest null is the screen.
        public static void Blit(Texture source, RenderTexture dest)
        {
            Copy(source, dest ?? RenderTexture.ScreenTarget());
            RenderTexture.active = dest;
        }

        // The material's shader cannot run here: the source only becomes its _MainTex, and dest keeps its pixels.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            mat.mainTexture = source;
            RenderTexture.active = dest;
        }

        static void Copy(Texture source, RenderTexture target)
        {
            Color32[] to = target.PixelStore;
            Color32[] from = source == null ? null : source.PixelStore;
            if (from == null || source.width == 0 || source.height == 0)
                return;
            for (int y = 0; y < target.height; y++)
            {
                int sy = Math.Min(source.height - 1, (int)((y + 0.5f) * source.height / target.height));
                for (int x = 0; x < target.width; x++)
                {
                    int sx = Math.Min(source.width - 1, (int)((x + 0.5f) * source.width / target.width));
                    to[y * target.width + x] = from[sy * source.width + sx];
                }
            }
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class GUI
    {
        internal static readonly List<string> s_Texts = new List<string>();

        public static void Box(Rect position, string text)
        {
            s_Texts.Add(text ?? string.Empty);
        }

        internal static void BeginFrame()
        {
            s_Texts.Clear();
        }
    }

    public static class Resources
    {
        static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".psd", ".gif" };
        static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string folder = UnityHost.ResourcesFolder;
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(path) || systemTypeInstance == null)
                return null;
            string relative = path.Replace('\\', '/').Trim('/');
            string dir = Path.Combine(folder, Path.GetDirectoryName(relative) ?? string.Empty);
            string stem = Path.GetFileName(relative);
            if (!Directory.Exists(dir))
                return null;
            IEnumerable<string> candidates = Directory.GetFiles(dir)
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => Path.GetFileNameWithoutExtension(f) == stem ? 0 : 1)
                .ThenBy(f => f, StringComparer.Ordinal);
            foreach (string file in candidates)
            {
                Type kind = KindOf(file);
                if (kind == null || !systemTypeInstance.IsAssignableFrom(kind))
                    continue;
                Object loaded = FromFile(file, kind);
                if (loaded != null)
                    return loaded;
            }
            return null;
        }

        static Type KindOf(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (s_ImageExtensions.Contains(ext))
                return typeof(Texture2D);
            if (s_TextExtensions.Contains(ext))
                return typeof(TextAsset);
            return null;
        }

        static Object FromFile(string file, Type kind)
        {
            string key = Path.GetFullPath(file);
            Object cached;
            if (s_Cache.TryGetValue(key, out cached) && cached != null)
                return cached;
            byte[] data = File.ReadAllBytes(file);
            string assetName = Path.GetFileNameWithoutExtension(file);
            Object made = null;
            if (kind == typeof(Texture2D))
            {
                Color32[] pixels;
                int w, h;
                bool alpha;
                if (ImageDecoding.Decode(data, out pixels, out w, out h, out alpha))
                {
                    Texture2D tex = new Texture2D(w, h, alpha ? TextureFormat.ARGB32 : TextureFormat.RGB24, true);
                    tex.SetPixels32(pixels);
                    tex.name = assetName;
                    made = tex;
                }
            }
            else if (kind == typeof(TextAsset))
            {
                made = new TextAsset(data, assetName);
            }
            if (made != null)
                s_Cache[key] = made;
            return made;
        }

        internal static void ClearCache() { s_Cache.Clear(); }
    }

    public static partial class UnityHost
    {
        static string s_ResourcesFolder;

        // The folder that stands for the project's Resources folders; Resources.Load reads from it.
        public static string ResourcesFolder
        {
            get { return s_ResourcesFolder; }
            set
            {
                s_ResourcesFolder = value;
                Resources.ClearCache();
            }
        }

        // What GUI.Box was given during the last OnGUI pass.
        public static IList<string> GuiText { get { return GUI.s_Texts.AsReadOnly(); } }

        // The live pixels of a render texture (bottom row first), so a host can fill or inspect what a camera "drew".
        public static Color32[] RenderTexturePixels(RenderTexture rt) { return rt.PixelStore; }

        // The back buffer that Graphics.Blit with no destination writes and ReadPixels with no active target reads.
        public static RenderTexture ScreenBuffer { get { return RenderTexture.ScreenTarget(); } }

        static partial void ResetModules()
        {
            GUI.BeginFrame();
            Gizmos.color = Color.white;
            Resources.ClearCache();
            RenderTexture.ResetState();
            ResetAudio();
            ResetPhysics();
        }
    }
}
