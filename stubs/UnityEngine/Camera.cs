// Stands in for the Unity engine: UnityEngine.Camera (orthographic mapping between world, viewport and screen).
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        Matrix4x4? customWorldToCamera;

        public static Camera main =>
            World.AllObjects().Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
                .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public static Camera current => main;

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        /// <summary>
        /// Read once from Screen when the camera is made, so it does not follow a later resize;
        /// Unity tracks the screen until aspect is set.
        /// </summary>
        public float aspect { get; set; } = (float)Screen.width / Screen.height;

        /// <summary>
        /// Unity's default negates z, since its camera space looks down negative z; this stub
        /// returns the transform's worldToLocalMatrix unchanged.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get => customWorldToCamera ?? transform.worldToLocalMatrix;
            set => customWorldToCamera = value;
        }

        public void ResetWorldToCameraMatrix() => customWorldToCamera = null;

        public void CopyFrom(Camera other)
        {
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            depth = other.depth;
            cullingMask = other.cullingMask;
            backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags;
            targetTexture = other.targetTexture;
            rect = other.rect;
            aspect = other.aspect;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        /// <summary>
        /// Always orthographic in this stub, ignoring orthographic, fieldOfView, rect and
        /// worldToCameraMatrix; Unity projects through the camera's matrices.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = transform.InverseTransformPoint(position);
            return new Vector3(p.x / (2f * orthographicSize * aspect) + 0.5f, p.y / (2f * orthographicSize) + 0.5f, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) =>
            transform.TransformPoint(new Vector3((position.x - 0.5f) * 2f * orthographicSize * aspect, (position.y - 0.5f) * 2f * orthographicSize, position.z));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);

        /// <summary>
        /// Empty in this stub; Unity renders the camera here.
        /// </summary>
        public void Render()
        {
        }
    }
}
