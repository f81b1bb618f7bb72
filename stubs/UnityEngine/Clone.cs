// Part of the stand-in for the Unity engine: Object.Instantiate, cloning a prefab's hierarchy and its serialized fields.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Prefabs
    {
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject original works here, whereas Unity also takes a component, clones
            // its whole GameObject and returns the matching component.
            GameObject source = original as GameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject clone = CloneTree(source, map, pairs);
            clone.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs) CopyFields(from, to, map);

            if (!Object.IsNull(parent)) clone.transform.SetParent(parent);   // appended last; activates if active
            else Engine.Refresh(clone);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(source.name, false) { activeSelfValue = source.activeSelfValue };
            map[source] = g;
            map[source.transform] = g.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = g;
                g.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transform.children)
            {
                GameObject childClone = CloneTree(child.go, map, pairs);
                childClone.transform.parentT = g.transform;
                g.transform.children.Add(childClone.transform);
            }
            return g;
        }

        /// <summary>Copies what Unity serializes: public fields and [SerializeField] ones, up to MonoBehaviour.</summary>
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerializedField(f) || !IsSerializable(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        /// <summary>Public or [SerializeField], not readonly, not [NonSerialized].</summary>
        internal static bool IsSerializedField(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        /// <summary>Types Unity's serializer keeps; others (delegates, dictionaries, interfaces) keep their initial value.</summary>
        internal static bool IsSerializable(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.Assembly == typeof(object).Assembly || t.IsAbstract) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>
        /// Only references to objects inside the cloned tree are swapped. Lists, arrays and
        /// [Serializable] class instances are handed over as the same instance, and references
        /// inside them are not remapped, whereas Unity gives the clone its own copies.
        /// </summary>
        private static object CopyValue(object value, Dictionary<Object, Object> map) =>
            value is Object o && map.TryGetValue(o, out var counterpart) ? counterpart : value;
    }
}
