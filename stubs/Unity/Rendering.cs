// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): renderers, lines, trails, lights, camera, shaders, materials, textures and sprites as data holders; a plain engine, not a renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20, DXT1 = 10, DXT5 = 12 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Renderer : Component
    {
        private Material[] mats = new Material[0];
        private bool instanced;
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public int sortingOrder;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set { mats = (Material[])(value ?? new Material[0]).Clone(); instanced = false; }
        }

        // The first read makes per-renderer copies, like Unity's renderer.material.
        public Material material { get { Instance(); return sharedMaterial; } set { sharedMaterial = value; instanced = true; } }
        public Material[] materials { get { Instance(); return sharedMaterials; } set { sharedMaterials = value; instanced = true; } }

        private void Instance()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < mats.Length; i++)
                if (mats[i] != null) mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
        }

        internal override void OnCloned() => instanced = false;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform rootBone;
        public Transform[] bones = new Transform[0];
        public bool updateWhenOffscreen;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];
        public bool loop, useWorldSpace = true;
        public float widthMultiplier = 1f;
        public AnimationCurve widthCurve = AnimationCurve.Constant(0f, 1f, 1f);
        public Gradient colorGradient = new Gradient();
        public LineAlignment alignment;
        public LineTextureMode textureMode;
        public int numCapVertices, numCornerVertices;

        public int positionCount
        {
            get => points.Length;
            set { var p = points; Array.Resize(ref p, Math.Max(0, value)); points = p; }
        }
        public void SetPosition(int i, Vector3 p) => points[i] = p;
        public Vector3 GetPosition(int i) => points[i];
        public void SetPositions(Vector3[] ps) { positionCount = ps.Length; ps.CopyTo(points, 0); }
        public int GetPositions(Vector3[] ps) { int n = Math.Min(ps.Length, points.Length); Array.Copy(points, ps, n); return n; }
        public float startWidth { get => widthCurve.Evaluate(0f) * widthMultiplier; set => SetWidths(value, endWidth); }
        public float endWidth { get => widthCurve.Evaluate(1f) * widthMultiplier; set => SetWidths(startWidth, value); }
        private void SetWidths(float s, float e) { widthMultiplier = 1f; widthCurve = AnimationCurve.Linear(0f, s, 1f, e); }
        public Color startColor { get => colorGradient.Evaluate(0f); set => SetColors(value, endColor); }
        public Color endColor { get => colorGradient.Evaluate(1f); set => SetColors(startColor, value); }
        private void SetColors(Color s, Color e)
        {
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(s, 0f), new GradientColorKey(e, 1f) }, new[] { new GradientAlphaKey(s.a, 0f), new GradientAlphaKey(e.a, 1f) });
            colorGradient = g;
        }
    }

    public class TrailRenderer : LineRenderer
    {
        public float time = 5f, minVertexDistance = 0.1f;
        public bool emitting = true, autodestruct;
        public void Clear() => positionCount = 0;
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float range = 10f, intensity = 1f, spotAngle = 30f, bounceIntensity = 1f;
        public LightShadows shadows;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        private static bool builtIns;
        private readonly string[] props;

        // Stand-in constructor: a shader is a name and the properties it declares.
        public Shader(string name, params string[] properties)
        {
            this.name = name;
            props = properties ?? new string[0];
            if (!known.ContainsKey(name)) known[name] = this;
        }

        internal bool Declares(string p) => Array.IndexOf(props, p) >= 0;
        public int GetPropertyCount() => props.Length;
        public string GetPropertyName(int i) => props[i];

        public static Shader Find(string name)
        {
            if (!builtIns)
            {
                builtIns = true;
                new Shader("Standard", "_Color", "_MainTex", "_Glossiness", "_Metallic", "_EmissionColor");
                new Shader("Sprites/Default", "_Color", "_MainTex");
                new Shader("Legacy Shaders/Particles/Additive", "_TintColor", "_MainTex");
                new Shader("Legacy Shaders/Particles/Alpha Blended Premultiply", "_MainTex");
            }
            return name != null && known.TryGetValue(name, out var s) ? s : null;
        }
    }

    public class Material : Object
    {
        private Dictionary<string, object> values = new Dictionary<string, object>();
        private HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public int renderQueue = -1;

        internal static Material Default => defaultMat ?? (defaultMat = new Material(Shader.Find("Standard")) { name = "Default-Material" });
        private static Material defaultMat;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        public bool HasProperty(string n) => shader != null && shader.Declares(n);
        private T Get<T>(string n, T fallback) => HasProperty(n) && values.TryGetValue(n, out var v) && v is T t ? t : fallback;

        public void SetColor(string n, Color c) => values[n] = c;
        public Color GetColor(string n) => Get(n, n == "_Color" || n == "_TintColor" ? Color.white : Color.clear);
        public void SetFloat(string n, float f) => values[n] = f;
        public float GetFloat(string n) => Get(n, 0f);
        public void SetInt(string n, int i) => values[n] = (float)i;
        public int GetInt(string n) => (int)GetFloat(n);
        public void SetTexture(string n, Texture t) => values[n] = t;
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        public string[] shaderKeywords { get => keywords.ToArray(); set => keywords = new HashSet<string>(value ?? new string[0]); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
        public int anisoLevel = 1;
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;
        private int w, h;
        public TextureFormat format;
        private static Texture2D white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            this.format = format;
            Reinitialize(width, height);
        }

        public override int width { get => w; set { } }
        public override int height { get => h; set { } }

        public static Texture2D whiteTexture => white ?? (white = new Texture2D(4, 4) { name = "UnityWhite", pixels = Enumerable.Repeat(Color.white, 16).ToArray() });

        public bool Reinitialize(int width, int height)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
            pixels = new Color[w * h];
            return true;
        }

        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = c; }
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)];
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Reads the size from a PNG's IHDR chunk; the pixels are not decoded (left white).
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(sig)) return false;
            int Be(int o) => (data[o] << 24) | (data[o + 1] << 16) | (data[o + 2] << 8) | data[o + 3];
            Reinitialize(Be(16), Be(20));
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.white;
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }
}
