// Stands in for Unity's asset types (Sprite, Texture, Texture2D, RenderTexture, Material, Shader, TextAsset,
// Font, AudioClip, Mesh...): plain objects that keep what is set; nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444, RGB24, RGBA32, ARGB32, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27, DXT1Crunched = 28, DXT5Crunched = 29, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA8 = 47, ETC_RGB4Crunched = 64, ETC2_RGBA8Crunched = 65 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; }
        public float mipMapBias { get; set; }
        public Vector2 texelSize => new Vector2(width == 0 ? 0 : 1f / width, height == 0 ? 0 : 1f / height);
    }

    public sealed class Texture2D : Texture
    {
        internal Color32[] pixels;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public bool isReadable => true;
        public int mipmapCount => 1;
        internal Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; this.format = format; pixels = new Color32[width * height]; objName = ""; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }
        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); for (int i = 0; i < 16; i++) t.pixels[i] = new Color32(255, 255, 255, 255); return t; } }
        public static Texture2D blackTexture { get { var t = new Texture2D(4, 4); for (int i = 0; i < 16; i++) t.pixels[i] = new Color32(0, 0, 0, 255); return t; } }
        Color32[] Px => pixels ?? (pixels = new Color32[width * height]);
        public Color GetPixel(int x, int y) => width == 0 ? Color.clear : Px[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) Px[y * width + x] = c; }
        public Color[] GetPixels() { var r = new Color[Px.Length]; for (int i = 0; i < r.Length; i++) r[i] = Px[i]; return r; }
        public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, Px.Length); i++) Px[i] = colors[i]; }
        public Color32[] GetPixels32() => (Color32[])Px.Clone();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, Px.Length); i++) Px[i] = colors[i]; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; return true; }
        public void Reinitialize(int w, int h) => Resize(w, h);
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 8 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    int marker = data[i + 1], len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3) { Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]); return true; }
                    i += 2 + len;
                }
            }
            return false;
        }
        public byte[] EncodeToPNG() => Array.Empty<byte>();
        public byte[] EncodeToJPG() => Array.Empty<byte>();
        public byte[] EncodeToJPG(int quality) => Array.Empty<byte>();
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
    }

    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default = 7 }
    public class RenderTexture : Texture
    {
        internal RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; objName = ""; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
        public bool IsCreated() => true;
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, objName = "" };
    }

    public class Shader : Object
    {
        internal Shader() { }
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static Shader Find(string name) => new Shader { objName = name };
        public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out var i)) ids[name] = i = ids.Count + 1; return i; }
        public bool isSupported => true;
        public int maximumLOD { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; objName = ""; }
        public Material(Material source) { shader = source.shader; objName = source.objName; props = new Dictionary<string, object>(source.props); keywords = new HashSet<string>(source.keywords); }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => Get("_MainTex_ST_off", Vector2.zero); set => props["_MainTex_ST_off"] = value; }
        public Vector2 mainTextureScale { get => Get("_MainTex_ST_scale", Vector2.one); set => props["_MainTex_ST_scale"] = value; }
        public string[] shaderKeywords { get => new List<string>(keywords).ToArray(); set { keywords.Clear(); foreach (var k in value) keywords.Add(k); } }
        static string N(int id) => "#" + id;
        T Get<T>(string k, T d) => props.TryGetValue(k, out var v) && v is T t ? t : d;
        public bool HasProperty(string name) => props.ContainsKey(name);
        public bool HasProperty(int id) => props.ContainsKey(N(id));
        public void SetColor(string name, Color c) => props[name] = c;
        public void SetColor(int id, Color c) => props[N(id)] = c;
        public Color GetColor(string name) => Get(name, Color.white);
        public Color GetColor(int id) => Get(N(id), Color.white);
        public void SetFloat(string name, float v) => props[name] = v;
        public void SetFloat(int id, float v) => props[N(id)] = v;
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int id) => Get(N(id), 0f);
        public void SetInt(string name, int v) => props[name] = (float)v;
        public void SetInt(int id, int v) => props[N(id)] = (float)v;
        public int GetInt(string name) => (int)Get(name, 0f);
        public void SetVector(string name, Vector4 v) => props[name] = v;
        public void SetVector(int id, Vector4 v) => props[N(id)] = v;
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public void SetTexture(string name, Texture t) => props[name] = t;
        public void SetTexture(int id, Texture t) => props[N(id)] = t;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int id) => Get<Texture>(N(id), null);
        public void SetTextureOffset(string name, Vector2 v) => props[name + "_off"] = v;
        public void SetTextureScale(string name, Vector2 v) => props[name + "_scale"] = v;
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m.props) props[kv.Key] = kv.Value; }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); objName = ""; }
        internal TextAsset(byte[] bytes, string name) { data = bytes; objName = name; }
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
        public byte[] bytes => data;
        public long dataSize => data.Length;
        public override string ToString() => text;
    }

    public sealed class Font : Object
    {
        public Font() { objName = ""; }
        public Font(string name) { objName = name; }
        public Material material { get; set; }
        public string[] fontNames { get; set; } = new string[0];
        public bool dynamic => true;
        public int fontSize => 16;
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
        public static string[] GetOSInstalledFontNames() => new string[0];
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
        public bool HasCharacter(char c) => true;
    }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { objName = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }

    public sealed class Mesh : Object
    {
        public Mesh() { objName = ""; }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
        public void RecalculateBounds() { if (vertices.Length == 0) { bounds = new Bounds(); return; } var b = new Bounds(vertices[0], Vector3.zero); foreach (var v in vertices) b.Encapsulate(v); bounds = b; }
        public void RecalculateNormals() { }
    }
}
