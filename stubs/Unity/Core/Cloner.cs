// Stand-in for Unity's Object.Instantiate (internal to the stand-in): clones a GameObject tree with its
// components, copies the fields Unity would serialize (public or [SerializeField] fields of serializable
// types; every field of the stand-in's own components), remaps references that point inside the cloned
// tree to the clones, then sends Awake/OnEnable to the clone if it is active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    /// <summary>
    /// Clone first builds the whole copy tree, recording each original-to-copy pair in a map keyed
    /// by reference. Fields are copied only after that, in a second pass, so any reference into the
    /// tree can be redirected to its copy. Awake and OnEnable come last, once the clone is parented
    /// and placed.
    /// </summary>
    internal static class Cloner
    {
        static readonly Assembly s_StandIn = typeof(Object).Assembly;
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return CloneAsset(original, map);

            var root = CreateTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
            foreach (var pair in map)
                if (pair.Value is ISerializationCallbackReceiver r && pair.Key is Component) r.OnAfterDeserialize();

            var t = root.transform;
            if (parent != null) t.SetParent(parent, false);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent != null && worldSpace) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
            if (root.activeInHierarchy) Engine.Activate(root);
            return (Object)map[original];
        }

        static GameObject CreateTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false) { layer = src.layer, tag = src.tag };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            foreach (var c in src.m_Components)
            {
                if (c.m_Destroyed) continue;
                if (c is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
                Component copy;
                if (c is Transform st)
                {
                    var nt = (Transform)Activator.CreateInstance(c.GetType(), true);
                    nt.m_GameObject = go;
                    nt.CopyFrom(st);
                    go.m_Transform = nt;
                    copy = nt;
                    go.m_Components.Add(copy);
                }
                else copy = Engine.AddComponentInternal(go, c.GetType(), false, false);
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
            }
            foreach (var child in src.m_Transform.m_Children)
            {
                var cg = CreateTree(child.gameObject, map);
                cg.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return go;
        }

        static Object CloneAsset(Object original, Dictionary<object, object> map)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                if (original is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
                CopyFields(original, copy, map);
                (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                copy.name = original.name + "(Clone)";
                Engine.SendMessage(copy, "Awake");
                Engine.SendMessage(copy, "OnEnable");
                return copy;
            }
            copy = (Object)s_MemberwiseClone.Invoke(original, null);
            copy.m_InstanceID = Object.NewId();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static bool IsEngineType(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && !IsEngineType(t) && t != typeof(object); t = t.BaseType)
            {
                bool standIn = t.Assembly == s_StandIn;
                foreach (var f in t.GetFields(Fields))
                {
                    if (!standIn && !Serialized(f)) continue;
                    if (f.IsInitOnly && !standIn) continue;
                    if (!Copyable(f.FieldType, standIn, 0)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, standIn, 0));
                }
            }
        }

        static bool Serialized(FieldInfo f)
            => !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        static bool Copyable(Type t, bool standIn, int depth)
        {
            if (depth > 8) return false;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            // Every struct is copied here as one value, whether or not it is [Serializable], and
            // any reference inside it is shared; Unity copies only serializable structs.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType(), standIn, depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0], standIn, depth + 1);
            if (standIn) return true;
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !t.Assembly.FullName.StartsWith("System") && t.Assembly != typeof(object).Assembly;
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool standIn, int depth)
        {
            // A null list, array or field of a [Serializable] class type stays null in the clone
            // here; Unity's serializer has no null for these, so Unity gives the clone an empty
            // list or array and a new instance.
            if (v == null) return null;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            // Every UnityEvent is replaced by a new, empty one, so the clone keeps no listeners;
            // Unity copies the persistent listeners that were set up in the inspector.
            if (v is UnityEventBase) return Activator.CreateInstance(t, true);
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, standIn, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, standIn, depth + 1));
                return nl;
            }
            if (v is Delegate) return null;
            if (depth > 8 || !(t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !t.Assembly.FullName.StartsWith("System")))
                return v;  // a stand-in's private helper object: shared as is
            object copy;
            try { copy = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(t); }
            for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(Fields))
                {
                    bool si = bt.Assembly == s_StandIn;
                    if (!si && (!Serialized(f) || f.IsInitOnly)) continue;
                    if (!Copyable(f.FieldType, si, depth + 1)) continue;
                    f.SetValue(copy, CopyValue(f.GetValue(v), map, si, depth + 1));
                }
            return copy;
        }
    }
}
