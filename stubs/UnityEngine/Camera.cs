// Stand-in for Unity's Camera: keeps the camera's settings and does the screen/world projection maths
// so the game builds and runs without the engine; it renders nothing.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public class Camera : Behaviour
    {
        float? setAspect;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        // Width over height of what the camera renders to, unless the game sets it.
        public float aspect { get => setAspect ?? PixelWidth / PixelHeight; set => setAspect = value; }

        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.Live<Camera>())
                    if (camera.enabled && camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }

        float PixelWidth => System.Math.Max(1, targetTexture != null ? targetTexture.width : Screen.width);
        float PixelHeight => System.Math.Max(1, targetTexture != null ? targetTexture.height : Screen.height);

        // Half the view's width and height at distance 1 (perspective) or in world units (orthographic).
        void HalfExtents(out float x, out float y)
        {
            y = orthographic ? orthographicSize : System.MathF.Tan(fieldOfView * 0.5f * System.MathF.PI / 180f);
            x = y * aspect;
        }

        // Screen pixels ((0,0) bottom-left) to the ray from the near plane through that point.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            Vector3 right = t.right, up = t.up, forward = t.forward;
            HalfExtents(out float hx, out float hy);
            float nx = pos.x / PixelWidth * 2f - 1f, ny = pos.y / PixelHeight * 2f - 1f;
            if (orthographic)
                return new Ray(t.position + right * (nx * hx) + up * (ny * hy) + forward * nearClipPlane, forward);
            Vector3 through = right * (nx * hx) + up * (ny * hy) + forward;
            return new Ray(t.position + through * nearClipPlane, through);
        }

        // World point to screen pixels; z is the distance along the camera's forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float cx = Vector3.Dot(d, t.right), cy = Vector3.Dot(d, t.up), cz = Vector3.Dot(d, t.forward);
            HalfExtents(out float hx, out float hy);
            float scale = orthographic ? 1f : (System.MathF.Abs(cz) < 1e-6f ? 1e-6f : cz);
            float sx = (cx / (scale * hx) + 1f) * 0.5f * PixelWidth, sy = (cy / (scale * hy) + 1f) * 0.5f * PixelHeight;
            return new Vector3(sx, sy, cz);
        }
    }
}
