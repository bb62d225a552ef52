// Stand-in for UnityEngine's rendering, textures (with a real PNG encoder/decoder), meshes, particles, physics and audio: plain objects that show nothing.
using System.Buffers.Binary;
using System.IO.Compression;

namespace UnityEngine.Rendering {
    /// <summary>
    /// Imitates Unity's textures, materials, meshes, renderers, particles, physics and audio with
    /// plain in-memory objects. Textures hold a Color array stored bottom row first, and the
    /// internal Png class encodes and decodes PNG bytes. Particle and audio playback is tracked
    /// only by a start time compared with Time.
    /// </summary>
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
}

namespace UnityEngine {
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public abstract class Texture : Object {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        internal Color[] Pixels;

        internal Color Sample(float u, float v) {
            int x = Mathf.Clamp((int)(u * width), 0, width - 1), y = Mathf.Clamp((int)(v * height), 0, height - 1);
            return Pixels[y * width + x];
        }
    }

    public class Texture2D : Texture {
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; } = 1;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
            this.width = width;
            this.height = height;
            format = textureFormat;
            Pixels = Enumerable.Repeat(new Color(1, 1, 1, 1), width * height).ToArray();
        }

        public Color GetPixel(int x, int y) => Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) => Pixels[y * width + x] = color;
        public Color[] GetPixels() => (Color[])Pixels.Clone();
        public Color32[] GetPixels32() => Pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels(Color[] colors) => Array.Copy(colors, Pixels, Pixels.Length);
        public void SetPixels32(Color32[] colors) => Pixels = colors.Select(c => (Color)c).ToArray();
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        public bool Reinitialize(int width, int height) {
            this.width = width;
            this.height = height;
            Pixels = new Color[width * height];
            return true;
        }

        /// <summary>Copies a block of RenderTexture.active into this texture (clear where there is nothing).</summary>
        public void ReadPixels(Rect source, int destX, int destY) {
            // A null RenderTexture.active leaves the copied block clear here, whereas Unity then
            // reads from the screen.
            var rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            for (int x = 0; x < (int)source.width; x++) {
                int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                if (dx >= width || dy >= height) continue;
                Pixels[dy * width + dx] = rt != null && sx < rt.width && sy < rt.height ? rt.Pixels[sy * rt.width + sx] : Color.clear;
            }
        }

        public byte[] EncodeToPNG() => Png.Encode(this);

        public bool LoadImage(byte[] data) {
            // Only PNG is understood, so JPG data returns false, whereas Unity's LoadImage also
            // decodes JPG.
            if (!Png.TryDecode(data, out var w, out var h, out var pixels)) return false;
            width = w;
            height = h;
            Pixels = pixels;
            return true;
        }
    }

    /// <summary>PNG encoding and decoding (8-bit, non-interlaced) for Texture2D.</summary>
    internal static class Png {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n => {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        public static byte[] Encode(Texture2D texture) {
            int w = texture.width, h = texture.height;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true)) {
                var row = new byte[1 + w * 4];
                for (int y = h - 1; y >= 0; y--) { // PNG rows run top-down, texture rows bottom-up
                    for (int x = 0; x < w; x++) {
                        Color32 c = texture.Pixels[y * w + x];
                        row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
                    }
                    z.Write(row);
                }
            }
            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
            ihdr[8] = 8; ihdr[9] = 6;
            var png = new MemoryStream();
            png.Write(Signature);
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] data) {
            Span<byte> b4 = stackalloc byte[4];
            BinaryPrimitives.WriteInt32BigEndian(b4, data.Length);
            s.Write(b4);
            var typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(typed);
            uint crc = 0xFFFFFFFFu;
            foreach (var b in typed) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            BinaryPrimitives.WriteUInt32BigEndian(b4, crc ^ 0xFFFFFFFFu);
            s.Write(b4);
        }

        public static bool TryDecode(byte[] data, out int w, out int h, out Color[] pixels) {
            w = h = 0;
            pixels = null;
            if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return false;
            int depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;) {
                int len = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(p));
                var type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                var body = data.AsSpan(p + 8, len);
                if (type == "IHDR") {
                    w = BinaryPrimitives.ReadInt32BigEndian(body);
                    h = BinaryPrimitives.ReadInt32BigEndian(body[4..]);
                    depth = body[8]; colorType = body[9]; interlace = body[12];
                } else if (type == "PLTE") palette = body.ToArray();
                else if (type == "tRNS") trns = body.ToArray();
                else if (type == "IDAT") idat.Write(body);
                else if (type == "IEND") break;
                p += 12 + len;
            }
            if (w <= 0 || h <= 0) return false;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            // Images with 16-bit channels or interlacing come out blank here, while Unity decodes
            // them.
            if (depth != 8 || interlace != 0 || channels == 0) {
                pixels = new Color[w * h]; // an unsupported layout: right size, blank pixels
                return true;
            }
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            var bytes = raw.ToArray();
            int stride = w * channels;
            var prev = new byte[stride];
            var cur = new byte[stride];
            pixels = new Color[w * h];
            for (int y = 0; y < h; y++) {
                int filter = bytes[y * (stride + 1)];
                Array.Copy(bytes, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++) {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    cur[i] = (byte)(cur[i] + filter switch {
                        1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0,
                    });
                }
                for (int x = 0; x < w; x++) {
                    int i = x * channels;
                    Color32 col = colorType switch {
                        0 => new Color32(cur[i], cur[i], cur[i], 255),
                        2 => new Color32(cur[i], cur[i + 1], cur[i + 2], 255),
                        3 => new Color32(palette[cur[i] * 3], palette[cur[i] * 3 + 1], palette[cur[i] * 3 + 2],
                            trns != null && cur[i] < trns.Length ? trns[cur[i]] : (byte)255),
                        4 => new Color32(cur[i], cur[i], cur[i], cur[i + 1]),
                        _ => new Color32(cur[i], cur[i + 1], cur[i + 2], cur[i + 3]),
                    };
                    pixels[(h - 1 - y) * w + x] = col;
                }
                (prev, cur) = (cur, prev);
            }
            return true;
        }

        private static int Paeth(int a, int b, int c) {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }

    public class RenderTexture : Texture {
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; set; }
        public int depth { get; set; }

        public RenderTexture(int width, int height, int depth) {
            this.width = width;
            this.height = height;
            this.depth = depth;
            Pixels = new Color[width * height];
        }

        public bool Create() => true;
        public void Release() { }
        /// <summary>
        /// Each call allocates a fresh, cleared texture; Unity reuses pooled temporaries, whose
        /// contents are undefined.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics {
        /// <summary>Copies the source into the destination, scaled to its size.</summary>
        public static void Blit(Texture source, RenderTexture dest) {
            // As in Unity, a null source is allowed: nothing is drawn.
            if (source == null) return;
            // Samples the nearest pixel whatever the source's filterMode is, whereas Unity filters
            // bilinearly by default.
            for (int y = 0; y < dest.height; y++)
            for (int x = 0; x < dest.width; x++)
                dest.Pixels[y * dest.width + x] = source.Sample((x + 0.5f) / dest.width, (y + 0.5f) / dest.height);
        }
    }

    public class Sprite : Object {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new() { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture.name };
    }

    public class Shader : Object {
        /// <summary>
        /// Any name gives a new Shader here; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object {
        private readonly Dictionary<string, Color> Colors = new();
        private readonly Dictionary<string, float> Floats = new();
        private readonly Dictionary<string, Texture> Textures = new();
        private readonly HashSet<string> Keywords = new();

        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source) {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            Colors = new(source.Colors);
            Floats = new(source.Floats);
            Textures = new(source.Textures);
            Keywords = new(source.Keywords);
        }

        public Shader shader { get; set; } = new() { name = "Standard" };
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color GetColor(string name) => Colors.TryGetValue(name, out var c) ? c : Color.white;
        public void SetColor(string name, Color value) => Colors[name] = value;
        public float GetFloat(string name) => Floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetFloat(string name, float value) => Floats[name] = value;
        public void SetInt(string name, int value) => Floats[name] = value;
        public int GetInt(string name) => (int)GetFloat(name);
        public Texture GetTexture(string name) => Textures.GetValueOrDefault(name);
        public void SetTexture(string name, Texture value) => Textures[name] = value;
        /// <summary>
        /// True only for properties already set on this material; Unity answers from the shader's
        /// property list.
        /// </summary>
        public bool HasProperty(string name) => Colors.ContainsKey(name) || Floats.ContainsKey(name) || Textures.ContainsKey(name);
        public void EnableKeyword(string keyword) => Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => Keywords.Contains(keyword);
    }

    public class Mesh : Object {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public void RecalculateBounds() { }
        /// <summary>
        /// Every normal points up here; Unity computes normals from the triangles.
        /// </summary>
        public void RecalculateNormals() => normals = vertices.Select(_ => Vector3.up).ToArray();
    }

    public class MeshFilter : Component {
        public Mesh mesh { get; set; }
        /// <summary>
        /// Both properties share one mesh; in Unity, reading mesh gives the object its own copy of
        /// the shared mesh.
        /// </summary>
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class Renderer : Component {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        /// <summary>
        /// Both properties share one material; in Unity, reading material gives the renderer its
        /// own instance.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
        /// <summary>
        /// Means enabled on an active object here; in Unity it means some camera can see the
        /// renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer {
        private Vector3[] Positions = Array.Empty<Vector3>();
        public int positionCount { get => Positions.Length; set => Array.Resize(ref Positions, value); }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public void SetPosition(int index, Vector3 position) => Positions[index] = position;
        public Vector3 GetPosition(int index) => Positions[index];
    }

    public class ParticleSystemRenderer : Renderer { }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    /// <summary>A particle system that emits nothing; it plays for its duration plus the longest start lifetime unless it loops.</summary>
    public class ParticleSystem : Component {
        private float StartedAt = float.NaN;

        public MainModule main { get; } = new();
        public ShapeModule shape { get; } = new();
        public EmissionModule emission { get; } = new();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new();
        public int particleCount => 0;
        public float time => isPlaying ? Time.time - StartedAt : 0f;
        public bool isPlaying => !float.IsNaN(StartedAt) && (main.loop || Time.time - StartedAt < main.duration + main.startLifetime.constantMax);
        public bool isStopped => !isPlaying;

        public void Play() => Play(true);
        /// <summary>
        /// The withChildren flag is ignored, so child systems do not start, unlike Unity.
        /// </summary>
        public void Play(bool withChildren) => StartedAt = Time.time;
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => StartedAt = float.NaN;
        public void Clear() { }
        public bool IsAlive() => isPlaying;
        public bool IsAlive(bool withChildren) => isPlaying;

        public struct MinMaxCurve {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new(constant);
        }

        public struct MinMaxGradient {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new(gradient);
        }

        public class MainModule {
            public float duration { get; set; } = 5f;
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public float simulationSpeed { get; set; } = 1f;
            public MinMaxGradient startColor { get; set; } = Color.white;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve gravityModifier { get; set; } = 0f;
            public int maxParticles { get; set; } = 1000;
        }

        public class ShapeModule {
            public bool enabled { get; set; } = true;
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public float radius { get; set; } = 1f;
            public float radiusThickness { get; set; } = 1f;
            public float arc { get; set; } = 360f;
            public Vector3 position { get; set; }
            public Vector3 rotation { get; set; }
            public Vector3 scale { get; set; } = Vector3.one;
        }

        public class EmissionModule {
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
        }

        public class VelocityOverLifetimeModule {
            public bool enabled { get; set; }
            public MinMaxCurve x { get; set; }
            public MinMaxCurve y { get; set; }
            public MinMaxCurve z { get; set; }
        }

        public class ColorOverLifetimeModule {
            public bool enabled { get; set; }
            public MinMaxGradient color { get; set; } = Color.white;
        }
    }

    public class Collider : Component {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class MeshCollider : Collider {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
    }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public struct RaycastHit {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics {
        /// <summary>The collider the next raycasts hit, set by the player (null: they hit nothing).</summary>
        public static Collider NextHit { get; set; }

        /// <summary>
        /// Raycasts ignore the ray's direction and maxDistance: the set collider is hit whenever it
        /// is enabled and on an active object, unlike Unity, which tests geometry.
        /// </summary>
        private static bool Hits => NextHit != null && NextHit.enabled && NextHit.gameObject.activeInHierarchy;

        /// <summary>
        /// The hit point is the collider's transform position, not a point on its surface as in
        /// Unity.
        /// </summary>
        private static RaycastHit Hit(Ray ray) {
            var p = NextHit.transform.position;
            return new RaycastHit { collider = NextHit, point = p, distance = Vector3.Distance(ray.origin, p) };
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity) => Hits ? new[] { Hit(ray) } : Array.Empty<RaycastHit>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity) {
            hitInfo = Hits ? Hit(ray) : default;
            return Hits;
        }
    }

    public class AudioClip : Object {
        public float length { get; private set; }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 2;

        /// <summary>Reads a clip's length: from the header for WAV, else estimated at 128 kbit/s.</summary>
        internal static AudioClip FromFile(string file) {
            var bytes = File.ReadAllBytes(file);
            var clip = new AudioClip { length = bytes.Length * 8f / 128000f };
            if (bytes.Length < 12 || System.Text.Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF") return clip;
            int bits = 16;
            for (int p = 12; p + 8 <= bytes.Length;) {
                var id = System.Text.Encoding.ASCII.GetString(bytes, p, 4);
                int size = BitConverter.ToInt32(bytes, p + 4);
                if (id == "fmt ") {
                    clip.channels = BitConverter.ToInt16(bytes, p + 10);
                    clip.frequency = BitConverter.ToInt32(bytes, p + 12);
                    bits = BitConverter.ToInt16(bytes, p + 22);
                } else if (id == "data") {
                    clip.length = size / (float)(clip.frequency * clip.channels * bits / 8);
                    break;
                }
                p += 8 + size + (size & 1);
            }
            return clip;
        }
    }

    /// <summary>An audio source that makes no sound; a clip plays for its length (by unscaled time).</summary>
    public class AudioSource : Behaviour {
        private float StartedAt = float.NaN;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;

        /// <summary>The last clip passed to PlayOneShot.</summary>
        public AudioClip LastOneShot { get; private set; }

        /// <summary>
        /// Pitch does not shorten or lengthen playback here, unlike Unity, where a pitch of 2 ends
        /// a clip in half its length.
        /// </summary>
        public bool isPlaying => clip != null && !float.IsNaN(StartedAt) && (loop || Time.unscaledTime - StartedAt < clip.length);
        public float time => isPlaying ? (Time.unscaledTime - StartedAt) % MathF.Max(clip.length, float.Epsilon) : 0f;

        public void Play() => StartedAt = clip != null ? Time.unscaledTime : float.NaN;
        public void Stop() => StartedAt = float.NaN;
        /// <summary>
        /// Pause is the same as Stop here, so the position is lost; Unity keeps it for UnPause.
        /// </summary>
        public void Pause() => StartedAt = float.NaN;
        public void PlayOneShot(AudioClip clip) => LastOneShot = clip;
        public void PlayOneShot(AudioClip clip, float volumeScale) => LastOneShot = clip;
    }

    public class AudioListener : Behaviour {
        public static float volume { get; set; } = 1f;
    }
}
