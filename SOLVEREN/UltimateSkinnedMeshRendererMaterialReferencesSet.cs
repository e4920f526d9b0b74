/*
 * A MaterialReferencesSet bound to one UltimateSkinnedMeshRenderer. Attaching finds the renderer
 * on the receiver and loads the materials. Each load handle's result is then written into its
 * slot, and detaching unloads them. Unloading restores a slot's original material only if that
 * slot still holds the loaded asset, then releases every valid handle.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

using UltimateSkin;

namespace SOLVEREN
{
    [ExecuteInEditMode]
    public class UltimateSkinnedMeshRendererMaterialReferencesSet : MaterialReferencesSet
    {
        [SerializeField]
        protected UltimateSkinnedMeshRenderer _ultimateSkinnedMeshRenderer;

        public UltimateSkinnedMeshRenderer UltimateSkinnedMeshRenderer
        {
            get
            {
                return _ultimateSkinnedMeshRenderer;
            }
        }

        /// <summary>
        /// When the receiver has no such renderer the base attach still happens but nothing is
        /// loaded.
        /// </summary>
        public override void Attach(AttachmentReceiver attachmentReceiver)
        {
            base.Attach(attachmentReceiver);

            UltimateSkinnedMeshRenderer uSMR = attachmentReceiver.GetComponent<UltimateSkinnedMeshRenderer>();
            if(uSMR != null)
            {
                _ultimateSkinnedMeshRenderer = uSMR;
                LoadMaterials();
            }
        }

        public override void Detach()
        {
            base.Detach();
            UnloadMaterials();
        }

        /// <summary>
        /// Writes the handle's result itself into the slot, not a copy; an invalid handle or a
        /// missing renderer leaves the slot unchanged.
        /// </summary>
        protected override void SetMaterialFromLoadHandle(int slot, AsyncOperationHandle<Material> materialLoadHandle)
        {
            if(_ultimateSkinnedMeshRenderer != null && materialLoadHandle.IsValid())
            {
                _ultimateSkinnedMeshRenderer.SetMaterial(slot, materialLoadHandle.Result, true);
            }
        }

        public override void UnloadMaterials()
        {
            if(materialLoadHandles != null)
            {
                Material[] slotMaterials = null;
                if(_ultimateSkinnedMeshRenderer != null)
                {
                    slotMaterials = _ultimateSkinnedMeshRenderer.Materials;
                }

                for (int i=0; i < materialLoadHandles.Length; i++)
                {
                    if(materialLoadHandles[i].IsValid())
                    {
                        // A slot that now holds a different material is left alone, and only its
                        // handle is released; the length check covers renderers with fewer slots
                        // than handles.
                        if(_ultimateSkinnedMeshRenderer != null && i < slotMaterials.Length && slotMaterials[i] == materialLoadHandles[i].Result)
                        {
                            _ultimateSkinnedMeshRenderer.RestoreOriginalMaterial(i, true);
                        }
                        UnityEngine.AddressableAssets.Addressables.Release(materialLoadHandles[i]);
                    }
                }

                // Cleared so that a second unload does nothing.
                materialLoadHandles = null;
            }
        }
    }
}
