/*
 * Instantiates an addressable prefab as a child of this object, with the key supplied by
 * subclasses through GetKey. LoadPrefab starts a coroutine that waits for AddressablesManager,
 * checks that the key resolves to a GameObject location, instantiates, records Instance and
 * LoadTime and raises onPrefabLoaded. UnloadPrefab raises onPrefabUnloading and releases the
 * handle. The enable and disable hooks call these according to their flags, and OnDestroy always
 * unloads.
 */
using UnityEngine;
using UltimateUtilities;
using System.Collections;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.Events;
using UnityEngine.ResourceManagement;

namespace SOLVEREN
{
	public abstract class PrefabLoader : MonoBehaviour
	{
		public bool loadOnEnable;
		public bool unloadOnDisable;
		public bool debug;
		public UnityEvent<PrefabLoader> onPrefabLoaded;
		public UnityEvent<PrefabLoader> onPrefabUnloading;

		protected AsyncOperationHandle<GameObject> loadHandle;

		protected abstract object GetKey();

		public float LoadTime { get; protected set; }

		public GameObject Instance { get; protected set; }

		protected virtual IEnumerator LoadPrefabCo()
		{
			yield return AddressablesManager.WaitForInitialized();

			float startTime = TimeProfiling.GetElapsedMilliseconds();

			var key = GetKey();
			var validateAddress = Addressables.LoadResourceLocationsAsync(key, typeof(GameObject));
			yield return validateAddress;
			if (validateAddress.Status == AsyncOperationStatus.Succeeded && validateAddress.Result.Count > 0)
			{
				// The instance is parented under this object's transform.
				loadHandle = Addressables.InstantiateAsync(key, transform);
				yield return loadHandle;

				Instance = loadHandle.Result;

				LoadTime = TimeProfiling.GetElapsedMilliseconds() - startTime;
				if (debug) Debug.Log("Loaded and created instance of " + key + " in " + LoadTime.ToString("F2") + "ms");

				onPrefabLoaded?.Invoke(this);
			}
			else
			{
				Debug.LogError("Invalid prefab key " + key);
			}
		}

		public virtual void LoadPrefab()
		{
			// Only a non-null Instance blocks a new load.
			if (Instance == null) StartCoroutine(LoadPrefabCo());
		}

		public virtual void UnloadPrefab()
		{
			// A handle that was never loaded is invalid, so unloading before any load does
			// nothing.
			if (loadHandle.IsValid())
			{
				onPrefabUnloading?.Invoke(this);
				Addressables.Release(loadHandle);
			}
		}

		protected virtual void OnEnable()
		{
			if (loadOnEnable)
			{
				LoadPrefab();
			}
		}

		protected virtual void OnDisable()
		{
			if (unloadOnDisable)
			{
				UnloadPrefab();
			}
		}

		protected virtual void OnDestroy()
		{
			UnloadPrefab();
		}
	}
}
