// Stand-in for the Addressables package's scene loading, not the package: a scene key of the
// in-memory catalog holds a StandInScene, whose builder creates the scene's objects.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public static partial class Addressables
    {
        /// <summary>Builds the scene registered under key; a key not there (or not a scene) fails.</summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single)
        {
            string k = KeyOf(key);
            if (StandInCatalog.TryGet(k, out object entry) && entry is StandInScene standInScene)
                return Done<SceneInstance>(new SceneInstance { Scene = SceneManager.Load(standInScene) });
            return Done<SceneInstance>(null, new Exception("InvalidKeyException: no scene location for key '" + k + "'"));
        }

        /// <summary>Destroys the scene's root objects and releases the load handle.</summary>
        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle)
        {
            if (!handle.IsValid())
                return Done<SceneInstance>(null, new Exception("Attempting to use an invalid operation handle"));
            SceneManager.Unload(handle.Result.Scene);
            Release(handle);
            return Done<SceneInstance>(handle.Result);
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    /// <summary>A scene loaded through Addressables.</summary>
    public partial struct SceneInstance
    {
        public Scene Scene { get; internal set; }
    }
}
