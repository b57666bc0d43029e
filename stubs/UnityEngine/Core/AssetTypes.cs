// Stand-in for Unity: plain asset types (TextAsset, Sprite, textures, Material, Mesh, AudioClip, Font) that keep their values.
using System;
using System.Collections.Generic;
using System.Text;
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class TextAsset : Object
    {
        byte[] data;
        public TextAsset() { data = new byte[0]; }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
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

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        byte[] encoded;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }

        /// <summary>
        /// Only the width and height are read here, from a PNG or JPEG header; the pixels stay
        /// blank, where Unity decodes them into the texture.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            encoded = data;
            pixels = null;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
                return true;
            }
            for (int i = 2; i + 8 < data.Length; i++)
                if (data[i] == 0xFF && data[i + 1] >= 0xC0 && data[i + 1] <= 0xC2)
                {
                    height = data[i + 5] << 8 | data[i + 6];
                    width = data[i + 7] << 8 | data[i + 8];
                    return true;
                }
            return false;
        }
        Color32[] Pixels() => pixels ??= new Color32[width * height];
        public Color32[] GetPixels32() => (Color32[])Pixels().Clone();
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, Pixels(), Math.Min(colors.Length, Pixels().Length));
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            var p = Pixels();
            for (int row = 0; row < blockHeight; row++)
                for (int col = 0; col < blockWidth; col++)
                    p[(y + row) * width + x + col] = colors[row * blockWidth + col];
        }
        public void LoadRawTextureData(byte[] data)
        {
            var p = Pixels();
            int n = format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4;
            for (int i = 0; i < p.Length && (i + 1) * n <= data.Length; i++)
            {
                int o = i * n;
                p[i] = n == 1 ? new Color32(255, 255, 255, data[o]) : n == 3 ? new Color32(data[o], data[o + 1], data[o + 2], 255)
                    : format == TextureFormat.ARGB32 ? new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]) : new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
            }
        }
        /// <summary>
        /// Does nothing here, where Unity uploads the pixel changes to the graphics card.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect textureRect => texture == null ? new Rect(0f, 0f, 0f, 0f) : rect.width > 0f ? rect : new Rect(0f, 0f, texture.width, texture.height);
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; foreach (var p in source.props) props[p.Key] = p.Value; objName = source.objName; }
        public Shader shader { get; set; }
        public void SetTexture(string name, Texture value) => props[name] = value;
        public void SetTexture(int nameID, Texture value) => props["#" + nameID] = value;
        public void SetFloat(string name, float value) => props[name] = value;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// Only channel 0 is kept; Unity also stores UVs set on the other channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();
        /// <summary>
        /// Empty here, so normals and bounds are never computed, unlike Unity, which derives them
        /// from the mesh's vertices and triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class AudioClip : Object
    {
        public float length;
        public bool preloadAudioData = true;
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { loadState = AudioDataLoadState.Unloaded; return true; }
    }

    public class Font : Object { }
}
