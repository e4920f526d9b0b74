/*
 * An attachment that loads overlay materials from addressable references and pushes them onto a
 * renderer group as one materials set. PostAttach finds a skinned-mesh or mesh-shell group on the
 * receiver and calls LoadMaterials. LoadMaterials starts a coroutine that validates and loads each
 * reference, copies the results into the slots and pushes the set. The base PostAttach runs only
 * after loading ends. The coroutine handle, the loading flags and coroutineCalledFromAttach are
 * shared by LoadMaterials, the coroutines and OnEnable/OnDisable, so a load cut short by disabling
 * restarts on the next enable. When the group reports the set unused, the attachment detaches
 * itself.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Collections;
using System.Collections.Generic;
using UltimateUtilities;
using UltimateSkin;

namespace SOLVEREN
{
    [ExecuteInEditMode]
    public class RendererGroupMaterialReferencesSet : Attachment
    {
        [System.Serializable]
        public class OverlayMaterialWithReference: RendererGroup.OverlayMaterial
        {
            public UltimateSkin.AssetReferenceMaterial materialReference;
            /// <summary>
            /// Kept after loading so that UnloadMaterials can release it.
            /// </summary>
            public AsyncOperationHandle<Material> materialLoadHandle;

            /// <summary>
            /// The material is a new copy of the loaded asset, so changes made per instance do not
            /// alter the shared asset. If the handle is not valid or its load did not succeed, the
            /// slot keeps whatever material it already had.
            /// </summary>
            public void SetMaterialFromLoadHandle()
            {
                if(materialLoadHandle.IsValid() && materialLoadHandle.Status == AsyncOperationStatus.Succeeded && materialLoadHandle.Result != null)
                {
                    material = new UnityEngine.Material(materialLoadHandle.Result);
                }
            }
        }
        public OverlayMaterialWithReference[] overlayMaterials;

        public bool loadOnEnable = true;
        public bool unloadOnDisable = false;

        [SerializeField]
        protected RendererGroup _rendererGroup;

        /// <summary>
        /// The set this component currently has on the group, or null. SetMaterials removes it
        /// before pushing a replacement, so at most one set from this component sits on the group.
        /// </summary>
        protected RendererGroup.MaterialsSet _pushedMaterialsSet;

        /// <summary>
        /// hasLoaded marks a finished addressable load and directLoaded a load through
        /// DirectAddonManager; either one makes Ready true.
        /// </summary>
        protected bool hasLoaded;
        protected bool isLoading;
        /// <summary>
        /// Carries the duty to finish the attach from LoadMaterials into the coroutine, and across
        /// an interrupted load, so base.PostAttach still runs once the materials are in.
        /// </summary>
        protected bool coroutineCalledFromAttach;

        protected Coroutine coroutine;

        /// <summary>
        /// Set when OnDisable stops a running load, so that OnEnable restarts it even when
        /// loadOnEnable is false.
        /// </summary>
        private bool loadInterrupted;

        protected UnityEvent<RendererGroupMaterialReferencesSet> onMaterialsLoaded = new UnityEvent<RendererGroupMaterialReferencesSet>();

        public UnityEvent<RendererGroupMaterialReferencesSet> OnMaterialsLoaded
        {
            get
            {
                return onMaterialsLoaded;
            }
        }

        protected bool directLoaded;

        protected bool Ready
        {
            get
            {
                return hasLoaded || directLoaded;
            }
        }

        protected bool IsLoading
        {
            get
            {
                return isLoading;
            }
        }

        public override string Category
        {
            get
            {
                return "Material References Set";
            }
        }

        public RendererGroup RendererGroup
        {
            get
            {
                return _rendererGroup;
            }
        }

        protected RendererGroup RendererGroupToUse
        {
            get
            {
                if(_rendererGroup != null)
                {
                    return _rendererGroup;
                }

                return null;
            }
        }

        /// <summary>
        /// The skinned-mesh group is checked before the mesh-shell group. If the receiver has
        /// neither, nothing loads and base.PostAttach is not called here.
        /// </summary>
        protected override void PostAttach()
        {
            UltimateSkinnedMeshRendererGroup uSMRG = receiver.GetComponent<UltimateSkinnedMeshRendererGroup>();
            if (uSMRG != null) {
                _rendererGroup = uSMRG;
                LoadMaterials(true);
            }
            else
            {
                UltimateMeshShellGroup uMSG = receiver.GetComponent<UltimateMeshShellGroup>();
                if(uMSG != null)
                {
                    _rendererGroup = uMSG;
                    LoadMaterials(true);
                }
            }
        }

        /// <summary>
        /// Takes the set off the group before the base detach; loaded handles stay held until
        /// UnloadMaterials runs.
        /// </summary>
        protected override void PostDetach()
        {
            UnsetMaterials();
            base.PostDetach();
        }

        /// <summary>
        /// Called by the group; detaching goes through PostDetach, which removes the set.
        /// </summary>
        protected void OnNotUsed(RendererGroup.MaterialsSet materialsSet)
        {
            Debug.Log("Materials set " + materialsSet.name + " is no longer used. Detaching.");
            Detach();
        }

        /// <summary>
        /// Addressable load. It ends by clearing coroutine and coroutineCalledFromAttach whether or
        /// not a load took place.
        /// </summary>
        protected virtual IEnumerator LoadMaterialsFromReferencesCo()
        {
            // Never ends within StartCoroutine, so LoadMaterials has stored coroutine before the
            // end below clears it.
            yield return null;
            // Without Addressables or slots, only hasLoaded is cleared: no push, no completed
            // attach and no onMaterialsLoaded.
            if (AddressablesManager.IsAvailable && overlayMaterials != null)
            {
                isLoading = true;

                yield return AddressablesManager.WaitForInitialized();

                float startTime = TimeProfiling.GetElapsedMilliseconds();

                bool hadValidMaterial = false;

                for (int i=0; i < overlayMaterials.Length; i++)
                {
                    if(overlayMaterials[i] != null)
                    {

                        // Slots with no reference or an empty GUID are skipped silently and keep
                        // their material.
                        if (overlayMaterials[i].materialReference != null && !string.IsNullOrEmpty(overlayMaterials[i].materialReference.AssetGUID))
                        {
                            // Resolving locations first separates an unknown address from a failed
                            // load. Zero locations logs an error and leaves the slot's material as
                            // it is.
                            AsyncOperationHandle<System.Collections.Generic.IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>> validateAddress = UnityEngine.AddressableAssets.Addressables.LoadResourceLocationsAsync(overlayMaterials[i].materialReference, typeof(Material));
                            yield return validateAddress;
                            if (validateAddress.Status == AsyncOperationStatus.Succeeded && validateAddress.Result.Count > 0)
                            {
                                overlayMaterials[i].materialLoadHandle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Material>(overlayMaterials[i].materialReference);
                                yield return overlayMaterials[i].materialLoadHandle;
                                // Set once a load has been started, even if that load then fails;
                                // SetMaterialFromLoadHandle leaves failed slots unchanged.
                                hadValidMaterial = true;
                            }
                            else
                            {
                                Debug.LogError("Invalid material reference for slot " + i.ToString() + " address " + overlayMaterials[i].materialReference + " on game object " + name);
                            }
                        }
                    }
                }

                if (hadValidMaterial)
                {
                    SetMaterialsFromLoadHandles();

                    SetMaterials();
                }

                // Set even when no reference resolved, so later LoadMaterials calls push the set
                // directly instead of loading again.
                hasLoaded = true;

                float t = TimeProfiling.GetElapsedMilliseconds() - startTime;

                Debug.Log("Loaded all materials in " + t.ToString("F2") + "ms");

                // Completes the attach deferred by PostAttach, before the listeners of
                // onMaterialsLoaded run.
                if (coroutineCalledFromAttach)
                {
                    base.PostAttach();
                }

                isLoading = false;

                onMaterialsLoaded.Invoke(this);
            }
            else
            {
                hasLoaded = false;
            }

            // Cleared last so that LoadMaterials treats the load as running for the whole
            // coroutine.
            coroutine = null;
            coroutineCalledFromAttach = false;
        }

        /// <summary>
        /// Loads without Addressables: each reference whose GUID DirectAddonManager can load is
        /// assigned to its slot as returned, with no copy. Both flags are cleared first, so
        /// directLoaded ends true only if at least one slot loaded. If the group has not
        /// initialized yet, the push waits for its onInit event.
        /// </summary>
        protected virtual void LoadMaterialsDirect()
        {
            directLoaded = false;
            hasLoaded = false;

            if (overlayMaterials != null)
            {

                for (int i = 0; i < overlayMaterials.Length; i++)
                {
                    if (overlayMaterials[i] != null)
                    {
                        if (overlayMaterials[i].materialReference != null)
                        {
                            string guid = overlayMaterials[i].materialReference.AssetGUID;
                            if (DirectAddonManager.CanLoadAsset(guid))
                            {
                                overlayMaterials[i].material = DirectAddonManager.LoadAsset(guid) as Material;

                                directLoaded = true;
                            }

                        }
                    }
                }
            }

            if (directLoaded && RendererGroupToUse != null)
            {
                if (RendererGroupToUse.WasInit)
                {
                    SetMaterials();
                }
                else
                {
                    RendererGroupToUse.onInit.AddListener(delegate () {
                        SetMaterials();
                    });
                }
            }
        }

        /// <summary>
        /// Delays the direct load by one frame, then completes a pending attach and raises
        /// onMaterialsLoaded, as the addressable path does.
        /// </summary>
        protected virtual IEnumerator LoadMaterialsDirectCo()
        {
            isLoading = true;

            yield return null;

            LoadMaterialsDirect();

            if (coroutineCalledFromAttach)
            {
                base.PostAttach();
            }

            coroutine = null;
            coroutineCalledFromAttach = false;

            isLoading = false;

            onMaterialsLoaded.Invoke(this);
        }

        /// <summary>
        /// Pushes a new set named after this game object whose materials field is the
        /// overlayMaterials array itself, not a copy, so slot edits made later reach the group
        /// after NotifyMaterialsChanged. Does nothing when the group is missing or invalid.
        /// </summary>
        protected void SetMaterials()
        {
            if(RendererGroupToUse != null && RendererGroupToUse.IsValid())
            {
                if(overlayMaterials != null)
                {
                    if (_pushedMaterialsSet != null)
                    {
                        RendererGroupToUse.RemoveMaterialsSet(_pushedMaterialsSet);
                    }

                    RendererGroup.MaterialsSet ms = new RendererGroup.MaterialsSet();
                    ms.name = name;
                    ms.materials = overlayMaterials;
                    ms.onNotUsed = OnNotUsed;
                    RendererGroupToUse.PushMaterialsSet(ms);

                    _pushedMaterialsSet = ms;
                }

                
            }
        }

        protected void SetMaterialsFromLoadHandles()
        {
            if (overlayMaterials != null)
            {
                for (int i = 0; i < overlayMaterials.Length; i++)
                {
                    if (overlayMaterials[i] != null)
                    {
                        overlayMaterials[i].SetMaterialFromLoadHandle();
                    }
                }
            }
        }

        /// <summary>
        /// Lets callers that change overlayMaterials entries after the push tell the group to
        /// reapply them.
        /// </summary>
        public void NotifyMaterialsChanged()
        {
            if (RendererGroupToUse != null && RendererGroupToUse.IsValid() && _pushedMaterialsSet != null)
            {
                RendererGroupToUse.NotifyMaterialsChanged(_pushedMaterialsSet);
            }
        }

        /// <summary>
        /// If the group is missing or invalid the reference is kept, so a later call can still
        /// remove the set.
        /// </summary>
        protected void UnsetMaterials()
        {
            if (_pushedMaterialsSet != null)
            {
                if (RendererGroupToUse != null && RendererGroupToUse.IsValid())
                {
                    RendererGroupToUse.RemoveMaterialsSet(_pushedMaterialsSet);

                    _pushedMaterialsSet = null;
                }
            }
        }

        /// <summary>
        /// Does nothing unless Addressables are available. While a load is running it only records
        /// an attach request. If already loaded it pushes again and completes the attach at once.
        /// Otherwise it starts the coroutine.
        /// </summary>
        public void LoadMaterials(bool calledFromAttach = false)
        {
            if (AddressablesManager.IsAvailable)
            {
                if (coroutine == null)
                {
                    if (hasLoaded)
                    {
                        SetMaterials();

                        if (calledFromAttach)
                        {
                            base.PostAttach();
                        }
                    }
                    else
                    {
                        coroutineCalledFromAttach = calledFromAttach;

                        coroutine = StartCoroutine(LoadMaterialsFromReferencesCo());
                    }
                }
                else
                {
                    if(calledFromAttach)
                    {
                        coroutineCalledFromAttach = true;
                    }
                }
            }
        }

        public void UnloadMaterials()
        {
            UnsetMaterials();

            directLoaded = false;

            // Handles are released only after a finished addressable load; directly loaded
            // materials only lose the directLoaded flag.
            if (hasLoaded && overlayMaterials != null)
            {
                for (int i = 0; i < overlayMaterials.Length; i++)
                {
                    if (overlayMaterials[i].materialLoadHandle.IsValid())
                    {
                        UnityEngine.AddressableAssets.Addressables.Release(overlayMaterials[i].materialLoadHandle);
                    }
                }

                hasLoaded = false;
            }
        }

        /// <summary>
        /// Restarts a load stopped by OnDisable and passes the saved attach flag, so the deferred
        /// base.PostAttach still happens.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            if (loadOnEnable || loadInterrupted)
            {
                loadInterrupted = false;
                LoadMaterials(coroutineCalledFromAttach);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Stopping the coroutine skips its own cleanup, so the handle and isLoading are reset
            // here, and loadInterrupted makes OnEnable restart the load.
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
                isLoading = false;
                loadInterrupted = true;
            }

            // In play mode the set always leaves the group; unloadOnDisable also releases the
            // handles, which forces a full reload on the next enable.
            if (Application.isPlaying)
            { 
                if (unloadOnDisable)
                {
                    UnloadMaterials();
                }
                else
                {
                    UnsetMaterials();
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Takes the set off the group and releases any handles.
            UnloadMaterials();
        }
    }
}
