// Stand-in for UnityEngine's presentation types (Camera, Canvas, CanvasGroup, meshes, materials, shaders, textures,
// sprites, fonts, GL, Graphics, QualitySettings, ScreenCapture, ImageConversion) and Physics ray casts. Presentation
// holds its values and draws nothing; Camera ray math and Physics.Raycast against collider bounds are real.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerRight }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum ShadowQuality { Disable, All }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        float? m_Aspect;

        public int pixelWidth => targetTexture != null ? targetTexture.width : Mathf.RoundToInt(Screen.width * rect.width);
        public int pixelHeight => targetTexture != null ? targetTexture.height : Mathf.RoundToInt(Screen.height * rect.height);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight);
        public float aspect { get => m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => m_Aspect = value; }

        /// <summary>World to camera space: the inverse of the camera's position and rotation, with z flipped (OpenGL convention).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Quaternion inv = Quaternion.Inverse(transform.rotation);
                Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, inv, new Vector3(1f, 1f, 1f));
                Vector3 t = inv * -transform.position;
                m.m03 = t.x; m.m13 = t.y; m.m23 = t.z;
                m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
                return m;
            }
        }

        float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>Camera-space offset (z forward) of a viewport point at distance z.</summary>
        Vector3 ViewportToLocal(Vector3 v, float z) => orthographic
            ? new Vector3((v.x * 2f - 1f) * orthographicSize * aspect, (v.y * 2f - 1f) * orthographicSize, z)
            : new Vector3((v.x * 2f - 1f) * TanHalf * aspect * z, (v.y * 2f - 1f) * TanHalf * z, z);

        public Ray ViewportPointToRay(Vector3 pos)
        {
            Vector3 origin = transform.position + transform.rotation * ViewportToLocal(pos, nearClipPlane);
            Vector3 dir = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, dir);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth + pixelRect.x, position.y * pixelHeight + pixelRect.y, position.z);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (orthographic) return new Vector3(l.x / (orthographicSize * aspect) * 0.5f + 0.5f, l.y / orthographicSize * 0.5f + 0.5f, l.z);
            float z = l.z == 0f ? 1E-06f : l.z;
            return new Vector3(l.x / (z * TanHalf * aspect) * 0.5f + 0.5f, l.y / (z * TanHalf) * 0.5f + 0.5f, l.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
            cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            rect = other.rect; targetTexture = other.targetTexture; m_Aspect = other.m_Aspect;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }

        /// <summary>Draws nothing; a target texture is cleared to the background colour when the camera clears to a solid colour.</summary>
        public void Render() { if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor) targetTexture.Fill(backgroundColor); }
        /// <summary>
        /// Ignores the shader and tag and does only what Render does, whereas Unity renders with
        /// the replacement shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) => Render();
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Rect pixelRect => renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null ? worldCamera.pixelRect : new Rect(0f, 0f, Screen.width, Screen.height);
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public override string ToString() => string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom);
    }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    /// <summary>Holds its pixels (row 0 at the bottom) so GetPixel/SetPixel/ReadPixels/EncodeToPNG work on values.</summary>
    public sealed class Texture2D : Texture
    {
        internal Color[] pixels;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { m_Width = width; m_Height = height; format = textureFormat; pixels = new Color[width * height]; }
        internal override Object CloneAsset() { Texture2D t = (Texture2D)base.CloneAsset(); t.pixels = (Color[])pixels.Clone(); return t; }

        /// <summary>
        /// Out-of-range coordinates are clamped to the edge pixel, whereas Unity clamps or repeats
        /// them by the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) pixels[y * m_Width + x] = color; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Does nothing because GetPixel reads the same array SetPixel writes; in Unity, pixel
        /// changes reach the GPU copy only after Apply.
        /// </summary>
        public void Apply() { }
        public bool Resize(int width, int height) { m_Width = width; m_Height = height; pixels = new Color[width * height]; return true; }

        /// <summary>Copies from RenderTexture.active (a blank screen when none is active) into this texture at destX, destY.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, rt == null ? Color.black : rt.Get((int)source.x + i, (int)source.y + j));
        }
    }

    public sealed class RenderTexture : Texture
    {
        Color[] buffer;
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; this.depth = depth; this.format = format; }
        public bool Create() { buffer = buffer ?? new Color[m_Width * m_Height]; return true; }
        public void Release() => buffer = null;
        internal void Fill(Color c) { Create(); for (int i = 0; i < buffer.Length; i++) buffer[i] = c; }
        internal Color Get(int x, int y) => buffer == null || x < 0 || y < 0 || x >= m_Width || y >= m_Height ? Color.clear : buffer[y * m_Width + x];
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Any name gives a shader, made and cached on first request, whereas Unity's Shader.Find
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name }; return s; }
        public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
        public static void SetGlobalFloat(int nameID, float value) => globals[nameID] = value;
    }

    /// <summary>Holds shader properties by id; "_Color" backs color and "_MainTex" mainTexture.</summary>
    public class Material : Object
    {
        Dictionary<int, object> props = new Dictionary<int, object>();
        int? m_RenderQueue;
        public Shader shader { get; set; }
        Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; name = source.name; m_RenderQueue = source.m_RenderQueue; }
        internal override Object CloneAsset() { Material m = (Material)base.CloneAsset(); m.props = new Dictionary<int, object>(props); return m; }
        public int renderQueue { get => m_RenderQueue ?? shader?.renderQueue ?? 2000; set => m_RenderQueue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        T Get<T>(int id, T def) => props.TryGetValue(id, out object v) && v is T t ? t : def;
        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
        public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
        public Color GetColor(string name) => Get(Shader.PropertyToID(name), Color.white);
        public void SetTexture(string name, Texture value) => props[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);
        public bool SetPass(int pass) => pass == 0;
        public void CopyPropertiesFromMaterial(Material mat) { props = new Dictionary<int, object>(mat.props); }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> props = new Dictionary<int, object>();
        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
    }

    /// <summary>Mesh data holder; bounds from the vertices (RecalculateBounds), normals from the triangles (RecalculateNormals).</summary>
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }
        public Rendering.IndexFormat indexFormat { get; set; }
        public int subMeshCount { get => subMeshes.Count; set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (value < subMeshes.Count) subMeshes.RemoveRange(value, subMeshes.Count - value); } }
        public int[] triangles { get => subMeshes.SelectMany(s => s).ToArray(); set { subMeshes = new List<int[]> { (int[])value.Clone() }; } }
        internal override Object CloneAsset() { Mesh m = (Mesh)base.CloneAsset(); m.subMeshes = subMeshes.Select(s => (int[])s.Clone()).ToList(); return m; }
        /// <summary>
        /// An index past the last submesh grows subMeshCount to fit, whereas Unity reports an
        /// out-of-bounds submesh; bounds are also left alone here, while Unity recalculates them by
        /// default.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) { subMeshCount = Math.Max(subMeshCount, submesh + 1); subMeshes[submesh] = (int[])triangles.Clone(); }
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
        public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout) { m_Vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; subMeshes = new List<int[]> { new int[0] }; bounds = new Bounds(); }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => m_Materials = value == null ? new Material[0] : new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
        public Bounds bounds
        {
            get
            {
                Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
                return m == null ? new Bounds(transform.position, Vector3.zero) : Physics.WorldBounds(transform, m.bounds);
            }
        }
        MaterialPropertyBlock block;
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties;
        /// <summary>
        /// Leaves dest unchanged, whereas Unity clears dest and fills it with the block set on the
        /// renderer.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
    }
    public class MeshRenderer : Renderer { }

    /// <summary>Immediate-mode drawing: records nothing, draws nothing.</summary>
    public sealed class GL
    {
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadIdentity() { }
        public static void MultMatrix(Matrix4x4 m) { }
    }

    public sealed class Graphics
    {
        /// <summary>
        /// Copies nothing, so dest keeps its contents, whereas Unity draws source into dest through
        /// mat.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public sealed class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank PNG of the screen's size to filename.</summary>
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int s = Math.Max(1, superSize);
            // Encodes and writes the file at once, whereas Unity captures at the end of the frame
            // and writes the file later.
            File.WriteAllBytes(filename, new Texture2D(Screen.width * s, Screen.height * s).EncodeToPNG());
        }
    }

    public static class ImageConversion
    {
        /// <summary>A real PNG (8-bit RGBA) of the texture's pixels.</summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                byte[] row = new byte[1 + w * 4];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = tex.GetPixel(x, y);
                        // Every texture is written as RGBA with four bytes a pixel, whereas Unity
                        // writes no alpha channel for RGB24 textures.
                        row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", BE(w).Concat(BE(h)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Takes the size from a PNG or JPEG header (pixels stay blank); false when the data is neither.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        /// <summary>
        /// markNonReadable is ignored; in Unity, true drops the CPU copy of the pixels so they can
        /// no longer be read.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (data != null && data.Length >= 24 && data[0] == 137 && data[1] == 80 && data[2] == 78 && data[3] == 71)
                return tex.Resize(BE(data, 16), BE(data, 20));
            if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
                for (int i = 2; i + 8 < data.Length; i++)
                    if (data[i] == 0xFF && (data[i + 1] == 0xC0 || data[i + 1] == 0xC2))
                        return tex.Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
            return false;
        }

        static int BE(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        static byte[] BE(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(BE(data.Length), 0, 4);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in t.Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            s.Write(BE((int)~crc), 0, 4);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>
        /// The box's eight transformed corners are wrapped in an axis-aligned box, so a rotated
        /// collider is tested as that larger box rather than its exact shape as in Unity.
        /// </summary>
        public override Bounds bounds => Physics.WorldBounds(transform, new Bounds(center, size));
    }

    /// <summary>No simulation: ray casts test the world-space bounds of the active, enabled colliders.</summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public static bool autoSimulation { get; set; } = true;
        public static bool queriesHitTriggers { get; set; } = true;

        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 a = local.min, b = local.max;
            Bounds w = new Bounds(t.TransformPoint(a), Vector3.zero);
            for (int i = 1; i < 8; i++) w.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? b.x : a.x, (i & 2) != 0 ? b.y : a.y, (i & 4) != 0 ? b.z : a.z)));
            return w;
        }

        internal static bool Hit(Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Bounds b = c.bounds;
            if (!b.IntersectRay(ray, out float d)) return false;
            // A negative entry distance, as for a ray starting inside the bounds, is clamped to 0,
            // giving a hit at the ray origin; Unity's ray casts do not detect colliders that
            // contain the origin.
            d = Math.Max(0f, d);
            if (d > maxDistance) return false;
            Vector3 p = ray.GetPoint(d), rel = p - b.center, e = b.extents;
            Vector3 n = Vector3.zero;
            float best = -1f;
            for (int i = 0; i < 3; i++) { float k = e[i] > 0f ? Math.Abs(rel[i]) / e[i] : 1f; if (k > best) { best = k; n = Vector3.zero; n[i] = Math.Sign(rel[i]); } }
            hit = new RaycastHit { point = p, distance = d, normal = n, collider = c };
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger) && Hit(c, ray, maxDistance, out RaycastHit h)) hits.Add(h);
            // Hits are sorted nearest first, whereas Unity's RaycastAll gives them in no set
            // order.
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }
    }
}
