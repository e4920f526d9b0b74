/*
 * Undo records for switching the environment scene and for adding an addon object.
 * LoadSceneStateChange snapshots the stores of containers on the given loader's root objects,
 * keyed by full path. Undoing it reloads the previous environment and restores each container
 * whose path matches. AddAddonGameObjectStateChange starts with only a GUID: the caller must call
 * SetContainer and then SetContainerPath before any undo or redo, because undo finds the object by
 * that path.
 */
using System.Collections.Generic;
using UltimateCore;
using UnityEngine;
using UnityEngine.Rendering;
using UltimateUtilities;
using UltimatePhysicsRig;

namespace SOLVEREN
{
    public class LoadSceneStateChange : StateChange
    {
        protected AddonManagerControllablesSet controllablesSet;
        protected string lastGUID;
        protected string GUID;
        protected Dictionary<string, JSONArray> containerPathToStore;

        /// <summary>
        /// The snapshot uses Dictionary.Add, so two root containers with the same full path would
        /// throw an ArgumentException.
        /// </summary>
        public LoadSceneStateChange(AddonManagerControllablesSet controllablesSet, SceneLoader sceneLoader, string lastGUID, string GUID)
        {
            this.controllablesSet = controllablesSet;
            this.lastGUID = lastGUID;
            this.GUID = GUID;
            containerPathToStore = new Dictionary<string, JSONArray>();
            if (sceneLoader.RootGameObjects != null)
            {
                foreach (var go in sceneLoader.RootGameObjects)
                {
                    var cont = go.GetComponent<ControllablesSetContainer>();
                    if (cont != null)
                    {
                        containerPathToStore.Add(cont.FullPath, cont.StoreJSON(null, false, false));
                    }
                }
            }
        }

        public override string ToString()
        {
            return "Load Scene " + lastGUID + " -> " + GUID;
        }

        /// <summary>
        /// Passed as the load callback on undo. It runs the manager's normal OnSceneLoaded first,
        /// then restores each root container whose path is in the snapshot; containers that are not
        /// in it keep their loaded state.
        /// </summary>
        protected void OnUndoSceneLoaded(SceneLoader loader)
        {
            controllablesSet.OnSceneLoaded(loader);
            if (loader.RootGameObjects != null)
            {
                foreach (var go in loader.RootGameObjects)
                {
                    var cont = go.GetComponent<ControllablesSetContainer>();
                    if (cont != null)
                    {
                        if (containerPathToStore.TryGetValue(cont.FullPath, out JSONArray ja))
                        {
                            cont.RestoreJSON(ja);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty target GUID means the change was an unload, so redo unloads again.
        /// </summary>
        override protected void DoInternal()
        {
            if (!string.IsNullOrEmpty(GUID))
            {
                controllablesSet.LoadEnvironment(GUID);
            }
            else
            {
                controllablesSet.UnloadEnvironment();
            }
        }

        /// <summary>
        /// The snapshot is reapplied only when a previous environment is reloaded; undoing back to
        /// no environment just unloads.
        /// </summary>
        override protected void UndoInternal()
        {
            if (!string.IsNullOrEmpty(lastGUID))
            {
                controllablesSet.LoadEnvironment(lastGUID, OnUndoSceneLoaded);
            }
            else
            {
                controllablesSet.UnloadEnvironment();
            }
        }
    }

    public class AddAddonGameObjectStateChange : StateChange
    {
        protected AddonManagerControllablesSet controllablesSet;
        protected string GUID;
        protected AddonGameObjectControllablesSetContainer container;
        protected string containerPath;
        protected Vector3 position;
        protected Quaternion rotation;

        protected void ValidateContainer()
        {
            if (container == null)
            {
                ControllablesSetContainer cs = ControllablesSetContainer.FindControllablesSetContainerAtPath(containerPath);
                container = cs as AddonGameObjectControllablesSetContainer;
            }
        }

        public AddAddonGameObjectStateChange(AddonManagerControllablesSet controllablesSet, string GUID)
        {
            this.controllablesSet = controllablesSet;
            this.GUID = GUID;
        }

        /// <summary>
        /// The pose comes from the parent spawner, the same transform the dispose change and the
        /// store use.
        /// </summary>
        public void SetContainer(AddonGameObjectControllablesSetContainer container)
        {
            this.container = container;
            position = container.transform.parent.position;
            rotation = container.transform.parent.rotation;
        }

        /// <summary>
        /// Kept separate from SetContainer; the path is needed by ValidateContainer once the stored
        /// reference has been destroyed.
        /// </summary>
        public void SetContainerPath()
        {
            containerPath = container.FullPath;
        }

        public override string ToString()
        {
            return "Add AddonGameObject GUID: " + GUID + " containerPath: " + containerPath;
        }

        /// <summary>
        /// On redo, replaces the cached container with the new instance so the next undo disposes
        /// it.
        /// </summary>
        protected void CompleteAddonGameObjectSetup(AddonObject addonObject)
        {
            container = addonObject.GetComponent<AddonGameObjectControllablesSetContainer>();
        }

        override protected void DoInternal()
        {
            if (controllablesSet != null)
            {
                controllablesSet.CreateAddonGameObjectAndAutoLoadAttachments(GUID, position, rotation, CompleteAddonGameObjectSetup);
            }
        }

        /// <summary>
        /// Re-resolves by path because redo may have replaced the instance, then disposes it.
        /// </summary>
        override protected void UndoInternal()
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
    }
}
