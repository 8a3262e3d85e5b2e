// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour):
// plain C# objects with Unity's hierarchy, life cycle and messages, and no engine behind them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }

#pragma warning disable 660, 661 // as in Unity, == treats a destroyed object as null
    public class Object
    {
        /// <summary>Every object not yet destroyed, in creation order, assets included.</summary>
        internal static readonly List<Object> live = new List<Object>();
        static int lastId;
        readonly int id = ++lastId;
        bool destroyed;

        public Object() { live.Add(this); }
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (!a && !b) || ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Moves the object's root into the scene that scene loads never unload.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            Transform t = (target as GameObject)?.transform ?? (target as Component)?.transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.ownScene = SceneManager.kept;
        }

        /// <summary>
        /// Destroys a GameObject with its children and components, or one component, or an asset;
        /// MonoBehaviours that leave the active hierarchy get OnDisable first.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (MonoBehaviour mb in go.transform.GetComponentsInChildren<MonoBehaviour>(false))
                    MonoBehaviour.Send(mb, "OnDisable");
                Component[] all = go.transform.GetComponentsInChildren<Component>(true);
                go.transform.SetParent(null, false);
                foreach (Component c in all)
                {
                    c.destroyed = c.gameObject.destroyed = true;
                    live.Remove(c);
                    live.Remove(c.gameObject);
                }
            }
            else if (obj is Component comp)
            {
                if (comp.gameObject.activeInHierarchy) MonoBehaviour.Send(comp, "OnDisable");
                comp.gameObject.components.Remove(comp);
            }
            obj.destroyed = true;
            live.Remove(obj);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        /// <summary>The scene of a root object; a child is in the scene of its root.</summary>
        internal Scene ownScene = SceneManager.GetActiveScene();

        /// <summary>A RectTransform in the list replaces the Transform; the others are added in order.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (Type type in components)
                if (type != typeof(RectTransform)) AddComponent(type);
        }

        public Transform transform { get; }
        public Scene scene => transform.parent != null ? transform.parent.gameObject.scene : ownScene;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the component and runs its Awake.</summary>
        public Component AddComponent(Type type)
        {
            Component c = Attach(type);
            MonoBehaviour.Send(c, "Awake");
            return c;
        }

        Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        /// <summary>The game's call: MonoBehaviours that leave the active hierarchy get OnDisable.</summary>
        public void SetActive(bool value)
        {
            MonoBehaviour[] wereActive = transform.GetComponentsInChildren<MonoBehaviour>(false);
            activeSelf = value;
            foreach (MonoBehaviour mb in wereActive)
                if (!mb.gameObject.activeInHierarchy) MonoBehaviour.Send(mb, "OnDisable");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>This object's components first, then each child's tree in order.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t) Collect(child, includeInactive, found);
        }

        /// <summary>This object first, then up through its parents.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a message method such as Awake or LateUpdate, public or not, where the script declares one.</summary>
        internal static void Send(Component c, string message)
        {
            if (!(c is MonoBehaviour)) return;
            Type type = c.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            method?.Invoke(c, null);
        }
    }
}
