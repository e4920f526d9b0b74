/*
 * Receiver-side component holding the skinned mesh renderer the blend shape manager drives.
 */
using UnityEngine;
using UltimateControl;
using UltimateSkin;

namespace SOLVEREN
{
	public class BoneDrivenBlendShapeManagerAttachmentPoint : MonoBehaviour
	{
		public UltimateSkinnedMeshRenderer mainUltimateSkinnedMeshRenderer;
	}
}
