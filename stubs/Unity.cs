// Stand-in for Unity (UnityEngine, UnityEngine.Events) and TextMeshPro: game objects with their
// components and hierarchy, copies and destruction, time, keys and the frames the host runs. Nothing
// is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        public Object() { }
        public Object(IntPtr pointer) : base(pointer) { }

        /// A copy of the object with its components and children, under the parent.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var children = original.transform.Children.ToList();
            // Each component is copied member by member, so a field that points into the copied
            // hierarchy still points at the original here, whereas Unity remaps such references to
            // the copies.
            var copy = new GameObject(original.name, false) { activeSelf = original.activeSelf };
            foreach (var c in original.Components)
            {
                var k = (Component)c.MemberwiseClone();
                k.Pointer = NewPointer();
                k.gameObject = copy;
                copy.Components.Add(k);
            }
            copy.transform.Children = new();
            copy.transform.parent = parent;
            foreach (var child in children) Instantiate(child.gameObject, copy.transform);
            return copy;
        }

        /// Destroys a game object with its children; the parent lets go of it.
        public static void Destroy(Object obj)
        {
            // Only game objects are destroyed here, and at once. Unity also removes a component
            // passed to it from its object, and it waits until after the frame to destroy
            // anything.
            if (obj is not GameObject go) return;
            go.transform.parent = null;
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                GameObject.All.Remove(t.gameObject);
                t.gameObject.WasCollected = true;
                foreach (var c in t.gameObject.Components) c.WasCollected = true;
            }
        }

        /// The components of type T on active game objects.
        public static T[] FindObjectsOfType<T>() where T : Object
            => GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new();
        internal readonly List<Component> Components = new();

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            All.Add(this);
            if (withTransform) AddComponent(typeof(RectTransform));
        }

        public string name { get; set; }
        public Transform transform => (Transform)Components[0];
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// Made through the component's IntPtr constructor where it has one, as Il2CppInterop does.
        public Component AddComponent(Type type)
        {
            var withPointer = type.GetConstructor(new[] { typeof(IntPtr) });
            var c = (Component)(withPointer != null ? withPointer.Invoke(new object[] { NewPointer() }) : Activator.CreateInstance(type));
            c.gameObject = this;
            Components.Add(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        /// Depth first, the object itself first.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return Array.Empty<T>();
            return Components.OfType<T>().Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    public class Component : Object
    {
        public Component() { }
        public Component(IntPtr pointer) : base(pointer) { }

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string name => gameObject.name;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class MonoBehaviour : Component
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) : base(pointer) { }
    }

    public class Transform : Component
    {
        internal List<Transform> Children = new();
        Transform _parent;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.Children.Remove(this);
                _parent = value;
                value?.Children.Add(this);
            }
        }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new(1f, 1f, 1f);

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parent) if (t == parent) return true;
            return false;
        }
    }

    /// Every game object here has one, in place of a plain Transform.
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Rect rect => new(-pivot.x * sizeDelta.x, sizeDelta.x);
    }

    public class SpriteRenderer : Component
    {
        public Color color { get; set; } = new(1f, 1f, 1f, 1f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:0.#}, {y:0.#}, {z:0.#})";
    }

    /// The horizontal extent: where it starts and how wide.
    public struct Rect
    {
        public Rect(float x, float width) { this.x = x; this.width = width; }
        public float x, width;
        public float xMax => x + width;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        /// <summary>
        /// Prints hex such as #E8963C, with two more digits only when alpha is below one; Unity's
        /// Color prints its four floats as RGBA(...) instead.
        /// </summary>
        public override string ToString() => $"#{(int)Math.Round(r * 255):X2}{(int)Math.Round(g * 255):X2}{(int)Math.Round(b * 255):X2}{(a < 1f ? $"{(int)Math.Round(a * 255):X2}" : "")}";
    }

    public static class ColorUtility
    {
        /// "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA".
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            var hex = htmlString?.Trim() ?? "";
            // Colour names such as red are refused here, unlike Unity, which accepts them.
            if (!hex.StartsWith("#") || hex.Length is not (4 or 5 or 7 or 9) || !hex.Skip(1).All(Uri.IsHexDigit)) return false;
            var two = hex.Length > 5;
            var digits = (hex.Length - 1) / (two ? 2 : 1);
            float Part(int i) => two ? Convert.ToInt32(hex.Substring(1 + 2 * i, 2), 16) / 255f : Convert.ToInt32(hex.Substring(1 + i, 1), 16) * 17 / 255f;
            color = new Color(Part(0), Part(1), Part(2), digits == 4 ? Part(3) : 1f);
            return true;
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public enum KeyCode { Escape = 27, RightArrow = 275, LeftArrow = 276 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Down = new();
        /// The host: a key the player presses, down for the next frame.
        public static void Press(KeyCode key) => Down.Add(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    }

    /// The host's side of Unity's player loop.
    public static class PlayerLoop
    {
        /// One frame after so many seconds: every MonoBehaviour of an active game object runs its Update.
        public static void Frame(float seconds)
        {
            Time.unscaledTime += seconds;
            // Only Update is ever called here; Unity also runs Awake when a component is added and
            // Start before its first Update.
            foreach (var b in Object.FindObjectsOfType<MonoBehaviour>())
                if (!b.WasCollected) b.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
            Input.Down.Clear();
        }
    }
}

namespace UnityEngine.UI
{
    /// What is drawn on a canvas: its colour and its rectangle.
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = new(1f, 1f, 1f, 1f);
        public RectTransform rectTransform => (RectTransform)transform;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        Action _calls;
        public void AddListener(Action call) => _calls += call;
        public void Invoke() => _calls?.Invoke();
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.UI.Graphic
    {
        public string text { get; set; }
        public float fontSize { get; set; } = 20f;
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        /// The width the text takes on one line, at half the font size a character, tags left out.
        public float preferredWidth => System.Text.RegularExpressions.Regex.Replace(text ?? "", "<[^>]*>", "").Length * fontSize * 0.5f;
    }
}
