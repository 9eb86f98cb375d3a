// Stand-in for the Unity engine (UnityEngine): Instantiate's deep copy and the serializer's filling of new objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class CoreClone
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly stubs = typeof(Object).Assembly;

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?._gameObject;
            if (srcGo == null)
            {
                var o = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = o;
                CopyFields(original, o, map);
                o._name = original._name + "(Clone)";
                return o;
            }
            var clone = CloneTree(srcGo, map);
            foreach (var kv in map) if (kv.Key is Component c) CopyComponent(c, (Component)kv.Value, map);
            clone._name = srcGo._name + "(Clone)";
            var sourceTransform = srcGo._transform; var cloneTransform = clone._transform;
            if (parent != null)
            {
                cloneTransform._parent = parent;
                parent._children.Add(cloneTransform);
            }
            else EngineHost.AddRoot(clone);
            if (pos.HasValue) { cloneTransform.position = pos.Value; cloneTransform.rotation = rot.Value; }
            else if (parent == null || worldStays) { cloneTransform.position = sourceTransform.position; cloneTransform.rotation = sourceTransform.rotation; }
            EngineHost.UpdateActivation(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = EngineHost.NewDetached(src._name, src._transform is RectTransform);
            go._activeSelf = src._activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            map[src] = go;
            map[src._transform] = go._transform;
            foreach (var c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = go;
                go._components.Add(copy);
                map[c] = copy;
            }
            foreach (var ch in src._transform._children)
            {
                var childClone = CloneTree(ch._gameObject, map);
                childClone._transform._parent = go._transform;
                go._transform._children.Add(childClone._transform);
            }
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Transform st)
            {
                var dt = (Transform)dst;
                dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
                if (st is RectTransform sr && dt is RectTransform dr)
                {
                    dr.sizeDelta = sr.sizeDelta; dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot;
                }
                return;
            }
            if (src is Behaviour sb) ((Behaviour)dst)._enabled = sb._enabled;
            CopyFields(src, dst, map);
        }

        static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform);
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.DeclaringType.Assembly == stubs || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && !IsCore(t) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (!Serialized(f)) continue;
                    object v;
                    if (CloneValue(f.GetValue(src), map, depth, out v)) f.SetValue(dst, v);
                }
        }

        static bool CloneValue(object value, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            // A null field stays null in the clone; Unity's serializer would give an empty array
            // or list, or a new instance of a serializable class.
            if (value == null || value is string || value.GetType().IsValueType) return true;
            if (value is Object o) { Object mapped; if (map.TryGetValue(o, out mapped)) result = mapped; return true; }
            if (value is Delegate || depth > 10) return false;
            var type = value.GetType();
            if (value is Array arr && arr.Rank == 1)
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    object element;
                    if (!CloneValue(arr.GetValue(i), map, depth + 1, out element)) return false;
                    copy.SetValue(element, i);
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                if (!typeof(Delegate).IsAssignableFrom(type.GetGenericArguments()[0]))
                    foreach (var item in (IList)value)
                    {
                        object element;
                        if (!CloneValue(item, map, depth + 1, out element)) return false;
                        copy.Add(element);
                    }
                result = copy;
                return true;
            }
            if (SerializableClass(type))
            {
                var copy = New(type);
                CopyFields(value, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return false;
        }

        static bool SerializableClass(Type t)
        {
            return t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static object New(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
        }

        internal static void InitSerialized(object obj, int depth = 0)
        {
            if (depth > 7) return;
            for (var t = obj.GetType(); t != null && !IsCore(t) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.GetValue(obj) != null) continue;
                    var ft = f.FieldType;
                    if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(ft));
                    else if (!ft.IsAbstract && SerializableClass(ft))
                    {
                        var instance = New(ft);
                        InitSerialized(instance, depth + 1);
                        f.SetValue(obj, instance);
                    }
                }
        }
    }
}
