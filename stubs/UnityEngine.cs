// A stand-in for the Unity engine, which can't be had here: no renderer, no physics beyond moving a
// body by its velocity, and only the members that src/ and the example host call.

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object; a destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destroys the object at the end of the frame t seconds on; a GameObject goes with its children.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            Engine.Schedule(obj, t, 0f, () => Engine.DestroyNow(obj));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject copy = source.Copy();
            Engine.roots.Add(copy.transform);
            copy.transform.localPosition = position;
            return original is GameObject ? copy as T : copy.components[source.components.IndexOf(original as Component)] as T;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Scene().SelectMany(g => g.components).OfType<T>().ToArray();
    }

    /// <summary>
    /// A scene object: a name, a transform and components; it can be hidden.
    /// </summary>
    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            if (inScene)
            {
                Engine.roots.Add(transform);
            }
        }

        public Transform transform { get; }

        internal bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal GameObject Copy()
        {
            GameObject copy = new GameObject(name, false);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.angle = transform.angle;
            foreach (Component component in components.Skip(1))
            {
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (Transform child in transform)
            {
                child.gameObject.Copy().transform.parent = copy.transform;
            }
            return copy;
        }
    }

    /// <summary>
    /// A part of a GameObject; its name is the object's.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        /// <summary>
        /// This object's components first, then its children's, depth first.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> found = gameObject.components.OfType<T>().ToList();
            foreach (Transform child in transform)
            {
                found.AddRange(child.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }

        internal Component Clone() => (Component)MemberwiseClone();
    }

    /// <summary>
    /// Position and z rotation, relative to a parent; enumerates its direct children.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        internal float angle;
        public Vector3 localPosition;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                (parentTransform is null ? Engine.roots : parentTransform.children).Remove(this);
                parentTransform = value;
                value.children.Add(this);
            }
        }

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.position + Turn(localPosition, parentTransform.WorldAngle()); }
            set { localPosition = parentTransform is null ? value : Turn(value - parentTransform.position, -parentTransform.WorldAngle()); }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            angle += zAngle;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        private float WorldAngle() => parentTransform is null ? angle : parentTransform.WorldAngle() + angle;

        /// <summary>
        /// Turns v by degrees about z; sine and cosine are rounded so that quarter turns stay whole.
        /// </summary>
        private static Vector3 Turn(Vector3 v, float degrees)
        {
            double radians = degrees * Math.PI / 180.0;
            double cos = Math.Round(Math.Cos(radians), 12);
            double sin = Math.Round(Math.Sin(radians), 12);
            return new Vector3((float)(v.x * cos - v.y * sin), (float)(v.x * sin + v.y * cos), v.z);
        }
    }

    /// <summary>
    /// A script: the frame loop calls its Start once, then its Update every frame.
    /// </summary>
    public class MonoBehaviour : Component
    {
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, 0f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            MethodInfo method = GetType().GetMethod(methodName, Engine.anyInstance);
            Engine.Schedule(this, time, repeatRate, () => method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null));
        }
    }

    /// <summary>
    /// The host's side: the scenes it builds, the scene's root objects, prefabs kept out of the scene,
    /// timers and the frame loop.
    /// </summary>
    public static class Engine
    {
        internal const BindingFlags anyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<(string name, Action build)> scenes = new List<(string name, Action build)>();
        private static readonly List<Timer> timers = new List<Timer>();
        private static double time;
        internal static int loadedLevel;
        internal static int levelToLoad = -1;

        public static void AddScene(string name, Action build)
        {
            scenes.Add((name, build));
        }

        /// <summary>
        /// An object that stays out of the scene until it is instantiated.
        /// </summary>
        public static GameObject Prefab(string name) => new GameObject(name, false);

        /// <summary>
        /// One frame: Start for behaviours new to the scene, Update for all, due timers, bodies moved by
        /// their velocity, then a requested scene load.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            time += deltaTime;
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Call(behaviour, "Update");
            }
            foreach (Timer timer in timers.Where(t => t.due <= time + 1e-6).ToList())
            {
                if (timer.owner != null)
                {
                    timer.action();
                }
                timer.due += timer.rate;
                if (timer.owner == null || timer.rate <= 0f)
                {
                    timers.Remove(timer);
                }
            }
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.transform.position += body.velocity * deltaTime;
            }
            if (levelToLoad >= 0)
            {
                roots.ToList().ForEach(root => DestroyNow(root.gameObject));
                loadedLevel = levelToLoad;
                levelToLoad = -1;
                scenes[loadedLevel].build();
            }
        }

        internal static IEnumerable<GameObject> Scene() => roots.ToList().SelectMany(Active);

        internal static void Schedule(Object owner, float delay, float rate, Action action)
        {
            timers.Add(new Timer { owner = owner, due = time + delay, rate = rate, action = action });
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                (gameObject.transform.parent is null ? roots : gameObject.transform.parent.children).Remove(gameObject.transform);
                MarkDestroyed(gameObject);
            }
            else if (obj is Component component)
            {
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
        }

        private static void MarkDestroyed(GameObject gameObject)
        {
            gameObject.destroyed = true;
            gameObject.components.ForEach(c => c.destroyed = true);
            gameObject.transform.children.ForEach(c => MarkDestroyed(c.gameObject));
        }

        private static IEnumerable<GameObject> Active(Transform transform) => transform.gameObject.activeSelf ? transform.children.ToList().SelectMany(Active).Prepend(transform.gameObject) : Enumerable.Empty<GameObject>();

        private static void Call(MonoBehaviour behaviour, string methodName)
        {
            if (behaviour != null && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.GetType().GetMethod(methodName, anyInstance)?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }

        /// <summary>
        /// A pending Invoke or Destroy; it lapses with its owner.
        /// </summary>
        private class Timer
        {
            public Object owner;
            public double due;
            public float rate;
            public Action action;
        }
    }

    /// <summary>
    /// Scene loading by name or build index; the host builds the scene after the current frame.
    /// </summary>
    public static class Application
    {
        public static int loadedLevel => Engine.loadedLevel;

        public static string loadedLevelName => Engine.scenes[Engine.loadedLevel].name;

        public static void LoadLevel(int index)
        {
            Engine.levelToLoad = index;
        }

        public static void LoadLevel(string name)
        {
            LoadLevel(Engine.scenes.FindIndex(scene => scene.name == name));
        }
    }

    /// <summary>
    /// This frame's keys and touches, set by the host before each frame.
    /// </summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static readonly List<Touch> touches = new List<Touch>();

        public static bool anyKeyDown => keysDown.Count > 0;

        public static int touchCount => touches.Count;

        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        public static Touch GetTouch(int index) => touches[index];
    }

    public enum KeyCode
    {
        Backspace, Tab, Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public enum TouchPhase
    {
        Began, Moved
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>
    /// Whole numbers kept in a small file beside the program, so they outlive it; 0 when unset.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static Dictionary<string, int> values;

        public static int GetInt(string key) => Values().TryGetValue(key, out int value) ? value : 0;

        public static void SetInt(string key, int value)
        {
            Values()[key] = value;
            File.WriteAllLines(path, values.Select(pair => pair.Key + "=" + pair.Value));
        }

        private static Dictionary<string, int> Values()
        {
            if (values == null)
            {
                values = File.Exists(path) ? File.ReadAllLines(path).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1])) : new Dictionary<string, int>();
            }
            return values;
        }
    }

    /// <summary>
    /// The frame's step in seconds, set by the frame loop.
    /// </summary>
    public static class Time
    {
        public static float deltaTime;
    }

    /// <summary>
    /// Random whole numbers from min up to, but not including, max.
    /// </summary>
    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        public static int Range(int min, int max) => generator.Next(min, max);
    }

    /// <summary>
    /// Rounding to the nearest whole number.
    /// </summary>
    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 right => new Vector2(1f, 0f);

        public static Vector2 up => new Vector2(0f, 1f);

        public static Vector2 operator -(Vector2 v) => new Vector2(-v.x, -v.y);

        public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    /// <summary>
    /// A 3D point; == holds within 1e-5 on each axis, so sums of floats still meet whole cells.
    /// </summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static bool operator ==(Vector3 a, Vector3 b) => Math.Abs(a.x - b.x) < 1e-5f && Math.Abs(a.y - b.y) < 1e-5f && Math.Abs(a.z - b.z) < 1e-5f;

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public static readonly Color red = new Color(1f, 0f, 0f, 1f);
        public static readonly Color blue = new Color(0f, 0f, 1f, 1f);
        public static readonly Color yellow = new Color(1f, 1f, 0f, 1f);
        public static readonly Color green = new Color(0f, 1f, 0f, 1f);
        public static readonly Color cyan = new Color(0f, 1f, 1f, 1f);
        public static readonly Color white = new Color(1f, 1f, 1f, 1f);
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>
    /// Placeholder art: a sprite is told apart by its name alone.
    /// </summary>
    public class Sprite : Object
    {
    }

    /// <summary>
    /// Draws a sprite at its object's position; a lower sorting order is drawn behind.
    /// </summary>
    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
    }

    /// <summary>
    /// A body that the frame loop moves by its velocity, in units a second.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
    }

    /// <summary>
    /// The view onto the scene; it holds nothing here.
    /// </summary>
    public class Camera : Component
    {
    }

    /// <summary>
    /// Marks a field that the editor does not show; it has no effect here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// A label on the screen.
    /// </summary>
    public class Text : Component
    {
        public string text;
    }

    /// <summary>
    /// A button that the host clicks; a hidden one is not among the scene's active objects.
    /// </summary>
    public class Button : Component
    {
        public Action onClick;
    }
}
