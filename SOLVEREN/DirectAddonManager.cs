using System.Collections;
using System.Collections.Generic;
using System.IO;
using UltimateUtilities;
using UnityEngine;

namespace SOLVEREN
{
    /// <summary>
    /// All registries are keyed by raw strings. Load, unload and lookup must use the same folder
    /// spelling, because "Addons/Pack" and "Addons/Pack/" are different keys.
    /// </summary>
    public static class DirectAddonManager
    {
        //These members only work because of domain reload disable during playmode, enter play mode options
        static Dictionary<string, int> assetBundleReferenceCounts = new Dictionary<string, int>();

        /// <summary>
        /// Keyed by paths from Directory.GetFiles, which begin with the folder string as passed. A
        /// count above 1 means that same path was loaded more than once.
        /// </summary>
        static Dictionary<string, AssetBundle> loadedAssetBundles = new Dictionary<string, AssetBundle>();
        static Dictionary<string, JSONClass> addonToMetaJSONClass = new Dictionary<string, JSONClass>();
        static Dictionary<string, List<AssetBundle>> addonToAssetBundles = new Dictionary<string, List<AssetBundle>>();

        /// <summary>
        /// Filled from meta.json entries. When GUIDs repeat, the last meta loaded wins.
        /// </summary>
        static Dictionary<string, string> GUIDToAssetPath = new Dictionary<string, string>();
        static Dictionary<string, string> GUIDToAddon = new Dictionary<string, string>();

        /// <summary>
        /// Key is folder + "/" + assetName. For example, "Addons/Pack" and "Chair" give
        /// "Addons/Pack/Chair".
        /// </summary>
        static Dictionary<string, string> folderAndAssetNameToAssetPath = new Dictionary<string, string>();

        //Call to see if a possible path exists for a valid meta file
        static bool IsMetaFileValid(string folder)
        {
            var metaFilePath = Path.Combine(folder, "meta.json");
            if (File.Exists(metaFilePath))
            {
                var jsonClass = JSON.Parse(File.ReadAllText(metaFilePath)).AsObject;
                var assetsJsonArray = jsonClass["assets"];
                // Only the presence of "assets" is checked. The entries themselves are not
                // validated here.
                if (assetsJsonArray != null)
                {
                    //If we had a valid assets array we are valid
                    return true;
                }
            }

            return false;
        }

        //Load the meta JSON file
        static JSONClass LoadMetaFile(string folder)
        {
            var metaFilePath = Path.Combine(folder, "meta.json");
            if (File.Exists(metaFilePath))
            {
                var jsonString = File.ReadAllText(metaFilePath);
                var jsonClass = JSON.Parse(jsonString).AsObject;

                // Reloading a folder replaces its cached meta. Registry entries from an older meta
                // that are no longer listed remain.
                addonToMetaJSONClass[folder] = jsonClass;

                var assetsJsonArray = jsonClass["assets"].AsArray;
                if (assetsJsonArray != null)
                {
                    foreach (JSONClass node in assetsJsonArray)
                    {
                        var guid = (string)node["GUID"];
                        var assetPath = (string)node["assetPath"];
                        var assetName = (string)node["assetName"];
                        GUIDToAssetPath[guid] = assetPath;
                        GUIDToAddon[guid] = folder;
                        folderAndAssetNameToAssetPath[folder + "/" + assetName] = assetPath;
                    }
                }

                return jsonClass;
            }

            return null;
        }

        //Unload the meta JSON file
        static void UnloadMetaFile(string folder)
        {
            var metaFilePath = Path.Combine(folder, "meta.json");
            if (File.Exists(metaFilePath))
            {
                // The meta is read again from disk, so removal follows the file's current
                // contents. If the file is gone, nothing is removed.
                var jsonString = File.ReadAllText(metaFilePath);
                var jsonClass = JSON.Parse(jsonString).AsObject;

                addonToMetaJSONClass.Remove(folder);

                var assetsJsonArray = jsonClass["assets"].AsArray;
                if (assetsJsonArray != null)
                {
                    foreach (JSONClass node in assetsJsonArray)
                    {
                        var guid = (string)node["GUID"];
                        var assetName = (string)node["assetName"];
                        GUIDToAssetPath.Remove(guid);
                        GUIDToAddon.Remove(guid);
                        folderAndAssetNameToAssetPath.Remove(folder + "/" + assetName);
                    }
                }
            }
        }

        /// <summary>
        /// Return the cached meta JSON data about the addon
        /// </summary>
        public static JSONClass GetAddonMeta(string folder)
        {
            if (addonToMetaJSONClass.TryGetValue(folder, out var result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Return true if the addon folder at least contains one asset bundle and a meta.json file
        /// </summary>
        public static bool IsAddonFolderValid(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return false;

            if (!Directory.Exists(folder))
                return false;

            // GetFiles searches only the top directory, so bundles in subfolders are ignored.
            var bundlePaths = Directory.GetFiles(folder, "*.bundle");
            var bundlePathFound = false;
            foreach (var bundlePath in bundlePaths)
            {
                if (File.Exists(bundlePath))
                {
                    bundlePathFound = true;
                    break;
                }
            }

            return bundlePathFound && IsMetaFileValid(folder);
        }

        //Count all loaded asset bundles in file system.
        //If this differs than the first dictionary, we have a leaked reference
        //If this is the case, call unload on all and resynch up.
        //prevents reloading asset bundles multiple times without properly releasing resources
        private static void SanityCheck()
        {
            // Runs only outside play mode. In play mode the tracking is never reconciled.
            if (Application.isPlaying)
                return;

            // Unity's count includes every loaded bundle, so one loaded outside this class also
            // triggers the reset. Unload(true) destroys assets already loaded from those bundles.
            int loadedBundles = loadedAssetBundles.Count;
            int totalBundlesLoadedCount = 0;
            AssetBundle[] bundles = AssetBundle.GetAllLoadedAssetBundles();
            foreach (var bundle in bundles)
            {
                if (bundle != null)
                    totalBundlesLoadedCount++;
            }

            //If the loaded bundle count doesn't equal the total bundle count we probably have a leaked asset bundle somewhere.
            if (loadedBundles != totalBundlesLoadedCount)
            {
                AssetBundle.UnloadAllAssetBundles(true);
                loadedAssetBundles.Clear();
                assetBundleReferenceCounts.Clear();
                addonToMetaJSONClass.Clear();
                addonToAssetBundles.Clear();
                GUIDToAssetPath.Clear();
                GUIDToAddon.Clear();
                folderAndAssetNameToAssetPath.Clear();
            }
        }

        /// <summary>
        /// Load an addon folder synchronously and cache its assets in the asset registry
        /// </summary>
        public static JSONClass LoadAddon(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return null;

            if (!Directory.Exists(folder))
                return null;            

            SanityCheck();

            // A path already tracked only gains a reference. An untracked path is loaded and
            // starts at 1.
            var bundlePaths = Directory.GetFiles(folder, "*.bundle");
            var bundleFound = false;
            foreach (var bundlePath in bundlePaths)
            {
                //Ensure we haven't already loaded this asset bundle path and we have a proper asset bundle file.
                if (loadedAssetBundles.TryGetValue(bundlePath, out var assetBundle))
                {
                    //If we get here the asset bundle has already been loaded, and so we increment reference counting
                    bundleFound = true;

                    if (assetBundleReferenceCounts.TryGetValue(bundlePath, out var count))
                    {
                        count++;
                        //Have to remove and replace to update count (stupid)
                        assetBundleReferenceCounts.Remove(bundlePath);
                        // Remove then Add is equivalent to setting the indexer.
                        assetBundleReferenceCounts.Add(bundlePath, count);
                    }
                    else
                    {
                        //Should never get here
                        assetBundleReferenceCounts.Add(bundlePath, 1);
                    }
                }
                else
                {
                    //If we get here the asset bundle has not already been loaded, and so we load it normally
                    assetBundle = AssetBundle.LoadFromFile(bundlePath);
                    // LoadFromFile returns null on failure. That path is left untracked and its
                    // addon gets no reference.
                    if (assetBundle != null)
                    {
                        bundleFound = true;

                        loadedAssetBundles.Add(bundlePath, assetBundle);
                        assetBundleReferenceCounts.Add(bundlePath, 1);

                        //Also track asset bundles loaded per addon
                        if (addonToAssetBundles.TryGetValue(folder, out var assetBundles))
                        {
                            assetBundles.Add(assetBundle);
                        }
                        else
                        {
                            assetBundles = new List<AssetBundle>();
                            assetBundles.Add(assetBundle);
                            addonToAssetBundles.Add(folder, assetBundles);
                        }
                    }
                }
            }

            // The meta is registered only if at least one bundle is tracked. Otherwise the
            // folder's GUIDs and names stay unknown.
            return bundleFound ? LoadMetaFile(folder) : null;
        }

        /// <summary>
        /// Asynchronously load an addon asset bundle in a folder
        /// </summary>
        /// <param name="folder"></param>
        public static IEnumerator LoadAddonAsync(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                yield break;

            if (!Directory.Exists(folder))
                yield break;

            SanityCheck();

            var bundlePaths = Directory.GetFiles(folder, "*.bundle");
            foreach (var assetBundlePath in bundlePaths)
            {
                //Ensure we haven't already loaded this asset bundle path and we have a proper asset bundle file.
                if (loadedAssetBundles.TryGetValue(assetBundlePath, out var assetBundle))
                {
                    //If we get here the asset bundle has already been loaded, and so we increment reference counting
                    if (assetBundleReferenceCounts.TryGetValue(assetBundlePath, out var count))
                    {
                        count++;
                        //Have to remove and replace to update count (stupid)
                        assetBundleReferenceCounts.Remove(assetBundlePath);
                        assetBundleReferenceCounts.Add(assetBundlePath, count);
                    }
                    else
                    {
                        //Should never get here
                        assetBundleReferenceCounts.Add(assetBundlePath, 1);
                    }
                }
                else
                {
                    //If we get here the asset bundle has not already been loaded, and so we load it asynchronously
                    var request = AssetBundle.LoadFromFileAsync(assetBundlePath);
                    // Bundles load one after another, one per wait. Tracking for a bundle starts
                    // only after its request completes.
                    yield return request;

                    assetBundle = request.assetBundle;
                    if (assetBundle != null)
                    {
                        loadedAssetBundles.Add(assetBundlePath, assetBundle);
                        assetBundleReferenceCounts.Add(assetBundlePath, 1);

                        //Also track asset bundles loaded per addon
                        if (addonToAssetBundles.TryGetValue(folder, out var assetBundles))
                        {
                            assetBundles.Add(assetBundle);
                        }
                        else
                        {
                            assetBundles = new List<AssetBundle>();
                            assetBundles.Add(assetBundle);
                            addonToAssetBundles.Add(folder, assetBundles);
                        }
                    }
                }
            }

            // Unlike LoadAddon, the meta is registered even when no bundle loaded.
            if (!addonToAssetBundles.ContainsKey(folder))
                addonToAssetBundles.Add(folder, new List<AssetBundle>());
            LoadMetaFile(folder);
        }

        /// <summary>
        /// Returns true if at least one tracked bundle of the folder lost a reference.
        /// </summary>
        public static bool UnloadAddon(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return false;

            if (!Directory.Exists(folder))
                return false;

            var bundlePaths = Directory.GetFiles(folder, "*.bundle");
            bool result = false;
            foreach (var assetBundlePath in bundlePaths)
            {
                //Ensure we haven't already loaded this asset bundle path and we have a proper asset bundle file.
                if (loadedAssetBundles.TryGetValue(assetBundlePath, out var assetBundle))
                {
                    if(assetBundleReferenceCounts.TryGetValue(assetBundlePath, out var count))
                    {
                        count--;
                        if(count == 0)
                        {
                            // Unload(false) frees the bundle but keeps assets already loaded from
                            // it alive.
                            assetBundle.Unload(false);
                            loadedAssetBundles.Remove(assetBundlePath);
                            assetBundleReferenceCounts.Remove(assetBundlePath);

                            //Remove asset bundle from addon tracker
                            if (addonToAssetBundles.TryGetValue(folder, out var assetBundles))
                            {
                                assetBundles.Remove(assetBundle);
                            }

                            //Unload meta file
                            UnloadMetaFile(folder);
                        }
                        else
                        {
                            assetBundleReferenceCounts[assetBundlePath] = count;
                        }

                        result = true;
                    }
                }
            }

            return result;
        }

        public static IEnumerable UnloadAddonAsync(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                yield break;

            if (!Directory.Exists(folder))
                yield break;

            var bundlePaths = Directory.GetFiles(folder, "*.bundle");
            foreach (var assetBundlePath in bundlePaths)
            {
                //Ensure we haven't already loaded this asset bundle path and we have a proper asset bundle file.
                if (loadedAssetBundles.TryGetValue(assetBundlePath, out var assetBundle))
                {
                    if (assetBundleReferenceCounts.TryGetValue(assetBundlePath, out var count))
                    {
                        count--;
                        if (count == 0)
                        {
                            //Wait for the unload async operation to complete
                            var request = assetBundle.UnloadAsync(false);
                            // The bundle stays in the registries until the unload completes.
                            yield return request;

                            loadedAssetBundles.Remove(assetBundlePath);
                            assetBundleReferenceCounts.Remove(assetBundlePath);

                            //Remove asset bundle from addon tracker
                            if (addonToAssetBundles.TryGetValue(folder, out var assetBundles))
                            {
                                assetBundles.Remove(assetBundle);
                            }

                            //Unload meta file
                            UnloadMetaFile(folder);
                        }
                        else
                        {
                            assetBundleReferenceCounts[assetBundlePath] = count;
                        }
                    }
                }

                assetBundle = null;
            }
        }

        /// <summary>
        /// Can an asset be loaded with this GUID in any of the loaded addon asset bundles?
        /// </summary>
        public static bool CanLoadAsset(string GUID)
        {
            // The stored meta assetPath is compared exactly against GetAllAssetNames, which Unity
            // returns as lowercase project paths. The meta must use that same form.
            if (GUIDToAssetPath.TryGetValue(GUID, out var assetName) && GUIDToAddon.TryGetValue(GUID, out var addonFolder))
            {
                // The addon folder must have an entry in addonToAssetBundles; the indexer is used
                // without a check.
                foreach (var assetBundle in addonToAssetBundles[addonFolder])
                {
                    if (assetBundle != null)
                    {
                        var assetNames = assetBundle.GetAllAssetNames();
                        foreach (var name in assetNames)
                        {
                            if (name == assetName)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Load asset synchronously with a specific GUID from an addon folder, must have done a successful LoadAddon call before this
        /// </summary>
        public static Object LoadAsset(string GUID)
        {
            if (string.IsNullOrEmpty(GUID))
                return null;

            if (GUIDToAssetPath.TryGetValue(GUID, out var assetName) && GUIDToAddon.TryGetValue(GUID, out var addonFolder))
            {
                foreach (var assetBundle in addonToAssetBundles[addonFolder])
                {
                    if (assetBundle != null)
                    {
                        var assetNames = assetBundle.GetAllAssetNames();
                        foreach (var name in assetNames)
                        {
                            if (name == assetName)
                            {
                                // A failed load is logged and the scan continues through the
                                // remaining names and bundles before null is returned.
                                var asset = assetBundle.LoadAsset<Object>(assetName);
                                if (asset != null)
                                {
                                    return asset;
                                }
                                else
                                {
                                    Debug.LogError("Failed to load asset " + assetName + " in asset bundle " + assetBundle.name + " in addon " + addonFolder);
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Load asset synchronously with a specific name from an addon package folder, must have done a successful LoadAddon call before this
        /// </summary>
        public static Object LoadAsset(string folder, string assetName)
        {
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(assetName))
                return null;

            // Built the same way as in LoadMetaFile, so folder must match the string used at load.
            var addonAndAssetName = folder + "/" + assetName;
            if (folderAndAssetNameToAssetPath.TryGetValue(addonAndAssetName, out var assetPath))
            {
                foreach (var assetBundle in addonToAssetBundles[folder])
                {
                    if (assetBundle != null)
                    {
                        var assetNames = assetBundle.GetAllAssetNames();
                        foreach (var name in assetNames)
                        {
                            if (name == assetPath)
                            {
                                var asset = assetBundle.LoadAsset<Object>(assetPath);
                                if (asset != null)
                                {
                                    return asset;
                                }
                                else
                                {
                                    Debug.LogError("Failed to load asset " + assetPath + " in asset bundle " + assetBundle.name + " in addon " + folder);
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Asynchronously load an asset with a specific GUID from an addon folder, must have done a successful LoadAddon call before this
        /// </summary>
        /// <param name="GUID"></param>
        public static AssetBundleRequest LoadAssetAsync(string GUID)
        {
            if (string.IsNullOrEmpty(GUID))
                return null;

            if (GUIDToAssetPath.TryGetValue(GUID, out var assetPath) && GUIDToAddon.TryGetValue(GUID, out var addonFolder))
            {
                foreach (var assetBundle in addonToAssetBundles[addonFolder])
                {
                    if (assetBundle != null)
                    {
                        var assetNames = assetBundle.GetAllAssetNames();
                        foreach (var name in assetNames)
                        {
                            if (name == assetPath)
                            {
                                //Start loading the asset asynchronously from the given folder
                                return assetBundle.LoadAssetAsync<Object>(assetPath);
                            }
                        }
                    }
                }
            }

            return null;
        }

        //Debug report on state of this static class
        public static void Report()
        {
            foreach (var kv in loadedAssetBundles)
            {
                if (kv.Value != null)
                {
                    Debug.Log("Loaded tracked asset bundle: " + kv.Key + " " + kv.Value.name);
                }
            }

            var result = AssetBundle.GetAllLoadedAssetBundles();
            foreach (var bundle in result)
            {
                Debug.Log("Loaded asset bundle : " + bundle.name);
            }
        }

        //Call to destroy all loaded asset bundles and data tracked.
        public static void Panic()
        {
            foreach (var kv in loadedAssetBundles)
            {
                if (kv.Value != null)
                    kv.Value.Unload(true);
            }
            // Tracked bundles go first, then every bundle Unity has loaded, including ones not
            // tracked here. Unload(true) also destroys assets loaded from them.
            AssetBundle.UnloadAllAssetBundles(true);

            loadedAssetBundles.Clear();
            assetBundleReferenceCounts.Clear();
            addonToMetaJSONClass.Clear();
            addonToAssetBundles.Clear();
            GUIDToAssetPath.Clear();
            GUIDToAddon.Clear();
            folderAndAssetNameToAssetPath.Clear();
        }
    }
}
