/*
 * Applies loaded materials by slot to the MeshRenderer of whatever receiver this is attached to.
 * Attaching to a receiver with a MeshRenderer stores that renderer and starts loading.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UltimateUtilities;
using UltimateControl;
using UltimateCore;

namespace SOLVEREN
{
	[ExecuteInEditMode]
	public class MeshRendererMaterialReferencesSet : MaterialReferencesSet
	{
		[SerializeField]
		protected MeshRenderer _meshRenderer;
		public MeshRenderer MeshRenderer { get { return _meshRenderer; } }

		public override void Attach(AttachmentReceiver attachmentReceiver)
		{
			base.Attach(attachmentReceiver);

			var meshRenderer = attachmentReceiver.GetComponent<MeshRenderer>();
			// A receiver without a MeshRenderer keeps the previous renderer and starts no load.
			if (meshRenderer != null)
			{
				_meshRenderer = meshRenderer;
				LoadMaterials();
			}
		}
        
        /// <summary>
        /// Reads the renderer's material array, replaces one slot and writes the array back; with
        /// two materials, a handle for slot 3 is ignored, as is an invalid handle.
        /// </summary>
        protected override void SetMaterialFromLoadHandle(int slot, AsyncOperationHandle<Material> materialLoadHandle)
        {
			if (materialLoadHandle.IsValid())
			{
				var materials = _meshRenderer.materials;
				if (slot < materials.Length)
				{
					materials[slot] = materialLoadHandle.Result;
					_meshRenderer.materials = materials;
				}
			}
		}

		/// <summary>
		/// Writes the array once for all slots and then enables the renderer, which the per-slot
		/// path never does.
		/// </summary>
		protected override void SetMaterialsFromLoadHandles()
		{
			var materials = _meshRenderer.materials;
			for (int i = 0; i < materialLoadHandles.Length; ++i)
			{
				if (i < materials.Length)
				{
					if (materialLoadHandles[i].IsValid())
					{
						materials[i] = materialLoadHandles[i].Result;
					}
				}
			}
			_meshRenderer.materials = materials;
            _meshRenderer.enabled = true;
		}
	}
}
