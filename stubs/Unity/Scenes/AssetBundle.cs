// Stand-in for the engine's asset bundles, not the engine: a bundle file is a key of the in-memory
// catalog (its path) that holds the bundle's assets by name; nothing is read from disk.
using System.Collections.Generic;
using UnityEngine.AddressableAssets;

namespace UnityEngine
{
    /// <summary>
    /// A loaded bundle. The catalog holds, under the bundle file's path, an
    /// IDictionary&lt;string, Object&gt; of its assets by asset name (lowercase project paths).
    /// </summary>
    public partial class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => EngineLoop.Resetting += loaded.Clear;
        string path;
        IDictionary<string, Object> assets;

        /// <summary>Loads the bundle registered under path; null (with an error) if there is none or it is already loaded.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!StandInCatalog.TryGet(path, out object entry) || !(entry is IDictionary<string, Object> assets))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            if (loaded.Exists(b => b.path == path))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            AssetBundle bundle = new AssetBundle { path = path, assets = assets, name = System.IO.Path.GetFileName(path) };
            loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };

        public static AssetBundle[] GetAllLoadedAssetBundles() => loaded.ToArray();

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle bundle in loaded.ToArray()) bundle.Unload(unloadAllObjects);
        }

        /// <summary>Unloads the bundle; assets already loaded from it stay (they are the catalog's objects).</summary>
        public void Unload(bool unloadAllLoadedObjects) => loaded.Remove(this);

        public AsyncOperation UnloadAsync(bool unloadAllLoadedObjects)
        {
            Unload(unloadAllLoadedObjects);
            return new AsyncOperation();
        }

        public string[] GetAllAssetNames()
        {
            string[] names = new string[assets.Count];
            assets.Keys.CopyTo(names, 0);
            return names;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out Object asset) ? asset as T : null;

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => new AssetBundleRequest { asset = LoadAsset<T>(name) };
    }

    /// <summary>An engine operation; the stand-in's operations are done when they are returned.</summary>
    public partial class AsyncOperation : YieldInstruction
    {
    }

    public partial class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public partial class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
