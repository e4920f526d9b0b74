// Stand-in for the engine's camera (not the engine): projection settings as data; nothing is rendered.
namespace UnityEngine
{
    public partial class Camera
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
    }
}
