/*
 * Loads one addressable scene additively at a time and unloads it again, with the key supplied by
 * subclasses through GetKey. LoadScene and UnloadScene start a coroutine only when none is
 * running, and the shared coroutine field is the busy marker that IsLoadingOrUnloading reports. A
 * load first unloads any scene still held, then checks the key, loads it and collects its root
 * objects. It can move them under a container, then raises onSceneLoaded and the callback.
 * Unloading moves those roots back into their scene so they go with it. objectToEnableWhileLoading
 * stays shown for the length of a load.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.Events;
using UltimateUtilities;

namespace SOLVEREN
{
	public abstract class SceneLoader : MonoBehaviour
	{
		public bool loadOnEnable;
		public bool unloadOnDisable;
		public bool debug;
		public GameObject objectToEnableWhileLoading;

		/// <summary>
		/// Kept so roots moved under the container can be returned to this scene before it unloads.
		/// </summary>
		protected Scene loadedScene;
		public Transform containerForLoadedSceneGameObjects;

		protected AsyncOperationHandle<SceneInstance> loadHandle;

		protected Coroutine coroutine;

		public UnityEvent<SceneLoader> onSceneLoaded = new UnityEvent<SceneLoader>();
		public UnityEvent<SceneLoader> onSceneUnloading = new UnityEvent<SceneLoader>();
		public UnityEvent<SceneLoader> onSceneUnloaded = new UnityEvent<SceneLoader>();

		protected abstract object GetKey();

		public float LoadTime { get; protected set; }

		public SceneInstance Instance { get; protected set; }
		public GameObject[] RootGameObjects { get; protected set; }

		/// <summary>
		/// Callback types for a single load or unload call, run after the matching UnityEvent.
		/// </summary>
		public delegate void OnSceneLoaded(SceneLoader sceneLoader);
		public delegate void OnSceneUnloaded(SceneLoader sceneLoader);

		/// <summary>
		/// Hides the loaded scene's roots without unloading it.
		/// </summary>
		public virtual void DeactivateSceneObjects()
		{
			if (RootGameObjects != null)
			{
				foreach (var g in RootGameObjects)
				{
					g.SetActive(false);
				}
			}
		}

		/// <summary>
		/// keepBusy is true when LoadSceneCo runs this inline, so the load's busy marker is not
		/// cleared midway.
		/// </summary>
		protected virtual IEnumerator UnloadSceneCo(OnSceneUnloaded sceneUnloadedCallback = null, bool keepBusy = false)
		{
			// Never ends within StartCoroutine, so UnloadScene has stored coroutine before the end
			// below clears it.
			yield return null;
			if (loadHandle.IsValid())
			{
				onSceneUnloading?.Invoke(this);

				if (RootGameObjects != null)
				{
					foreach (var g in RootGameObjects)
					{ 
						// MoveGameObjectToScene accepts only root objects, so each root is
						// detached from the container first.
						g.transform.SetParent(null);
						SceneManager.MoveGameObjectToScene(g, loadedScene);
					}
					RootGameObjects = null;
				}

				yield return Addressables.UnloadSceneAsync(loadHandle);

				onSceneUnloaded?.Invoke(this);

				if (sceneUnloadedCallback != null) sceneUnloadedCallback(this);

				//Light Probes:
				LightProbes.TetrahedralizeAsync();
			}

			// Cleared even when nothing was loaded, so that LoadScene and UnloadScene can start
			// again. A load that runs this first keeps its own coroutine.
			if (!keepBusy) coroutine = null;
		}

		protected virtual IEnumerator LoadSceneCo(OnSceneLoaded sceneLoadedCallback = null)
		{
			yield return AddressablesManager.WaitForInitialized();

			if (objectToEnableWhileLoading != null)
			{
				objectToEnableWhileLoading.SetActive(true);
			}

			// Any scene still held is unloaded before the new key is read.
			yield return UnloadSceneCo(null, true);

			float startTime = TimeProfiling.GetElapsedMilliseconds();

			var key = GetKey();
			// Checked without a type filter, unlike the prefab and material loaders.
			var validateAddress = Addressables.LoadResourceLocationsAsync(key);
			yield return validateAddress;

			if (validateAddress.Status == AsyncOperationStatus.Succeeded && validateAddress.Result.Count > 0)
			{
				loadHandle = Addressables.LoadSceneAsync(key, LoadSceneMode.Additive);
				yield return loadHandle;

				// On failure the handle is released, the busy marker cleared and the loading
				// object hidden before leaving.
				if (loadHandle.Status != AsyncOperationStatus.Succeeded)
				{
					Debug.LogError("Failed to load scene " + key);
					Addressables.Release(loadHandle);
					coroutine = null;
					if (objectToEnableWhileLoading != null) objectToEnableWhileLoading.SetActive(false);
					yield break;
				}

				Instance = loadHandle.Result;
				loadedScene = Instance.Scene;

				LoadTime = TimeProfiling.GetElapsedMilliseconds() - startTime;
				if (debug) Debug.Log("Loaded and created scene " + key + " in " + LoadTime.ToString("F2") + "ms");

				// Collected before reparenting, so the array still lists every object the scene
				// had at its root.
				RootGameObjects = Instance.Scene.GetRootGameObjects();
				if (containerForLoadedSceneGameObjects != null && RootGameObjects != null)
				{
					foreach (var g in RootGameObjects)
					{
						g.transform.SetParent(containerForLoadedSceneGameObjects);
					}
				}

				onSceneLoaded?.Invoke(this);

				if (sceneLoadedCallback != null) sceneLoadedCallback(this);

				//Light Probes:
				LightProbes.TetrahedralizeAsync();
			}
			else
			{
				Debug.LogError("Invalid scene key " + key);
			}

			coroutine = null;

			if (objectToEnableWhileLoading != null)
			{
				objectToEnableWhileLoading.SetActive(false);
			}
		}

		public bool IsLoadingOrUnloading()
		{
			return (coroutine != null);
		}

		/// <summary>
		/// A call made while busy is dropped along with its callback.
		/// </summary>
		public virtual void LoadScene(OnSceneLoaded sceneLoadedCallback = null)
		{
			if (coroutine == null) coroutine = StartCoroutine(LoadSceneCo(sceneLoadedCallback));
		}

		public virtual void UnloadScene(OnSceneUnloaded sceneUnloadedCallback = null)
		{
			if (coroutine == null) coroutine = StartCoroutine(UnloadSceneCo(sceneUnloadedCallback));
		}

		protected virtual void OnEnable()
		{
			if (loadOnEnable)
			{
				LoadScene();
			}
		}

		protected virtual void OnDisable()
		{
			// Deactivating the object stops its coroutines, so a running load or unload ends here.
			if (!gameObject.activeInHierarchy) coroutine = null;

			if (unloadOnDisable)
			{
				if (gameObject.activeInHierarchy)
				{
					// Started directly rather than through UnloadScene, whose overrides may forget
					// the key that the next enable loads again.
					if (coroutine == null) coroutine = StartCoroutine(UnloadSceneCo());
				}
				else
				{
					// Coroutines cannot start on an inactive object, so the unload steps run
					// directly without waiting for the unload operation.
					var unload = UnloadSceneCo();
					while (unload.MoveNext()) { }
				}
			}
		}

		/// <summary>
		/// Releases whatever scene handle is still valid when the object is destroyed.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if (loadHandle.IsValid())
			{
                Addressables.Release(loadHandle);
            }
		}
	}
}
