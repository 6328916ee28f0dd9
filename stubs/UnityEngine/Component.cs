// Stand-in for Unity: Component, Behaviour (enabled sends OnEnable/OnDisable) and MonoBehaviour (coroutines,
// print); lifecycle messages are found by reflection on the script's methods, private or public, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject mGameObject;
        internal bool mAwoken;

        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject.transform; } }
        public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }
        internal override string GetName() { return mGameObject != null ? mGameObject.name : base.GetName(); }
        internal override void SetName(string value) { if (mGameObject != null) mGameObject.name = value; else base.SetName(value); }
        internal override bool IsAlive { get { return !mDestroyed && (mGameObject == null || !mGameObject.mDestroyed); } }

        internal void Register() { if (this is Behaviour b && !b.mRegistered) { b.mRegistered = true; PlayerLoop.sBehaviours.Add(b); } }

        internal void DestroyComponent()
        {
            if (mDestroyed) return;
            if (this is Behaviour b && b.mOnEnableSent) { b.mOnEnableSent = false; Messages.Send(this, "OnDisable"); }
            if (this is MonoBehaviour m) m.StopAllCoroutines();
            if (mAwoken) Messages.Send(this, "OnDestroy");
            mDestroyed = true;
            mGameObject.mComponents.Remove(this);
        }

        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
        public Component GetComponent(string type) { return mGameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return mGameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
        public Component GetComponentInChildren(Type type) { return mGameObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return mGameObject.GetComponentsInChildren(type, includeInactive); }

        public void SendMessage(string methodName) { mGameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { mGameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { mGameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { mGameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { mGameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { mGameObject.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, parameter, options); }
    }

    public partial class Behaviour : Component
    {
        internal bool mEnabled = true, mOnEnableSent, mStarted, mRegistered;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                if (mDestroyed || !mAwoken || !gameObject.liveActive) return;
                if (value && !mOnEnableSent) { mOnEnableSent = true; Messages.Send(this, "OnEnable"); }
                else if (!value && mOnEnableSent) { mOnEnableSent = false; Messages.Send(this, "OnDisable"); }
            }
        }
        public bool isActiveAndEnabled { get { return mEnabled && gameObject.activeInHierarchy; } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (!gameObject.liveActive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }
        public void StopAllCoroutines() { Coroutine.Stop(this, c => true); }

        public static void print(object message) { Debug.Log(message); }
    }

    // Finds and calls script methods by name (most derived type first; private methods of base classes too).
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> sCache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] All(Type type, string name)
        {
            lock (sCache)
            {
                if (sCache.TryGetValue((type, name), out MethodInfo[] found)) return found;
                var l = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) l.Add(m);
                return sCache[(type, name)] = l.ToArray();
            }
        }

        // argc -1: any arity.
        internal static MethodInfo Find(Type type, string name, int argc)
        {
            foreach (MethodInfo m in All(type, name)) if (argc < 0 || m.GetParameters().Length == argc) return m;
            return null;
        }

        // A lifecycle message: with its argument when the method takes one. Returns whether a method was called.
        internal static bool Send(Component c, string name) { return Call(c, name, null, false, out _); }
        internal static bool Send(Component c, string name, object arg) { return Call(c, name, arg, true, out _); }
        internal static bool Call(Component c, string name, object arg, bool hasArg, out object result)
        {
            result = null;
            MethodInfo[] all = All(c.GetType(), name);
            if (all.Length == 0) return false;
            MethodInfo m = null;
            if (hasArg) foreach (MethodInfo x in all) if (x.GetParameters().Length == 1 && (arg == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(arg))) { m = x; break; }
            if (m == null) foreach (MethodInfo x in all) if (x.GetParameters().Length == 0) { m = x; break; }
            if (m == null) m = all[0];
            object[] args = null;
            if (m.GetParameters().Length == 1)
            {
                Type pt = m.GetParameters()[0].ParameterType;
                args = new[] { arg != null && pt.IsInstanceOfType(arg) ? arg : (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
            }
            try { result = m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
            return true;
        }

        // SendMessage: the method takes the value when it has a parameter; one returning IEnumerator runs as a coroutine.
        internal static bool SendWith(Component c, string name, object value)
        {
            bool sent = Call(c, name, value, true, out object r);
            if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            return sent;
        }
    }
}
