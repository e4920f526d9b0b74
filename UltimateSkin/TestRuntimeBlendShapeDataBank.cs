/*
 * Exposes Load and Unload, which pass the assigned blend shape data bank to the assigned
 * renderer's runtime load or unload call.
 */
using UnityEngine;

namespace UltimateSkin
{
    public class TestRuntimeBlendShapeDataBank : MonoBehaviour
    {
        public UltimateSkinnedMeshRenderer skinnedMeshRenderer;
        public UltimateBlendShapeDataBank blendShapeDataBank;

        public void Load()
        {
            // Does nothing if either reference is unassigned; Unload checks the same pair.
            if (skinnedMeshRenderer != null && blendShapeDataBank != null)
            {
                skinnedMeshRenderer.LoadRuntimeBlendShapeDataBank(blendShapeDataBank);
            }
        }

        public void Unload()
        {
            if (skinnedMeshRenderer != null && blendShapeDataBank != null)
            {
                skinnedMeshRenderer.UnloadRuntimeBlendShapeDataBank(blendShapeDataBank);
            }
        }
    }
}
