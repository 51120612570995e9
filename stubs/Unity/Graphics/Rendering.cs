// Stand-in for Unity's rendering assets in UnityEngine: Shader, Material, MaterialPropertyBlock,
// Texture/Texture2D/RenderTexture, Sprite, Mesh, TextAsset and Graphics. Nothing is drawn; each
// object keeps what is set on it (properties, pixels, vertices) so that later reads see it.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4, RGBAHalf = 17 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    /// <summary>A shader named by its path; shader properties are numbered by name for the whole run.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
        private static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

        private Shader(string shaderName) { name = shaderName; }

        /// <summary>The shader of that name (every name is known: no shader files are loaded).</summary>
        public static Shader Find(string name)
        {
            // Unity's Shader.Find returns null for a name that no shader has. Here an unknown name
            // makes a new Shader, which is kept by name so that later finds of that name give the
            // same object.
            if (!s_Shaders.TryGetValue(name, out Shader shader)) s_Shaders[name] = shader = new Shader(name);
            return shader;
        }

        public static int PropertyToID(string name)
        {
            lock (s_PropertyIds)
            {
                if (!s_PropertyIds.TryGetValue(name, out int id)) s_PropertyIds[name] = id = s_PropertyIds.Count + 1;
                return id;
            }
        }

        public static void EnableKeyword(string keyword) => s_GlobalKeywords.Add(keyword);
        public static void SetGlobalInt(string name, int value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[PropertyToID(name)] = value;
        public static void SetGlobalFloatArray(string name, float[] values) => SetGlobalFloatArray(PropertyToID(name), values);
        public static void SetGlobalFloatArray(int nameID, float[] values) => s_Globals[nameID] = values.Clone();
        public static void SetGlobalFloatArray(int nameID, List<float> values) => s_Globals[nameID] = values.ToArray();
        public static void SetGlobalVectorArray(string name, Vector4[] values) => SetGlobalVectorArray(PropertyToID(name), values);
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) => s_Globals[nameID] = values.Clone();
        public static void SetGlobalVectorArray(int nameID, List<Vector4> values) => s_Globals[nameID] = values.ToArray();
    }

    /// <summary>
    /// Shader values by property id. A table is never changed once made (a write makes a new one), so
    /// copies of a material or renderer can share it safely.
    /// </summary>
    internal static class ShaderValues
    {
        internal static readonly Dictionary<int, object> Empty = new Dictionary<int, object>();
        internal static Dictionary<int, object> With(Dictionary<int, object> values, int id, object value)
            => new Dictionary<int, object>(values) { [id] = value };
        internal static T Get<T>(Dictionary<int, object> values, int id, T fallback)
            => values.TryGetValue(id, out object v) && v is T t ? t : fallback;
    }

    public class Material : Object
    {
        private Dictionary<int, object> m_Values = ShaderValues.Empty;
        private HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }

        /// <summary>A copy of source with all its values (what Renderer.material makes on first use).</summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Values = source.m_Values;
            m_Keywords = source.m_Keywords;
            renderQueue = source.renderQueue;
        }

        private void Set(int id, object value) => m_Values = ShaderValues.With(m_Values, id, value);

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => ShaderValues.Get(m_Values, Shader.PropertyToID("_Color"), Color.white); set => Set(Shader.PropertyToID("_Color"), value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => Set(Shader.PropertyToID("_MainTex"), value); }

        public string[] shaderKeywords
        {
            get { var k = new string[m_Keywords.Count]; m_Keywords.CopyTo(k); return k; }
            set => m_Keywords = new HashSet<string>(value ?? new string[0]);
        }

        public void EnableKeyword(string keyword) => m_Keywords = new HashSet<string>(m_Keywords) { keyword };
        public void DisableKeyword(string keyword) { var k = new HashSet<string>(m_Keywords); k.Remove(keyword); m_Keywords = k; }

        public Texture GetTexture(string name) => ShaderValues.Get<Texture>(m_Values, Shader.PropertyToID(name), null);
        public void SetFloat(string name, float value) => Set(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public void SetInt(int nameID, int value) => Set(nameID, (float)value);
        public void SetColor(string name, Color value) => Set(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);
        public void SetMatrix(int nameID, Matrix4x4 value) => Set(nameID, value);
        public void SetTexture(int nameID, Texture value) => Set(nameID, value);
    }

    /// <summary>Per-renderer shader values; Renderer.SetPropertyBlock/GetPropertyBlock copy them.</summary>
    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<int, object> m_Values = ShaderValues.Empty;

        private void Set(int id, object value) => m_Values = ShaderValues.With(m_Values, id, value);

        public void Clear() => m_Values = ShaderValues.Empty;
        public void SetFloat(string name, float value) => Set(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public void SetColor(string name, Color value) => Set(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public void SetTexture(string name, Texture value) => Set(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => Set(nameID, value);
        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>A texture whose pixels are kept in memory.</summary>
    public sealed class Texture2D : Texture
    {
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // The textureFormat, mipChain and linear arguments are ignored: every texture holds
            // Color32 pixels with no mip levels. Unity keeps the requested format and mip chain.
            Resize(width, height);
        }

        private void Resize(int w, int h)
        {
            base.width = w;
            base.height = h;
            m_Pixels = new Color32[Math.Max(0, w) * Math.Max(0, h)];
        }

        /// <summary>
        /// Unity uploads the set pixels to the GPU here. In this stub nothing is uploaded; reads
        /// already see the pixels as soon as they are set.
        /// </summary>
        public void Apply() { }

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();

        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, width, height, colors);

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            m_Pixels = (Color32[])m_Pixels.Clone();  // copies made by Instantiate keep their own pixels
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(colors, row * blockWidth, m_Pixels, (y + row) * width + x, blockWidth);
        }

        /// <summary>
        /// Unity copies the active render target's pixels here; the stand-in renders nothing,
        /// so the pixels stay as they are.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        /// <summary>
        /// Packs the textures in rows (tallest row item sets the row height) into this texture,
        /// which is resized to fit, copies their pixels, and returns each one's rectangle in 0..1 units.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize = 2048)
        {
            var places = new (int x, int y)[textures.Length];
            int x = 0, y = 0, rowHeight = 0, w = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                Texture2D t = textures[i];
                if (x > 0 && x + t.width > maximumAtlasSize) { x = 0; y += rowHeight + padding; rowHeight = 0; }
                places[i] = (x, y);
                x += t.width + padding;
                rowHeight = Math.Max(rowHeight, t.height);
                w = Math.Max(w, x - padding);
            }
            Resize(Math.Min(w, maximumAtlasSize), Math.Min(y + rowHeight, maximumAtlasSize));
            var rects = new Rect[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                Texture2D t = textures[i];
                // A texture that overruns maximumAtlasSize is cropped here, while its rect still
                // reports its full size. Unity scales textures down to fit in the atlas instead.
                int cw = Math.Min(t.width, width - places[i].x), ch = Math.Min(t.height, height - places[i].y);
                for (int row = 0; row < ch; row++)
                    Array.Copy(t.m_Pixels, row * t.width, m_Pixels, (places[i].y + row) * width + places[i].x, cw);
                rects[i] = new Rect((float)places[i].x / width, (float)places[i].y / height, (float)t.width / width, (float)t.height / height);
            }
            return rects;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        /// <summary>
        /// The depth and format arguments are ignored, so the texture has only a size. Unity uses
        /// them to allocate a depth buffer and a colour format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; } = 1;

        /// <summary>
        /// Each call makes a new texture, and ReleaseTemporary does nothing. Unity hands out
        /// textures from a pool and takes them back on release.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }

        public static implicit operator RenderTargetIdentifier(RenderTexture tex) => new RenderTargetIdentifier(tex);
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        internal Rect rect { get; private set; }
        public Rect textureRect => rect;
        internal Vector2 pivot { get; private set; }
        internal float pixelsPerUnit { get; private set; }

        /// <summary>
        /// The extrude and meshType arguments are ignored. Unity uses them to build the sprite's
        /// mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    /// <summary>Geometry kept as arrays; the getters return copies, as Unity's do.</summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        private Vector2[] m_Uv = new Vector2[0], m_Uv2 = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private int[] m_Triangles = new int[0];
        private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        private BoneWeight[] m_BoneWeights = new BoneWeight[0];

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])value.Clone(); }
        public Vector2[] uv2 { get => (Vector2[])m_Uv2.Clone(); set => m_Uv2 = (Vector2[])value.Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])value.Clone(); }
        /// <summary>
        /// Unity rejects triangle indices past the vertex count and recalculates bounds when
        /// triangles are assigned. This setter stores any indices and leaves bounds unchanged.
        /// </summary>
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = (int[])value.Clone(); }
        public Matrix4x4[] bindposes { get => (Matrix4x4[])m_Bindposes.Clone(); set => m_Bindposes = (Matrix4x4[])value.Clone(); }
        public BoneWeight[] boneWeights { get => (BoneWeight[])m_BoneWeights.Clone(); set => m_BoneWeights = (BoneWeight[])value.Clone(); }
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get; set; }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0];
            m_Colors = new Color[0]; m_Triangles = new int[0]; m_BoneWeights = new BoneWeight[0];
        }

        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Appends the meshes into this one (one sub-mesh), moving vertices by each transform when useMatrices.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // The mergeSubMeshes argument is ignored, so the result is always one sub-mesh. When
            // it is false, Unity keeps one sub-mesh per input instead.
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>(); var uv2s = new List<Vector2>();
            var cols = new List<Color>(); var tris = new List<int>(); var weights = new List<BoneWeight>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = verts.Count;
                foreach (Vector3 v in m.m_Vertices) verts.Add(useMatrices ? Transform(ci.transform, v, 1f) : v);
                foreach (Vector3 n in m.m_Normals) norms.Add(useMatrices ? Transform(ci.transform, n, 0f).normalized : n);
                uvs.AddRange(m.m_Uv); uv2s.AddRange(m.m_Uv2); cols.AddRange(m.m_Colors); weights.AddRange(m.m_BoneWeights);
                foreach (int t in m.m_Triangles) tris.Add(t + offset);
            }
            m_Vertices = verts.ToArray(); m_Normals = norms.ToArray(); m_Uv = uvs.ToArray(); m_Uv2 = uv2s.ToArray();
            m_Colors = cols.ToArray(); m_Triangles = tris.ToArray(); m_BoneWeights = weights.ToArray();
            RecalculateBounds();
        }

        private static Vector3 Transform(Matrix4x4 m, Vector3 v, float w)
        {
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2);
            return new Vector3(r0.x * v.x + r0.y * v.y + r0.z * v.z + r0.w * w,
                               r1.x * v.x + r1.y * v.y + r1.z * v.z + r1.w * w,
                               r2.x * v.x + r2.y * v.y + r2.z * v.z + r2.w * w);
        }
    }

    public class Graphics
    {
        /// <summary>Unity draws source into dest through mat; nothing is drawn here.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }

        /// <summary>Unity copies source into dest; nothing is drawn here.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }
}

namespace UnityEngine
{
    // The immediate-mode GUI's texture call (the rest of GUI is in Core/Misc.cs); nothing is drawn.
    public partial class GUI
    {
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
