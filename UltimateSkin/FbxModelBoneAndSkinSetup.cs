using System.Linq;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace UltimateSkin
{
    public class FbxModelBoneAndSkinSetup : MonoBehaviour
    {
        public string[] bonesToRemove;
        public string[] bonesToCollapseIntoFully;

        [Tooltip("Use lite blend shape data banks. If true, only blend shape position deltas are stored. If false, full position, normal, and tangent deltas are stored.")]
        public bool useLiteBlendShapeDataBanks;

        [Tooltip("Blend shape names to add to the blend shape data banks. If empty, all blend shapes are added.")]
        public string[] blendShapeNamesToAdd;

        [Tooltip("Blend shape name prefix stripping. If a blend shape name starts with any of these prefixes, the prefix is stripped from the blend shape name.")]
        public string[] blendShapeNamePrefixStripping;

        [Tooltip("Unity uses a left-handed axis setup, but most 3d tools and FBX format use a right-handed axis setup. Set this parameter to Right if you want the reported bone angles to match the source axis system. Set to Left if you prefer the bone angle reporting to use the Unity standard.")]
        public Bone.Handedness handedness = Bone.Handedness.Right;
        [Tooltip("The Unity FBX importer does not support the PreRotation parameter. Having this on allows the bones to be oriented properly if that parameter is used.")]
        public bool fixBoneOrientation = true;

        [Tooltip("Keep quads in the mesh. If true, quads are kept in the mesh. If false, quads are converted to triangles.")]
        public bool keepQuads = true;

        [Tooltip("Optimize output mesh for faster rendering")]
        public bool optimizeOutputMesh = true;

        [Tooltip("Import skinned mesh renderers as UltimateSkinnedMeshRenderers")]
        public bool importSkinnedMeshRenderers = true;

        [Tooltip("Import geo shells as UltimateMeshShells")]
        public bool importGeoShells = true;

        [Tooltip("Uniquify geo shell materials. If true, when importing geo shells, the materials are copied and made unique so that they can be modified without affecting other objects that may use the same materials.")]
        public bool uniquifyGeoShellMaterials = true;

        [Tooltip("Create blend shape data banks and copy blend shapes from skinned mesh renderers")]
        public bool createBlendShapeDataBanks = true;

        [Tooltip("Clear existing blend shape data. If true, existing blend shape data is cleared before adding new blend shapes. If false, new blend shapes are merged with existing blend shape data.")]
        public bool clearExistingBlendShapeData = true;

        [Tooltip("Blend shape data bank unique string to use for created blend shape data banks. If empty, the name of the fbx model and skinned mesh renderer is used.")]
        public string createBlendShapeDataBankUniquifier = "";

        [Tooltip("Blend shape data bank group name to use for created blend shape data banks.")]
        public string blendShapeDataBankGroupName = "";

        [Tooltip("Blend shape data bank region name to use for created blend shape data banks.")]
        public string blendShapeDataBankRegionName = "";

        [Tooltip("Overwrite existing meshes. If true, when fixing meshes, existing fixed meshes that are found are overwritten instead of reused. This can break other objects that may already references these meshes.")]
        public bool overwriteExistingMeshes = true;

        [Tooltip("Remove original skinned mesh renderers. These should no longer be needed after the Ultimate Skinned Mesh Renderer component is created so it can optimize the prefab size. Enabling this, however, will prevent calling Update Meshes FRom Original if later changes are needed.")]
        public bool removeOriginalSkinnedMeshRenderers = true;
        
        [Tooltip("Unpack the prefab after processing. This is desired since changes to the original source can no longer be properly applied after setup is run.")]
        public bool unpackPrefab = true;

    }
}
