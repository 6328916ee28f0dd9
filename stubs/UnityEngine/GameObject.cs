// Stand-in for Unity: GameObject — name, tag, layer, active state (SetActive sends Awake/OnEnable/OnDisable down
// the hierarchy), components (AddComponent runs Awake and OnEnable at once), lookups and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed partial class GameObject : Object
    {
        internal static readonly List<GameObject> sScene = new List<GameObject>();   // live objects, creation order
        internal readonly List<Component> mComponents = new List<Component>();
        readonly Transform mTransform;
        internal bool mActiveSelf = true, mIsAsset, mDontDestroy;
        internal string mTag = "Untagged";
        int mLayer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { MakeLive(); }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }
        // A template (asset or a clone being built): in no scene and sent no messages until MakeLive.
        internal GameObject(string name, bool template_)
        {
            this.name = name;
            mIsAsset = true;
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
        }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored here. Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get { return mLayer; } set { mLayer = value; } }
        /// <summary>
        /// Any string is accepted as a tag in this stub. Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get { return mTag; } set { mTag = value; } }
        public bool activeSelf { get { return mActiveSelf; } }
        public bool activeInHierarchy { get { return mActiveSelf && (mTransform.mParent == null || mTransform.mParent.gameObject.activeInHierarchy); } }
        internal bool liveActive { get { return !mIsAsset && !mDestroyed && activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value) return;
            bool was = activeInHierarchy;
            mActiveSelf = value;
            if (mIsAsset || mDestroyed || was == activeInHierarchy) return;
            if (value) AwakenTree(this); else DisableTree(this);
        }

        // ---- life

        internal void MakeLive()
        {
            MarkLive(this);
            if (liveActive) AwakenTree(this);
        }
        static void MarkLive(GameObject g)
        {
            g.mIsAsset = false;
            sScene.Add(g);
            foreach (Component c in g.mComponents) c.Register();
            foreach (Transform child in g.mTransform.mChildren) MarkLive(child.gameObject);
        }

        internal static void AwakenTree(GameObject g)
        {
            foreach (Component c in g.mComponents.ToArray())
            {
                if (!g.liveActive) return;
                g.AwakenComponent(c);
            }
            foreach (Transform child in g.mTransform.mChildren.ToArray())
                if (child.gameObject.liveActive) AwakenTree(child.gameObject);
        }

        void AwakenComponent(Component c)
        {
            if (c.mDestroyed) return;
            if (!c.mAwoken) { c.mAwoken = true; Messages.Send(c, "Awake"); }
            if (c is Behaviour b && b.mEnabled && !b.mOnEnableSent && liveActive && !c.mDestroyed)
            {
                b.mOnEnableSent = true;
                Messages.Send(c, "OnEnable");
            }
        }

        internal static void DisableTree(GameObject g)
        {
            foreach (Component c in g.mComponents.ToArray())
            {
                if (c is Behaviour b && b.mOnEnableSent) { b.mOnEnableSent = false; Messages.Send(c, "OnDisable"); }
                if (c is MonoBehaviour m) m.StopAllCoroutines();
            }
            foreach (Transform child in g.mTransform.mChildren.ToArray())
                if (child.gameObject.mActiveSelf) DisableTree(child.gameObject);
        }

        internal void DestroyTree()
        {
            if (mDestroyed) return;
            if (!mIsAsset) DisableTree(this);
            DestroyComponents(this);
            if (mTransform.mParent != null) mTransform.mParent.mChildren.Remove(mTransform);
            mTransform.mParent = null;
        }

        static void DestroyComponents(GameObject g)
        {
            foreach (Component c in g.mComponents.ToArray())
                if (!(c is Transform)) c.DestroyComponent();
            foreach (Transform child in g.mTransform.mChildren.ToArray()) DestroyComponents(child.gameObject);
            g.mDestroyed = g.mTransform.mDestroyed = true;
            sScene.Remove(g);
        }

        // ---- components

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: can't add component of type " + componentType.Name + " to " + name);
                return null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes<RequireComponent>(true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            Component c = AttachRaw(componentType);
            if (!mIsAsset)
            {
                c.Register();
                if (liveActive) AwakenComponent(c);
            }
            return c;
        }

        internal Component AttachRaw(Type t)
        {
            Component c = (Component)Serialization.Create(t);
            c.mGameObject = this;
            mComponents.Add(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in mComponents) if (!c.mDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in mComponents) if (!c.mDestroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return Array.ConvertAll(GetComponents(typeof(T)), c => (T)(object)c); }
        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            foreach (Component c in mComponents) if (!c.mDestroyed && type.IsInstanceOfType(c)) l.Add(c);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        public Component GetComponentInChildren(Type type)
        {
            Component[] all = GetComponentsInChildren(type, false);
            return all.Length > 0 ? all[0] : null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)(object)c); }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            CollectInChildren(this, type, includeInactive, l);
            return l.ToArray();
        }
        static void CollectInChildren(GameObject g, Type type, bool includeInactive, List<Component> l)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (Component c in g.mComponents) if (!c.mDestroyed && type.IsInstanceOfType(c)) l.Add(c);
            foreach (Transform child in g.mTransform.mChildren) CollectInChildren(child.gameObject, type, includeInactive, l);
        }

        // ---- finding

        public static GameObject FindWithTag(string tag)
        {
            // An unmatched tag gives null for any string in this stub. Unity throws when the tag
            // is not defined in the project's tag list.
            foreach (GameObject g in sScene) if (g.mTag == tag && g.liveActive) return g;
            return null;
        }

        // ---- messages (not sent to inactive objects, as Unity)

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!SendTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!Broadcast(this, methodName, parameter) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }
        static bool Broadcast(GameObject g, string methodName, object parameter)
        {
            bool any = SendTo(g, methodName, parameter);
            foreach (Transform child in g.mTransform.mChildren.ToArray()) any |= Broadcast(child.gameObject, methodName, parameter);
            return any;
        }

        static bool SendTo(GameObject g, string methodName, object value)
        {
            if (!g.liveActive) return false;
            bool any = false;
            foreach (Component c in g.mComponents.ToArray())
                if (!c.mDestroyed && Messages.SendWith(c, methodName, value)) any = true;
            return any;
        }
    }
}
