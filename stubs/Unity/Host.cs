// Stand-in for the Unity engine (UnityEngine): the player loop that the console host drives (Host), object cloning and destruction; a plain engine, not a renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly Stack<GameObject> owner = new Stack<GameObject>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Component> tickers = new List<Component>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<(Object obj, double due)> pending = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static GameObject prefabHolder;

        // Inactive, kept across scene loads: prefabs live under it and stay dormant.
        public static GameObject PrefabHolder
        {
            get
            {
                if (prefabHolder == null)
                {
                    prefabHolder = new GameObject("PrefabHolder");
                    prefabHolder.SetActive(false);
                    prefabHolder.dontDestroy = true;
                }
                return prefabHolder;
            }
        }

        public static void Start(string gameFolder)
        {
            Application.dataPath = Path.Combine(Path.GetFullPath(gameFolder), "Risk of Rain 2_Data");
            Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");
            Application.version = "1.3.9 (stand-in)";
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / Time.Step - 1e-3);
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Frame()
        {
            Time.now += Time.deltaTime;
            Time.unscaledNow += Time.Step;

            int n = behaviours.Count;
            for (int i = 0; i < n; i++) if (Runs(behaviours[i])) EnsureStarted(behaviours[i]);
            // FixedUpdate runs exactly once per frame here, in step with Update, while Unity runs
            // it zero or more times per frame, once for each fixed step the elapsed time covers.
            Phase("FixedUpdate");
            Phase("Update");
            n = tickers.Count;
            for (int i = 0; i < n; i++)
            {
                var t = tickers[i];
                if (!t.destroyed && t.gameObject.activeInHierarchy && (!(t is Behaviour b) || b.enabled)) t.Tick(Time.deltaTime);
            }
            n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var mb = behaviours[i];
                if (mb.destroyed || mb.coroutines.Count == 0 || !mb.gameObject.activeInHierarchy) continue;
                foreach (var c in mb.coroutines.ToArray()) c.Step();
                mb.coroutines.RemoveAll(c => c.done);
            }
            Phase("LateUpdate");

            GUI.current = new List<GUI.Draw>();
            Event.current.type = EventType.Repaint;
            n = behaviours.Count;
            // OnGUI is called once per frame with the event type set to Repaint, while Unity calls
            // it at least twice a frame, for Layout and for Repaint, and again for each input
            // event.
            for (int i = 0; i < n; i++) if (Runs(behaviours[i]) && behaviours[i].started) Call(behaviours[i], "OnGUI");
            Event.current.type = EventType.Layout;
            GUI.LastFrame = GUI.current;
            GUI.current = new List<GUI.Draw>();

            ProcessDestroys();
            behaviours.RemoveAll(b => b.destroyed);
            tickers.RemoveAll(t => t.destroyed);
            colliders.RemoveAll(c => c.destroyed);
        }

        private static bool Runs(MonoBehaviour mb) => !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy;

        private static void EnsureStarted(MonoBehaviour mb)
        {
            if (mb.started) return;
            mb.started = true;
            Call(mb, "Start");
        }

        private static void Phase(string method)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var mb = behaviours[i];
                if (!Runs(mb)) continue;
                EnsureStarted(mb);
                if (Runs(mb)) Call(mb, method);
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
            return methods[(type, name)] = m;
        }

        // Calls a Unity message (Awake, Update, ...) if the type declares it; exceptions are logged.
        internal static void Call(object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return;
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void CallMessage(MonoBehaviour mb, string name, object arg)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return;
            try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (c is Collider col) colliders.Add(col);
            if (c.Ticks) tickers.Add(c);
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
                foreach (var c in list[i].transform.children) list.Add(c.gameObject);
            return list;
        }

        // Awake/OnEnable/OnDisable for everything under root after an activity change.
        internal static void SyncTree(GameObject root)
        {
            foreach (var go in Subtree(root))
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.gameObject == go) mb.Sync();
        }

        internal static Object Clone(Object original, Transform parent, Vector3? position = null, Quaternion? rotation = null)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject can be cloned here, because a component passed in fails this cast.
            // Unity's Instantiate instead clones that component's whole GameObject and returns the
            // matching component.
            var srcGo = (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var gos = Subtree(srcGo);
            foreach (var go in gos)
            {
                map[go] = go.CloneRaw();
                foreach (var c in go.components) map[c] = c.CloneRaw();
            }
            foreach (var go in gos)
            {
                var cg = (GameObject)map[go];
                cg.components = go.components.Select(c => (Component)map[c]).ToList();
                cg.SetTransformForClone((Transform)map[go.transform]);
                cg.dontDestroy = false;
                Register(cg);
                foreach (var c in cg.components)
                {
                    CopyFields(c, map);
                    c.OnCloned();
                    Register(c);
                }
            }
            var root = (GameObject)map[srcGo];
            var rt = root.transform;
            root.name = srcGo.name + "(Clone)";
            rt.parentT = null;
            if (parent != null) rt.Attach(parent, false);
            if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
            SyncTree(root);
            return map[original];
        }

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> refCache = new Dictionary<Type, bool>();

        private static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => HoldsRefs(x.FieldType)));
            return fieldCache[type] = list.ToArray();
        }

        private static bool HoldsRefs(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsPointer) return false;
            if (!t.IsValueType) return true;
            if (refCache.TryGetValue(t, out var r)) return r;
            refCache[t] = false;
            return refCache[t] = Fields(t).Length > 0;
        }

        private static void CopyFields(object target, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(target.GetType())) f.SetValue(target, Remap(f.GetValue(target), map));
        }

        // Copies arrays and List/Dictionary/HashSet, points references into the cloned hierarchy at
        // their counterparts, drops delegates, shares everything else.
        private static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case Delegate _: return null;
                case string _: return v;
                case Array a:
                    var na = (Array)a.Clone();
                    if (HoldsRefs(a.GetType().GetElementType()))
                        for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
                    return na;
            }
            var t = v.GetType();
            if (t.IsValueType)
            {
                if (HoldsRefs(t)) CopyFields(v, map);
                return v;
            }
            if (!t.IsGenericType) return v;
            var def = t.GetGenericTypeDefinition();
            if (def == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) nl.Add(Remap(x, map));
                return nl;
            }
            if (def == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in (IDictionary)v) nd[Remap(e.Key, map)] = Remap(e.Value, map);
                return nd;
            }
            if (def == typeof(HashSet<>))
            {
                var ns = Activator.CreateInstance(t);
                var add = t.GetMethod("Add");
                foreach (var x in (IEnumerable)v) add.Invoke(ns, new[] { Remap(x, map) });
                return ns;
            }
            return v;
        }

        internal static void ProcessDestroys()
        {
            while (true)
            {
                var due = pending.Where(p => p.due <= Time.now + 1e-6).ToList();
                if (due.Count == 0) return;
                pending.RemoveAll(p => p.due <= Time.now + 1e-6);
                foreach (var p in due) DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = Subtree(go);
                    foreach (var g in all)
                        foreach (var c in g.components.ToArray())
                            if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Call(mb, "OnDisable"); }
                    foreach (var g in all)
                        foreach (var c in g.components.ToArray())
                            if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                    foreach (var g in all)
                    {
                        foreach (var c in g.components) c.destroyed = true;
                        g.destroyed = true;
                        objects.Remove(g);
                    }
                    go.transform.parentT?.children.Remove(go.transform);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component comp:
                    if (comp is MonoBehaviour m)
                    {
                        if (m.onEnabled) { m.onEnabled = false; Call(m, "OnDisable"); }
                        if (m.awoken) Call(m, "OnDestroy");
                    }
                    comp.destroyed = true;
                    comp.gameObject.components.Remove(comp);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }
    }
}
