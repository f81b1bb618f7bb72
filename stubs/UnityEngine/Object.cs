// Part of the stand-in for the Unity engine: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of everything the engine owns. A destroyed object compares equal to null, as in Unity.</summary>
    public class Object
    {
        internal bool destroyed;
        private string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Prefabs.Instantiate(original, parent);

        /// <summary>Removes the object at the end of the current frame (or of the next one, outside a frame).</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool liveActive;   // activeInHierarchy as last propagated
        internal bool destroying;
        private readonly Transform m_Transform;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            m_Transform = new Transform { go = this };
            components.Add(m_Transform);
            liveActive = live;   // a new root is active at once; clones are built inactive and then activated
            Engine.Register(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => liveActive;

        internal bool ComputeActive()
        {
            if (!activeSelfValue || destroying || destroyed) return false;
            Transform p = m_Transform.parentT;
            return ReferenceEquals(p, null) || p.go.liveActive;
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                Debug.LogError($"AddComponent failed: '{type}' is not a component type that can be added to '{name}'.");
                return null;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (liveActive) Engine.Activate(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        /// <summary>
        /// Only a getter is overridden, so setting a component's name writes the component's own
        /// hidden field and leaves the GameObject's name unchanged, unlike Unity, where setting it
        /// renames the GameObject.
        /// </summary>
        public override string name => go?.name;

        public T GetComponent<T>() => go == null ? default : go.GetComponent<T>();
    }

    /// <summary>Position in the hierarchy only; nothing is laid out.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentT;
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, unlike Unity,
        /// which throws its own out-of-bounds exception.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        /// <summary>Moves this object to the end of <paramref name="newParent"/>'s children (or to the root).</summary>
        public void SetParent(Transform newParent)
        {
            for (var t = newParent; !ReferenceEquals(t, null); t = t.parentT)
                if (ReferenceEquals(t, this)) { Debug.LogError($"Cannot parent '{name}' under its own descendant."); return; }
            if (!ReferenceEquals(parentT, null)) parentT.children.Remove(this);
            parentT = newParent;
            if (!ReferenceEquals(newParent, null)) newParent.children.Add(this);
            Engine.Refresh(go);
        }

        public IEnumerator GetEnumerator()
        {
            // By index over the live list, as Unity's enumerator does.
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }
    }

    /// <summary>
    /// Empty here: there is no enabled or isActiveAndEnabled, unlike Unity's Behaviour.
    /// </summary>
    public class Behaviour : Component
    {
    }

    /// <summary>Base of the game's scripts. Messages (Awake, OnEnable, Start, LateUpdate, OnDestroy) are found by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awakened, enableCalled, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: the routine is null."); return null; }
            if (go == null || !go.liveActive)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this)) Engine.StopCoroutine(routine);
        }

        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }
}
