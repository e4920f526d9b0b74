/*
 * Builds a catalogue of add-on assets by scanning every meta.json under the Addons directory, and
 * uses it to load environment scenes and spawn add-on objects. LoadAllAddonMetaData fills the
 * metadata lookups and the attachment index. It also creates one controllable per environment (a
 * toggle) and per figure or object (an action), then hands them to RebuildControllablesFrom.
 * Environment toggles and the unload action route into the LoadEnvironment and UnloadEnvironment
 * methods, whose interactive variants first record an undo state change. Each variant then
 * detaches the old scene's containers, asks sceneLoader for the change and re-syncs the toggles in
 * a completion callback. WatchForReloadRequest polls a flag each frame and rebuilds the catalogue
 * around a temporary save of the current scene.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using TMPro;
using UltimateCore;
using UltimatePhysicsRig;
using UltimateControl;
using UltimateUtilities;

namespace SOLVEREN
{
	public class AddonManagerControllablesSet : ControllablesSet, IGlobalInteractivePhysicsObject
	{
		/// <summary>
		/// Set in Awake and cleared in OnDestroy; it holds whichever instance awoke last.
		/// </summary>
		public static AddonManagerControllablesSet singleton;

		public SceneLoaderFromGUID sceneLoader;
		public PrefabLoaderMaster prefabLoaderMaster;
		public AddonCapableRootControllablesSetContainer rootControllablesSetContainer;
		public ControllablesSetContainer environmentControllablesSetContainer;
        public LoadSaveControllablesSet loadSaveControllablesSet;
        /// <summary>
        /// File path of a saved scene, loaded only after the first metadata pass, and only if
        /// loadSaveControllablesSet is assigned and the file exists.
        /// </summary>
        public string loadSceneAfterInit;
        /// <summary>
        /// One toggle per Environment asset, cleared and refilled on every metadata pass;
        /// SyncEnvironmentParams turns on only the toggles whose Id equals sceneLoader.GUID.
        /// </summary>
        protected List<ParamToggleItem> environmentsParams = new List<ParamToggleItem>();
        /// <summary>
        /// Created on the first metadata pass and reused on reloads, so the same read-only param
        /// object stays registered.
        /// </summary>
        protected ParamString loadedEnvironmentGUID;
        protected ParamString loadedEnvironmentDisplayName;

        /// <summary>
        /// Keyed by compatibility ID; the same AddonMetaData object is added once per ID it lists,
        /// and AddonMetaData has no equality override, so the set compares references.
        /// </summary>
        protected Dictionary<string, HashSet<AddonMetaData>> attachmentReceiverCompatibilityIDToAttachments = new Dictionary<string, HashSet<AddonMetaData>>();
		/// <summary>
		/// Keyed by asset GUID; when a GUID repeats, the entry read last replaces the earlier one.
		/// </summary>
		protected Dictionary<string, AddonMetaData> guidToAddonMetaData = new Dictionary<string, AddonMetaData>();
		/// <summary>
		/// Each asset is stored here under two keys, the versioned
		/// "creator/addonName/addonVersion/assetName" and the versionless
		/// "creator/addonName/assetName".
		/// </summary>
		protected Dictionary<string, AddonMetaData> assetToAddonMetaData = new Dictionary<string, AddonMetaData>();
        /// <summary>
        /// Working list for one metadata pass: the two loaded-environment params followed by every
        /// toggle and action built from the meta files.
        /// </summary>
        protected List<Controllable> controllables = new List<Controllable>();
        /// <summary>
        /// Written by CreateAddonGameObjectAndAutoLoadAttachmentsInteractive and read by its
        /// completion callback; it holds only the most recently started interactive creation.
        /// </summary>
        protected AddAddonGameObjectStateChange addAddonGameObjectStateChange;
        /// <summary>
        /// Polled once per frame by WatchForReloadRequest; several TriggerMetaDataReload calls
        /// before the next poll lead to a single reload.
        /// </summary>
        protected bool needsReload;
        protected override bool ShouldCreateActiveParamsGroup { get { return true; } }

        /// <summary>
        /// One entry per asset listed in a meta.json file; autoLoad is only read for Attachment
        /// assets, whose group is rewritten to start with their category.
        /// </summary>
        public class AddonMetaData
		{
            public string GUID;
			public string thumbnailGUID;
			public string creator;
			public string addonName;
			public string addonVersion;
			public string assetName;
			public string displayName;
			public string category;
			public string group;
			public string[] tags;
			public bool autoLoad;
		}

        /// <summary>
        /// Returns no state change; environment and object changes record their own state changes
        /// through GlobalPhysicsUndoManager.InstantChange.
        /// </summary>
        public StateChange BeginGlobalInteractivePhysicsChange()
        {
            return null;
        }

        public StateChange EndGlobalInteractivePhysicsChange(StateChange stateChange, bool forceStateChange)
        {
            return null;
        }

        /// <summary>
        /// Listener for user-driven toggle changes: turning a toggle on loads the scene named by
        /// that toggle's Id, and turning it off unloads the current scene, both with an undo
        /// record.
        /// </summary>
        protected void OnEnvironmentParamChangedInteractive(ParamBool param)
        {
            if (param.Value)
            {
                LoadEnvironmentInteractive((param as Controllable).Id);
            }
            else
            {
                UnloadEnvironmentInteractive();
            }
        }

        /// <summary>
        /// Same routing as the interactive handler, but without any undo record.
        /// </summary>
        protected void OnEnvironmentParamChangedNonInteractive(ParamBool param)
        {
            if (param.Value)
            {
                LoadEnvironment((param as Controllable).Id);
            }
            else
            {
                UnloadEnvironment();
            }
        }

        /// <summary>
        /// Makes the toggles and the two read-only params reflect sceneLoader.GUID, writing through
        /// ValueNoCallback rather than Value. After an unload no toggle matches, so all toggles go
        /// off and the display name becomes empty.
        /// </summary>
        protected void SyncEnvironmentParams()
        {
            string displayName = "";
            foreach(ParamToggleItem envParam in environmentsParams)
            {
                if((envParam as Controllable).Id == sceneLoader.GUID)
                {
                    envParam.ValueNoCallback = true;
                    displayName = (envParam as Controllable).DisplayName;
                }
                else
                    envParam.ValueNoCallback = false;
            }
            loadedEnvironmentGUID.ValueNoCallback = sceneLoader.GUID;
            loadedEnvironmentDisplayName.ValueNoCallback = displayName;
        }

        public string LoadedEnvironmentGUID
        {
            get
            {
                return loadedEnvironmentGUID.Value;
            }
        }

        public string LoadedEnvironmentDisplayName
        {
            get
            {
                return loadedEnvironmentDisplayName.Value;
            }
        }

        /// <summary>
        /// Completion callback for sceneLoader.LoadScene. It re-syncs the toggles, hangs each root
        /// container of the new scene under environmentControllablesSetContainer, and has every set
        /// that still has no container search for one.
        /// </summary>
        protected internal void OnSceneLoaded(SceneLoader loader)
        {
			SyncEnvironmentParams();

			var rootGameObjects = loader.RootGameObjects;
			if (rootGameObjects != null)
			{
				foreach (var rootGO in rootGameObjects)
				{
					var cset = rootGO.GetComponent<ControllablesSetContainer>();
					if (cset != null)
						cset.Container = environmentControllablesSetContainer;

					// The true argument includes inactive objects, and the search also covers
					// components on rootGO itself, so a root set that was just given a container
					// is skipped.
					var childCSets = rootGO.GetComponentsInChildren<ControllablesSet>(true);
					foreach (var childCSet in childCSets)
					{
						if (childCSet.Container == null)
							childCSet.SearchForContainer();
					}
				}
			}
        }

		/// <summary>
		/// Reverse of OnSceneLoaded: it unhooks each root container from its parent container
		/// before the loader deactivates the scene. Every load and unload path calls this before
		/// starting.
		/// </summary>
		protected void DeactivateSceneObjects(SceneLoader loader)
		{
			var rootGameObjects = loader.RootGameObjects;
			if (rootGameObjects != null)
			{
				foreach (var rootGO in rootGameObjects)
				{
					var cset = rootGO.GetComponent<ControllablesSetContainer>();
					if (cset != null)
						cset.Container = null;
				}
			}
			loader.DeactivateSceneObjects();
		}

		// Load Environment
		public delegate void OnEnvironmentLoaded(string GUID);

		/// <summary>
		/// Returns false and logs an error while a load or unload is running, and then records
		/// nothing. Otherwise it records a LoadSceneStateChange from the current GUID to the
		/// requested one before the load starts.
		/// </summary>
		public bool LoadEnvironmentInteractive(string GUID)
		{
			if (!sceneLoader.IsLoadingOrUnloading())
			{
				// The state change captures sceneLoader.GUID before LoadScene replaces it.
				LoadSceneStateChange snap = new LoadSceneStateChange(this, sceneLoader, sceneLoader.GUID, GUID);
				GlobalPhysicsUndoManager.InstantChange(this, snap);
				DeactivateSceneObjects(sceneLoader);
				sceneLoader.LoadScene(GUID, OnSceneLoaded);
				return true;
			}
			else
			{
				Debug.LogError("Already loading a scene! Please wait...");
				return false;
			}
		}

		/// <summary>
		/// Same as the interactive version but records no undo state change.
		/// </summary>
		public bool LoadEnvironment(string GUID)
		{
			if (!sceneLoader.IsLoadingOrUnloading())
			{
				DeactivateSceneObjects(sceneLoader);
				sceneLoader.LoadScene(GUID, OnSceneLoaded);
                return true;
            }
			else
			{
				Debug.LogError("Already loading a scene! Please wait...");
				return false;
			}
		}

        /// <summary>
        /// Runs OnSceneLoaded first and then the caller's callback, which receives the requested
        /// GUID.
        /// </summary>
        public bool LoadEnvironment(string GUID, OnEnvironmentLoaded onEnvironmentLoaded)
		{
            if (!sceneLoader.IsLoadingOrUnloading())
            {
                DeactivateSceneObjects(sceneLoader);
                sceneLoader.LoadScene(GUID, (SceneLoader loader) =>
                {
                    OnSceneLoaded(loader);
                    if (onEnvironmentLoaded != null)
                        onEnvironmentLoaded(GUID);
                }
                );
                return true;
            }
            else
			{
				Debug.LogError("Already loading a scene! Please wait...");
				return false;							
			}
		}

		/// <summary>
		/// Coroutine wrapper: when LoadEnvironment returns false because a load is already running,
		/// nothing was started and it ends at once. Otherwise it yields one frame at a time until
		/// the completion callback sets completed.
		/// </summary>
		public IEnumerator LoadEnvironmentAsync(string GUID)
		{
			bool completed = false;
            var needsWait = LoadEnvironment(GUID, (string loadedGUID) =>
            {
				completed = true;
			});

			if(needsWait)
			{
				while(!completed)
                    yield return null;
            }
		}

        /// <summary>
        /// Passes the caller's callback to LoadScene in place of OnSceneLoaded, so toggle syncing
        /// and container hookup happen only if that callback does them.
        /// </summary>
        protected internal bool LoadEnvironment(string GUID, SceneLoader.OnSceneLoaded sceneLoadedCallback)
        {
            if (!sceneLoader.IsLoadingOrUnloading())
            {
                DeactivateSceneObjects(sceneLoader);
                sceneLoader.LoadScene(GUID, sceneLoadedCallback);
                return true;
            }
            else
            {
                Debug.LogError("Already loading a scene! Please wait...");
                return false;
            }
        }

        /// <summary>
        /// Completion callback for unloads; with no scene loaded the sync turns every environment
        /// toggle off.
        /// </summary>
        protected internal void OnSceneUnloaded(SceneLoader loader)
        {
			SyncEnvironmentParams();
        }

		/// <summary>
		/// Returns false without logging when sceneLoader.GUID is null. Otherwise it records a
		/// state change toward a null GUID, which stands for no environment, before unloading.
		/// </summary>
		public bool UnloadEnvironmentInteractive()
		{
			if (!sceneLoader.IsLoadingOrUnloading())
			{
				if (sceneLoader.GUID == null)
					return false;
				LoadSceneStateChange snap = new LoadSceneStateChange(this, sceneLoader, sceneLoader.GUID, null);
				GlobalPhysicsUndoManager.InstantChange(this, snap);
				DeactivateSceneObjects(sceneLoader);
				sceneLoader.UnloadScene(OnSceneUnloaded);
				return true;
			}
			else
			{
				Debug.LogError("Already loading a scene! Please wait...");
				return false;
			}
		}

		/// <summary>
		/// Same checks as the interactive version, without the undo record.
		/// </summary>
		public bool UnloadEnvironment()
		{
			if (!sceneLoader.IsLoadingOrUnloading())
			{
				if (sceneLoader.GUID == null)
					return false;
				DeactivateSceneObjects(sceneLoader);
				sceneLoader.UnloadScene(OnSceneUnloaded);
				return true;
			}
			else
			{
				Debug.LogError("Already loading a scene! Please wait...");
				return false;
			}
		}

        public delegate void OnEnvironmentUnloaded();

        public bool UnloadEnvironment(OnEnvironmentUnloaded onEnvironmentUnloaded)
        {
            if (!sceneLoader.IsLoadingOrUnloading())
            {
                // Unlike the other unload methods, an empty GUID also counts as nothing loaded
                // here.
                if (string.IsNullOrEmpty(sceneLoader.GUID))
                    return false;
                DeactivateSceneObjects(sceneLoader);
                sceneLoader.UnloadScene((SceneLoader loader) => 
                {
                    OnSceneUnloaded(loader);
                    if (onEnvironmentUnloaded != null)
                        onEnvironmentUnloaded();
                }
                );
                return true;
            }
            else
            {
                Debug.LogError("Already loading a scene! Please wait...");
                return false;
            }
        }

        /// <summary>
        /// Ends immediately when UnloadEnvironment returns false (busy or nothing loaded);
        /// otherwise it yields each frame until the unload callback fires.
        /// </summary>
        public IEnumerator UnloadEnvironmentAsync()
        {
            bool completed = false;
            var needsWait = UnloadEnvironment(() =>
            {
                completed = true;
            });
            if (needsWait)
            {
                while (!completed)
                    yield return null;
            }
        }

        // Create AddonGameObject
        public delegate void OnAddonGameObjectCreated(AddonGameObject addonGameObject);

        /// <summary>
        /// Completion callback for plain creation. Results that are null or not an AddonGameObject
        /// are left untouched. Otherwise the object goes under rootControllablesSetContainer, gets
        /// its add-on info when the GUID is catalogued, and gets a container component linked to
        /// the root and asked for UI visibility. Attachments are only rebuilt if an
        /// AttachmentsControllablesSet is already present.
        /// </summary>
        protected internal void CompleteCreateAddonGameObject(string GUID, AddonObject addonObject)
        {
            if (addonObject != null && addonObject is AddonGameObject)
            {
                addonObject.transform.SetParent(rootControllablesSetContainer.transform);

                AddonMetaData addonMetaData;
                if (guidToAddonMetaData.TryGetValue(GUID, out addonMetaData))
                {
                    addonObject.FillAddonInfo(addonMetaData.assetName, addonMetaData.displayName, addonMetaData.creator, addonMetaData.addonName, addonMetaData.addonVersion);
                }

                // The container component is added when the prefab lacks one, so every accepted
                // object ends up linked to the root container.
                AddonGameObjectControllablesSetContainer containerSet = addonObject.GetComponent<AddonGameObjectControllablesSetContainer>();
                if (containerSet == null)
                    containerSet = addonObject.gameObject.AddComponent<AddonGameObjectControllablesSetContainer>();
                if (containerSet != null)
                {
                    containerSet.Container = rootControllablesSetContainer;
					containerSet.RequestUIVisibility();
				}

                AddonGameObject addonGameObject = addonObject as AddonGameObject;

                if (addonGameObject.AttachmentReceivers != null && addonGameObject.AttachmentReceivers.Count > 0)
                {
                    AttachmentsControllablesSet attachmentsControllablesSet = addonObject.GetComponent<AttachmentsControllablesSet>();
                    if (attachmentsControllablesSet != null)
                        attachmentsControllablesSet.RebuildAttachments();
                }
            }          
        }

        /// <summary>
        /// Differs from CompleteCreateAddonGameObject in three ways: it adds an
        /// AttachmentsControllablesSet when the object has receivers but no such component, it
        /// calls AutoLoadAttachments after the rebuild, and it does not call RequestUIVisibility.
        /// </summary>
        protected internal void CompleteCreateAddonGameObjectAndAutoLoadAttachments(string GUID, AddonObject addonObject)
        {
            if (addonObject != null && addonObject is AddonGameObject)
            {
                addonObject.transform.SetParent(rootControllablesSetContainer.transform);

                AddonMetaData addonMetaData;
                if(guidToAddonMetaData.TryGetValue(GUID, out addonMetaData))
                {
                    addonObject.FillAddonInfo(addonMetaData.assetName, addonMetaData.displayName, addonMetaData.creator, addonMetaData.addonName, addonMetaData.addonVersion);
                }

                AddonGameObjectControllablesSetContainer containerSet = addonObject.GetComponent<AddonGameObjectControllablesSetContainer>();
                if (containerSet == null)
                    containerSet = addonObject.gameObject.AddComponent<AddonGameObjectControllablesSetContainer>();
                if (containerSet != null)
                {
                    containerSet.Container = rootControllablesSetContainer;
				}

                AddonGameObject addonGameObject = addonObject as AddonGameObject;

                if (addonGameObject.AttachmentReceivers != null && addonGameObject.AttachmentReceivers.Count > 0)
                {
                    AttachmentsControllablesSet attachmentsControllablesSet = addonObject.GetComponent<AttachmentsControllablesSet>();
                    if(attachmentsControllablesSet == null)
                        attachmentsControllablesSet = addonObject.gameObject.AddComponent<AttachmentsControllablesSet>();
                    // RebuildAttachments runs before AutoLoadAttachments.
                    attachmentsControllablesSet.RebuildAttachments();
                    attachmentsControllablesSet.AutoLoadAttachments();
                }
            }          
        }

        /// <summary>
        /// SetContainer runs before the completion step, so it receives the container component
        /// only if the prefab already had one; SetContainerPath runs afterwards, once the object
        /// sits under rootControllablesSetContainer.
        /// </summary>
        protected void CompleteCreateAddonGameObjectAndAutoLoadAttachmentsInteractive(string GUID, AddonObject addonObject)
        {
			addAddonGameObjectStateChange.SetContainer(addonObject.GetComponent<AddonGameObjectControllablesSetContainer>());
            CompleteCreateAddonGameObjectAndAutoLoadAttachments(GUID, addonObject);
			addAddonGameObjectStateChange.SetContainerPath();
		}

        /// <summary>
        /// The state change is created and recorded before the instance exists, because creation
        /// finishes later in the prefab loader's callback, which fills in the container.
        /// </summary>
        public void CreateAddonGameObjectAndAutoLoadAttachmentsInteractive(string GUID)
        {
            addAddonGameObjectStateChange = new AddAddonGameObjectStateChange(this, GUID);
            GlobalPhysicsUndoManager.InstantChange(this, addAddonGameObjectStateChange);
            prefabLoaderMaster.CreateObjectInstance(GUID, CompleteCreateAddonGameObjectAndAutoLoadAttachmentsInteractive);
        }

		public void CreateAddonGameObjectAndAutoLoadAttachments(string GUID)
		{
			prefabLoaderMaster.CreateObjectInstance(GUID, CompleteCreateAddonGameObjectAndAutoLoadAttachments);			
		}

		/// <summary>
		/// The caller's callback runs after the completion step and receives null when the created
		/// object is not an AddonGameObject.
		/// </summary>
		public void CreateAddonGameObject(string GUID, Vector3 position, Quaternion rotation, OnAddonGameObjectCreated onAddonGameObjectCreated)
		{
			prefabLoaderMaster.CreateObjectInstance(GUID, position, rotation, (string assetGUID, AddonObject addonObject)=> 
			{
				CompleteCreateAddonGameObject(assetGUID, addonObject);
				if(onAddonGameObjectCreated != null)
					onAddonGameObjectCreated(addonObject as AddonGameObject);
			});		
		}

        public void CreateAddonGameObjectAndAutoLoadAttachments(string GUID, Vector3 position, Quaternion rotation, OnAddonGameObjectCreated onAddonGameObjectCreated)
        {
            prefabLoaderMaster.CreateObjectInstance(GUID, position, rotation, (string assetGUID, AddonObject addonObject) =>
            {
                CompleteCreateAddonGameObjectAndAutoLoadAttachments(assetGUID, addonObject);
                if (onAddonGameObjectCreated != null)
                    onAddonGameObjectCreated(addonObject as AddonGameObject);
            }
            );
        }

        /// <summary>
        /// Unlike the environment wrappers there is no busy check, so this coroutine always waits
        /// for the creation callback before ending.
        /// </summary>
        public IEnumerator CreateAddonGameObjectAsync(string GUID, Vector3 position, Quaternion rotation, OnAddonGameObjectCreated onAddonGameObjectCreated)
        {
            bool completed = false;
            CreateAddonGameObject(GUID, position, rotation, (AddonGameObject addonGameObject) =>
            {
                completed = true;
                if (onAddonGameObjectCreated != null)
                    onAddonGameObjectCreated(addonGameObject);
            }
            );
            while (!completed)
                yield return null;
        }

        public void ResetSpawnLocation()
        {
            prefabLoaderMaster.ResetSpawnLocation();
        }

        /// <summary>
        /// Looks up the receiver's FullCompatibilityID and returns the stored set itself, so
        /// changes made by the caller alter the index; returns null when no attachment lists that
        /// ID.
        /// </summary>
        public HashSet<AddonMetaData> GetCompatibleAttachments(AttachmentReceiver attachmentReceiver)
		{
            HashSet<AddonMetaData> addonMetaDatas;
            if (attachmentReceiverCompatibilityIDToAttachments.TryGetValue(attachmentReceiver.FullCompatibilityID, out addonMetaDatas))
                return addonMetaDatas;
            else
                return null;
		}

		/// <summary>
		/// True only for GUIDs read in the latest metadata pass; during a reload the lookup is
		/// cleared and refills file by file.
		/// </summary>
		public bool IsValidAddon(string GUID)
		{
			return guidToAddonMetaData.ContainsKey(GUID);
		}

		public AddonMetaData GetAddonMetaData(string GUID)
		{
			AddonMetaData addonMetaData;
			if (guidToAddonMetaData.TryGetValue(GUID, out addonMetaData))
				return addonMetaData;
			else
				return null;
		}

		/// <summary>
		/// Builds the versioned key, for example creator "A", addon "B", version "1", asset "C"
		/// gives "A/B/1/C".
		/// </summary>
		public AddonMetaData GetAddonMetaData(string creator, string addonName, string addonVersion, string assetName)
		{
			string key = creator + "/" + addonName + "/" + addonVersion + "/" + assetName;
			AddonMetaData addonMetaData;
			if (assetToAddonMetaData.TryGetValue(key, out addonMetaData))
				return addonMetaData;
			else
				return null;
		}

		/// <summary>
		/// Versionless key, for example "A/B/C". Of several versions of the same asset, it holds
		/// the one read last.
		/// </summary>
		public AddonMetaData GetAddonMetaData(string creator, string addonName, string assetName)
		{
			string key = creator + "/" + addonName + "/" + assetName;
			AddonMetaData addonMetaData;
			if (assetToAddonMetaData.TryGetValue(key, out addonMetaData))
				return addonMetaData;
			else
				return null;
		}

        /// <summary>
        /// Depth-first search that collects files named exactly meta.json in each directory before
        /// descending. Directory.GetFiles throws DirectoryNotFoundException if the starting
        /// directory is missing. The read order, and so which duplicate wins, follows the order the
        /// Directory calls return.
        /// </summary>
        protected void FindAllAddonMetaFiles(string currentDirectory, List<string> metaFiles)
        {
            foreach (string filePath in Directory.GetFiles(currentDirectory, "meta.json"))
            {
                metaFiles.Add(filePath);
            }

            foreach (string currentDir in Directory.GetDirectories(currentDirectory))
            {
                FindAllAddonMetaFiles(currentDir, metaFiles);
            }
        }

        /// <summary>
        /// Builds extra browse paths for a controllable. For group "Figures/Heroes/Red" and creator
        /// "X" it returns "By Creator/X", "All/Figures/Heroes/Red", "By
        /// Creator/X/Figures/Heroes/Red", "All/Figures", "By Creator/X/Figures",
        /// "All/Figures/Heroes" and "By Creator/X/Figures/Heroes". Creator-based paths are skipped
        /// when creator is empty.
        /// </summary>
        protected List<string> GetAltGroupNames(string group, string creator)
        {
            List<string> alt = new List<string>();
            if (!string.IsNullOrEmpty(creator))
                alt.Add("By Creator/" + creator);
            if (!string.IsNullOrEmpty(group))
            {
                alt.Add("All/" + group);
                if (!string.IsNullOrEmpty(creator))
                    alt.Add("By Creator/" + creator + "/" + group);
                // The loop stops one short of the last component because the full group path was
                // already added above.
                var groupComponents = group.Split('/');
                if (groupComponents.Length > 1)
                {
                    string joinedGroup = "";
                    for (int i = 0; i < (groupComponents.Length - 1); i++)
                    { 
                        if (joinedGroup != "")
                            joinedGroup += "/" + groupComponents[i];
                        else
                            joinedGroup = groupComponents[i];

                        alt.Add("All/" + joinedGroup);
                        if (!string.IsNullOrEmpty(creator))
                            alt.Add("By Creator/" + creator + "/" + joinedGroup);
                    }
                }
            }
            return alt;
        }

        /// <summary>
        /// Waits for Addressables, clears every lookup, reads all meta files, then rebuilds the
        /// controllables and re-syncs the toggles. Because it yields between files, lookups seen by
        /// other code during the pass are partial. The saved scene in loadSceneAfterInit is loaded
        /// only when isReload is false.
        /// </summary>
        protected IEnumerator LoadAllAddonMetaData(bool isReload = false)
        {
            yield return AddressablesManager.WaitForInitialized();

            // Clearing first drops assets whose files were removed since the last pass.
            guidToAddonMetaData.Clear();
            assetToAddonMetaData.Clear();
            controllables.Clear();
            environmentsParams.Clear();
            attachmentReceiverCompatibilityIDToAttachments.Clear();

            // Both params are created once and marked never interactable, so they only display the
            // loaded environment.
            if (loadedEnvironmentGUID == null)
            {
                loadedEnvironmentGUID = new ParamString(this, "loadedEnvironmentGUID", "Loaded Environment", "Loaded Environment GUID", "", "", Controllable.LevelOption.Novice);
                (loadedEnvironmentGUID).SetNeverInteractable();
            }
            controllables.Add(loadedEnvironmentGUID);

            if (loadedEnvironmentDisplayName == null)
            {
                loadedEnvironmentDisplayName = new ParamString(this, "loadedEnvironmentDisplayName", "Loaded Environment", "Loaded Environment Name", "", "", Controllable.LevelOption.Novice);
                (loadedEnvironmentDisplayName).SetNeverInteractable();
            }
            controllables.Add(loadedEnvironmentDisplayName);


            List<string> metaFiles = new List<string>();
            FindAllAddonMetaFiles("Addons", metaFiles);
            // Yields a frame after the directory scan and before parsing starts.
            yield return null;
            foreach (var metaFile in metaFiles)
            {
                string jsonFile = File.ReadAllText(metaFile);
                Debug.Log("Reading meta file " + metaFile);
                var jsonClass = JSON.Parse(jsonFile).AsObject;
                string creator = (string)(jsonClass["creator"]);
                string addonName = (string)(jsonClass["addonName"]);
                string addonVersion = (string)(jsonClass["addonVersion"]);
                var assets = jsonClass["assets"].AsArray;
                foreach (JSONClass asset in assets)
                {
                    string type = (string)(asset["type"]);
                    string GUID = (string)(asset["GUID"]);
                    string assetName = (string)(asset["assetName"]);
                    string thumbnailGUID = (string)(asset["thumbnailGUID"]);
                    string displayName = (string)(asset["displayName"]);
                    string category = (string)(asset["category"]);
                    if (category == "Material References Set")
                        category = "Skin";
                    string subCategory = (string)(asset["subCategory"]);
                    string group = (string)(asset["group"]);
                    // A missing group becomes "" so the prefix rules below can test it against the
                    // empty string.
                    if (group == null)
                        group = "";
                    // tags stays null when the asset has no tags array.
                    var jsonArray = asset["tags"].AsArray;
                    string[] tags = null;
                    if (jsonArray != null)
                    {
                        List<string> tagsList = new List<string>();
                        foreach (var tagObj in jsonArray)
                        {
                            tagsList.Add((string)tagObj);
                        }
                        tags = tagsList.ToArray();
                    }
                    AddonMetaData addonMetaData = new AddonMetaData();
                    addonMetaData.GUID = GUID;
                    addonMetaData.thumbnailGUID = thumbnailGUID;
                    addonMetaData.creator = creator;
                    addonMetaData.addonName = addonName;
                    addonMetaData.addonVersion = addonVersion;
                    addonMetaData.assetName = assetName;
                    addonMetaData.displayName = displayName;
                    addonMetaData.category = category;
                    addonMetaData.tags = tags;
                    addonMetaData.group = group;

                    // A repeated GUID or asset key (another version of the same add-on) replaces
                    // the entry read before it.
                    guidToAddonMetaData[GUID] = addonMetaData;

                    string toKey = creator + "/" + addonName + "/" + addonVersion + "/" + assetName;
                    assetToAddonMetaData[toKey] = addonMetaData;
                    // The versionless key is overwritten by each later version of the same asset,
                    // so it points to the version read last.
                    toKey = creator + "/" + addonName + "/" + assetName;
                    assetToAddonMetaData[toKey] = addonMetaData;

                    // Environments get the group prefix "Environments" and a toggle identified by
                    // the asset GUID. Interactive changes go to
                    // OnEnvironmentParamChangedInteractive, which records its own
                    // LoadSceneStateChange.
                    if (type == "Environment")
                    {
                        Debug.Log("Found Environment " + displayName + " with GUID " + GUID);
                        if (group == "")
                            group = "Environments";
                        else
                            group = "Environments/" + group;
                        ParamToggleItem paramToggle = new ParamToggleItem(this, GUID, "LoadedEnvironment", displayName, false, creator, addonVersion, "Environment", thumbnailGUID, "All", GetAltGroupNames(group, creator));
                        paramToggle.useCustomInteractiveUndo = true;
                        paramToggle.OnValueChangedInteractive.AddListener(OnEnvironmentParamChangedInteractive);
                        paramToggle.OnValueChangedNonInteractive.AddListener(OnEnvironmentParamChangedNonInteractive);
                        environmentsParams.Add(paramToggle);
                        controllables.Add(paramToggle);
                    }
                    else if (type == "Figure")
                    {                       
                        Debug.Log("Found Figure " + displayName + " with GUID " + GUID);
                        if (group == "")
                            group = "Figures";
                        else
                            group = "Figures/" + group;
                        // The GUID captured by both listeners is declared inside the loop, so each
                        // action spawns its own asset; the interactive listener also records an
                        // AddAddonGameObjectStateChange.
                        ActionItem actionItem = new ActionItem(this, "Add " + GUID, "AddFigure", "Add " + displayName, creator, addonVersion, "Figure", thumbnailGUID, "All", GetAltGroupNames(group, creator));
						actionItem.useCustomInteractiveUndo = true;
                        // Add with autoLoad attachments interactive
                        actionItem.OnTriggeredNonInteractive.AddListener((Action action)=> 
                        {
                            CreateAddonGameObjectAndAutoLoadAttachments(GUID);
                        });
                        actionItem.OnTriggeredInteractive.AddListener((Action action)=> 
                        {
                            CreateAddonGameObjectAndAutoLoadAttachmentsInteractive(GUID);
                        });
                        controllables.Add(actionItem);
                    }
                    else if (type == "AddonGameObject")
                    {
                        // Handled the same way as figures; only the group root, the action name
                        // and the category label differ.
                        Debug.Log("Found AddonGameObject " + displayName + " with GUID " + GUID);
                        if (group == "")
                            group = "Objects";
                        else
                            group = "Objects/" + group;
                        ActionItem actionItem = new ActionItem(this, "Add " + GUID, "AddAddonGameObject", "Add " + displayName, creator, addonVersion, "Object", thumbnailGUID, "All", GetAltGroupNames(group, creator));
						actionItem.useCustomInteractiveUndo = true;
						// Add with autoLoad attachments interactive
						actionItem.OnTriggeredNonInteractive.AddListener((Action a) =>
						{
                            CreateAddonGameObjectAndAutoLoadAttachments(GUID);
                        });
						actionItem.OnTriggeredInteractive.AddListener((Action a) =>
						{
                            CreateAddonGameObjectAndAutoLoadAttachmentsInteractive(GUID);
                        });
						controllables.Add(actionItem);
                    }
                    else if (type == "Attachment")
                    {
                        // Attachments get no controllable. Their group becomes the category, plus
                        // the group when present: category "Hair" with group "Long" gives
                        // "Hair/Long", and an empty group gives "Hair". The changes are made to
                        // the object already stored in the lookups, so those see them too.
                        if (group != "")
                            group = "/" + group;
                        addonMetaData.group = category + group;
                        addonMetaData.autoLoad = asset["autoLoad"].AsBool;
                        var attachmentJsonArray = asset["attachmentFor"].AsArray;
                        if (attachmentJsonArray != null)
                        {
                            foreach (var attachmentObj in attachmentJsonArray)
                            {
                                var attachmentForObject = attachmentObj as JSONClass;
                                string compatibilityID = (string)(attachmentForObject["compatibilityID"]);
                                // Entries with an empty or missing compatibilityID are skipped;
                                // each other ID gets its own set on first use.
                                if (!string.IsNullOrEmpty(compatibilityID))
                                {
                                    HashSet<AddonMetaData> attachments;
                                    if (attachmentReceiverCompatibilityIDToAttachments.TryGetValue(compatibilityID, out attachments))
                                        attachments.Add(addonMetaData);
                                    else
                                    {
                                        attachments = new HashSet<AddonMetaData>();
                                        attachments.Add(addonMetaData);
                                        attachmentReceiverCompatibilityIDToAttachments.Add(compatibilityID, attachments);
                                    }
                                }
                            }
                        }
                    }
                }
                // One frame per meta file spreads parsing across frames.
                yield return null;
            }

            // Rebuild controllables now that new environments and objects are registed in list
            RebuildControllablesFrom(controllables);

            // Runs after the rebuild so the new toggles and the loaded-environment params reflect
            // the scene that is currently loaded.
            SyncEnvironmentParams();

            // On reloads this is skipped, because WatchForReloadRequest restores the scene from
            // its own temporary save.
            if(!isReload && loadSaveControllablesSet != null)
            {
                if(!string.IsNullOrEmpty(loadSceneAfterInit))
                {
                    if(File.Exists(loadSceneAfterInit))
                    {
                        loadSaveControllablesSet.Load(loadSceneAfterInit);
                    }
                }
            }
        }

        /// <summary>
        /// Runs for the object's lifetime, checking needsReload once per frame. A reload saves the
        /// current scene to a temporary file, clears it with NewScene, waits for the root
        /// container, re-reads all metadata, loads the temporary file back, waits again and deletes
        /// the file.
        /// </summary>
        protected IEnumerator WatchForReloadRequest()
		{
            yield return AddressablesManager.WaitForInitialized();
            while (true)
            {
                if(needsReload)
                {
                    // Cleared before the reload starts, so a request made during the reload
                    // triggers another pass afterwards.
                    needsReload = false;
                    string tempFilePath = "Saves/Scene/__reloadTemp.json";
                    loadSaveControllablesSet.Save(tempFilePath);
                    loadSaveControllablesSet.NewScene();
					ControllablesSetContainer containerForSave = loadSaveControllablesSet.ContainerToUse;
					if (containerForSave != null && containerForSave is AddonCapableRootControllablesSetContainer)
					{
						yield return (containerForSave as AddonCapableRootControllablesSetContainer).WaitForLoadToComplete();
					}
					// Waiting on the nested coroutine means Load below runs only after the
					// catalogue has been rebuilt.
					yield return LoadAllAddonMetaData(isReload:true);
                    loadSaveControllablesSet.Load(tempFilePath);
					if (containerForSave != null && containerForSave is AddonCapableRootControllablesSetContainer)
					{
						yield return (containerForSave as AddonCapableRootControllablesSetContainer).WaitForLoadToComplete();
					}
                    if (File.Exists(tempFilePath))
                    {
                        File.Delete(tempFilePath);
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Does no work itself; the reload starts on the next per-frame poll in
        /// WatchForReloadRequest.
        /// </summary>
        public void TriggerMetaDataReload()
        {
            needsReload = true;
        }

        protected Action unloadEnvironmentAction;

        /// <summary>
        /// Registers the Unload Environment action on the environment container, not on this set,
        /// and only when that container is assigned. It returns an empty list because the catalogue
        /// controllables arrive later through RebuildControllablesFrom.
        /// </summary>
        protected override List<Controllable> InitControllables()
        {
            if (environmentControllablesSetContainer != null)
            {
                unloadEnvironmentAction = new Action("UnloadEnvironment", "Unload Environment", "Unload Environment");
                unloadEnvironmentAction.useCustomInteractiveUndo = true;
                unloadEnvironmentAction.OnTriggeredNonInteractive.AddListener((Action action) =>
                {
                    UnloadEnvironment();
                });
                unloadEnvironmentAction.OnTriggeredInteractive.AddListener((Action action) =>
                {
                    UnloadEnvironmentInteractive();
                });
                environmentControllablesSetContainer.RegisterControllable(unloadEnvironmentAction);
            }
            return new List<Controllable>();
        }

        /// <summary>
        /// Runs only while awakeCalled is false. The singleton is set before base.Awake. Both
        /// coroutines begin by waiting for Addressables, so the metadata pass and the reload
        /// watcher start only after it has initialized.
        /// </summary>
        public override void Awake()
        {
            if (!awakeCalled)
            {
                singleton = this;
                excludeFromStore = true;

                base.Awake();

                StartCoroutine(LoadAllAddonMetaData());
                StartCoroutine(WatchForReloadRequest());
            }
        }

        /// <summary>
        /// Deregisters the unload action only if InitControllables created it, then clears the
        /// singleton.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (unloadEnvironmentAction != null)
            {
                environmentControllablesSetContainer.DeregisterControllable(unloadEnvironmentAction);
            }
            singleton = null;
        }    
	}
}
