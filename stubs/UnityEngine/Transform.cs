// Stand-in for Unity: Transform — the hierarchy (parent, children) and its maths: local and world
// position, rotation and scale, point and vector conversions, LookAt (only what the scripts call).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();
        internal Vector3 mLocalPosition;
        internal Quaternion mLocalRotation = Quaternion.identity;
        internal Vector3 mLocalScale = Vector3.one;

        internal Transform() { }

        // ---- hierarchy

        public Transform parent { get { return mParent; } set { SetParent(value, true); } }
        public void SetParent(Transform parent) { SetParent(parent, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == (object)mParent) return;
            for (Transform t = parent; t != null; t = t.mParent)
                if (t == (object)this) { Debug.LogError("SetParent: a transform can't be its own ancestor"); return; }
            Vector3 p = position, s = LossyScale();
            Quaternion r = rotation;
            GameObject go = gameObject;
            bool was = go.activeInHierarchy;
            SetParentRaw(parent);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                mLocalScale = parent == null ? s : Div(s, parent.LossyScale());
            }
            if (!go.mIsAsset && !go.mDestroyed && was != go.activeInHierarchy)
            {
                if (was) GameObject.DisableTree(go); else GameObject.AwakenTree(go);
            }
        }
        internal void SetParentRaw(Transform parent)
        {
            if (mParent != null) mParent.mChildren.Remove(this);
            mParent = parent;
            if (parent != null) parent.mChildren.Add(this);
        }

        public Transform root { get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; } }
        /// <summary>
        /// Enumerates a copy of the child list, so reparenting children inside a foreach still
        /// visits each one, unlike Unity, whose enumerator walks the live child indices.
        /// </summary>
        public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.mParent) if (t == (object)parent) return true;
            return false;
        }
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform found = null;
                foreach (Transform c in t.mChildren) if (c.gameObject.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }
        // ---- local and world values

        public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
        public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
        public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

        public Vector3 position
        {
            get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
            set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        /// <summary>
        /// Multiplies scales down the parent chain and ignores rotation, so under a rotated parent
        /// with uneven scale it differs from Unity's lossyScale, which takes the rotation into
        /// account.
        /// </summary>
        Vector3 LossyScale() { return mParent == null ? mLocalScale : Mul(mParent.LossyScale(), mLocalScale); }
        static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        static Vector3 Div(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x != 0f ? v.x / s.x : 0f, s.y != 0f ? v.y / s.y : 0f, s.z != 0f ? v.z / s.z : 0f);
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 w = mLocalRotation * Mul(mLocalScale, position) + mLocalPosition;
            return mParent == null ? w : mParent.TransformPoint(w);
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 l = mParent == null ? position : mParent.InverseTransformPoint(position);
            return Div(Quaternion.Inverse(mLocalRotation) * (l - mLocalPosition), mLocalScale);
        }
        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 l = mParent == null ? vector : mParent.InverseTransformVector(vector);
            return Div(Quaternion.Inverse(mLocalRotation) * l, mLocalScale);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }
    }
}
