// Stand-in for the Unity engine: the few members the plug-in calls, and the engine's own part
// (the objects placed in the world, Awake on AddComponent, and frames that call Update).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Only what is placed in the world is found, never a prefab.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => Engine.Placed.SelectMany(g => g.Components).OfType<T>().ToArray();
    }

    public enum FindObjectsSortMode { None, InstanceID }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name = "GameObject") : this(name, true) { }

        internal GameObject(string name, bool placed)
        {
            this.name = name;
            if (placed) Engine.Placed.Add(this);
        }

        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Components.Add(c);
            Engine.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform
    {
        public Vector3 position;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static float Distance(Vector3 a, Vector3 b)
            => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public static class Random
    {
        private static System.Random _rng = new System.Random();

        public static float value => (float)_rng.NextDouble();

        /// <summary>The upper bound is exclusive.</summary>
        public static int Range(int minInclusive, int maxExclusive) => _rng.Next(minInclusive, maxExclusive);

        public static void InitState(int seed) => _rng = new System.Random(seed);
    }

    public static class Time
    {
        /// <summary>Seconds since the start, moved on by each frame.</summary>
        public static float time { get; internal set; }
    }

    public enum KeyCode { None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        /// <summary>True only in the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    }

    /// <summary>The engine's own loop, which the game would run: the world and its frames.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Placed = new List<GameObject>();

        /// <summary>An object that ObjectDB or ZNetScene can list, but that is not placed in the world.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, false);

        /// <summary>Takes every placed object out of the world, for a new one to be laid out.</summary>
        public static void Clear() => Placed.Clear();

        /// <summary>One frame: the clock moves on, the keys are down for this frame alone, and every
        /// MonoBehaviour in the world gets its Update.</summary>
        public static void Frame(float seconds, params KeyCode[] pressed)
        {
            Time.time += seconds;
            Input.Pressed.UnionWith(pressed);
            foreach (var c in Placed.SelectMany(g => g.Components).OfType<MonoBehaviour>().ToList()) Call(c, "Update");
            Input.Pressed.Clear();
        }

        internal static void Call(Component c, string method)
            => c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null);
    }
}
