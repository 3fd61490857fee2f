// Stand-in for the Unity engine, the host of this code: it is not the engine. Objects, game
// objects with their components and a parent hierarchy, and the editor and debug hooks. There is
// no scene loop: the caller plays the host and sends each message.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Destroying a GameObject takes its cameras out of Camera.main's search.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject gameObject)
                foreach (Component component in gameObject.components)
                    Camera.s_cameras.Remove(component as Camera);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        /// <summary>Calls the parameterless method of that name, private ones too, on each component, as the engine sends its messages.</summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
                component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(component, null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.components.OfType<T>().FirstOrDefault();

        /// <summary>This GameObject's components of type T, then those of each child in turn, depth first.</summary>
        public T[] GetComponentsInChildren<T>() =>
            gameObject.components.OfType<T>().Concat(transform.children.SelectMany(child => child.GetComponentsInChildren<T>())).ToArray();

        /// <summary>Looks on this GameObject first, then on each parent in turn.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                foreach (Component component in t.gameObject.components)
                    if (component is T found)
                        return found;
            return default;
        }
    }

    /// <summary>Position and rotation are kept in world space.</summary>
    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();
        private Transform m_parent;

        public Transform parent
        {
            get => m_parent;
            set
            {
                m_parent?.children.Remove(this);
                m_parent = value;
                value?.children.Add(this);
            }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class Coroutine
    {
    }

    /// <summary>Both are false unless a caller sets them, as outside the editor's play mode.</summary>
    public static class Application
    {
        public static bool isPlaying { get; set; }
        public static bool isEditor { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        /// <summary>The renderer is not rebuilt: a debug ray draws nothing.</summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }
    }

    /// <summary>The renderer is not rebuilt: each wire cube is recorded in wireCubes instead.</summary>
    public static class Gizmos
    {
        public readonly record struct WireCube(Vector3 center, Vector3 size, Color color);

        public static Color color { get; set; }
        public static List<WireCube> wireCubes { get; } = new List<WireCube>();

        public static void DrawWireCube(Vector3 center, Vector3 size) => wireCubes.Add(new WireCube(center, size, color));
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }
}
