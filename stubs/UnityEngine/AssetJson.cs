// Stand-in for Unity's asset loading (shared by Resources and AssetBundle): reads an asset written as JSON — a
// GameObject tree with its components and their field values, or a silent audio clip. The format is described
// in the README ("Asset format"). Loaded trees are templates: in no scene and sent no messages until Instantiate'd.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal sealed class AssetReader
    {
        internal readonly List<Object> created = new List<Object>();
        readonly Func<string, Object> mOther;
        readonly Dictionary<string, AudioClip> mClips = new Dictionary<string, AudioClip>();
        struct Pending { public object target; public JsonElement fields; public GameObject root; }

        internal AssetReader(Func<string, Object> other) { mOther = other; }

        // register is called with the asset as soon as it exists, before its fields are read (for cycles).
        internal Object Read(JsonElement e, string name, Action<Object> register)
        {
            if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty("clip", out JsonElement c)) { Object clip = Clip(c); register(clip); return clip; }
            var pending = new List<Pending>();
            GameObject root = Tree(e, null, name, pending, null);
            register(root);
            foreach (Pending p in pending) SetFields(p.target, p.fields, p.root);
            foreach (Pending p in pending)
                if (p.target is MonoBehaviour)
                    foreach (FieldInfo f in Serialization.Fields(p.target.GetType()))
                        if (f.GetValue(p.target) == null) f.SetValue(p.target, Serialization.NewEmpty(f.FieldType, 0));
            return root;
        }

        GameObject Tree(JsonElement e, Transform parent, string name, List<Pending> pending, GameObject root)
        {
            GameObject go = new GameObject(Str(e, "name") ?? name, true);
            created.Add(go);
            root = root ?? go;
            if (parent != null) go.transform.SetParentRaw(parent);
            if (e.TryGetProperty("active", out JsonElement a)) go.mActiveSelf = a.GetBoolean();
            go.mTag = Str(e, "tag") ?? go.mTag;
            if (e.TryGetProperty("layer", out JsonElement l)) go.layer = l.GetInt32();
            if (e.TryGetProperty("components", out JsonElement comps))
                foreach (JsonElement ce in comps.EnumerateArray())
                {
                    string typeName = Str(ce, "type");
                    Type t = FindType(typeName);
                    if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogError("Asset " + name + ": unknown component type " + typeName); continue; }
                    Component comp = t == typeof(Transform) ? go.transform : go.AttachRaw(t);
                    if (ce.TryGetProperty("enabled", out JsonElement en) && comp is Behaviour b) b.mEnabled = en.GetBoolean();
                    if (ce.TryGetProperty("fields", out JsonElement f)) pending.Add(new Pending { target = comp, fields = f, root = root });
                }
            if (e.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement ch in children.EnumerateArray()) Tree(ch, go.transform, "GameObject", pending, root);
            return go;
        }

        static string Str(JsonElement e, string key) { return e.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null; }

        AudioClip Clip(JsonElement c)
        {
            string name = Str(c, "name") ?? "clip";
            if (mClips.TryGetValue(name, out AudioClip clip)) return clip;
            float length = c.TryGetProperty("length", out JsonElement l) ? l.GetSingle() : 0f;
            int frequency = c.TryGetProperty("frequency", out JsonElement f) ? f.GetInt32() : 44100;
            int channels = c.TryGetProperty("channels", out JsonElement ch) ? ch.GetInt32() : 2;
            // The clip gets only a frame count, channels and frequency and no sample data, so it
            // stays silent, unlike a clip Unity loads, which carries its recorded audio; the count
            // is length times frequency rounded, so a length of 1.5 at the default 44100 Hz gives
            // 66150 frames.
            clip = AudioClip.Create(name, (int)Math.Round(length * frequency), channels, frequency, false);
            created.Add(clip);
            return mClips[name] = clip;
        }

        const BindingFlags kAll = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        void SetFields(object target, JsonElement fields, GameObject root)
        {
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                Type tt = target.GetType();
                FieldInfo f = null;
                for (Type t = tt; t != null && f == null; t = t.BaseType) f = t.GetField(p.Name, kAll | BindingFlags.DeclaredOnly);
                try
                {
                    // A field is looked up by name on the type and then each base type, public or
                    // private and with or without SerializeField, and a writable property of that
                    // name is tried next; Unity's serializer sets only public or SerializeField
                    // fields and never properties.
                    if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, root)); continue; }
                    PropertyInfo pi = null;
                    for (Type t = tt; t != null && pi == null; t = t.BaseType) pi = t.GetProperty(p.Name, kAll | BindingFlags.DeclaredOnly);
                    if (pi != null && pi.CanWrite) pi.SetValue(target, Convert(p.Value, pi.PropertyType, root));
                    else Debug.LogError("Asset " + root.name + ": " + tt.Name + " has no field " + p.Name);
                }
                catch (Exception e) { Debug.LogError("Asset " + root.name + ": can't set " + tt.Name + "." + p.Name + ": " + e.Message); }
            }
        }

        object Convert(JsonElement v, Type t, GameObject root)
        {
            switch (v.ValueKind)
            {
                case JsonValueKind.Null: return t.IsValueType ? Activator.CreateInstance(t) : null;
                case JsonValueKind.True: case JsonValueKind.False: return v.GetBoolean();
                case JsonValueKind.Number:
                    if (t.IsEnum) return Enum.ToObject(t, v.GetInt64());
                    if (t == typeof(float)) return v.GetSingle();
                    if (t == typeof(double) || t == typeof(object)) return v.GetDouble();
                    return System.Convert.ChangeType(v.TryGetInt64(out long n) ? n : (object)v.GetDouble(), t, CultureInfo.InvariantCulture);
                case JsonValueKind.String:
                    if (t.IsEnum) return Enum.Parse(t, v.GetString(), true);
                    if (t == typeof(char)) return v.GetString()[0];
                    return v.GetString();
                case JsonValueKind.Array:
                    Type et = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : typeof(object);
                    var items = new List<object>();
                    foreach (JsonElement x in v.EnumerateArray()) items.Add(Convert(x, et, root));
                    if (t.IsArray) { Array a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                    IList list = (IList)Activator.CreateInstance(t);
                    foreach (object o in items) list.Add(o);
                    return list;
            }
            if (v.TryGetProperty("ref", out JsonElement r))
            {
                string path = r.GetString().Trim('/');
                Transform target = path == "" || path == "." ? root.transform : root.transform.Find(path);
                if (target == null) throw new ArgumentException("no object at path \"" + path + "\"");
                return Pick(target.gameObject, t, Str(v, "component"));
            }
            if (v.TryGetProperty("asset", out JsonElement an))
            {
                Object o = mOther(an.GetString());
                if (o == null) throw new ArgumentException("no asset \"" + an.GetString() + "\"");
                return o is GameObject g ? Pick(g, t, Str(v, "component")) : o;
            }
            if (v.TryGetProperty("clip", out JsonElement c) && t.IsAssignableFrom(typeof(AudioClip))) return Clip(c);
            object inst = t == typeof(Color) ? new Color(0f, 0f, 0f, 1f) : t == typeof(Quaternion) ? (object)Quaternion.identity : Serialization.Create(t);
            SetFields(inst, v, root);
            return inst;
        }

        internal static object Pick(GameObject g, Type t, string component)
        {
            if (component != null) return g.GetComponent(component);
            if (t == typeof(Transform)) return g.transform;
            if (typeof(Component).IsAssignableFrom(t) || t.IsInterface) return g.GetComponent(t);
            return g;
        }

        static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();

        // Global namespace first, then UnityEngine, then any namespace (or a full name).
        internal static Type FindType(string name)
        {
            if (name == null) return null;
            lock (sTypes)
            {
                if (sTypes.TryGetValue(name, out Type found)) return found;
                Type global = null, engine = null, any = null;
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, x => x != null); }
                    foreach (Type t in types)
                    {
                        if (t.FullName == name && t.Namespace != null) any = any ?? t;
                        if (t.Name != name) continue;
                        if (t.Namespace == null) global = global ?? t;
                        else if (t.Namespace == "UnityEngine") engine = engine ?? t;
                        else any = any ?? t;
                    }
                }
                found = global ?? engine ?? any;
                if (found != null) sTypes[name] = found;
                return found;
            }
        }
    }
}
