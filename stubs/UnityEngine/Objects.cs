// Stand-in for the Unity engine, not the engine: objects, components and a frame loop that the host
// drives with Engine.Step. Only what PitSave and its host call; no physics, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0 }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private bool _destroyed;
        public string name;

        protected Object() { Live.Add(this); }

        public int GetInstanceID() { return _id; }

        // Destroyed at once, with its components and children; it then compares equal to null.
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (Component c in go.components.ToArray()) Destroy(c);
                go.transform.parent = null;
                Destroy(go.transform);
            }
            else if (obj is Component comp) comp.gameObject.components.Remove(comp);
            obj._destroyed = true;
            Live.Remove(obj);
        }

        // Live objects of the type whose GameObject is active.
        public static Object[] FindObjectsOfType(Type type)
        {
            return Live.Where(o => type.IsInstanceOfType(o) && Active(o)).ToArray();
        }

        private static bool Active(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            return go != null && go.activeInHierarchy;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed, bNull = (object)b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return _id; }
    }

    public static class Resources
    {
        // Every live object of the type, active or not.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Object.Live.Where(type.IsInstanceOfType).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;
        public HideFlags hideFlags;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
        }

        public Transform transform { get; }
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) { _active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // Creates the component on this object and calls its Awake, as the engine does.
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Call(c, "Awake");
            return c;
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

        // This object's components of the type, then its children's, depth first.
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found) where T : Component
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform.children) Collect(child.gameObject, includeInactive, found);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    // Positions are kept relative to the parent; rotations are stored, not composed.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        // Keeps the world position, as setting a parent does in the engine.
        public Transform parent
        {
            get => _parent;
            set
            {
                Vector3 world = position;
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
                position = world;
            }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Quaternion rotation { get => localRotation; set => localRotation = value; }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    // The host's frame loop: each Step advances the clocks, calls Start once and then Update on the
    // enabled behaviours of active objects, then OnGUI.
    public static class Engine
    {
        public static void Step(float seconds)
        {
            Time.time += seconds;
            Time.unscaledTime += seconds;
            foreach (MonoBehaviour b in Running())
            {
                if (!b.started) { b.started = true; Call(b, "Start"); }
                if (Runs(b)) Call(b, "Update");
            }
            foreach (MonoBehaviour b in Running()) Call(b, "OnGUI");
        }

        private static MonoBehaviour[] Running() { return Object.Live.OfType<MonoBehaviour>().Where(Runs).ToArray(); }
        private static bool Runs(MonoBehaviour b) { return b != null && b.enabled && b.gameObject.activeInHierarchy; }

        // Calls a parameterless message method by name, public or not; an exception is printed, as
        // the engine logs it, and the frame goes on.
        internal static void Call(object target, string message)
        {
            MethodInfo m = target.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { m?.Invoke(target, null); }
            catch (TargetInvocationException e) { Console.WriteLine("[engine] " + message + ": " + e.InnerException); }
        }
    }
}
