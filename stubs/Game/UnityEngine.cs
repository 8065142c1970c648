// Stand-in for the Unity engine: only the members that the mod calls. Every live object is kept in
// one list, so that it can be found by type, as the engine finds the objects of a loaded scene.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> live = [];

        protected Object()
        {
            lock (live)
            {
                live.Add(this);
            }
        }

        internal static List<T> FindObjectsByType<T>() where T : Object
        {
            lock (live)
            {
                return live.OfType<T>().ToList();
            }
        }

        public static T? FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = [];

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;

        public T? GetComponentInParent<T>() where T : Component => gameObject.components.OfType<T>().FirstOrDefault();
    }

    public class MonoBehaviour : Component
    {
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }
}
