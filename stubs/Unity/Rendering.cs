// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): renderers, lines, trails, lights, camera, shaders, materials, textures and sprites as data holders; a plain engine, not a renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum LineAlignment { TransformZ }
    public enum LineTextureMode { Stretch }
    public enum LightType { Point }
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Clamp }
    public enum FilterMode { Bilinear }

    public class Renderer : Component
    {
        private Material[] mats = new Material[0];
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set => mats = (Material[])(value ?? new Material[0]).Clone();
        }

        /// <summary>
        /// Unity's material getter hands back a per-renderer copy, but this stub has only the
        /// setter, which writes the shared first slot.
        /// </summary>
        public Material material { set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];
        public bool loop, useWorldSpace;
        public float widthMultiplier;
        public AnimationCurve widthCurve;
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
        /// <summary>
        /// Unity's SetPositions expects positionCount to be set first, while this stub resizes the
        /// array to the given length itself.
        /// </summary>
        public void SetPositions(Vector3[] ps) { positionCount = ps.Length; ps.CopyTo(points, 0); }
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
        public float time = 5f, minVertexDistance;
        public bool emitting = true;
    }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float range, intensity;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Always null in this stub, while Unity returns the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => null;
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

        /// <summary>
        /// Unity finds any shader included in the build, but this stub knows only the four names
        /// below plus the shaders constructed here.
        /// </summary>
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

        internal static Material Default => defaultMat ?? (defaultMat = new Material(Shader.Find("Standard")) { name = "Default-Material" });
        private static Material defaultMat;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        public bool HasProperty(string n) => shader != null && shader.Declares(n);
        private T Get<T>(string n, T fallback) => HasProperty(n) && values.TryGetValue(n, out var v) && v is T t ? t : fallback;

        public void SetColor(string n, Color c) => values[n] = c;
        public Color GetColor(string n) => Get(n, n == "_Color" || n == "_TintColor" ? Color.white : Color.clear);
        public void SetFloat(string n, float f) => values[n] = f;
        public float GetFloat(string n) => Get(n, 0f);
        public void SetTexture(string n, Texture t) => values[n] = t;
        public Color color { set => SetColor("_Color", value); }
        public Texture mainTexture { set => SetTexture("_MainTex", value); }

        public void EnableKeyword(string k) => keywords.Add(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        private int w, h;
        private Color[] pixels;
        private static Texture2D white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Reinitialize(width, height);
        }

        public int width => w;
        public int height => h;

        /// <summary>
        /// Unity's white texture has white pixels, but here the pixels stay at the default Color.
        /// </summary>
        public static Texture2D whiteTexture => white ?? (white = new Texture2D(4, 4) { name = "UnityWhite" });

        public bool Reinitialize(int width, int height)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
            pixels = new Color[w * h];
            return true;
        }

        public void SetPixel(int x, int y, Color c) { pixels[y * w + x] = c; }
        public void SetPixels(Color[] colors) { colors.CopyTo(pixels, 0); }
        public void Apply() { }

        // Reads the size from a PNG's IHDR chunk; the pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            // Unity also decodes JPG, but here any data without the PNG signature returns false.
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(sig)) return false;
            int Be(int o) => (data[o] << 24) | (data[o + 1] << 16) | (data[o + 2] << 8) | data[o + 3];
            Reinitialize(Be(16), Be(20));
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Rect and pivot are ignored here, while Unity builds the sprite from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}
