// Stand-in for UnityEngine's renderers, meshes, materials, shaders, textures and sprites (engine stand-in): they keep their values and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5,
        RGB24 = 3
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        DefaultHDR = 9
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        // Every shader the program names exists here.
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    // Ids count up from 1 in the order names are first asked for, so the first
                    // name asked for gets 1. In Unity the engine assigns the values, and only
                    // equality within one run can be relied on.
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }
    }

    // Properties kept by shader property id; the names go through Shader.PropertyToID.
    public class Material : Object
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        static readonly int colorId = Shader.PropertyToID("_Color");
        static readonly int mainTexId = Shader.PropertyToID("_MainTex");

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            values = new Dictionary<int, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get => GetColor(colorId);
            set => SetColor(colorId, value);
        }

        public Texture mainTexture
        {
            get => GetTexture(mainTexId);
            set => SetTexture(mainTexId, value);
        }

        /// <summary>
        /// True only after a value was set under that name. Unity instead checks whether the
        /// material's shader declares the property.
        /// </summary>
        public bool HasProperty(string name) => values.ContainsKey(Shader.PropertyToID(name));

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;

        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public Color GetColor(int nameID) => values.TryGetValue(nameID, out object v) && v is Color c ? c : Color.white;

        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => values.TryGetValue(nameID, out object v) ? v as Texture : null;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    // Pixels kept in memory; EncodeToPNG writes a real PNG, LoadImage only reads a PNG's size.
    public class Texture2D : Texture
    {
        Color[] pixels;
        int w;
        int h;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        /// <summary>
        /// The texture format and mip-chain flag are ignored. Pixels are always kept as Color
        /// values, and EncodeToPNG always writes 8-bit RGBA.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain)
        {
        }
        public bool isReadable => true;
        public override int width { get => w; set => Resize(value, h); }
        public override int height { get => h; set => Resize(w, value); }

        void Resize(int width, int height)
        {
            w = Math.Max(0, width);
            h = Math.Max(0, height);
            pixels = new Color[w * h];
        }

        public Color GetPixel(int x, int y)
        {
            if (w == 0 || h == 0) return Color.clear;
            // Out-of-range coordinates are always clamped to the edge, whatever wrapMode is. Unity
            // clamps or repeats them according to wrapMode.
            return pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color;
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        /// <summary>
        /// No upload takes place. GetPixel and EncodeToPNG read the pixel array directly, so edits
        /// show without this call.
        /// </summary>
        public void Apply()
        {
        }

        // Reads from the active render target, which holds no image here: the pixels are left as they are.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public bool LoadImage(byte[] data)
        {
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != sig[i]) return false;
            // The big-endian width and height at offsets 16 and 20 of the PNG header chunk resize
            // the texture, which resets every pixel to transparent black. Unity decodes the
            // image's pixels and also accepts JPG data, which this stub rejects with false.
            Resize(ReadInt(data, 16), ReadInt(data, 20));
            return true;
        }

        static int ReadInt(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];

        public byte[] EncodeToPNG()
        {
            using MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                // PNG rows run top to bottom; texture rows run bottom to top.
                for (int y = h - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = pixels[y * w + x];
                        z.WriteByte(c.r);
                        z.WriteByte(c.g);
                        z.WriteByte(c.b);
                        z.WriteByte(c.a);
                    }
                }
            }
            using MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            WriteInt(header, 0, w);
            WriteInt(header, 4, h);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(byte[] d, int o, int v)
        {
            d[o] = (byte)(v >> 24);
            d[o + 1] = (byte)(v >> 16);
            d[o + 2] = (byte)(v >> 8);
            d[o + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xffffffff;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            }
            crc ^= 0xffffffff;
            byte[] tail = new byte[4];
            WriteInt(tail, 0, (int)crc);
            s.Write(head);
            s.Write(data);
            s.Write(tail);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth)
        {
        }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            // Each call makes a new texture, and ReleaseTemporary keeps nothing. Unity instead
            // reuses released temporaries of a matching size and format.
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        public void DiscardContents()
        {
        }
    }

    public class Sprite : Object
    {
    }

    // Reading material/materials gives this renderer its own copies, once, as Unity does.
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        readonly HashSet<Material> m_Own = new HashSet<Material>();

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Own(i);
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length > 0) Own(0);
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        void Own(int i)
        {
            Material m = m_Materials[i];
            if (m is null || m_Own.Contains(m)) return;
            m_Materials[i] = new Material(m) { name = m.name + " (Instance)" };
            m_Own.Add(m_Materials[i]);
        }

        // No mesh extents are known: a point at the object's position.
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }

        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out float v) ? v : 0f;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    // Geometry as set; blend shape names, none unless something adds them.
    public class Mesh : Object
    {
        readonly List<string> blendShapeNames = new List<string>();

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public int blendShapeCount => blendShapeNames.Count;

        public string GetBlendShapeName(int shapeIndex) => blendShapeNames[shapeIndex];

        public void Optimize()
        {
        }
    }

    public class TextMesh : Component
    {
        public int fontSize { get; set; }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Does nothing. In Unity this starts the system emitting particles.
        /// </summary>
        public void Play()
        {
        }
    }
}
