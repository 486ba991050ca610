// Stand-in for the UnityEngine namespace of the Unity engine, which cannot be had here: the members
// that the game's source files call, doing the work the engine documents (hierarchy, components,
// life cycle messages by name, PlayerPrefs in a file, sound printed as speaker lines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name;

        public virtual string name { get => _name; set => _name = value; }

        /// <summary>
        /// Destruction happens at once, including OnDisable and OnDestroy, unlike Unity, which
        /// delays it until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _activeSelf = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.Roots.Add(this);
            foreach (var type in components)
                if (type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (ReferenceEquals(transform.parent, null) || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (required.type == typeof(RectTransform)) UseRectTransform();
                else if (GetComponent(required.type) == null) AddComponent(required.type);
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Behaviours.Add(behaviour);
                Engine.Refresh(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T found) return found;
            return default;
        }

        Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>The first active object with this name.</summary>
        public static GameObject Find(string name) => Engine.All().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        // Adding a RectTransform replaces the plain Transform in place.
        void UseRectTransform()
        {
            var old = transform;
            if (old is RectTransform) return;
            var rect = new RectTransform { gameObject = this, localScale = old.localScale, localEulerAngles = old.localEulerAngles };
            rect.parentTransform = old.parentTransform;
            if (!ReferenceEquals(old.parentTransform, null))
                old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rect;
            foreach (var child in old.children) { child.parentTransform = rect; rect.children.Add(child); }
            components[0] = rect;
            transform = rect;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>This object first, then its children depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components)
                if (c is T match) found.Add(match);
            foreach (var child in t.children) Collect(child, includeInactive, found);
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, on, started;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentTransform;

        public Vector3 localScale = Vector3.one;
        Vector3 _localEulerAngles;
        /// <summary>As in the engine, each angle reads back within 0..360: -45 is stored as 315.</summary>
        public Vector3 localEulerAngles
        {
            get => _localEulerAngles;
            set => _localEulerAngles = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
        }
        static float Wrap(float angle) => angle - 360f * (float)Math.Floor(angle / 360f);
        public Vector3 localPosition;

        public Transform parent => parentTransform;

        /// <summary>
        /// The local position is kept as it is, so the world position changes. Unity's one-argument
        /// SetParent instead keeps the world position.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            if (ReferenceEquals(parentTransform, newParent)) return;
            if (ReferenceEquals(parentTransform, null)) Engine.Roots.Remove(gameObject);
            else parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (ReferenceEquals(newParent, null)) Engine.Roots.Add(gameObject);
            else newParent.children.Add(this);
            Engine.SendToActive(this, "OnTransformParentChanged");
            Engine.Refresh(gameObject);
        }

        public virtual Vector3 position
        {
            // Only parent positions are summed; parent rotation and scale are ignored, unlike
            // Unity.
            get => (ReferenceEquals(parentTransform, null) ? Vector3.zero : parentTransform.position) + localPosition;
            set => localPosition = value - (ReferenceEquals(parentTransform, null) ? Vector3.zero : parentTransform.position);
        }
    }

    /// <summary>A UI rect: anchors in the parent's rect, a size and a pivot; no rotation or scale
    /// is taken into the world position.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        public Rect rect
        {
            get
            {
                var size = sizeDelta;
                if (parent is RectTransform p)
                {
                    var parentSize = p.rect.size;
                    size += new Vector2(parentSize.x * (anchorMax.x - anchorMin.x), parentSize.y * (anchorMax.y - anchorMin.y));
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public override Vector3 position
        {
            get
            {
                if (!(parent is RectTransform p)) return base.position + anchoredPosition;
                var r = p.rect;
                var ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
                var ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return p.position + new Vector3(r.x + r.width * ax, r.y + r.height * ay) + anchoredPosition;
            }
            set
            {
                var delta = value - position;
                anchoredPosition += new Vector2(delta.x, delta.y);
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            var p = position;
            fourCornersArray[0] = p + new Vector3(r.x, r.y);
            fourCornersArray[1] = p + new Vector3(r.x, r.yMax);
            fourCornersArray[2] = p + new Vector3(r.xMax, r.yMax);
            fourCornersArray[3] = p + new Vector3(r.xMax, r.y);
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 up => new Vector2(0f, 1f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public override bool Equals(object other) => other is Vector2 v && this == v;
        public override int GetHashCode() => (x, y).GetHashCode();
        /// <summary>
        /// Prints up to two decimals with trailing zeros dropped, such as (1, 2.5), unlike Unity,
        /// which prints a fixed number of decimals.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color LerpUnclamped(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
        public float xMax => x + width;
        public float yMax => y + height;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Log10(float f) => (float)Math.Log10(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        /// <summary>The shortest signed turn from current to target, within -180..180.</summary>
        public static float DeltaAngle(float current, float target)
        {
            float delta = (target - current) % 360f;
            if (delta > 180f) delta -= 360f;
            else if (delta <= -180f) delta += 360f;
            return delta;
        }
        public static float Lerp(float a, float b, float t) => LerpUnclamped(a, b, Clamp01(t));
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        /// <summary>Halves round to the even neighbour.</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
    }

    public static class Random
    {
        static readonly System.Random Rng = new System.Random();

        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = Rng.NextDouble() * 2 * Math.PI;
                var radius = Math.Sqrt(Rng.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }
    }

    public static class Debug
    {
        /// <summary>
        /// The context argument is ignored and the text goes to standard error, unlike Unity, which
        /// logs to its console and uses the context to point at the object.
        /// </summary>
        public static void Log(object message, Object context = null) => Console.Error.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.Error.WriteLine("warning: " + message);
    }

    /// <summary>Kept in a plain text file in the working directory: read at the first use, written
    /// by Save (the player saves at quit and at the end of input).</summary>
    public static class PlayerPrefs
    {
        public static string FilePath = "PlayerPrefs.txt";
        /// <summary>
        /// Only float values are kept; Unity's PlayerPrefs also store ints and strings.
        /// </summary>
        static Dictionary<string, float> _values;

        static Dictionary<string, float> Values => _values ?? Load();

        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void Save() =>
            File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "=" + kv.Value.ToString("R", CultureInfo.InvariantCulture)));

        internal static Dictionary<string, float> Load()
        {
            _values = new Dictionary<string, float>();
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    // On reading, a key that contains '=' splits into more than two parts and is
                    // dropped, unlike Unity, which keeps any key.
                    var parts = line.Split('=');
                    if (parts.Length == 2 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                        _values[parts[0]] = v;
                }
            return _values;
        }
    }

    public static class Application
    {
        /// <summary>Ends the player after the current frame.</summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public class AudioClip : Object { }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    /// <summary>There is no sound device: each sound played prints one speaker line, the clip and
    /// the loudness a listener hears.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop and loop is never read, unlike Unity, where a clip
            // that does not loop ends by itself and isPlaying turns false.
            isPlaying = clip != null;
            if (isPlaying) Speak(clip, 1f);
        }

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) Speak(clip, volumeScale);
        }

        void Speak(AudioClip played, float scale) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "sound: {0} at {1:0.00}", played.name, scale * volume * AudioListener.volume));
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public readonly float min;
        public MinAttribute(float min) { this.min = min; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public readonly string componentMenu;
        public AddComponentMenu(string menuName) { componentMenu = menuName; }
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0,
        AnchoredPositionX = 1 << 1,
        AnchoredPositionY = 1 << 2,
        AnchorMinX = 1 << 3,
        AnchorMinY = 1 << 4,
        AnchorMaxX = 1 << 5,
        AnchorMaxY = 1 << 6,
        SizeDeltaX = 1 << 7,
        SizeDeltaY = 1 << 8,
    }

    /// <summary>Records which properties of which rects a driver (a layout group) sets.</summary>
    public class DrivenRectTransformTracker
    {
        readonly Dictionary<RectTransform, DrivenTransformProperties> _driven = new Dictionary<RectTransform, DrivenTransformProperties>();

        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
            // The properties are only recorded here; unlike Unity, nothing is locked against edits
            // in the Inspector.
            _driven.TryGetValue(rectTransform, out var before);
            _driven[rectTransform] = before | drivenProperties;
        }

        public void Clear() => _driven.Clear();
    }

    /// <summary>The object list and the life cycle: Awake once when first active in the
    /// hierarchy, OnEnable/OnDisable on each activation change, OnDestroy at destruction.</summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static bool QuitRequested;
        static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<GameObject> All()
        {
            var stack = new Stack<Transform>(Roots.Select(r => r.transform).Reverse());
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        /// <summary>Calls the behaviour's method of that name, private ones included.</summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            var type = behaviour.GetType();
            if (!Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            try { method?.Invoke(behaviour, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }

        internal static void SendToActive(Transform t, string message)
        {
            foreach (var c in t.gameObject.components.ToArray())
                if (c is MonoBehaviour b && b.on) Send(b, message);
            foreach (var child in t.children.ToArray()) SendToActive(child, message);
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour b) Refresh(b);
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Refresh(MonoBehaviour b)
        {
            bool active = !b.destroyed && b.gameObject.activeInHierarchy;
            if (active && !b.on)
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                    if (b.destroyed || !b.gameObject.activeInHierarchy) return;
                }
                b.on = true;
                Send(b, "OnEnable");
            }
            else if (!active && b.on)
            {
                b.on = false;
                Send(b, "OnDisable");
            }
        }

        internal static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                go.SetActive(false);
                foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) Destroy(c);
                if (ReferenceEquals(go.transform.parent, null)) Roots.Remove(go);
                else go.transform.parent.children.Remove(go.transform);
                go.transform.destroyed = true;
            }
            else if (obj is Component component && !(obj is Transform))
            {
                component.gameObject.components.Remove(component);
                if (component is MonoBehaviour b)
                {
                    Behaviours.Remove(b);
                    if (b.on) { b.on = false; Send(b, "OnDisable"); }
                    if (b.awoken) Send(b, "OnDestroy");
                }
            }
            obj.destroyed = true;
        }
    }
}
