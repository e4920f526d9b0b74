/*
 * Loads an array of addressable material references, one handle per slot, in a coroutine and hands
 * each loaded handle to a subclass. The handles go over one at a time as they arrive, or all
 * together at the end when onlySetMaterialsAfterAllLoaded is set. LoadMaterials reapplies handles
 * already held or else starts the coroutine, and handles stay held until UnloadMaterials releases
 * them. In play mode, enabling starts a load. Disabling stops an unfinished load, releases its
 * partial handles and marks it to restart. OnDestroy releases everything. OnMaterialsLoaded
 * listeners hear of each finished load.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using UltimateSkin;
using UltimateUtilities;
using UnityEngine.Events;

namespace SOLVEREN
{
	[ExecuteInEditMode]
	public abstract class MaterialReferencesSet : Attachment
	{
		public bool isAddonAttachment;
		public AssetReferenceMaterial[] materialReferences;

		/// <summary>
		/// Indexed like materialReferences; skipped or invalid slots keep a default handle, and
		/// null means nothing is held.
		/// </summary>
		protected AsyncOperationHandle<Material>[] materialLoadHandles;

		protected bool hasLoaded;
		protected bool isLoading;
		protected Coroutine coroutine;
		/// <summary>
		/// Lets the next enable restart a load that OnDisable stopped, even when loadOnEnable is
		/// false.
		/// </summary>
		private bool loadInterrupted;

		public bool loadOnEnable = true;
		public bool onlySetMaterialsAfterAllLoaded;
		public bool unloadOnDisable;
		protected UnityEvent<MaterialReferencesSet> onMaterialsLoaded = new UnityEvent<MaterialReferencesSet>();

		protected abstract void SetMaterialFromLoadHandle(int slot, AsyncOperationHandle<Material> materialLoadHandle);

		public override string Category { get { return "Material References Set"; } }

		/// <summary>
		/// Passes every slot, including default handles of skipped slots, so overrides must check
		/// IsValid.
		/// </summary>
		protected virtual void SetMaterialsFromLoadHandles()
		{
			for (int i = 0; i < materialLoadHandles.Length; ++i)
			{
				SetMaterialFromLoadHandle(i, materialLoadHandles[i]);
			}
		}

		public UnityEvent<MaterialReferencesSet> OnMaterialsLoaded
		{
			get { return onMaterialsLoaded; }
		}

		public bool Ready
		{
			get { return hasLoaded; }
		}

		protected bool IsLoading
		{
			get { return isLoading; }
		}

		protected virtual IEnumerator LoadMaterialsFromReferencesCo()
		{
			// Never ends within StartCoroutine, so LoadMaterials has stored coroutine before the
			// end below clears it.
			yield return null;
			// When addressables are unavailable nothing loads, hasLoaded stays false and only the
			// busy marker is cleared.
			if (AddressablesManager.IsAvailable)
			{
				isLoading = true;
				materialLoadHandles = new AsyncOperationHandle<Material>[materialReferences.Length];

				yield return AddressablesManager.WaitForInitialized();

				float startTime = TimeProfiling.GetElapsedMilliseconds();

				bool hadValidMaterial = false;

				for (int i = 0; i < materialReferences.Length; ++i)
				{
					// Slots with a null reference or an empty GUID are skipped without an error.
					if (materialReferences[i] != null && !string.IsNullOrEmpty(materialReferences[i].AssetGUID))
					{
						// Checking for a Material location first turns a bad address into a logged
						// error instead of a failed load handle.
						var validateAddress = Addressables.LoadResourceLocationsAsync(materialReferences[i], typeof(Material));
						yield return validateAddress;
						if (validateAddress.Status == AsyncOperationStatus.Succeeded && validateAddress.Result.Count > 0)
						{
							materialLoadHandles[i] = Addressables.LoadAssetAsync<Material>(materialReferences[i]);
							yield return materialLoadHandles[i];

							if (!onlySetMaterialsAfterAllLoaded)
							{
								SetMaterialFromLoadHandle(i, materialLoadHandles[i]);
							}

							hadValidMaterial = true;
						}
						else
						{
							Debug.LogError("Invalid material reference for slot " + i + " address " + materialReferences[i] + " on game object " + name);
						}
					}
				}

				// If no slot loaded, the batch step is skipped.
				if (onlySetMaterialsAfterAllLoaded && hadValidMaterial) {
					SetMaterialsFromLoadHandles();
				}

				float loadTime = TimeProfiling.GetElapsedMilliseconds() - startTime;
				Debug.Log("Loaded all materials in " + loadTime.ToString("F2") + "ms");

				// Set even when some or all slots were invalid, so Ready means the attempt
				// finished, not that every slot has a material.
				hasLoaded = true;
				isLoading = false;

				if (onMaterialsLoaded != null) onMaterialsLoaded.Invoke(this);
			}

			coroutine = null;
		}

		public virtual void LoadMaterials()
		{
			if (coroutine == null)
			{
				// Held handles are reapplied without loading again; to reload, UnloadMaterials
				// must run first so this is null.
				if (materialLoadHandles != null)
				{
					SetMaterialsFromLoadHandles();
				}
				else
				{
					hasLoaded = false;
					coroutine = StartCoroutine(LoadMaterialsFromReferencesCo());
				}
			}
		}

		public virtual void UnloadMaterials()
		{
			if (materialLoadHandles != null)
			{
				for (int i = 0; i < materialLoadHandles.Length; ++i)
				{
					if (materialLoadHandles[i].IsValid())
					{
						Addressables.Release(materialLoadHandles[i]);
					}
				}

				materialLoadHandles = null;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (Application.isPlaying)
			{
				// Edit mode never loads here.
				if (loadOnEnable || loadInterrupted)
				{
					loadInterrupted = false;
					LoadMaterials();
				}
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// A load cut short is dropped and started again at the next enable.
			if (coroutine != null)
			{
				StopCoroutine(coroutine);
				coroutine = null;
				isLoading = false;
				loadInterrupted = true;
				UnloadMaterials();
			}

			// Runs after the interrupted-load branch above; a second release on an already null
			// array does nothing.
			if (unloadOnDisable)
			{
				UnloadMaterials();
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			UnloadMaterials();
		}
	}
}
