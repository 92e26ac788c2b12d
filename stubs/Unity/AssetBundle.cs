// Stand-in for the Unity engine (UnityEngine): AssetBundle reading the stand-in's plain text bundle format (textures, materials, prefabs); a plain engine, not a renderer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    // Format: first line "UnityFS-stand-in 1"; '#' lines are comments; two spaces of indent per
    // level. Top level: "texture <name> <w> <h> [r g b a]", "material <name> <shader name>"
    // (lines under it: "color <prop> r g b [a]", "float <prop> v", "keyword <K>"), "prefab <name>".
    // Under a prefab or node, one level deeper: "node <name> [x y z]", "smr <material...>",
    // "animator", "layer <name>", "param <Float|Int|Bool|Trigger> <name>",
    // "clip <name> <length> <bool...>" (loops while all the bools hold) and
    // "event <clip> <time> <function> <arg>". Nodes after the animator are its bones.
    public class AssetBundle : Object
    {
        public const string Header = "UnityFS-stand-in 1";
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError($"Unable to open archive file: {path}"); return null; }
            var lines = File.ReadAllLines(path);
            if (lines.Length == 0 || lines[0].Trim() != Header) { Debug.LogError($"Failed to read data for the AssetBundle '{Path.GetFileName(path)}'."); return null; }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            int lineNo = 0;
            try
            {
                var ctx = new List<Object>();
                for (lineNo = 2; lineNo <= lines.Length; lineNo++)
                {
                    string raw = lines[lineNo - 1];
                    string text = raw.Trim();
                    if (text.Length == 0 || text.StartsWith("#")) continue;
                    int depth = (raw.Length - raw.TrimStart(' ').Length) / 2;
                    var obj = bundle.ParseLine(text, depth, depth > 0 ? ctx[depth - 1] : null);
                    if (ctx.Count > depth) ctx.RemoveRange(depth, ctx.Count - depth);
                    ctx.Add(obj);
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is KeyNotFoundException || e is InvalidCastException)
            {
                Debug.LogError($"Failed to read the AssetBundle '{bundle.name}' at line {lineNo}: {e.Message}");
                bundle.Unload();
                return null;
            }
            return bundle;
        }

        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        private static Vector3 V(string[] a, int i) => new Vector3(F(a[i]), F(a[i + 1]), F(a[i + 2]));

        private T Asset<T>(string n) where T : Object =>
            assets.TryGetValue(n, out var o) && o is T t ? t : throw new KeyNotFoundException($"no {typeof(T).Name} '{n}'");

        // Returns the object that lines one level deeper apply to (or null).
        private Object ParseLine(string text, int depth, Object parent)
        {
            var a = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string rest = text.Substring(a[0].Length).Trim();
            if (depth == 0)
            {
                switch (a[0])
                {
                    case "texture":
                        var tex = new Texture2D(int.Parse(a[2]), int.Parse(a[3]), TextureFormat.RGBA32, false) { name = a[1] };
                        if (a.Length >= 8) tex.SetPixels(Enumerable.Repeat(new Color(F(a[4]), F(a[5]), F(a[6]), F(a[7])), tex.width * tex.height).ToArray());
                        return assets[a[1]] = tex;
                    case "material":
                        var shaderName = rest.Substring(a[1].Length).Trim();
                        return assets[a[1]] = new Material(Shader.Find(shaderName) ?? new Shader(shaderName)) { name = a[1] };
                    case "prefab":
                        var root = new GameObject(a[1]);
                        root.transform.SetParent(Host.PrefabHolder.transform, false);
                        return assets[a[1]] = root;
                }
                throw new FormatException("unknown entry '" + a[0] + "'");
            }
            if (parent is Material m)
            {
                switch (a[0])
                {
                    case "color": m.SetColor(a[1], new Color(F(a[2]), F(a[3]), F(a[4]), a.Length > 5 ? F(a[5]) : 1f)); return null;
                    case "float": m.SetFloat(a[1], F(a[2])); return null;
                    case "keyword": m.EnableKeyword(a[1]); return null;
                }
                throw new FormatException("unknown material line '" + a[0] + "'");
            }
            var go = (GameObject)parent ?? throw new FormatException("'" + a[0] + "' outside a prefab");
            Animator Anim() => go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
            switch (a[0])
            {
                case "node":
                    var n = new GameObject(a[1]);
                    n.transform.SetParent(go.transform, false);
                    if (a.Length >= 5) n.transform.localPosition = V(a, 2);
                    go.GetComponentInParent<Animator>()?.AddBone(n.transform);
                    return n;
                case "smr":
                    go.AddComponent<SkinnedMeshRenderer>().sharedMaterials = a.Skip(1).Select(Asset<Material>).ToArray();
                    return null;
                case "animator": Anim(); return null;
                case "layer": Anim().AddLayer(rest); return null;
                case "param": Anim().AddParameter(a[2], (AnimatorControllerParameterType)Enum.Parse(typeof(AnimatorControllerParameterType), a[1])); return null;
                case "clip": Anim().AddClip(a[1], F(a[2]), a.Skip(3).ToArray()); return null;
                case "event": Anim().AddClipEvent(a[1], F(a[2]), a[3], a.Length > 4 ? a[4] : null); return null;
            }
            throw new FormatException("unknown line '" + a[0] + "'");
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name, Type type) =>
            name != null && assets.TryGetValue(name, out var o) && type.IsInstanceOfType(o) ? o : null;

        public void Unload()
        {
            foreach (var o in assets.Values) DestroyImmediate(o);
        }
    }
}
