// Stand-in for Unity: UnityEngine.Object — identity, Unity's null/bool semantics after Destroy, Instantiate
// (a clone of a whole GameObject hierarchy and its components' serialized fields, references inside the
// hierarchy remapped), Destroy at the end of the frame, DontDestroyOnLoad, FindObjectOfType(s).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        static int sNextId;
        internal int mId = ++sNextId;
        internal bool mDestroyed;
        string mName;

        public Object() { }

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return mName ?? ""; }
        internal virtual void SetName(string value) { mName = value; }
        internal virtual bool IsAlive { get { return !mDestroyed; } }

        public int GetInstanceID() { return mId; }
        public override int GetHashCode() { return mId; }
        public override bool Equals(object other) { return Compare(this, other as Object) && (other is Object || other == null); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool Compare(Object a, Object b)
        {
            bool aNull = (object)a == null, bNull = (object)b == null;
            if (aNull && bNull) return true;
            if (bNull) return !a.IsAlive;
            if (aNull) return !b.IsAlive;
            return ReferenceEquals(a, b);
        }
        public static bool operator ==(Object a, Object b) { return Compare(a, b); }
        public static bool operator !=(Object a, Object b) { return !Compare(a, b); }
        public static implicit operator bool(Object o) { return (object)o != null && o.IsAlive; }

        // ---- Instantiate

        public static Object Instantiate(Object original) { return CloneObject(original, null, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return CloneObject(original, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)CloneObject(original, null, Quaternion.identity); }

        static Object CloneObject(Object original, Vector3? position, Quaternion rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            // A non-GameObject asset goes through CloneAsset, whose MemberwiseClone shares arrays,
            // lists and other referenced objects with the original, where Unity copies through
            // serialization and gives the clone its own.
            if (go == null && comp == null) { Object c = original.CloneAsset(); c.name = original.name + "(Clone)"; return c; }
            GameObject src = go ?? comp.gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(src, null, map);
            clone.name = src.name + "(Clone)";
            Transform t = clone.transform;
            t.localScale = src.transform.localScale;
            t.localPosition = position ?? src.transform.position;
            t.localRotation = position.HasValue ? rotation : src.transform.rotation;
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) Serialization.CopyFields((Component)pair.Key, (Component)pair.Value, map);
            clone.MakeLive();
            return go != null ? clone : map[comp];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(src.name, true);
            g.mActiveSelf = src.mActiveSelf; g.mTag = src.mTag; g.layer = src.layer;
            map[src] = g; map[src.transform] = g.transform;
            Transform st = src.transform, t = g.transform;
            if (parent != null) t.SetParentRaw(parent);
            t.mLocalPosition = st.mLocalPosition; t.mLocalRotation = st.mLocalRotation; t.mLocalScale = st.mLocalScale;
            foreach (Component c in src.mComponents)
            {
                if (c is Transform || c.mDestroyed) continue;
                Component n = g.AttachRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)n).mEnabled = b.mEnabled;
                map[c] = n;
            }
            foreach (Transform child in st.mChildren.ToArray()) CloneTree(child.gameObject, t, map);
            return g;
        }

        // Assets that are not GameObjects (materials, clips, ...) are copied field by field; an owner may override.
        internal virtual Object CloneAsset() { Object c = (Object)MemberwiseClone(); c.mId = ++sNextId; return c; }

        // ---- Destroy

        internal struct PendingDestroy { public Object obj; public float time; }
        internal static readonly List<PendingDestroy> sPendingDestroys = new List<PendingDestroy>();

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null || obj.mDestroyed) return;
            sPendingDestroys.Add(new PendingDestroy { obj = obj, time = t > 0f ? Time.time + t : float.NegativeInfinity });
        }
        public static void DestroyImmediate(Object obj) { if ((object)obj != null) DestroyNow(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.mDestroyed) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c) c.DestroyComponent();
            else obj.mDestroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component c ? c.gameObject : null);
            if (go != null) go.transform.root.gameObject.mDontDestroy = true;
        }

        // ---- Find (only objects active in the running scene, as Unity)

        public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.sScene.ToArray())
            {
                if (!go.IsAlive || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.mComponents)
                    if (!c.mDestroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
    }

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    // Unity's serialization as Instantiate and the asset reader use it: which fields are serialized, and
    // deep copies of their values with references inside a cloned hierarchy remapped.
    internal static class Serialization
    {
        static readonly Assembly sEngine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngine(Type t) { return t.Assembly == sEngine; }

        // The fields Instantiate copies: what Unity serializes (public or [SerializeField], of a serializable type),
        // for scripts and engine components alike (the engine stand-ins mark their serialized state so).
        internal static FieldInfo[] Fields(Type type)
        {
            lock (sFields)
            {
                if (sFields.TryGetValue(type, out FieldInfo[] f)) return f;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (IsSerialized(fi)) list.Add(fi);
                return sFields[type] = list.ToArray();
            }
        }

        internal static bool IsSerialized(FieldInfo fi)
        {
            if (fi.IsStatic || fi.IsInitOnly || fi.IsLiteral || fi.IsNotSerialized) return false;
            if (!fi.IsPublic && fi.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(fi.FieldType, true);
        }

        internal static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (IsEngine(t)) return t.IsValueType || t.IsSerializable;
            return t.IsSerializable && !t.IsAbstract && !t.IsGenericType && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        internal static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo fi in Fields(src.GetType()))
                fi.SetValue(dst, Clone(fi.GetValue(src), fi.FieldType, map, false, 0));
        }

        internal static object Clone(object v, Type type, Dictionary<Object, Object> map, bool engine, int depth)
        {
            if (v == null) return engine ? null : NewEmpty(type, depth);
            if (v is Object o) return map != null && map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Clone(a.GetValue(i), t.GetElementType(), map, engine, depth + 1), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l = (IList)Activator.CreateInstance(t);
                Type et = t.GetGenericArguments()[0];
                foreach (object e in (IList)v) l.Add(Clone(e, et, map, engine, depth + 1));
                return l;
            }
            if (engine && !IsEngine(t)) return v;
            if (IsEngine(t) && t.IsValueType) return v;
            if (depth > 7) return null;
            object c = IsEngine(t) ? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t) : Create(t);
            for (Type b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType)
                foreach (FieldInfo fi in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsEngine(t) || IsSerialized(fi)) fi.SetValue(c, Clone(fi.GetValue(v), fi.FieldType, map, IsEngine(t), depth + 1));
            return c;
        }

        // Unity's serializer never leaves a serialized array, list or [Serializable] class field null.
        internal static object NewEmpty(Type type, int depth)
        {
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type == typeof(string)) return "";
            if (depth < 7 && !type.IsValueType && !typeof(Object).IsAssignableFrom(type) && !IsEngine(type) && IsSerializableType(type, false)) return Create(type);
            return null;
        }

        internal static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
        }
    }
}
