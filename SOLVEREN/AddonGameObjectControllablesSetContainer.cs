/*
 * Lets a user remove a spawned addon object and undo that, and saves and restores a container tree
 * as JSON, including the loaded environment, the spawned addon objects and their attachments. When
 * an object is removed interactively, a state change captures its spawn pose, uid, asset GUID and
 * stored values, and only then is the object destroyed; undo respawns the object through the addon
 * manager and reapplies that snapshot. Saving adds extra sections only at the root of a store.
 * Restoring first disposes the existing child addon objects, then runs a coroutine that rebuilds
 * the environment, the objects and the attachments one at a time before the main restore runs. The
 * restoreCoroutine field prevents two restores from overlapping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UltimateCore;
using UltimateUtilities;
using UltimatePhysicsRig;

namespace SOLVEREN
{
    /// <summary>
    /// Undo record for removing an addon object. Its constructor reads live state, so it has to be
    /// built before the object is destroyed.
    /// </summary>
    public class DisposeAddonGameObjectControllablesSetContainerStateChange : StateChange
    {
        /// <summary>
        /// This reference compares as null once Unity destroys the object, so containerPath is kept
        /// as a way to find it again.
        /// </summary>
        protected AddonGameObjectControllablesSetContainer container;
        protected string containerPath;

        /// <summary>
        /// The uid, GUID, pose and store are copied at construction, because the recreated object
        /// has no other source for them.
        /// </summary>
        protected string uid;
        protected string GUID;
        protected Vector3 position;
        protected Quaternion rotation;
        protected JSONArray store;

        /// <summary>
        /// Looks the container up by path only when the cached reference is null, which includes a
        /// destroyed Unity object. The result can still be null if nothing is at the path or the
        /// container found is another type, because the `as` cast then yields null.
        /// </summary>
        protected void ValidateContainer()
        {
            if (container == null)
            {
                ControllablesSetContainer cs = ControllablesSetContainer.FindControllablesSetContainerAtPath(containerPath);
                container = cs as AddonGameObjectControllablesSetContainer;
            }
        }

        /// <summary>
        /// Requires a container whose SpawnerGameObject (its parent, set in Awake) and
        /// AddonGameObject are both present. The pose is read from the parent spawner, not from the
        /// container's own transform.
        /// </summary>
        public DisposeAddonGameObjectControllablesSetContainerStateChange(AddonGameObjectControllablesSetContainer addonGameObjectControllablesSetContainer)
        {
            container = addonGameObjectControllablesSetContainer;
            containerPath = container.FullPath;

            var ago = addonGameObjectControllablesSetContainer.AddonGameObject;
            var spawnerGameObject = addonGameObjectControllablesSetContainer.SpawnerGameObject;
            position = spawnerGameObject.transform.position;
            rotation = spawnerGameObject.transform.rotation;
            uid = addonGameObjectControllablesSetContainer.Uid;
            GUID = ago.AssetGUID;
            store = addonGameObjectControllablesSetContainer.StoreJSON(null, false, true);
        }

        public override string ToString()
        {
            return "Dispose AddonGameObject Uid: " + uid + " GUID: " + GUID + " containerPath: " + containerPath;
        }

        /// <summary>
        /// Callback from CreateAddonGameObject after undo respawns the object. It replaces the
        /// cached container with the new instance, so a later redo disposes the right object. The
        /// saved uid is assigned before RestoreJSON, which on this class disposes the child addon
        /// containers and starts the async restore.
        /// </summary>
        protected void CompleteAddonGameObjectSetup(AddonObject addonObject)
        {
            container = addonObject.GetComponent<AddonGameObjectControllablesSetContainer>();
            if (container != null)
            {
                container.Uid = uid;
                container.RestoreJSON(store);
            }
            else
            {
                Debug.LogError("Could not find container for " + this);
            }
        }

        /// <summary>
        /// Redo path: re-resolves the container by path, because an earlier undo may have replaced
        /// the instance, then disposes it.
        /// </summary>
        override protected void DoInternal()
        {
            ValidateContainer();

            if (container != null)
            {
                container.Dispose();
            }
            else
            {
                Debug.LogError("Could not find container for " + this);
            }
        }

        /// <summary>
        /// Respawns the addon at the captured pose. Completion is asynchronous through
        /// CompleteAddonGameObjectSetup, so container stays stale until that callback fires. If
        /// there is no manager singleton, the undo does nothing.
        /// </summary>
        override protected void UndoInternal()
        {
            if (AddonManagerControllablesSet.singleton != null)
            {
                AddonManagerControllablesSet.singleton.CreateAddonGameObject(GUID, position, rotation, CompleteAddonGameObjectSetup);
            }
        }
    }

    public class AddonGameObjectControllablesSetContainer : ModifiableControllablesSetContainer
    {
        /// <summary>
        /// Adds three optional sections on top of the base store, and only when isRootOfStore is
        /// true. The environment section also needs this container to be the root, a manager, a
        /// non-empty loaded GUID and metadata found for that GUID.
        /// </summary>
        protected override bool StoreContainer(JSONClass jc, bool forceStore, bool isRootOfStore)
        {
            bool storeable = base.StoreContainer(jc, forceStore, isRootOfStore);
            bool addedScene = false;
            bool addedAddonGameObjects = false;
            bool addedAttachments = false;

            if (isRootOfStore)
            {
                if(isRoot && AddonManagerControllablesSet.singleton != null)
                {
                    string currentEnvGUID = AddonManagerControllablesSet.singleton.LoadedEnvironmentGUID;
                    if (!string.IsNullOrEmpty(currentEnvGUID))
                    {
                        AddonManagerControllablesSet.AddonMetaData amd = AddonManagerControllablesSet.singleton.GetAddonMetaData(currentEnvGUID);
                        if (amd != null)
                        {
                            jc["environmentGUID"] = currentEnvGUID;
                            jc["environmentAssetName"] = amd.assetName;
                            jc["environmentDisplayName"] = amd.displayName;
                            jc["environmentAddonCreator"] = amd.creator;
                            jc["environmentAddonName"] = amd.addonName;
                            jc["environmentAddonVersion"] = amd.addonVersion;
                            addedScene = true;
                        }
                        else
                        {
                            Debug.LogError("Could not find environment meta data for " + currentEnvGUID);
                        }
                    }
                }


                // GetAllContainers fills a HashSet, so each descendant appears once. This
                // container is skipped in the addon loop, so the object being stored never lists
                // itself.
                JSONArray addonGameObjects = new JSONArray();
                HashSet<ControllablesSetContainer> allChildren = new HashSet<ControllablesSetContainer>();
                GetAllContainers(allChildren);
                foreach (var child in allChildren)
                {
                    if (child != this)
                    {
                        var ago = child as AddonGameObjectControllablesSetContainer;
                        if (ago != null)
                        {
                            JSONClass json = new JSONClass();
                            json["uid"] = ago.Uid;
                            if (ago.AddonGameObject != null)
                            {
                                json["assetGUID"] = ago.AddonGameObject.AssetGUID;
                                json["assetName"] = ago.AddonGameObject.AssetName;
                                json["assetDisplayName"] = ago.AddonGameObject.displayName;
                                json["addonCreator"] = ago.AddonGameObject.AddonCreator;
                                json["addonName"] = ago.AddonGameObject.AddonName;
                                json["addonVersion"] = ago.AddonGameObject.AddonVersion;
                                JSONClass posJC = new JSONClass();
                                // Position and rotation come from the spawner parent's world
                                // transform, matching where CreateAddonGameObjectAsync places the
                                // object when restoring. The rotation is saved as raw quaternion
                                // components x, y, z, w.
                                Vector3 pos = ago.SpawnerGameObject.transform.position;
                                posJC["x"].AsFloat = pos.x;
                                posJC["y"].AsFloat = pos.y;
                                posJC["z"].AsFloat = pos.z;
                                json["position"] = posJC;
                                JSONClass rotJC = new JSONClass();
                                Quaternion rot = ago.SpawnerGameObject.transform.rotation;
                                rotJC["x"].AsFloat = rot.x;
                                rotJC["y"].AsFloat = rot.y;
                                rotJC["z"].AsFloat = rot.z;
                                rotJC["w"].AsFloat = rot.w;
                                json["rotation"] = rotJC;
                            }
                            else
                            {
                                Debug.LogError("AddonGameObject is null for " + ago.Uid);
                            }
                            addonGameObjects.Add(json);
                            addedAddonGameObjects = true;
                        }
                    }
                }

                // A key is written only when its array has at least one entry, so a store with no
                // addons has no addonGameObjects key at all.
                if(addedAddonGameObjects)
                {
                    jc["addonGameObjects"] = addonGameObjects;
                }

                JSONArray attachmentJSONArray = new JSONArray();

                if(AddonManagerControllablesSet.singleton != null)
                {
                    // Unlike the addon loop, this loop includes this container itself. Each loaded
                    // attachment GUID that has metadata becomes one entry tied to its container's
                    // full path; a GUID without metadata is logged and left out.
                    foreach(var cont in allChildren)
                    {
                        AttachmentsControllablesSet attachmentsSet = cont.GetComponent<AttachmentsControllablesSet>();
                        if(attachmentsSet != null)
                        {
                            List<string> attachmentGUIDs = attachmentsSet.GetLoadedAttachmentGUIDs();
                            if(attachmentGUIDs != null)
                            {
                                foreach(var attachmentGUID in attachmentGUIDs)
                                {
                                    AddonManagerControllablesSet.AddonMetaData amd = AddonManagerControllablesSet.singleton.GetAddonMetaData(attachmentGUID);
                                    if (amd != null)
                                    {
                                        JSONClass json = new JSONClass();
                                        json["containerFullPath"] = cont.FullPath;
                                        string attachmentReceiverFullCompatibilityID = attachmentsSet.GetAttachmentReceiverFullCompatibilityID(attachmentGUID);
                                        // The receiver compatibility ID is optional and is written
                                        // only when it is non-empty.
                                        if(!string.IsNullOrEmpty(attachmentReceiverFullCompatibilityID))
                                        {
                                            json["attachmentReceiverFullCompatibilityID"] = attachmentReceiverFullCompatibilityID;
                                        }
                                        json["assetGUID"] = attachmentGUID;
                                        json["assetName"] = amd.assetName;
                                        json["assetDisplayName"] = amd.displayName;
                                        json["addonCreator"] = amd.creator;
                                        json["addonName"] = amd.addonName;
                                        json["addonVersion"] = amd.addonVersion;
                                        attachmentJSONArray.Add(json);
                                        addedAttachments = true;
                                    }
                                    else
                                    {
                                        Debug.LogError("Could not find attachment meta data for " + attachmentGUID);
                                    }
                                }
                            }
                        }
                    }
                }
                if(addedAttachments)
                {
                    jc["attachments"] = attachmentJSONArray;
                }
            }

            // Reports the container as storeable if the base stored something or any of the three
            // extra sections was added.
            return storeable || addedScene || addedAddonGameObjects || addedAttachments;
        }

        /// <summary>
        /// Holds the running restore coroutine, or null when idle. RestoreJSON will not start a
        /// second restore while it is set, and WaitForLoadToComplete polls it.
        /// </summary>
        protected Coroutine restoreCoroutine;

        /// <summary>
        /// Switching Physics.simulationMode to Script stops automatic physics stepping while
        /// objects are spawned. Stepping is switched back to FixedUpdate at the end.
        /// </summary>
        protected virtual IEnumerator RestoreJSONAsync(JSONArray ja)
        {
            float startRestoreTime = TimeProfiling.GetElapsedMilliseconds();
            Physics.simulationMode = SimulationMode.Script;

            // Waits one frame before loading anything, after the disposals that RestoreJSON
            // started.
            yield return null;
            if (AddonManagerControllablesSet.singleton != null)
            {
                // Only the root unloads the current environment and resets the spawn location.
                // This happens even when ja holds no entry for this container.
                if (isRoot)
                {
                    float startTime = TimeProfiling.GetElapsedMilliseconds();
                    yield return AddonManagerControllablesSet.singleton.UnloadEnvironmentAsync();
                    AddonManagerControllablesSet.singleton.ResetSpawnLocation();
                }

                if (ja != null)
                {
                    JSONClass restoreJC = null;
                    string jsonUID;
                    // Takes the first entry whose non-empty uid equals StoreUid. If no entry
                    // matches, all loading is skipped, but DoMainRestore still runs at the end.
                    foreach (JSONClass jc in ja)
                    {
                        jsonUID = jc["uid"];
                        if (!string.IsNullOrEmpty(jsonUID) && jsonUID == StoreUid)
                        {
                            restoreJC = jc;
                            break;
                        }
                    }

                    if (restoreJC != null)
                    {
                        if (isRoot)
                        {
                            string environmentGUID = restoreJC["environmentGUID"];
                            if (!string.IsNullOrEmpty(environmentGUID))
                            {
                                string environmentAssetName = restoreJC["environmentAssetName"];
                                // Falls back when the stored GUID is not a known addon. It first
                                // looks up by creator, name, version and asset name, then again
                                // without the version. For example, if the stored GUID is unknown
                                // but the same creator and addon name exist in another version,
                                // the second lookup succeeds and that addon's GUID is loaded. If
                                // both lookups fail, no environment is loaded.
                                if (!AddonManagerControllablesSet.singleton.IsValidAddon(environmentGUID))
                                {
                                    string environmentAddonCreator = restoreJC["environmentAddonCreator"];
                                    string environmentAddonName = restoreJC["environmentAddonName"];
                                    string environmentAddonVersion = restoreJC["environmentAddonVersion"];
                                    var addonMetaData = AddonManagerControllablesSet.singleton.GetAddonMetaData(environmentAddonCreator, environmentAddonName, environmentAddonVersion, environmentAssetName);
                                    if (addonMetaData == null)
                                    {
                                        addonMetaData = AddonManagerControllablesSet.singleton.GetAddonMetaData(environmentAddonCreator, environmentAddonName, environmentAssetName);
                                        if (addonMetaData == null)
                                        {
                                            Debug.LogError("Could not find addon with asset name " + environmentAssetName + " by GUID " + environmentGUID + " or by addon " + environmentAddonCreator + ":" + environmentAddonName);
                                        }
                                    }
                                    if (addonMetaData != null)
                                    {
                                        environmentGUID = addonMetaData.GUID;
                                        float startTime = TimeProfiling.GetElapsedMilliseconds();
                                        yield return AddonManagerControllablesSet.singleton.LoadEnvironmentAsync(environmentGUID);
                                        Debug.Log("Loaded environment in " + (TimeProfiling.GetElapsedMilliseconds() - startTime).ToString("F2") + "ms");
                                    }
                                }
                                else
                                {
                                    float startTime = TimeProfiling.GetElapsedMilliseconds();
                                    yield return AddonManagerControllablesSet.singleton.LoadEnvironmentAsync(environmentGUID);
                                    Debug.Log("Loaded environment in " + (TimeProfiling.GetElapsedMilliseconds() - startTime).ToString("F2") + "ms");
                                }
                            }
                        }

                        var loadingAddonGameObjectGUIDs = new HashSet<string>();

                        JSONArray addonGameObjects = restoreJC["addonGameObjects"].AsArray;
                        if (addonGameObjects != null)
                        {
                            // Each entry uses the same two-step fallback, and an entry that stays
                            // unresolved is skipped with continue. A missing position becomes the
                            // origin and a missing rotation becomes identity.
                            foreach (JSONClass jcAddonGameObject in addonGameObjects)
                            {
                                string uid = jcAddonGameObject["uid"];
                                string assetGUID = jcAddonGameObject["assetGUID"];
                                string assetName = jcAddonGameObject["assetName"];
                                if(!AddonManagerControllablesSet.singleton.IsValidAddon(assetGUID))
                                {
                                    string addonCreator = jcAddonGameObject["addonCreator"];
                                    string addonName = jcAddonGameObject["addonName"];
                                    string addonVersion = jcAddonGameObject["addonVersion"];
                                    var addonMetaData = AddonManagerControllablesSet.singleton.GetAddonMetaData(addonCreator, addonName, addonVersion, assetName);
                                    if(addonMetaData == null)
                                    {
                                        addonMetaData = AddonManagerControllablesSet.singleton.GetAddonMetaData(addonCreator, addonName, assetName);
                                        if(addonMetaData == null)
                                        {
                                            Debug.LogError("Could not find addon with asset name " + assetName + " by GUID " + assetGUID + " or by addon " + addonCreator + ":" + addonName);
                                            continue;
                                        }
                                    }
                                    assetGUID = addonMetaData.GUID;
                                }
                                JSONClass jcPos = jcAddonGameObject["position"].AsObject;
                                Vector3 pos;
                                if (jcPos != null)
                                {
                                    pos = new Vector3(jcPos["x"].AsFloat, jcPos["y"].AsFloat, jcPos["z"].AsFloat);
                                }
                                else
                                {
                                    pos = Vector3.zero;
                                }
                                JSONClass jcRot = jcAddonGameObject["rotation"].AsObject;
                                Quaternion rot;
                                if (jcRot != null)
                                {
                                    rot = new Quaternion(jcRot["x"].AsFloat, jcRot["y"].AsFloat, jcRot["z"].AsFloat, jcRot["w"].AsFloat);
                                }
                                else
                                {
                                    rot = Quaternion.identity;
                                }
                                // An empty GUID, for example from an entry saved while its
                                // AddonGameObject was missing, is logged and not spawned.
                                if (!string.IsNullOrEmpty(assetGUID))
                                {
                                    loadingAddonGameObjectGUIDs.Add(assetGUID);
                                    float startTime = TimeProfiling.GetElapsedMilliseconds();
                                    // Yielding the creation coroutine spawns objects strictly one
                                    // after another. The callback stamps the saved uid onto the
                                    // new container, so it keeps its stored identity.
                                    yield return AddonManagerControllablesSet.singleton.CreateAddonGameObjectAsync(assetGUID, pos, rot, (AddonGameObject addonGameObject) =>
                                    {
                                        if (addonGameObject != null)
                                        {
                                            addonGameObject.GetComponent<AddonGameObjectControllablesSetContainer>().Uid = uid;
                                        }
                                        loadingAddonGameObjectGUIDs.Remove(assetGUID);
                                    });
                                    Debug.Log("Loaded addon game object " + assetName + " in " + (TimeProfiling.GetElapsedMilliseconds() - startTime).ToString("F2") + "ms");
                                }
                                else
                                {
                                    Debug.LogError("No assetGUID for addonGameObject " + uid);
                                }
                            }
                        }

                        // Attachments are handled after the addon objects are recreated, because
                        // their containerFullPath values can point at containers inside those
                        // objects. An entry is skipped with a logged error if the container, its
                        // attachments set or the addon lookup cannot be found.
                        JSONArray attachments = restoreJC["attachments"].AsArray;
                        if (attachments != null)
                        {
                            foreach (JSONClass attachment in attachments)
                            {
                                string containerFullPath = attachment["containerFullPath"];
                                var container = ControllablesSetContainer.FindControllablesSetContainerAtPath(containerFullPath);
                                if (container != null)
                                {
                                    var attachmentsSet = container.GetComponent<AttachmentsControllablesSet>();
                                    if (attachmentsSet != null)
                                    {
                                        string assetGUID = attachment["assetGUID"];
                                        string assetName = attachment["assetName"];
                                        if (!AddonManagerControllablesSet.singleton.IsValidAddon(assetGUID))
                                        {
                                            string addonCreator = attachment["addonCreator"];
                                            string addonName = attachment["addonName"];
                                            string addonVersion = attachment["addonVersion"];
                                            var addonMetaData = AddonManagerControllablesSet.singleton.GetAddonMetaData(addonCreator, addonName, addonVersion, assetName);
                                            if (addonMetaData == null)
                                            {
                                                addonMetaData = AddonManagerControllablesSet.singleton.GetAddonMetaData(addonCreator, addonName, assetName);
                                                if (addonMetaData == null)
                                                {
                                                    Debug.LogError("Could not find attachment with asset name " + assetName + " by GUID " + assetGUID + " or by addon " + addonCreator + ":" + addonName);
                                                    continue;
                                                }
                                            }
                                            assetGUID = addonMetaData.GUID;
                                        }
                                        float startTime = TimeProfiling.GetElapsedMilliseconds();
                                        yield return attachmentsSet.CreateAttachmentInstanceAsync(assetGUID);
                                        Debug.Log("Loaded attachment in " + (TimeProfiling.GetElapsedMilliseconds() - startTime).ToString("F2") + "ms");
                                    }
                                    else
                                    {
                                        Debug.LogError("Could not find AttachmentsControllablesSet for " + containerFullPath);
                                    }
                                }
                                else
                                {
                                    Debug.LogError("Could not find container at path " + containerFullPath);
                                }
                            }
                        }
                        // Polls once per frame until every material set under this object that
                        // reports WillLoadMaterials also reports MaterialsReady. Sets that will
                        // not load materials are not waited on.
                        var setsOfMaterialsToWaitFor = GetComponentsInChildren<RendererGroupMaterialReferencesSetControllablesSet>();
                        foreach (var setOfMaterials in setsOfMaterialsToWaitFor)
                        {
                            if (setOfMaterials.WillLoadMaterials)
                            {
                                while (!setOfMaterials.MaterialsReady)
                                {
                                    yield return null;
                                }
                            }
                        }
                    }
                }
            }

            // After one more frame, DoMainRestore gets the full array, not just the matched entry.
            // Physics stepping is then restored and the interaction controls are hidden.
            yield return null;

            DoMainRestore(ja);

            Debug.Log("Restore complete in " + (TimeProfiling.GetElapsedMilliseconds() - startRestoreTime).ToString("F2") + "ms");
            Physics.simulationMode = SimulationMode.FixedUpdate;

            if (InteractionSystem.singleton != null)
            {
                InteractionSystem.singleton.ControlsVisible = false;
            }

            // Clearing the field last releases WaitForLoadToComplete and allows the next
            // RestoreJSON.
            restoreCoroutine = null;
        }

        protected virtual void FinishRestoreJSON(JSONArray ja) { }

        /// <summary>
        /// Another coroutine can yield on this to wait for a running restore. It finishes at once
        /// if no restore is running.
        /// </summary>
        public IEnumerator WaitForLoadToComplete()
        {
            while (restoreCoroutine != null)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Disposes every descendant addon container except this one first, so the restored set
        /// replaces the spawned objects rather than adding to them. A call made while a restore is
        /// running is logged and its data is dropped.
        /// </summary>
        public override void RestoreJSON(JSONArray ja)
        {
            if (restoreCoroutine == null)
            {
                var containers = new HashSet<ControllablesSetContainer>();
                GetAllContainers(containers);
                foreach (var container in containers)
                {
                    if (container is AddonGameObjectControllablesSetContainer && container != this)
                    {
                        container.Dispose();
                    }
                }
                restoreCoroutine = StartCoroutine(RestoreJSONAsync(ja));
            }
            else
            {
                Debug.LogError("RestoreJSON called while restoreCoroutine is active");
            }
        }

        /// <summary>
        /// The parent game object, which is the spawner whose transform supplies the saved pose. It
        /// stays null when the container has no parent.
        /// </summary>
        protected GameObject _spawnerGameObject;
        public GameObject SpawnerGameObject { get { return _spawnerGameObject; } }

        protected AddonGameObject _addonGameObject;
        public AddonGameObject AddonGameObject { get { return _addonGameObject; } }

        /// <summary>
        /// Resolves the spawner and AddonGameObject only while awakeCalled is false, and before
        /// base.Awake runs.
        /// </summary>
        override public void Awake()
        {
            if (!awakeCalled)
            {
                if (transform.parent != null)
                {
                    _spawnerGameObject = transform.parent.gameObject;
                }
                _addonGameObject = GetComponent<AddonGameObject>();
                base.Awake();
            }
        }

        /// <summary>
        /// Acts only on containers that can be modified and are not organizational. The state
        /// change is built before Destroy so it can still read the pose and store. It is passed to
        /// InstantChange, and the end event fires after Destroy has been called.
        /// </summary>
        override public void DisposeInteractive()
        {
            if (canBeModified && !isOrganizational)
            {
                _onBeginDisposeInteractive?.Invoke(this);
                var stateChange = new DisposeAddonGameObjectControllablesSetContainerStateChange(this);
                GlobalPhysicsUndoManager.InstantChange(this, stateChange);

                GameObject.Destroy(this.gameObject);

                _onEndDisposeInteractive?.Invoke(this);
            }
        }
    }
}
