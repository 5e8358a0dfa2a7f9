// Stand-in for the Unity engine: Camera as plain data, with the world/screen/viewport conversions over a
// 1920x1080 screen (position from the transform, rotation ignored, looking along +z).
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera, active in the hierarchy, whose GameObject is tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.AllObjects)
                {
                    if (go.IsDestroyed || go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>
        /// Fixed once, when the camera is made, from the 1920x1080 screen (16/9, about 1.778).
        /// Unity recomputes aspect from the screen or the targetTexture until a script sets it.
        /// Here targetTexture changes neither this value nor the screen-point conversions.
        /// </summary>
        public float aspect { get; set; } = (float)Screen.width / Screen.height;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0.019607844f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;

        /// <summary>Half the visible height in world units at distance <paramref name="depth"/> in front of the camera.</summary>
        float HalfHeight(float depth)
            => orthographic ? orthographicSize : depth * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float depth = position.z - cam.z;
            float halfH = HalfHeight(depth);
            float halfW = halfH * aspect;
            float vx = halfW != 0f ? (position.x - cam.x) / (2f * halfW) + 0.5f : 0.5f;
            float vy = halfH != 0f ? (position.y - cam.y) / (2f * halfH) + 0.5f : 0.5f;
            return new Vector3(vx, vy, depth);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float halfH = HalfHeight(position.z);
            float halfW = halfH * aspect;
            return new Vector3(cam.x + (position.x - 0.5f) * 2f * halfW, cam.y + (position.y - 0.5f) * 2f * halfH, cam.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Vector3 ScreenToViewportPoint(Vector3 position)
            => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
    }
}
