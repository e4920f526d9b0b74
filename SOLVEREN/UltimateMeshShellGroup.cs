/*
 * A renderer group over UltimateMeshShell components. Each slot map binds the RendererGroup
 * slot-map overrides to one shell. They read its name and shared materials, set or restore a
 * single slot, and sync its render parameters once materials were set. The group exposes the map
 * and shell arrays assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SOLVEREN
{
    [ExecuteInEditMode]
    public class UltimateMeshShellGroup : RendererGroup
    {
        /// <summary>
        /// Every override returns null or false, or does nothing, when no shell is assigned.
        /// </summary>
        [System.Serializable]
        public class UltimateMeshShellAndMaterialSlotMap : RendererAndMaterialSlotMap
        {
            public UltimateSkin.UltimateMeshShell ultimateMeshShell;

            public override string RendererName
            {
                get
                {
                    if(ultimateMeshShell != null)
                    {
                        return ultimateMeshShell.name;
                    }

                    return null;
                }
            }

            public override Material[] GetOriginalMaterials()
            {
                if (ultimateMeshShell != null)
                {
                    return ultimateMeshShell.SharedMaterials;
                }

                return null;
            }

            protected override bool SetMaterial(int slot, Material material)
            {
                if(ultimateMeshShell != null)
                {
                    return ultimateMeshShell.SetMaterial(slot, material, false);
                }

                return false;
            }

            protected override bool RestoreOriginalMaterial(int slot)
            {
                if (ultimateMeshShell != null)
                {
                    return ultimateMeshShell.RestoreOriginalMaterial(slot, false);
                }

                return false;
            }

            /// <summary>
            /// Has the shell sync its render parameters once materials have been set on it.
            /// </summary>
            protected override void FinishSetMaterialsAfterSet()
            {
                if (ultimateMeshShell != null)
                {
                    ultimateMeshShell.SyncRenderParams();
                }
            }
        }

        [SerializeField]
        protected UltimateMeshShellAndMaterialSlotMap[] ultimateMeshShellAndMaterialSlotMaps;

        [SerializeField]
        protected UltimateSkin.UltimateMeshShell[] ultimateMeshShells;

        /// <summary>
        /// Checks only that the shells array exists, so an empty array counts as valid.
        /// </summary>
        public override bool IsValid()
        {
            if(ultimateMeshShells != null)
            {
                return true;
            }

            return false;
        }


        public UltimateMeshShellAndMaterialSlotMap[] UltimateMeshShellAndMaterialSlotMaps
        {
            get
            {
                return ultimateMeshShellAndMaterialSlotMaps;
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
                return ultimateMeshShellAndMaterialSlotMaps;
            }
        }

        public UltimateSkin.UltimateMeshShell[] UltimateMeshShells
        {
            get
            {
                return ultimateMeshShells;
            }
        }
    }
}
