// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems): objects, components,
// transforms, the frame loop, coroutines, triggers between box colliders, Time, Input, Random and the math types.
// No rendering, sound or animation beyond the state that the scripts set and read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;
        public virtual string name { get { return _name; } set { _name = value; } }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) { return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static GameObject Instantiate(GameObject original) { return Engine.Clone(original); }
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject g = Engine.Clone(original);
            // Position and rotation are set only after the copy's Awake has run, so Awake here
            // sees the prefab's pose, while Unity places the object before Awake.
            g.transform.position = position;
            g.transform.rotation = rotation;
            return g;
        }
        public static void Destroy(Object o) { if (Alive(o)) Engine.destroyQueue.Add(o); }
        public static void DestroyImmediate(Object o) { Engine.DestroyNow(o); }
        /// <summary>
        /// This does nothing in the stub, unlike Unity, which keeps the object alive when another
        /// scene loads. Engine.Clear destroys it along with the rest.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        /// <summary>
        /// Only components of active objects are searched, so asking for GameObject finds nothing
        /// here, while Unity also returns active GameObjects.
        /// </summary>
        public static Object FindObjectOfType(Type t) { return Engine.Live().FirstOrDefault(t.IsInstanceOfType); }
        public static T FindObjectOfType<T>() where T : Object { return Engine.Live().OfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Engine.Live().OfType<T>().ToArray(); }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        bool active = true;
        public Transform transform;
        public int layer;

        public GameObject(string name = "GameObject", params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.Register(this);
            foreach (Type t in types.Where(t => t != typeof(RectTransform))) AddComponent(t);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Only the flag changes here. No OnEnable or OnDisable is sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value) { active = value; }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type t)
        {
            Component c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }
        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        /// <summary>
        /// Components on inactive children are included here, while Unity's default skips
        /// components on inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() { return Engine.Tree(this).SelectMany(g => g.components.OfType<T>()).ToArray(); }
        public static GameObject Find(string name) { return Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public Transform transform { get { return gameObject.transform; } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
    }

    /// <summary>
    /// This is a plain field here, so changing it sends no OnEnable or OnDisable, unlike Unity's
    /// property.
    /// </summary>
    public class Behaviour : Component { public bool enabled = true; }

    public class MonoBehaviour : Behaviour
    {
        // As in Unity, the routine runs at once up to its first yield.
        public void StartCoroutine(IEnumerator routine)
        {
            // The stub returns nothing, while Unity's StartCoroutine returns a Coroutine that can
            // be waited on or stopped.
            Engine.Routine r = new Engine.Routine { owner = this, body = routine };
            if (Engine.Advance(r)) Engine.coroutines.Add(r);
        }
        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (_parent != null) _parent.children.Remove(this);
            _parent = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = Vector3.Divide(scale, p == null ? Vector3.one : p.lossyScale);
            }
        }
        public Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }
        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition) + _parent.position; }
            set { localPosition = _parent == null ? value : Vector3.Divide(Quaternion.Inverse(_parent.rotation) * (value - _parent.position), _parent.lossyScale); }
        }
        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { set { rotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public Transform FindChild(string n) { return children.Find(c => c.name == n); }
        public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition
        {
            // Read straight from localPosition here, while Unity measures it from the anchors and
            // pivot, so the two agree only when those add no offset.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    public class Collider : Component { public bool enabled = true; public bool isTrigger; }
    public class BoxCollider : Collider { public Vector3 size = Vector3.one; public Vector3 center; }
    public class Rigidbody : Component { public bool isKinematic; }
    /// <summary>
    /// Other property names are ignored here, while Unity stores a color under any property name.
    /// </summary>
    public class Material { public Color color = Color.white; public void SetColor(string property, Color c) { if (property == "_Color") color = c; } }
    public class Renderer : Component
    {
        public bool enabled = true;
        Material _material;
        public Material material { get { return _material ?? (_material = new Material()); } }
    }
    public class SkinnedMeshRenderer : Renderer { }
    public class Animator : Behaviour
    {
        public float speed = 1;
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string n, bool value) { bools[n] = value; }
    }
    public class AudioClip : Object { public float length; }
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1, time;
        float end;
        /// <summary>
        /// The end is measured in scaled game time and ignores pitch, while Unity's playback
        /// follows pitch and is not slowed by Time.timeScale.
        /// </summary>
        public void Play() { end = Time.time + (clip == null ? 0 : clip.length - time); }
        public bool isPlaying { get { return Time.time < end; } }
    }
    /// <summary>
    /// The empty body emits nothing, unlike Unity, which spawns count particles.
    /// </summary>
    public class ParticleSystem : Component { public void Emit(int count) { } }
    public class TextMesh : Component { public string text; }
    public class Camera : Behaviour { }
    public class Canvas : Behaviour { }
    public class CanvasRenderer : Component { }

    public class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 back { get { return new Vector3(0, 0, -1); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 left { get { return new Vector3(-1, 0, 0); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        internal static Vector3 Divide(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }
        public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            float h = angle * Mathf.Deg2Rad / 2, s = (float)Math.Sin(h);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
        }
        // Unity's order: about z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) { return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward); }
        public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            return Euler(-(float)Math.Asin(f.y) * Mathf.Rad2Deg, Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);
        }
        // Blends along the shorter way and normalizes: close to a spherical blend for the small steps it is used for.
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            // t is not clamped here, unlike Unity's Slerp, which clamps it to the range 0 to 1.
            float u = 1 - t, v = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -t : t;
            Quaternion q = new Quaternion(a.x * u + b.x * v, a.y * u + b.y * v, a.z * u + b.z * v, a.w * u + b.w * v);
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color red { get { return new Color(1, 0, 0); } }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180), Rad2Deg = (float)(180 / Math.PI);
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static float Clamp01(float f) { return Math.Max(0, Math.Min(1, f)); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    }

    public static class Random
    {
        static System.Random r = new System.Random();
        public static int seed { set { r = new System.Random(value); } }
        /// <summary>
        /// Never returns 1, because NextDouble excludes it, while Unity's Random.value includes 1.
        /// </summary>
        public static float value { get { return (float)r.NextDouble(); } }
        public static int Range(int min, int max) { return min < max ? r.Next(min, max) : min; }
    }

    public static class Time
    {
        public static float deltaTime, unscaledDeltaTime, time, timeScale = 1, fixedDeltaTime = 0.02f;
        public static int frameCount;
    }

    public enum KeyCode { None, W, A, S, D, Space }

    public static class Input
    {
        // Set by the host: the keys held and the mouse, as the player's devices would.
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        public static bool mouseHeld;
        public static Vector3 mousePosition;
        internal static HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();
        internal static bool mouseHeldBefore;
        public static bool GetKey(KeyCode k) { return held.Contains(k); }
        public static bool GetKeyDown(KeyCode k) { return held.Contains(k) && !heldBefore.Contains(k); }
        /// <summary>
        /// Only button 0 is simulated, so other buttons always read as up here, unlike Unity.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseHeld && !mouseHeldBefore; }
    }

    public static class LayerMask
    {
        static readonly string[] names = { "Default", "", "", "", "", "UI", "", "", "Players", "Blocks", "Bombs" };
        public static int NameToLayer(string n) { return Array.IndexOf(names, n); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Application
    {
        // The save folder, from the setting GAME_DATA_PATH (default: ./save).
        public static string persistentDataPath { get { return Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? "save"; } }
    }

    /// <summary>The host's side of the engine: loads a scene, runs frames and sends application messages.</summary>
    public static class Engine
    {
        internal class Routine { public MonoBehaviour owner; public IEnumerator body; public float until; }
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Routine> coroutines = new List<Routine>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static List<Component> pendingAwake;
        static float fixedTime;

        internal static void Register(GameObject g) { g.inScene = true; objects.Add(g); }
        internal static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (Transform c in g.transform.children.ToList())
                foreach (GameObject d in Tree(c.gameObject)) yield return d;
        }
        internal static IEnumerable<Component> Live()
        {
            return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToList();
        }

        /// <summary>Builds a scene: Awake runs once every object of it exists, as when Unity loads a scene.</summary>
        public static void Load(Action build)
        {
            pendingAwake = new List<Component>();
            build();
            List<Component> awake = pendingAwake;
            pendingAwake = null;
            foreach (Component c in awake.Where(c => c.gameObject.inScene)) Send(c, "Awake");
        }

        /// <summary>Takes an object out of the scene, to serve as a prefab that Instantiate copies.</summary>
        public static GameObject MakePrefab(GameObject g)
        {
            foreach (GameObject d in Tree(g)) { d.inScene = false; objects.Remove(d); }
            return g;
        }

        /// <summary>Ends the scene and everything in it (tests start each scene anew).</summary>
        public static void Clear()
        {
            foreach (GameObject g in objects.ToList()) DestroyNow(g);
            destroyQueue.Clear(); coroutines.Clear(); started.Clear(); touching.Clear();
            Time.timeScale = 1;
            Input.held.Clear();
        }

        internal static void Added(Component c)
        {
            if (pendingAwake != null) pendingAwake.Add(c);
            else if (c.gameObject.inScene) Send(c, "Awake");
        }

        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, null, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            // Awake also reaches components on inactive copies here, while Unity holds Awake back
            // until the object becomes active.
            foreach (GameObject g in Tree(copy))
                foreach (Component c in g.components.ToList()) Send(c, "Awake");
            return copy;
        }

        static GameObject CloneTree(GameObject g, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject c = new GameObject(parent == null ? g.name + "(Clone)" : g.name, g.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            c.layer = g.layer;
            c.SetActive(g.activeSelf);
            c.transform.SetParent(parent, false);
            c.transform.localPosition = g.transform.localPosition;
            c.transform.localRotation = g.transform.localRotation;
            c.transform.localScale = g.transform.localScale;
            if (g.transform is RectTransform) ((RectTransform)c.transform).sizeDelta = ((RectTransform)g.transform).sizeDelta;
            map[g] = c;
            map[g.transform] = c.transform;
            foreach (Component comp in g.components.Where(x => !(x is Transform)))
            {
                Component n = (Component)Activator.CreateInstance(comp.GetType(), true);
                n.gameObject = c;
                c.components.Add(n);
                map[comp] = n;
            }
            foreach (Transform child in g.transform.children.ToList()) CloneTree(child.gameObject, c.transform, map);
            return c;
        }

        // Unity copies the serialized fields: public ones (the engine's own: all) of plain values, engine objects,
        // and arrays or lists of those. References into the copied hierarchy point at the copy.
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !(f.IsPublic || t.Assembly == typeof(Engine).Assembly) || !Serialized(f.FieldType)) continue;
                    object v = f.GetValue(from);
                    if (v is IList && v != null)
                    {
                        IList list = (IList)v, copy = v is Array ? Array.CreateInstance(f.FieldType.GetElementType(), list.Count) : (IList)Activator.CreateInstance(f.FieldType);
                        for (int i = 0; i < list.Count; i++)
                            if (v is Array) copy[i] = Remap(list[i], map); else copy.Add(Remap(list[i], map));
                        v = copy;
                    }
                    f.SetValue(to, Remap(v, map));
                }
        }
        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object, m;
            return !ReferenceEquals(o, null) && map.TryGetValue(o, out m) ? m : v;
        }
        static bool Serialized(Type t)
        {
            if (t.IsArray) return Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            // Fields of the game's own classes or structs are not copied, so the copy keeps its
            // constructor defaults, while Unity copies such types when they are marked
            // Serializable.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        internal static void DestroyNow(Object o)
        {
            // No OnDisable or OnDestroy is sent to the removed scripts, unlike Unity.
            GameObject g = o as GameObject;
            if (g != null)
            {
                if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform);
                foreach (GameObject d in Tree(g).ToList())
                {
                    d.destroyed = true;
                    objects.Remove(d);
                    foreach (Component c in d.components) c.destroyed = true;
                }
            }
            else if (o is Component)
            {
                Component c = (Component)o;
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }

        static bool Runs(Component c)
        {
            Behaviour b = c as Behaviour;
            return !c.destroyed && c.gameObject.inScene && c.gameObject.activeInHierarchy && (b == null || b.enabled);
        }

        static MethodInfo Method(Type type, string name, int args)
        {
            MethodInfo m;
            if (methods.TryGetValue((type, name), out m)) return m;
            for (Type t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return methods[(type, name)] = m;
        }

        // Calls a message on one script; an exception is logged and the frame goes on, as in Unity.
        static void Send(Component c, string name, params object[] args)
        {
            if (!(c is MonoBehaviour)) return;
            MethodInfo m = Method(c.GetType(), name, args.Length);
            if (m == null) return;
            try { object r = m.Invoke(c, args); if (r is IEnumerator) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }

        /// <summary>Sends a message to every running script, e.g. OnApplicationPause or OnApplicationQuit.</summary>
        public static void SendToAll(string name, params object[] args)
        {
            foreach (Component c in Live().Where(Runs)) Send(c, name, args);
        }

        /// <summary>One frame: Start, FixedUpdate steps with triggers, Update, coroutines, Start, LateUpdate, then Destroy.</summary>
        public static void Frame(float dt = 0.02f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.time += dt * Time.timeScale;
            StartAll();
            fixedTime += dt * Time.timeScale;
            while (fixedTime >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedTime -= Time.fixedDeltaTime;
                // Time.time keeps the frame's value during FixedUpdate here, while Unity reports
                // the fixed step's own time there.
                Time.deltaTime = Time.fixedDeltaTime;
                SendToAll("FixedUpdate");
                Triggers();
            }
            Time.deltaTime = dt * Time.timeScale;
            SendToAll("Update");
            foreach (Routine r in coroutines.ToList())
            {
                // Routines stop only when their owner is destroyed, while Unity also stops them
                // when the owner's GameObject is deactivated.
                if (r.owner.destroyed) { coroutines.Remove(r); continue; }
                if (Time.time >= r.until && !Advance(r)) coroutines.Remove(r);
            }
            StartAll(); // as in Unity, scripts made during Update start before LateUpdate
            SendToAll("LateUpdate");
            foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
            Input.heldBefore = new HashSet<KeyCode>(Input.held);
            Input.mouseHeldBefore = Input.mouseHeld;
        }

        internal static bool Advance(Routine r)
        {
            try { if (!r.body.MoveNext()) return false; }
            catch (Exception e) { Debug.Log(e); return false; }
            WaitForSeconds w = r.body.Current as WaitForSeconds;
            r.until = w == null ? 0 : Time.time + w.seconds;
            return true;
        }

        /// <summary>Runs frames for the given game time.</summary>
        public static void Run(float seconds, float dt = 0.02f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += dt) Frame(dt);
        }

        static void StartAll()
        {
            foreach (Component c in Live().Where(Runs))
                if (started.Add(c)) Send(c, "Start");
        }

        static void Triggers()
        {
            var boxes = Live().OfType<BoxCollider>().Where(c => c.enabled && !c.destroyed)
                .Select(c => new { c, pos = c.transform.position + c.center, half = Vector3.Scale(c.size, c.transform.lossyScale) / 2 }).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    var a = boxes[i]; var b = boxes[j];
                    // No Rigidbody is needed here, while Unity sends trigger messages only when
                    // one of the pair has one. Only box colliders are tested, as axis-aligned
                    // boxes that ignore rotation, where Unity's boxes turn with the object.
                    if (!(a.c.isTrigger || b.c.isTrigger) || Related(a.c.transform, b.c.transform) || Related(b.c.transform, a.c.transform)) continue;
                    Vector3 d = a.pos - b.pos;
                    if (Math.Abs(d.x) < Math.Abs(a.half.x) + Math.Abs(b.half.x) && Math.Abs(d.y) < Math.Abs(a.half.y) + Math.Abs(b.half.y)
                        && Math.Abs(d.z) < Math.Abs(a.half.z) + Math.Abs(b.half.z))
                        now.Add((a.c, b.c));
                }
            foreach (var pair in now)
            {
                string message = touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
                foreach (Component s in pair.Item1.gameObject.components.ToList()) if (Runs(s)) Send(s, message, pair.Item2);
                foreach (Component s in pair.Item2.gameObject.components.ToList()) if (Runs(s)) Send(s, message, pair.Item1);
            }
            // Pairs that stop overlapping simply drop out, with no OnTriggerExit sent, unlike
            // Unity.
            touching = now;
        }

        // A collider and one of its children's act as one body, as colliders of one rigidbody do in Unity.
        static bool Related(Transform a, Transform b)
        {
            for (Transform t = a.parent; t != null; t = t.parent) if (t == b) return true;
            return false;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour { public string text; public Color color = Color.white; }
    public class Button : Behaviour { public bool interactable = true; }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public bool sendNavigationEvents = true;
        public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }
    }
}
