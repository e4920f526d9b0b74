// Stand-in for the Addressables package (UnityEngine.AddressableAssets), not the package.
// Assets come from an in-memory catalog filled by StandInCatalog.Register; a key is a string or an AssetReference's GUID.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    /// <summary>The in-memory catalog of loadable objects by key (only tests and the start register).</summary>
    public static partial class StandInCatalog
    {
        private static readonly Dictionary<string, object> assets = new Dictionary<string, object>();

        public static void Register(string key, object asset) => assets[key] = asset;
        public static void Clear() => assets.Clear();
        public static bool TryGet(string key, out object asset) => assets.TryGetValue(key ?? "", out asset);

        /// <summary>EngineLoop.Reset empties the catalog with the rest of the engine state.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void HookReset() => EngineLoop.Resetting += Clear;
    }

    public static partial class Addressables
    {
        private sealed class Location : IResourceLocation
        {
        }

        private static string KeyOf(object key) => key is AssetReference reference ? reference.AssetGUID : key?.ToString();

        private static AsyncOperationHandle<T> Done<T>(object result, Exception exception = null)
        {
            if (exception != null)
                Debug.LogError(exception.Message);
            return new AsyncOperationHandle<T>(new StandInOperation
            {
                result = result,
                exception = exception,
                status = exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed
            });
        }

        public static AsyncOperationHandle<object> InitializeAsync() => Done<object>(null);

        /// <summary>One location when the catalog holds the key (with an asset of type, if given), else none.</summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            List<IResourceLocation> locations = new List<IResourceLocation>();
            if (StandInCatalog.TryGet(KeyOf(key), out object asset) && (type == null || type.IsInstanceOfType(asset)))
                locations.Add(new Location());
            return Done<IList<IResourceLocation>>(locations);
        }

        /// <summary>Succeeds with the catalog's asset; a key not there (or of another type) fails.</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string k = KeyOf(key);
            if (StandInCatalog.TryGet(k, out object asset) && asset is TObject)
                return Done<TObject>(asset);
            return Done<TObject>(null, new Exception("InvalidKeyException: no location for key '" + k + "' and type " + typeof(TObject).Name));
        }

        /// <summary>Loads a GameObject and instantiates it under parent; releasing the handle destroys the instance.</summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null)
        {
            AsyncOperationHandle<GameObject> load = LoadAssetAsync<GameObject>(key);
            if (load.Status != AsyncOperationStatus.Succeeded)
                return load;
            GameObject instance = Object.Instantiate(load.Result, parent);
            AsyncOperationHandle<GameObject> handle = Done<GameObject>(instance);
            handle.op.instance = instance;
            return handle;
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (handle.op == null)
                return;
            handle.op.released = true;
            if (handle.op.instance != null)
                Object.Destroy(handle.op.instance);
        }
    }

    /// <summary>A serialized reference to a catalog entry by GUID.</summary>
    [Serializable]
    public partial class AssetReference
    {
        [SerializeField]
        private string m_AssetGUID;

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid;
        }

        public virtual string AssetGUID => m_AssetGUID;

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public partial class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }

    [Serializable]
    public partial class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid)
        {
        }
    }
}
