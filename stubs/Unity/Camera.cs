// Stand-in for the engine's camera (not the engine): projection settings as data, and the screen/world
// conversions worked out from them and the screen size with simple maths; nothing is rendered.
namespace UnityEngine
{
    /// <summary>A camera (data only).</summary>
    public partial class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public int cullingMask = -1;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject g in EngineLoop.objects)
                    if (g.activeInHierarchy && g.CompareTag("MainCamera"))
                        foreach (Component c in g.components)
                            if (c is Camera camera && camera.enabled && !c.isDestroyed) return camera;
                return null;
            }
        }

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>The ray from the near plane through a screen pixel (x, y from the bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 local = ViewDirection(pos);
            if (orthographic)
            {
                return new Ray(transform.TransformPoint(new Vector3(local.x, local.y, nearClipPlane)), transform.forward);
            }
            return new Ray(transform.TransformPoint(local * nearClipPlane), transform.rotation * local.normalized);
        }

        /// <summary>The world point at a screen pixel, pos.z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 pos)
        {
            Vector3 local = ViewDirection(pos);
            return transform.TransformPoint(orthographic ? new Vector3(local.x, local.y, pos.z) : local * pos.z);
        }

        /// <summary>Perspective: the camera-space point at depth 1 (x, y scaled by the view's extent there);
        /// orthographic: the camera-space x, y of the pixel.</summary>
        Vector3 ViewDirection(Vector3 pos)
        {
            float nx = 2f * pos.x / pixelWidth - 1f, ny = 2f * pos.y / pixelHeight - 1f;
            float halfHeight = orthographic ? orthographicSize : System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(nx * halfHeight * aspect, ny * halfHeight, 1f);
        }
    }
}
