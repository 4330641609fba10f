// Stands in for Unity's asset types (Sprite, Texture, Texture2D, RenderTexture, Material, Shader, TextAsset,
// Font, Mesh...): plain objects that keep what is set; nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444, RGB24, RGBA32, ARGB32, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27, DXT1Crunched = 28, DXT5Crunched = 29, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA8 = 47, ETC_RGB4Crunched = 64, ETC2_RGBA8Crunched = 65 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        internal Color32[] pixels;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        /// <summary>
        /// Always 1 here; in Unity a texture made with a mip chain reports all its levels.
        /// </summary>
        public int mipmapCount => 1;
        internal Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; this.format = format; pixels = new Color32[width * height]; objName = ""; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain) { }
        Color32[] Px => pixels ?? (pixels = new Color32[width * height]);
        public Color[] GetPixels() { var r = new Color[Px.Length]; for (int i = 0; i < r.Length; i++) r[i] = Px[i]; return r; }
        // The block's pixels, row by row from its bottom row (y), as Unity gives them.
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                for (int col = 0; col < blockWidth; col++) r[row * blockWidth + col] = Px[(y + row) * width + x + col];
            return r;
        }
        public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, Px.Length); i++) Px[i] = colors[i]; }
        /// <summary>
        /// Apply does nothing here; Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; return true; }
        public void Reinitialize(int w, int h) => Resize(w, h);
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// Reads only the size from the header and leaves the pixels blank, as Resize clears them;
        /// Unity decodes the whole image into the texture.
        /// </summary>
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
    }

    public class RenderTexture : Texture
    {
        internal RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; objName = ""; }
        public int depth { get; set; }
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { texture = new Texture2D(1, 1); } // a blank sprite (missing art) is on a blank texture: in Unity every sprite has one
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        /// <summary>
        /// Centred on the origin whatever the pivot, unlike Unity: a 200 by 100 sprite at 100
        /// pixels per unit spans -1 to 1 and -0.5 to 0.5 here.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), objName = "" };
    }

    public class Shader : Object
    {
        internal Shader() { }
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        /// <summary>
        /// Any name gives a new shader here; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { objName = name };
        public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out var i)) ids[name] = i = ids.Count + 1; return i; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; objName = ""; }
        public Material(Material source) { shader = source.shader; objName = source.objName; props = new Dictionary<string, object>(source.props); }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// Id-keyed values live apart from name-keyed ones, so a value set by name is not found by
        /// its PropertyToID id here; in Unity both reach the same property.
        /// </summary>
        static string N(int id) => "#" + id;
        T Get<T>(string k, T d) => props.TryGetValue(k, out var v) && v is T t ? t : d;
        /// <summary>
        /// True only once a value has been set here; Unity answers from the properties the shader
        /// declares.
        /// </summary>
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
        public void SetTexture(string name, Texture t) => props[name] = t;
        public void SetTexture(int id, Texture t) => props[N(id)] = t;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int id) => Get<Texture>(N(id), null);
        public void SetTextureOffset(string name, Vector2 v) => props[name + "_off"] = v;
        public Vector2 GetTextureOffset(string name) => Get(name + "_off", Vector2.zero);
        // A texture's tiling is (1, 1) until set.
        public Vector2 GetTextureScale(string name) => Get(name + "_scale", Vector2.one);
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
        public override string ToString() => text;
    }

    public sealed class Font : Object
    {
        public Font() { objName = ""; }
        public Font(string name) { objName = name; }
        public Material material { get; set; }
        public bool dynamic => true;
        public int fontSize => 16;
    }

    public sealed class Mesh : Object
    {
        public Mesh() { objName = ""; }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Bounds bounds { get; set; }
    }
}
