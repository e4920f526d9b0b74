/*
 * Every frame, edit mode included, copies the inspector size and material into a wire cube drawer
 * and draws it.
 */
using UnityEngine;

namespace UltimateUtilities
{
	[ExecuteInEditMode]
	public class WireCubeDrawerTransform : MonoBehaviour
	{
		public float size = 0.1f;
		public Material wireCubeMaterial;

		protected WireCubeDrawer wireCubeDrawer;

		void OnEnable()
		{
			wireCubeDrawer = new WireCubeDrawer(size, wireCubeMaterial);
		}

		void OnDisable()
		{
			wireCubeDrawer.Destroy();
			wireCubeDrawer = null;
		}

		void LateUpdate()
		{
			wireCubeDrawer.SetMaterial(wireCubeMaterial);
			wireCubeDrawer.Size = size;
			// Assigned directly, so this object's scale also scales the drawn cube.
			wireCubeDrawer.matrix = transform.localToWorldMatrix;
			wireCubeDrawer.Draw(0);
		}
	}
}
