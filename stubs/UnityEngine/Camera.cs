// Stand-in for Unity: Camera. Draws nothing; the projection maths (viewport/screen/world conversions, view and
// projection matrices) is real, with Unity's conventions: the camera looks down its +Z, view space looks down -Z,
// viewport and screen z is the distance along the camera's forward axis. Screen size comes from Screen.
namespace UnityEngine
{
    public sealed partial class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_Depth;
        [SerializeField] bool m_HDR;
        [SerializeField] Rect m_NormalizedViewPortRect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] RenderingPath m_RenderingPath = RenderingPath.UsePlayerSettings;
        [SerializeField] RenderTexture m_TargetTexture;
        float mAspect = -1f;

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public bool hdr { get { return m_HDR; } set { m_HDR = value; } }
        public Rect rect { get { return m_NormalizedViewPortRect; } set { m_NormalizedViewPortRect = value; } }
        public RenderingPath renderingPath { get { return m_RenderingPath; } set { m_RenderingPath = value; } }
        /// <summary>
        /// UsePlayerSettings always reads as Forward here; Unity gives the rendering path chosen in
        /// the player settings.
        /// </summary>
        public RenderingPath actualRenderingPath { get { return m_RenderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : m_RenderingPath; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        // Width over height of the pixel rect unless set.
        public float aspect
        {
            get { if (mAspect > 0f) return mAspect; Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
            set { mAspect = value; }
        }
        public void ResetAspect() { mAspect = -1f; }

        public Rect pixelRect
        {
            get
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
                float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                Rect r = m_NormalizedViewPortRect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        // The first enabled camera, on an active object, tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new System.Collections.Generic.List<Camera>();
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
                return list.ToArray();
            }
        }

        Vector3 ToCamera(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
        Vector3 FromCamera(Vector3 local) { return transform.position + transform.rotation * local; }

        // Half width and half height of the view at distance z.
        Vector2 HalfExtent(float z)
        {
            float h = m_Orthographic ? m_OrthographicSize : z * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = ToCamera(position);
            Vector2 e = HalfExtent(c.z);
            return new Vector3(0.5f + 0.5f * c.x / e.x, 0.5f + 0.5f * c.y / e.y, c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 e = HalfExtent(position.z);
            return FromCamera(new Vector3((position.x - 0.5f) * 2f * e.x, (position.y - 0.5f) * 2f * e.y, position.z));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        // From the near plane, away from the camera.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 dir = m_Orthographic ? transform.rotation * new Vector3(0f, 0f, 1f) : (origin - transform.position).normalized;
            return new Ray(origin, dir);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        // World to view space: the inverse of the camera's position and rotation, with z negated.
        public Matrix4x4 worldToCameraMatrix
        {
            // Only a getter, unlike Unity, where a script may also set this matrix and later undo
            // that with ResetWorldToCameraMatrix.
            get
            {
                Quaternion q = transform.rotation;
                Vector3 p = transform.position;
                Vector3 r = q * new Vector3(1f, 0f, 0f), u = q * new Vector3(0f, 1f, 0f), f = q * new Vector3(0f, 0f, 1f);
                Matrix4x4 m = new Matrix4x4();
                m.m00 = r.x; m.m01 = r.y; m.m02 = r.z; m.m03 = -Vector3.Dot(r, p);
                m.m10 = u.x; m.m11 = u.y; m.m12 = u.z; m.m13 = -Vector3.Dot(u, p);
                m.m20 = -f.x; m.m21 = -f.y; m.m22 = -f.z; m.m23 = Vector3.Dot(f, p);
                m.m33 = 1f;
                return m;
            }
        }

        // OpenGL-style clip space, as Unity reports it.
        public Matrix4x4 projectionMatrix
        {
            // Only a getter, unlike Unity, where a script may also assign a custom projection and
            // later undo that with ResetProjectionMatrix.
            get
            {
                float n = m_NearClipPlane, fa = m_FarClipPlane;
                Matrix4x4 m = new Matrix4x4();
                if (m_Orthographic)
                {
                    m.m00 = 1f / (m_OrthographicSize * aspect); m.m11 = 1f / m_OrthographicSize;
                    m.m22 = -2f / (fa - n); m.m23 = -(fa + n) / (fa - n); m.m33 = 1f;
                }
                else
                {
                    float t = 1f / Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
                    m.m00 = t / aspect; m.m11 = t;
                    m.m22 = -(fa + n) / (fa - n); m.m23 = -2f * fa * n / (fa - n); m.m32 = -1f;
                }
                return m;
            }
        }
    }
}
