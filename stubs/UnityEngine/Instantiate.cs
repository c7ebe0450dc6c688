// Engine stand-in: replaces UnityEngine's Object.Instantiate copying (the engine's serialization rules) for running the game's scripts outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject and its children as the engine does through serialization: every component is
    /// a new instance (field initializers run), serialized fields (public, not readonly or
    /// [NonSerialized], of a serializable type) are copied, [Serializable] class values and their arrays and lists are
    /// deep-copied, references into the copied hierarchy are remapped to the copies, references outside
    /// stay, and private fields keep their initial values. Awake then runs on the copies.
    /// </summary>
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Instantiate(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                // An asset (texture, material, clip...): a shallow copy of its state.
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, original.GetType(), new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var root = CloneObject(srcRoot, null, map, pairs);
            root.name = srcRoot.name + "(Clone)";
            root.transform.localPosition = srcRoot.transform.position;
            root.transform.localRotation = srcRoot.transform.rotation;
            root.transform.localScale = srcRoot.transform.lossyScale;
            foreach (var (src, dst) in pairs) CopyFields(src, dst, src.GetType(), map, src.GetType().Assembly == typeof(Object).Assembly, 0);
            foreach (var (_, dst) in pairs) Runtime.ComponentAdded(dst);
            return original is Component c ? (Object)map[c] : root;
        }

        static GameObject CloneObject(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { layer = src.layer };
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null)
            {
                go.transform.SetParentRaw(parent);
                go.transform.localPosition = src.transform.localPosition;
                go.transform.localRotation = src.transform.localRotation;
                go.transform.localScale = src.transform.localScale;
            }
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children) CloneObject(child.gameObject, go.transform, map, pairs);
            return go;
        }

        /// <summary>Copies the serialized fields of type t (and its bases below Component); engine-owned types copy all their fields.</summary>
        static void CopyFields(object src, object dst, Type t, Dictionary<object, object> map, bool engineType, int depth)
        {
            for (var type = t; type != null && type != typeof(Component) && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                bool engine = engineType && type.Assembly == typeof(Object).Assembly;
                foreach (var f in type.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !IsSerializableType(f.FieldType)) continue;
                    if (!engine && !f.IsPublic) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
                }
            }
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface) return false;
            if (t.IsArray) { var e = t.GetElementType(); return t.GetArrayRank() == 1 && !e.IsArray && IsSerializableType(e); }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(Object).Assembly && t.IsValueType) return true;
            return !t.IsGenericType && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
        }

        static object CopyValue(object v, Type declared, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || (t.IsValueType && t.Assembly == typeof(Object).Assembly)) return v;
            if (depth > 7) return null; // the engine's serialization depth limit
            if (v is Array a)
            {
                var e = declared.IsArray ? declared.GetElementType() : t.GetElementType();
                var copy = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), e, map, depth + 1), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var e = t.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(CopyValue(item, e, map, depth + 1));
                return copy;
            }
            // A [Serializable] class or struct: a new value of the declared type with its serialized fields copied.
            var target = declared.IsAbstract || declared.IsInterface || declared == typeof(object) ? t : declared;
            var result = Activator.CreateInstance(target, true);
            CopyFields(v, result, target, map, false, depth + 1);
            return result;
        }
    }
}
