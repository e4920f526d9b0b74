using UnityEngine;

namespace UltimatePhysicsRig
{
    /// <summary>
    /// Marks the camera that camera-facing helpers (such as ScaleWithCameraDistance) track. The last
    /// enabled one wins; with none enabled, current is null and those helpers fall back to Camera.main.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CameraToTrack : MonoBehaviour
    {
        #region static
        /// <summary>
        /// The tracked camera, or null.
        /// </summary>
        public static Camera current;
        #endregion

        #region lifecycle
        protected void OnEnable()
        {
            current = GetComponent<Camera>();
        }

        protected void OnDisable()
        {
            // Another camera that took over since stays tracked.
            if (current == GetComponent<Camera>())
            {
                current = null;
            }
        }
        #endregion
    }
}
