/*
 * A renderer group over UltimateSkinnedMeshRenderer components. Each slot map binds the
 * RendererGroup slot-map overrides to one renderer. They read its name and shared materials, set
 * or restore a single slot, and sync its render parameters once materials were set. Restoring a
 * slot's original material is limited to play mode. The group exposes the map and renderer arrays
 * assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SOLVEREN
{
    [ExecuteInEditMode]
    public class UltimateSkinnedMeshRendererGroup : RendererGroup
    {
        /// <summary>
        /// Every override returns null or false, or does nothing, when no renderer is assigned.
        /// </summary>
        [System.Serializable]
        public class UltimateSkinnedMeshRendererAndMaterialSlotMap : RendererAndMaterialSlotMap
        {
            public UltimateSkin.UltimateSkinnedMeshRenderer ultimateSkinnedMeshRenderer;

            public override string RendererName
            {
                get
                {
                    if(ultimateSkinnedMeshRenderer != null)
                    {
                        return ultimateSkinnedMeshRenderer.name;
                    }

                    return null;
                }
            }

            public override Material[] GetOriginalMaterials()
            {
                if (ultimateSkinnedMeshRenderer != null)
                {
                    return ultimateSkinnedMeshRenderer.SharedMaterials;
                }

                return null;
            }

            protected override bool SetMaterial(int slot, Material material)
            {
                if(ultimateSkinnedMeshRenderer != null)
                {
                    return ultimateSkinnedMeshRenderer.SetMaterial(slot, material, false);
                }

                return false;
            }

            protected override bool RestoreOriginalMaterial(int slot)
            {
                if (ultimateSkinnedMeshRenderer != null)
                {
                    // Restoring works only in play mode; in edit mode it logs an error and returns
                    // false, leaving the slot as it is.
                    if (Application.isPlaying)
                    {
                        return ultimateSkinnedMeshRenderer.RestoreOriginalMaterial(slot, false);
                    }
                    else
                    {
                        Debug.LogError("Should not be here: Trying to RestoreOriginalMaterial on slot " + slot.ToString() + " for " + ultimateSkinnedMeshRenderer.name + " in edit mode.");
                        return false;
                    }
                }

                return false;
            }

            /// <summary>
            /// Has the renderer sync its render parameters once materials have been set on it.
            /// </summary>
            protected override void FinishSetMaterialsAfterSet()
            {
                if (ultimateSkinnedMeshRenderer != null)
                {
                    ultimateSkinnedMeshRenderer.SyncRenderParams();
                }
            }
        }

        [SerializeField]
        protected UltimateSkinnedMeshRendererAndMaterialSlotMap[] ultimateSkinnedMeshRendererAndMaterialSlotMaps;

        [SerializeField]
        protected UltimateSkin.UltimateSkinnedMeshRenderer[] ultimateSkinnedMeshRenderers;

        /// <summary>
        /// Checks only that the renderers array exists, so an empty array counts as valid.
        /// </summary>
        public override bool IsValid()
        {
            if(ultimateSkinnedMeshRenderers != null)
            {
                return true;
            }

            return false;
        }


        public UltimateSkinnedMeshRendererAndMaterialSlotMap[] UltimateSkinnedMeshRendererAndMaterialSlotMaps
        {
            get
            {
                return ultimateSkinnedMeshRendererAndMaterialSlotMaps;
            }
        }

        /// <summary>
        /// Array covariance lets the typed array be returned as the base map type; callers receive
        /// the same array, not a copy.
        /// </summary>
        public override RendererAndMaterialSlotMap[] RendererAndMaterialSlotMaps
        {
            get
            {
                return ultimateSkinnedMeshRendererAndMaterialSlotMaps;
            }
        }

        public UltimateSkin.UltimateSkinnedMeshRenderer[] UltimateSkinnedMeshRenderers
        {
            get
            {
                return ultimateSkinnedMeshRenderers;
            }
        }
    }
}
