// Stand-in for the game engine (UnityEngine), which cannot run here: the object model, the lifecycle
// of components, the frame loop, coroutines, scenes and asset bundles. Plain, but the scripts run
// through it for real. Engine is the stand-in's own door for the host and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine {
    public class Object {
        public string name;
        internal bool destroyed;

        // A destroyed object counts as null, as on the engine.
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b) {
            if (ReferenceEquals(a, null)) return !b;
            if (ReferenceEquals(b, null)) return !a;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o && this == o; }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Gives the bare name, unlike Unity, which appends the type in parentheses; Host.Describe
        /// prints materials, textures and clips through this.
        /// </summary>
        public override string ToString() { return name; }

        public static void Destroy(Object obj, float t = 0) { Engine.doomed.Add((obj, Time.time + t)); }

        public static void DontDestroyOnLoad(Object target) {
            var g = target as GameObject ?? ((Component)target).gameObject;
            g.transform.root.gameObject.persistent = true;
        }

        /// <summary>
        /// Only GameObjects can be copied here, and a component throws InvalidCastException; Unity
        /// also copies a component's GameObject and returns the copied component.
        /// </summary>
        public static Object Instantiate(Object original) { return Engine.Copy((GameObject)original, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            return Engine.Copy((GameObject)original, t => { t.position = position; t.rotation = rotation; });
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static Object FindObjectOfType(Type type) { return Engine.Live().FirstOrDefault(type.IsInstanceOfType); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Engine.Live().OfType<T>().ToArray(); }
    }

    public sealed class GameObject : Object {
        internal List<Component> components = new List<Component>();
        internal bool inScene, persistent;
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; private set; }

        public GameObject(string name) {
            this.name = name;
            inScene = Engine.assetDepth == 0;
            if (inScene) Engine.objects.Add(this);
            Engine.batch?.Add(this);
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public bool activeInHierarchy {
            get { return activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T AddComponent<T>() where T : Component, new() {
            var c = new T { gameObject = this };
            components.Add(c);
            if (inScene && Engine.batch == null && activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>() {
            return Engine.Tree(this).Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        public void SetActive(bool value) {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (inScene && Engine.batch == null && was != activeInHierarchy) Engine.Refresh(Engine.Tree(this));
        }

        public static GameObject Find(string name) {
            return Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag) {
            return Engine.objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }

        /// <summary>Calls the method of that name, of any access, on each component that has one.</summary>
        public void SendMessage(string methodName, object value = null) {
            bool received = false;
            foreach (var c in components.ToArray()) {
                var m = c.GetType().GetMethod(methodName, Engine.AnyMember | BindingFlags.Static);
                if (m == null) continue;
                received = true;
                Engine.Safe(() => m.Invoke(m.IsStatic ? null : c, m.GetParameters().Length == 0 ? null : new[] { value }));
            }
            if (!received) Debug.Log("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        internal bool awoken, live, started;

        public Transform transform { get { return gameObject.transform; } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }

        internal bool running {
            get { return !destroyed && gameObject.activeInHierarchy && (!(this is Behaviour b) || b.enabled); }
        }
    }

    public class Behaviour : Component {
        private bool isEnabled = true;

        public bool enabled {
            get { return isEnabled; }
            set {
                isEnabled = value;
                if (!gameObject.inScene || Engine.batch != null || !gameObject.activeInHierarchy) return;
                if (value) Engine.Wake(this); else Engine.Sleep(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        /// <summary>
        /// Returns nothing here, where Unity returns a Coroutine handle that can be yielded or
        /// stopped.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) { Engine.StartCoroutine(this, routine); }
    }

    public class Transform : Component, IEnumerable {
        private Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        /// <summary>Setting the parent keeps the world pose.</summary>
        public Transform parent {
            get { return parentTransform; }
            set {
                Vector3 p = position;
                Quaternion r = rotation;
                parentTransform?.children.Remove(this);
                // localScale is left as is, whereas Unity's parent setter also adjusts scale to
                // keep the world scale.
                parentTransform = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        internal void Attach(Transform parent) {
            parentTransform = parent;
            parent.children.Add(this);
        }

        public Transform root { get { return parentTransform is null ? this : parentTransform.root; } }
        public int childCount { get { return children.Count; } }

        public Vector3 position {
            get { return parentTransform is null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition; }
            set { localPosition = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position); }
        }

        public Quaternion rotation {
            get { return parentTransform is null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        /// <summary>Degrees from 0 to 360, for the order Z, X, Y of Quaternion.Euler.</summary>
        public Vector3 eulerAngles {
            get {
                Vector3 f = forward, r = right, u = up;
                return new Vector3(Degrees(MathF.Asin(-Mathf.Clamp(f.y, -1, 1))), Degrees(MathF.Atan2(f.x, f.z)), Degrees(MathF.Atan2(r.y, u.y)));
            }
        }

        private static float Degrees(float radians) {
            float d = radians * 180 / MathF.PI % 360;
            if (d < 0) d += 360;
            return d >= 360 ? 0 : d;
        }

        // A copy, so that children may be destroyed while they are walked.
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public sealed class WaitForSeconds {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame { }

    public static class Time {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public class AsyncOperation {
        /// <summary>
        /// Always true, because loads here finish inside the call; in Unity it stays false while
        /// the operation runs.
        /// </summary>
        public bool isDone { get { return true; } }
    }

    public static class Application {
        public static bool isEditor;

        public static AsyncOperation LoadLevelAsync(string levelName) {
            // The old scene is destroyed and the new one built before this returns, where Unity
            // switches scenes in a later frame.
            Engine.LoadScene(levelName);
            return new AsyncOperation();
        }
    }

    public static class Resources {
        /// <summary>
        /// Does nothing here, unlike Unity, which frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class AssetBundleCreateRequest : AsyncOperation {
        public AssetBundle assetBundle { get; internal set; }
    }

    /// <summary>A bundle's bytes are UTF-8 text naming the assets it holds, one a line.</summary>
    public class AssetBundle : Object {
        private List<string> names;
        private Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) {
            if (binary == null) throw new ArgumentNullException(nameof(binary));
            var names = Encoding.UTF8.GetString(binary).Split('\n').Select(n => n.Trim()).Where(n => n.Length > 0);
            return new AssetBundleCreateRequest { assetBundle = new AssetBundle { names = names.ToList() } };
        }

        public Object[] LoadAll() { return names.Select(Load).Where(o => o != null).ToArray(); }

        public Object Load(string name) {
            if (!names.Contains(name) || !Engine.assets.TryGetValue(name, out var build)) return null;
            if (!loaded.TryGetValue(name, out var asset)) loaded[name] = asset = Engine.BuildAsset(build);
            return asset;
        }

        /// <summary>
        /// Only forgets the names, and the argument is ignored; objects already loaded survive,
        /// unlike Unity's Unload(true), which destroys them.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { names.Clear(); }
    }

    public static partial class Engine {
        internal const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> batch;
        internal static int assetDepth;
        internal static List<(Object target, float due)> doomed = new List<(Object, float)>();
        internal static Dictionary<string, Func<GameObject>> assets = new Dictionary<string, Func<GameObject>>();
        private static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static List<Routine> routines = new List<Routine>();
        private static long frame;

        /// <summary>The app's current activity, whose methods AndroidJavaObject.Call invokes.</summary>
        public static object activity;

        private class Routine {
            public MonoBehaviour owner;
            public IEnumerator body;
            public object wait;
            public long frame;
            public float until;
        }

        public static void AddScene(string name, Action build) { scenes[name] = build; }
        public static GameObject[] SceneObjects() { return objects.ToArray(); }
        public static void AddAsset(string name, Func<GameObject> build) { assets[name] = build; }

        /// <summary>Builds objects as assets: outside the scene until Instantiate copies them in.</summary>
        public static GameObject BuildAsset(Func<GameObject> build) {
            assetDepth++;
            try { return build(); } finally { assetDepth--; }
        }

        /// <summary>One frame: Start, Update, coroutines, LateUpdate, end of frame, the destroys due.</summary>
        public static void Frame(float deltaTime) {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.NextFrame();
            foreach (var c in Running()) if (c.running && !c.started) { c.started = true; Call(c, "Start"); }
            foreach (var c in Running()) if (c.running && c.started) Call(c, "Update");
            Resume(false);
            foreach (var c in Running()) if (c.running && c.started) Call(c, "LateUpdate");
            Resume(true);
            foreach (var d in doomed.Where(d => d.due <= Time.time).ToArray()) {
                doomed.Remove(d);
                Kill(d.target);
            }
            Input.EndFrame();
        }

        /// <summary>Destroys everything and clears time, input, prefs and registrations.</summary>
        public static void Reset() {
            foreach (var g in objects.Where(g => g.transform.parent is null).ToArray()) Kill(g);
            objects.Clear();
            doomed.Clear();
            routines.Clear();
            scenes.Clear();
            assets.Clear();
            Time.time = Time.deltaTime = 0;
            frame = 0;
            Input.Clear();
            PlayerPrefs.prefs.Clear();
            Application.isEditor = false;
            Screen.orientation = ScreenOrientation.Portrait;
            activity = null;
        }

        internal static IEnumerable<Component> Live() {
            return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components);
        }

        private static Component[] Running() { return Live().Where(c => c.running).ToArray(); }

        internal static IEnumerable<GameObject> Tree(GameObject g) {
            yield return g;
            foreach (var child in g.transform.children.ToArray())
                foreach (var h in Tree(child.gameObject)) yield return h;
        }

        internal static void Safe(Action action) {
            try {
                action();
            } catch (Exception e) {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.Log(e.GetType().Name + ": " + e.Message);
            }
        }

        private static void Call(Component c, string method) {
            var m = c.GetType().GetMethod(method, AnyMember, null, Type.EmptyTypes, null);
            if (m != null) Safe(() => m.Invoke(c, null));
        }

        internal static void Wake(Component c) {
            if (!c.awoken) {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (!c.live && c.running) {
                c.live = true;
                Call(c, "OnEnable");
            }
        }

        internal static void Sleep(Component c) {
            if (!c.live) return;
            c.live = false;
            Call(c, "OnDisable");
        }

        internal static void Refresh(IEnumerable<GameObject> list) {
            foreach (var g in list.ToArray())
                foreach (var c in g.components.ToArray())
                    if (g.activeInHierarchy && !g.destroyed) Wake(c); else Sleep(c);
        }

        /// <summary>Awake and OnEnable wait until every object that build makes exists.</summary>
        private static T Build<T>(Func<T> build) {
            batch = new List<GameObject>();
            T made;
            try { made = build(); } finally {
                var born = batch;
                batch = null;
                Refresh(born);
            }
            return made;
        }

        private static void Kill(Object o) {
            if (!o) return;
            var g = o as GameObject;
            var parts = g != null ? Tree(g).ToArray() : new GameObject[0];
            foreach (var c in g != null ? parts.SelectMany(p => p.components).ToArray() : new[] { (Component)o }) {
                Sleep(c);
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
                if (g == null) c.gameObject.components.Remove(c);
            }
            foreach (var p in parts) {
                p.destroyed = true;
                objects.Remove(p);
            }
            g?.transform.parent?.children.Remove(g.transform);
        }

        internal static void LoadScene(string name) {
            foreach (var g in objects.Where(g => g.transform.parent is null && !g.persistent).ToArray()) Kill(g);
            Build(() => { scenes[name](); return 0; });
        }

        /// <summary>Copies a GameObject with its children and components into the scene; a field
        /// that points into the copied hierarchy points at the copy.</summary>
        internal static GameObject Copy(GameObject original, Action<Transform> place) {
            var map = new Dictionary<Object, Object>();
            return Build(() => {
                var root = Clone(original, null, map);
                root.name = original.name + "(Clone)";
                place?.Invoke(root.transform);
                foreach (var c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
                    foreach (var f in Fields(c.GetType()))
                        if (f.GetValue(c) is Object v && map.TryGetValue(v, out var copy)) f.SetValue(c, copy);
                return root;
            });
        }

        private static GameObject Clone(GameObject g, Transform parent, Dictionary<Object, Object> map) {
            var copy = new GameObject(g.name) { tag = g.tag, activeSelf = g.activeSelf };
            map[g] = copy;
            map[g.transform] = copy.transform;
            copy.transform.localPosition = g.transform.localPosition;
            copy.transform.localRotation = g.transform.localRotation;
            copy.transform.localScale = g.transform.localScale;
            if (parent != null) copy.transform.Attach(parent);
            foreach (var c in g.components.Where(c => !(c is Transform))) {
                var n = (Component)Activator.CreateInstance(c.GetType());
                n.gameObject = copy;
                copy.components.Add(n);
                map[c] = n;
                // Every field declared on the component's own classes is copied by reference,
                // private and non-serialized ones too, so arrays are shared with the original;
                // Unity copies only serialized fields and gives the copy its own arrays.
                foreach (var f in Fields(c.GetType())) f.SetValue(n, f.GetValue(c));
            }
            foreach (Transform child in g.transform) Clone(child.gameObject, copy.transform, map);
            return copy;
        }

        private static IEnumerable<FieldInfo> Fields(Type type) {
            for (; type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(AnyMember | BindingFlags.DeclaredOnly)) yield return f;
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body) {
            var r = new Routine { owner = owner, body = body };
            routines.Add(r);
            Step(r);
        }

        private static void Step(Routine r) {
            bool more = false;
            Safe(() => more = r.body.MoveNext());
            if (!more) {
                routines.Remove(r);
                return;
            }
            r.wait = r.body.Current;
            r.frame = frame;
            // Any other yielded value, such as a nested IEnumerator or an AsyncOperation, waits
            // just one frame here, whereas Unity waits for it to finish.
            r.until = Time.time + (r.wait is WaitForSeconds w ? w.seconds : 0);
        }

        private static void Resume(bool endOfFrame) {
            foreach (var r in routines.ToArray()) {
                if (!routines.Contains(r)) continue;
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) {
                    routines.Remove(r);
                    continue;
                }
                if ((r.wait is WaitForEndOfFrame) != endOfFrame || (!endOfFrame && r.frame == frame) || Time.time < r.until) continue;
                Step(r);
            }
        }
    }
}
