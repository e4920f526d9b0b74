/*
 * Spawns addon prefabs by GUID, each under a new root GameObject carrying a PrefabLoaderFromGUID.
 * When a loader reports its prefab loaded, the instance is set up either as a free object, with an
 * AddonObject added if missing, or as an attachment that gets the caller's attach and detach
 * listeners and is attached to the given receiver. Every loader is kept in one of two sets, and
 * the callback handed to each component's Init leads back to DestroyInstance, which detaches
 * attachments and destroys the root. Awake creates the sets, so it must run before any create
 * call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UltimatePhysicsRig;


namespace SOLVEREN
{
    public class PrefabLoaderMaster : MonoBehaviour
    {
        public InteractionSystem interactionSystem;
    
        /// <summary>
        /// Fired after setup with the GUID and the set-up component; for attachments that component
        /// can be null.
        /// </summary>
        public delegate void OnObjectCreated(string GUID, AddonObject go);

        /// <summary>
        /// Counters only grow, giving each root a distinct name such as "Spawner3" or
        /// "Attachment0"; objectCount also decides where the auto-placed overload starts a new row.
        /// </summary>
        protected int objectCount;
        protected int attachmentCount;

        protected HashSet<PrefabLoaderFromGUID> spawnedObjects;
        protected HashSet<PrefabLoaderFromGUID> spawnedAttachments;
    
        protected void SetupObject(PrefabLoaderFromGUID prefabLoaderInstance, GameObject go, string assetGUID, OnObjectCreated onObjectCreated)
        {
            var c = go.GetComponent<AddonObject>();
            // Strips the "(Clone)" suffix Unity adds to instantiated names.
            go.name = go.name.Replace("(Clone)", "");
            if (c == null)
            {
                c = go.AddComponent<AddonObject>();
            }
            // The delegate ties the component to its loader, so the component can trigger its own
            // removal through DestroyInstance.
            c.Init(assetGUID, (a) => { DestroyInstance(prefabLoaderInstance); });
            if (onObjectCreated != null)
            {
                onObjectCreated(assetGUID, c);
            }
        }

        protected void SetupAttachment(PrefabLoaderFromGUID prefabLoaderInstance, GameObject go, string assetGUID, AttachmentReceiver attachmentReceiver, OnObjectCreated onObjectCreated, UnityAction<Attachment> onAttachCallback = null, UnityAction<Attachment> onDetachCallback = null)
        {
            Attachment a = go.GetComponent<Attachment>();
            go.name = go.name.Replace("(Clone)", "");
            // Called before the null check, so callers receive null when the prefab has no
            // Attachment.
            if (onObjectCreated != null)
            {
                onObjectCreated(assetGUID, a);
            }
            if (a != null)
            {
                a.Init(assetGUID, (a) => { DestroyInstance(prefabLoaderInstance); });
                if (onAttachCallback != null)
                {
                    // Events are created on demand so listeners can be added to prefabs that have
                    // none.
                    if (a.onAttached == null)
                    {
                        a.onAttached = new UnityEvent<Attachment>();
                    }
                    a.onAttached.AddListener(onAttachCallback);
                }
            
                if (onDetachCallback != null)
                {
                    if (a.onDetached == null)
                    {
                        a.onDetached = new UnityEvent<Attachment>();
                    }
                    a.onDetached.AddListener(onDetachCallback);
                }
                // Attaching after the listeners are added lets onAttachCallback see this first
                // attach.
                a.Attach(attachmentReceiver);
            }
            else
            {
                Debug.LogError("Could not get attachment on " + go);
            }
        }

        /// <summary>
        /// Next slot of the auto-placement grid; ResetSpawnLocation returns it to the origin.
        /// </summary>
        protected Vector3 spawnLocation = Vector3.zero;
    
        public bool IsAttached(GameObject go)
        {
            Attachment a = go.GetComponent<Attachment>();
            return (a != null && a.IsAttached);
        }

        public void AttachAttachment(GameObject go, AttachmentReceiver attachmentReceiver)
        {
            Attachment a = go.GetComponent<Attachment>();
            if (a != null)
            {
            
                a.Attach(attachmentReceiver);
            }
            else
            {
                Debug.LogError("Could not get attachment on " + go);
            }
        }

        public void DetachAttachment(GameObject go, AttachmentReceiver attachmentReceiver)
        {
            Attachment a = go.GetComponent<Attachment>();
            if (a != null)
            {
                a.Detach();
            }
            else
            {
                Debug.LogError("Could not get attachment on " + go);
            }
        }
    
        public GameObject CreateAttachmentInstance(string prefabGUID, AttachmentReceiver attachmentReceiver, OnObjectCreated onObjectCreated = null, UnityAction<Attachment> onAttachCallback = null, UnityAction<Attachment> onDetachCallback = null)
        {
            GameObject root = new GameObject("Attachment" + attachmentCount);
            attachmentCount++;

            var pl = root.AddComponent<PrefabLoaderFromGUID>();
            pl.guid = prefabGUID;
            pl.onPrefabLoaded = new UnityEvent<PrefabLoader>();
            // Setup waits for the loader's event, so the returned root may not hold its prefab
            // instance yet.
            pl.onPrefabLoaded.AddListener((a) =>
            {
                SetupAttachment(pl, pl.Instance, prefabGUID, attachmentReceiver, onObjectCreated, onAttachCallback, onDetachCallback);
            });
            pl.LoadPrefab();

            spawnedAttachments.Add(pl);

            return root;
        }

        public void ResetSpawnLocation()
        {
            spawnLocation = Vector3.zero;
        }

        public GameObject CreateObjectInstance(string prefabGUID, OnObjectCreated onObjectCreated)
        {
            GameObject root = CreateObjectInstance(prefabGUID, spawnLocation, Quaternion.identity, onObjectCreated);
            // objectCount was already incremented by the inner call, so rows of ten form 0.6
            // apart: calls 1 to 10 land at x = 0, 0.6, up to 5.4, then the tenth call resets x to
            // 0 and moves z to -0.6 for call 11. Calls to the positioned overload also advance
            // objectCount and shift where rows break.
            if (objectCount % 10 == 0)
            {
                spawnLocation.x = 0;
                spawnLocation.z -= 0.6f;
            }
            else
            {
                spawnLocation.x += 0.6f;
            }
            return root;
        }

        public GameObject CreateObjectInstance(string prefabGUID, Vector3 position, Quaternion rotation, OnObjectCreated onObjectCreated)
        {
            GameObject root = new GameObject("Spawner" + objectCount);
            root.transform.position = position;
            root.transform.rotation = rotation;
        
            objectCount++;

            var pl = root.AddComponent<PrefabLoaderFromGUID>();
            pl.guid = prefabGUID;
            pl.onPrefabLoaded = new UnityEvent<PrefabLoader>();
            pl.onPrefabLoaded.AddListener((a) =>
            {
                SetupObject(pl, pl.Instance, prefabGUID, onObjectCreated);
            });
            pl.LoadPrefab();

            spawnedObjects.Add(pl);

            return root;
        }

        public void DestroyInstance(PrefabLoaderFromGUID instance)
        {
            // Object loaders are removed and destroyed; a loader in neither set is ignored.
            if (spawnedObjects.Contains(instance))
            {
                spawnedObjects.Remove(instance);
                if (instance != null && instance.gameObject != null)
                {
                    Destroy(instance.gameObject);
                }
            }
            else if (spawnedAttachments.Contains(instance))
            {
                // Detaching before the root is destroyed runs the attachment's detach while the
                // instance still exists.
                if (instance.Instance != null)
                {
                    Attachment a = instance.Instance.GetComponent<Attachment>();
                    if (a != null)
                    {
                        a.Detach();
                    }
                }
                spawnedAttachments.Remove(instance);
                if (instance != null && instance.gameObject != null)
                {
                    Destroy(instance.gameObject);
                }
            }
        }

        private void Awake()
        {
            spawnedObjects = new HashSet<PrefabLoaderFromGUID>();
            spawnedAttachments = new HashSet<PrefabLoaderFromGUID>();
        }
    }
}
