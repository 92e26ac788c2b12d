// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Transform, Behaviour, MonoBehaviour, coroutines, Time, Debug, Application; a plain engine, not a renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objName = "";

        public string name
        {
            get => this is Component c ? (c.gameObject != null ? c.gameObject.name : "") : objName;
            set { if (this is Component c) c.gameObject.name = value; else objName = value; }
        }

        private static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        internal Object CloneRaw() => (Object)MemberwiseClone();

        public static void Destroy(Object obj, float t = 0f) { if (!IsNull(obj)) Host.pending.Add((obj, Time.timeAsDouble + t)); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Host.DestroyNow(obj); }
        /// <summary>
        /// DontDestroyOnLoad casts its argument to GameObject, so passing a Component throws
        /// InvalidCastException in this stub. Unity accepts a component and keeps its GameObject's
        /// whole hierarchy.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).transform.root.gameObject.dontDestroy = true;

        public static T Instantiate<T>(T original) where T : Object => (T)Host.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Host.Clone(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Host.Clone(original, null, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Host.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Host.Call(so, "Awake");
            Host.Call(so, "OnEnable");
            return so;
        }
    }

    public enum PrimitiveType { Sphere, Cylinder, Cube, Quad }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool dontDestroy;
        private bool active = true;
        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            Host.Register(this);
            Host.owner.Push(this);
            try { transform = new Transform(); }
            finally { Host.owner.Pop(); }
            components.Add(transform);
        }

        internal void SetTransformForClone(Transform t) => transform = t;

        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Host.SyncTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c;
            Host.owner.Push(this);
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            finally { Host.owner.Pop(); }
            c.gameObject = this;
            components.Add(c);
            Host.Register(c);
            c.OnAdded();
            if (c is MonoBehaviour mb) mb.Sync();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        // includeInactive = false skips objects switched off inside the searched subtree (so a
        // dormant prefab can still be searched from its own root).
        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => Below(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Below(typeof(T), includeInactive).Cast<T>().ToArray();
        public T GetComponentInParent<T>() => (T)(object)Above(typeof(T)).FirstOrDefault();

        private IEnumerable<Component> Below(Type type, bool includeInactive)
        {
            if (!includeInactive && !active) yield break;
            foreach (var c in GetComponents(type)) yield return c;
            foreach (var child in transform.children.ToArray())
                foreach (var c in child.gameObject.Below(type, includeInactive)) yield return c;
        }

        private IEnumerable<Component> Above(Type type)
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.active)
                    foreach (var c in t.gameObject.GetComponents(type)) yield return c;
        }

        public void SendMessage(string methodName, object value)
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    Host.CallMessage(mb, methodName, value);
        }

        /// <summary>
        /// Unity also adds a MeshFilter, which this stub never does. Unity gives the cylinder a
        /// CapsuleCollider and the quad a MeshCollider, where this stub uses a 1×2×1 and a flat
        /// 1×1×0 BoxCollider. Capsule and Plane are not offered here.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f); break;
                case PrimitiveType.Quad: go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f); break;
            }
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        protected Component() { gameObject = Host.owner.Count > 0 ? Host.owner.Peek() : null; }

        internal virtual void OnAdded() { }
        internal virtual void OnCloned() { }
        internal virtual bool Ticks => false;
        internal virtual void Tick(float dt) { }

        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// parent has no setter in this stub. In Unity, assigning parent reparents the transform
        /// and keeps its world position; here only SetParent with both arguments does that.
        /// </summary>
        public Transform parent => parentT;
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        /// <summary>
        /// A root transform always gives 0 in this stub, whereas Unity gives its index among the
        /// scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentT != null ? parentT.children.IndexOf(this) : 0;

        public bool IsChildOf(Transform t)
        {
            for (var p = this; p != null; p = p.parentT) if (p == t) return true;
            return false;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            Attach(p, worldPositionStays);
            Host.SyncTree(gameObject);
        }

        internal void Attach(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        private static float Div(float a, float b) => Mathf.Abs(b) < 1e-9f ? a : a / b;

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentT == null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentT == null ? p : parentT.InverseTransformPoint(p);
            v = Quaternion.Inverse(localRotation) * (v - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set { if (isEnabled == value) return; isEnabled = value; (this as MonoBehaviour)?.Sync(); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        internal override void OnCloned()
        {
            awoken = started = onEnabled = false;
            coroutines = new List<Coroutine>();
        }

        // Awake / OnEnable / OnDisable as the object goes live or not.
        internal void Sync()
        {
            if (destroyed) return;
            if (gameObject.activeInHierarchy && !awoken)
            {
                awoken = true;
                Host.Call(this, "Awake");
                if (destroyed) return;
            }
            bool on = enabled && gameObject.activeInHierarchy;
            if (on && !onEnabled) { onEnabled = true; Host.Call(this, "OnEnable"); }
            else if (!on && onEnabled) { onEnabled = false; Host.Call(this, "OnDisable"); }
            if (!gameObject.activeInHierarchy) coroutines.Clear();
        }

        /// <summary>
        /// Unity refuses to start a coroutine on an inactive GameObject and logs an error. This
        /// stub starts and steps it anyway; the list is cleared only when Sync later sees the
        /// object inactive.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly IEnumerator routine;
        private double wakeAt;
        internal bool done;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        // Runs until the next yield (a WaitForSeconds).
        internal void Step()
        {
            if (done || Time.timeAsDouble < wakeAt - 1e-9) return;
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); done = true; return; }
            // Only WaitForSeconds yields are understood here. A yield of null, a nested Coroutine
            // or another instruction, all of which Unity accepts, reaches the cast below and
            // throws out of Step, since only MoveNext sits inside the try.
            if (!more) done = true;
            else wakeAt = Time.timeAsDouble + ((WaitForSeconds)routine.Current).seconds;
        }
    }

    public static class Time
    {
        internal const float Step = 1f / 60f;
        internal static double now, unscaledNow;
        public static float timeScale = 1f;
        public static float time => (float)now;
        public static double timeAsDouble => now;
        public static float deltaTime => Step * timeScale;
        /// <summary>
        /// fixedDeltaTime is read-only here and always equals deltaTime, 1/60 scaled by timeScale.
        /// In Unity it is a settable interval, 0.02 s by default.
        /// </summary>
        public static float fixedDeltaTime => Step * timeScale;
        public static float unscaledTime => (float)unscaledNow;
        public static float unscaledDeltaTime => Step;
        /// <summary>
        /// realtimeSinceStartup follows the simulated unscaled clock in this stub rather than
        /// wall-clock time as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledNow;
    }

    /// <summary>
    /// Unity's LogType also has Assert, Warning and Log and numbers Exception as 4; here Exception
    /// is 1.
    /// </summary>
    public enum LogType { Error, Exception }

    public static class Debug
    {
        public static void LogError(object message) => Application.Emit(LogType.Error, message);
        public static void LogException(Exception e) => Application.Emit(LogType.Exception, e);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static string dataPath;
        public static string streamingAssetsPath;
        public static string version;

        // Goes to the listeners (BepInEx's log); without any, to stderr.
        internal static void Emit(LogType type, object message)
        {
            string text = message is Exception e ? e.GetType().Name + ": " + e.Message : message?.ToString() ?? "Null";
            string stack = message is Exception ex ? ex.StackTrace ?? "" : "";
            if (logMessageReceived != null) logMessageReceived(text, stack, type);
            else Console.Error.WriteLine($"[Unity {type}] {text}{(stack.Length > 0 ? "\n" + stack : "")}");
        }
    }
}
