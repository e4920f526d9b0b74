/*
 * A ScriptableObject holds a material whose shader is fetched through Addressables at runtime. The
 * LoadShaderFromReference coroutine first checks that shaderReference resolves to at least one
 * Shader location, then loads that shader and assigns it to the material. It keeps the load handle
 * in shaderHandle so that OnDestroy can release it. The small AssetReferenceT subclasses give
 * typed reference fields that Unity can serialize.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UltimateSkin
{
    [CreateAssetMenu(fileName = "AddressablesShaderMaterial", menuName = "ScriptableObjects/AddressablesShaderMaterial", order = 1)]
    public class AddressablesShaderMaterial : ScriptableObject
    {
        [SerializeField]
        protected Material material;

        public Material Material
        {
            get
            {
                return material;
            }
        }
        public AssetReferenceShader shaderReference;
        protected AsyncOperationHandle<Shader> shaderHandle;
        /// <summary>
        /// Returns an IEnumerator, so a MonoBehaviour must drive it, for example with
        /// StartCoroutine, for either async step to advance.
        /// </summary>
        public IEnumerator LoadShaderFromReference()
        {
            // Resolving locations first lets an unknown address be logged instead of being passed
            // to LoadAssetAsync.
            AsyncOperationHandle<System.Collections.Generic.IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>> validateAddress = Addressables.LoadResourceLocationsAsync((object)shaderReference, typeof(Shader));
            yield return validateAddress;
            if (validateAddress.Status == AsyncOperationStatus.Succeeded && validateAddress.Result.Count > 0)
            {
                shaderHandle = Addressables.LoadAssetAsync<Shader>((object)shaderReference);
                yield return shaderHandle;
                material.shader = shaderHandle.Result;
            }
            else
            {
                Debug.Log("Invalid shader reference address " + shaderReference);
            }
        }
        private void OnDestroy()
        {
            // shaderHandle stays a default, invalid handle until the load starts, so Release is
            // skipped when the coroutine never ran or the address check failed.
            if (shaderHandle.IsValid())
            {
                Addressables.Release(shaderHandle);
            }
        }
    }

    /// <summary>
    /// Each wrapper is built from an asset GUID and limits its reference to one asset type.
    /// </summary>
    [System.Serializable]
    public class AssetReferenceAddressablesShaderMaterial : AssetReferenceT<AddressablesShaderMaterial>
    {
        public AssetReferenceAddressablesShaderMaterial(string guid) : base(guid) { }
    }

    [System.Serializable]
    public class AssetReferenceMaterial : AssetReferenceT<Material>
    {
        public AssetReferenceMaterial(string guid) : base(guid) { }
    }

    [System.Serializable]
    public class AssetReferenceShader : AssetReferenceT<Shader>
    {
        public AssetReferenceShader(string guid) : base(guid) { }
    }
}
