// Stand-in for the Unity engine: Camera keeps its settings and computes its projections; Render draws nothing (it clears its target).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;

        static readonly List<Camera> s_Cameras = new();
        Matrix4x4? m_Projection, m_WorldToCamera;
        float? m_Aspect;

        public Camera() { lock (s_Cameras) s_Cameras.Add(this); }

        static Camera[] Enabled()
        {
            lock (s_Cameras) {
                s_Cameras.RemoveAll(c => c.m_Destroyed);
                return s_Cameras.Where(c => c.isActiveAndEnabled).ToArray();
            }
        }

        public static Camera main => Enabled().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera current { get; private set; }
        public static Camera[] allCameras => Enabled();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Rect pixelRect {
            get => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
            set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect { get => m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => m_Aspect = value; }
        public void ResetAspect() => m_Aspect = null;

        public Matrix4x4 projectionMatrix {
            get => m_Projection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => m_Projection = value;
        }

        public Matrix4x4 worldToCameraMatrix {
            get => m_WorldToCamera ?? Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            set => m_WorldToCamera = value;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1f : clip.w;
            Rect r = pixelRect;
            return new Vector3(r.x + (clip.x / w + 1f) * 0.5f * r.width, r.y + (clip.y / w + 1f) * 0.5f * r.height, -view.z);
        }

        // A screen point unprojected onto the near and far planes.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect r = pixelRect;
            float x = (position.x - r.x) / r.width * 2f - 1f, y = (position.y - r.y) / r.height * 2f - 1f;
            Matrix4x4 inverse = (projectionMatrix * worldToCameraMatrix).inverse;
            Vector4 n = inverse * new Vector4(x, y, -1f, 1f), f = inverse * new Vector4(x, y, 1f, 1f);
            Vector3 near = (Vector3)n / n.w, far = (Vector3)f / f.w;
            return new Ray(near, far - near);
        }

        // The point of the screen ray that lies position.z in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Ray ray = ScreenPointToRay(position);
            Vector3 forward = transform.rotation * Vector3.forward;
            float along = Vector3.Dot(ray.direction, forward);
            return ray.GetPoint(along == 0f ? 0f : (position.z - Vector3.Dot(ray.origin - transform.position, forward)) / along);
        }

        /// <summary>
        /// Draws no geometry: it raises onPreCull and, for SolidColor or Skybox, fills the target
        /// texture with backgroundColor. Unity renders the scene, and a Skybox clear draws the sky.
        /// </summary>
        public void Render()
        {
            current = this;
            try {
                onPreCull?.Invoke(this);
                if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox)) targetTexture.Fill(backgroundColor);
            }
            finally {
                current = null;
            }
        }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
            cullingMask = other.cullingMask; backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags; targetTexture = other.targetTexture; rect = other.rect;
            m_Projection = other.m_Projection; m_WorldToCamera = other.m_WorldToCamera; m_Aspect = other.m_Aspect;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }

        internal override void DestroyNow()
        {
            lock (s_Cameras) s_Cameras.Remove(this);
            base.DestroyNow();
        }
    }
}
