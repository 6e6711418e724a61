// Stand-in for the Unity engine's core (UnityEngine): objects, game objects and their components,
// transforms, the few value types and assets the plug-in touches. No renderer, no frame loop: the
// host's part builds the scene and moves Time on itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        // What Resources can find: every object made and not destroyed.
        internal static readonly List<Object> all = new List<Object>();
        private bool destroyed;

        public Object() { all.Add(this); }

        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object o)
        {
            if (o is null) return;
            // The object counts as destroyed at once, and a game object's components stay alive.
            // Unity destroys at the end of the frame and takes a game object's components with it.
            o.destroyed = true;
            all.Remove(o);
        }

        // As in the engine, a destroyed object equals null and converts to false.
        private static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || Dead(a) && Dead(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name = "")
        {
            this.name = name;
            transform = Add(new Transform());
        }

        public Transform transform { get; }
        /// <summary>
        /// This is set directly here. In Unity it is read-only and changes through SetActive.
        /// </summary>
        public bool activeInHierarchy { get; set; } = true;

        private T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // Runs the new component's Awake, as the engine does.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = Add(new T());
            for (Type t = typeof(T); t != null; t = t.BaseType)
            {
                var awake = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                 BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (awake != null) { awake.Invoke(component, null); break; }
            }
            return component;
        }

        internal IEnumerable<T> Own<T>() => components.Where(c => c).OfType<T>();

        public T GetComponent<T>() => Own<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                foreach (T found in t.gameObject.Own<T>()) return found;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.Own<T>());
                foreach (Transform child in t.children) Walk(child);
            }
            Walk(transform);
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(gameObject.Own<T>());
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public sealed class Transform : Component
    {
        private Transform up;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Position is kept apart from the parent here. In Unity a child's position moves with its
        /// parent.
        /// </summary>
        public Vector3 position { get; set; }

        public Transform parent
        {
            get => up;
            set
            {
                up?.children.Remove(this);
                up = value;
                up?.children.Add(this);
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        public static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Time
    {
        // The engine moves this on each frame; here the host does.
        public static float unscaledTime { get; set; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;

        /// <summary>
        /// This gives two corners, the rect's minimum and maximum. Unity gives one UV per vertex of
        /// the sprite's mesh.
        /// </summary>
        public Vector2[] uv => new[] {
            new Vector2(rect.x / texture.width, rect.y / texture.height),
            new Vector2((rect.x + rect.width) / texture.width, (rect.y + rect.height) / texture.height) };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public sealed class Shader : Object
    {
        // The engine's shaders by name; with no renderer here, any name is one.
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Only the shader is copied here. Unity's copy constructor also copies the source's
        /// properties, textures included.
        /// </summary>
        public Material(Material source) : this(source.shader) { }

        public Shader shader { get; }
        public void SetTexture(string property, Texture texture) { textures[property] = texture; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.all.OfType<T>().ToArray();
    }
}
