using UnityEngine;

namespace UltimatePhysicsRig
{
	public class ScaleWithCameraDistance : MonoBehaviour
	{
		/// <summary>
		/// Distance factor.
		/// </summary>
		public float distanceFactor = 1f;

		/// <summary>
		/// Min scale.
		/// </summary>
		public float minScale = 0.1f;

		/// <summary>
		/// Max scale.
		/// </summary>
		public float maxScale = 2f;

		/// <summary>
		/// Fov scale.
		/// </summary>
		public bool useFovScale = true;

		/// <summary>
		/// Sync scale to camera distance.
		/// </summary>
		/// <param name="camera"> Camera. </param>
		private void SyncScaleToCamera(Camera camera)
		{
			// Without a camera the scale is left as it was.
			if(camera != null)
			{
				float distance = (camera.transform.position - transform.position).magnitude;
				float sizeScale = distance * distanceFactor;
				float fovTweak = 1f;

				if(useFovScale == true)
				{
					fovTweak = (camera.fieldOfView / 60f);
				}
				// Distance 10 with factor 0.1 gives 1, and a 90° field of view gives a tweak of
				// 1.5, so the scale is 1.5, inside the 0.1–2 clamp.
				float finalScale = Mathf.Clamp(sizeScale * fovTweak, minScale, maxScale);
				Vector3 scale = new Vector3(finalScale, finalScale, finalScale);
				transform.localScale = scale;
			}
		}

		private void Update()
		{
			Camera camera = CameraToTrack.current;
			if(camera == null)
			{
				camera = Camera.main;
			}
			SyncScaleToCamera(camera);
		}
	}
}
