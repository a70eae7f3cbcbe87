// Stand-in for the Unity engine: cameras, renderers, meshes, materials, textures, particles and audio.
// They keep their values; nothing is drawn or played.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // The enabled camera on the active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                // Only the object that FindWithTag returns is checked, so if its camera is
                // disabled the result is null even when another enabled camera is tagged
                // MainCamera, which Unity would return.
                var go = Engine.FindWithTag("MainCamera");
                var cam = go != null ? go.GetComponent<Camera>() : null;
                return cam != null && cam.enabled ? cam : null;
            }
        }

        // Orthographic projection, looking along +z without rotation.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // The camera's rotation is never read and there is no perspective mode here, while
            // Unity's conversion handles both.
            var c = transform.position;
            return new Vector3(c.x + (p.x / pixelWidth - 0.5f) * 2f * orthographicSize * aspect,
                               c.y + (p.y / pixelHeight - 0.5f) * 2f * orthographicSize, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(((p.x - c.x) / (2f * orthographicSize * aspect) + 0.5f) * pixelWidth,
                               ((p.y - c.y) / (2f * orthographicSize) + 0.5f) * pixelHeight, p.z - c.z);
        }

        // Nothing is drawn: the target texture is cleared to black.
        public void Render() => targetTexture?.Fill(Color.black);
    }

    public class Renderer : Component
    {
        bool _instanced;
        Material _shared;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public Rendering.LightProbeUsage lightProbeUsage { get; set; }
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }

        public Material sharedMaterial { get => _shared; set { _shared = value; _instanced = false; } }

        // The first read makes a copy of the shared material for this renderer alone.
        public Material material
        {
            get
            {
                if (!_instanced && _shared != null)
                {
                    _shared = new Material(_shared) { name = _shared.name + " (Instance)" };
                    _instanced = true;
                }
                return _shared;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class Sprite : Object { }

    public class Collider : Component { }

    public class MeshCollider : Collider { }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];

        // Unity's quad: uv order (0,0), (1,1), (1,0), (0,1).
        internal static Mesh Quad() => new Mesh
        {
            name = "Quad",
            uv = new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) },
        };
    }

    public class Material : Object
    {
        internal Material() { }
        /// <summary>
        /// Copies only the name, colour, main texture and its scale, where Unity's copy takes the
        /// shader and all its properties.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        /// <summary>
        /// Does nothing and always returns true, where Unity activates the shader pass for GL
        /// drawing.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public enum FilterMode { Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
    public enum PrimitiveType { Quad }

    public class Texture : Object
    {
        internal int _width, _height;
        internal Color[] _pixels = new Color[0];

        public int width => _width;
        public int height => _height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }

        internal void Resize(int w, int h)
        {
            _width = Math.Max(0, w);
            _height = Math.Max(0, h);
            _pixels = new Color[_width * _height];
        }

        internal void Fill(Color c)
        {
            for (int i = 0; i < _pixels.Length; i++)
                _pixels[i] = c;
        }

        internal override Object CloneAsset()
        {
            var copy = (Texture)base.CloneAsset();
            copy._pixels = (Color[])_pixels.Clone();
            return copy;
        }
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored; pixels start as default colours, all four channels zero.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { Resize(width, height); }
        public static RenderTexture active { get; set; }
    }

    // Keeps its pixels (rows from the bottom up); PNG is encoded and decoded for real.
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// The format and mipChain arguments are ignored: pixels are always kept as full Color
        /// values, where Unity stores them in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % _width) + _width) % _width;
                y = ((y % _height) + _height) % _height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, _width - 1);
                y = Mathf.Clamp(y, 0, _height - 1);
            }
            return y * _width + x;
        }

        public Color GetPixel(int x, int y) => _pixels.Length == 0 ? Color.clear : _pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < _width && y < _height)
                _pixels[y * _width + x] = color;
        }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Empty, because reads use the stored pixels directly; Unity's Apply uploads them to the
        /// GPU.
        /// </summary>
        public void Apply() { }

        // Copies from RenderTexture.active (or black when none is active).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j;
                    var c = src != null && sx < src.width && sy < src.height ? src._pixels[sy * src.width + sx] : Color.black;
                    SetPixel(destX + i, destY + j, c);
                }
        }

        public byte[] EncodeToPNG() => ImageCodec.EncodePng(this);
        /// <summary>
        /// Always throws and never reads quality, where Unity returns JPEG bytes.
        /// </summary>
        public byte[] EncodeToJPG(int quality) => throw new NotSupportedException("JPEG encoding is not in the engine stand-in");

        // Decodes PNG bytes and resizes the texture to the image.
        public bool LoadImage(byte[] data) => ImageCodec.Decode(this, data);
    }

    /// <summary>
    /// Every member does nothing, where Unity's GL draws immediate-mode lines and quads.
    /// </summary>
    public sealed class GL
    {
        public const int LINES = 1;
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
    }

    public sealed class RenderSettings : Object
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        float _time;
        bool _playing;

        public EmissionModule emission => new EmissionModule(this);
        public MainModule main => new MainModule(this);
        internal bool _emission = true;
        internal float _duration = 5f;

        /// <summary>
        /// Only sets this system's flag; Unity's Play() also plays child systems and starts
        /// emitting particles.
        /// </summary>
        public void Play() => _playing = true;
        public void Simulate(float t, bool withChildren, bool restart)
        {
            _time = restart ? t : _time + t;
            if (withChildren)
                foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
                    if (ps != this)
                        ps.Simulate(t, false, restart);
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps._emission; set => _ps._emission = value; }
        }

        public struct MainModule
        {
            readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            /// <summary>
            /// Read-only and fixed at five seconds here, where Unity lets duration be set while the
            /// system is stopped.
            /// </summary>
            public float duration => _ps._duration;
        }
    }

    public enum AudioDataLoadState { Unloaded, Loaded }

    public sealed class AudioClip : Object
    {
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Unloaded;
        public bool LoadAudioData()
        {
            // Marks the clip Loaded at once and always succeeds; Unity's load state can also be
            // Loading or Failed, which this enum lacks.
            loadState = AudioDataLoadState.Loaded;
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float panStereo { get; set; }
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
    }

    // PNG encode/decode (8-bit RGBA, zlib through System.IO.Compression).
    static class ImageCodec
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        internal static byte[] EncodePng(Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var raw = new byte[h * (w * 4 + 1)];
            int o = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = tex._pixels[y * w + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            var ms = new MemoryStream();
            ms.Write(Signature);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, w);
            BigEndian(ihdr, 4, h);
            ihdr[8] = 8;
            ihdr[9] = 6;
            Chunk(ms, "IHDR", ihdr);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
                zs.Write(raw);
            Chunk(ms, "IDAT", z.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++)
                head[4 + i] = (byte)type[i];
            s.Write(head);
            s.Write(data);
            var crc = new byte[4];
            BigEndian(crc, 0, (int)Crc(head, 4, data));
            s.Write(crc);
        }

        static uint Crc(byte[] head, int from, byte[] data)
        {
            uint c = 0xFFFFFFFF;
            void Add(byte b)
            {
                c ^= b;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            for (int i = from; i < head.Length; i++) Add(head[i]);
            foreach (var b in data) Add(b);
            return c ^ 0xFFFFFFFF;
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static int ReadBE(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];

        // Decodes non-interlaced 8-bit greyscale, RGB and RGBA PNGs (all five row filters).
        internal static bool Decode(Texture2D tex, byte[] data)
        {
            // Unity's LoadImage also reads JPEG and palette, 16-bit and interlaced PNGs; each of
            // these returns false here before the texture is resized.
            if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature))
                return false;
            int w = 0, h = 0, type = 0, depth = 0, pos = 8;
            var idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int len = ReadBE(data, pos);
                string name = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (name == "IHDR")
                {
                    w = ReadBE(data, pos + 8);
                    h = ReadBE(data, pos + 12);
                    depth = data[pos + 16];
                    type = data[pos + 17];
                    if (data[pos + 20] != 0)
                        return false;
                }
                else if (name == "IDAT")
                    idat.Write(data, pos + 8, len);
                pos += 12 + len;
            }
            int bpp = type == 6 ? 4 : type == 2 ? 3 : type == 0 ? 1 : type == 4 ? 2 : 0;
            if (bpp == 0 || depth != 8)
                return false;
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress))
                zs.CopyTo(raw);
            var bytes = raw.ToArray();
            int stride = w * bpp;
            if (bytes.Length < h * (stride + 1))
                return false;
            var prev = new byte[stride];
            var cur = new byte[stride];
            tex.Resize(w, h);
            for (int y = 0; y < h; y++)
            {
                int f = bytes[y * (stride + 1)];
                Array.Copy(bytes, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int add = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? Paeth(a, b, c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                for (int x = 0; x < w; x++)
                {
                    int i = x * bpp;
                    var c32 = bpp >= 3
                        ? new Color32(cur[i], cur[i + 1], cur[i + 2], bpp == 4 ? cur[i + 3] : (byte)255)
                        : new Color32(cur[i], cur[i], cur[i], bpp == 2 ? cur[i + 1] : (byte)255);
                    tex._pixels[(h - 1 - y) * w + x] = c32;
                }
                (prev, cur) = (cur, prev);
            }
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
    public enum LightProbeUsage { Off }
    public enum ReflectionProbeUsage { Off }
}
