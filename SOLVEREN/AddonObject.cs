using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SOLVEREN
{
    /// <summary>
    /// Base class for components attached to addon prefabs
    /// </summary>
    public class AddonObject : MonoBehaviour
    {
        /// <summary>
        /// The name to be displayed for this object
        /// </summary>
        public string displayName;

        /// <summary>
        /// The sub-category for this object
        /// </summary>
        [SerializeField]
        protected string subCategory;

        /// <summary>
        /// The group this object belongs to (only used in the editor for grouping items in the same category)
        /// </summary>
        [SerializeField]
        protected string group;

        /// <summary>
        /// Stored in the meta.json file. If can be referenced via addon package filename/:VaM metafile:/AssetName. Currently only supports one level references. No arbitrary directory references.
        /// </summary>
        public string description;

        /// <summary>
        /// Stored in the meta.json file. Tags can be used for faster searching and filtering.
        /// </summary>
        public List<string> tags;

        /// <summary>
        /// assetGUID is written only by Init and assetName only by FillAddonInfo, so both stay null
        /// until the loader calls them.
        /// </summary>
        protected string assetGUID;
        protected string assetName;

        /// <summary>
        /// Addon info. This is set by the addon package manager/loader at runtime after the prefab is loaded.
        /// </summary>
        protected string addonCreator;

        /// <summary>
        /// Addon info. This is set by the addon package manager/loader at runtime after the prefab is loaded.
        /// </summary>
        protected string addonName;

        /// <summary>
        /// Addon info. This is set by the addon package manager/loader at runtime after the prefab is loaded.
        /// </summary>
        protected string addonVersion;

        /// <summary>
        /// List of attachment points an addon has available to it
        /// </summary>
        protected HashSet<AttachmentReceiver> attachmentReceivers;
        /// <summary>
        /// Set by the first InitAttachmentReceivers call. Later calls from Awake or Init then keep
        /// the existing set instead of rebuilding it.
        /// </summary>
        protected bool receiversWereInit;

        /// <summary>
        /// Event triggered when this object is destroyed
        /// </summary>
        public UnityEvent<AddonObject> onDestroyObject;

        /// <summary>
        /// True if the object has been destroyed
        /// </summary>
        protected bool isBeingDestroyed;

        /// <summary>
        /// The category shown when creating this object
        /// </summary>
        public virtual string Category => "Object";

        /// <summary>
        /// The sub-category shown when creating this object
        /// </summary>
        public virtual string SubCategory => subCategory;

        /// <summary>
        /// Returns the group
        /// </summary>
        public virtual string Group => group;

        /// <summary>
        /// The ID of this object. Will be equal to the GUID in the meta.json file
        /// </summary>
        public string AssetGUID => assetGUID;

        /// <summary>
        /// The name of this object. Will be equal to the assetName in the meta.json file
        /// </summary>
        public string AssetName => assetName;

        /// <summary>
        /// The creator name of the addon this object was created by.
        /// </summary>
        public string AddonCreator => addonCreator;

        /// <summary>
        /// The addon name of the addon this object was created by.
        /// </summary>
        public string AddonName => addonName;

        /// <summary>
        /// The addon version of the addon this object was created by.
        /// </summary>
        public string AddonVersion => addonVersion;

        /// <summary>
        /// Return the list of attachment receivers for this object
        /// </summary>
        public HashSet<AttachmentReceiver> AttachmentReceivers => attachmentReceivers;

        /// <summary>
        /// GetComponentsInChildren is called with includeInactive, so inactive children are
        /// collected too. Receivers that are added later are never collected because the flag
        /// stays set.
        /// </summary>
        protected virtual void InitAttachmentReceivers()
        {
            if(!receiversWereInit)
            {
                AttachmentReceiver[] receivers = GetComponentsInChildren<AttachmentReceiver>(true);
                foreach (var r in receivers)
                {
                    // Linking each receiver back here lets its FullCompatibilityID use this
                    // object's AddonCreator.
                    r.addonObject = this;
                }

                attachmentReceivers = new HashSet<AttachmentReceiver>(receivers);
                receiversWereInit = true;
            }
        }

        /// <summary>
        /// Init this object, must be called first before using this object.
        /// Will add a onDestoryCallback listener without removing previous listeners.
        /// </summary>
        public virtual void Init(string GUID, UnityAction<AddonObject> onDestroyObjectCallback = null)
        {
            // Init may run more than once. The GUID is overwritten each time, while callbacks keep
            // accumulating on onDestroyObject.
            assetGUID = GUID;

            //Create event if it doesn't already exist
            if(onDestroyObject == null)
            {
                onDestroyObject = new UnityEvent<AddonObject>();
            }

            //Add the callback
            if (onDestroyObjectCallback != null)
            {
                onDestroyObject.AddListener(onDestroyObjectCallback);
            }

            // Covers an Init that runs before Awake. If Awake already ran, this does nothing.
            InitAttachmentReceivers();
        }

        /// <summary>
        /// Called from the meta.json file when an object prefab is loaded.
        /// </summary>
        public virtual void FillAddonInfo(string assetName, string displayName, string addonCreator, string addonName, string addonVersion)
        {
            // The creator set here feeds every child receiver's FullCompatibilityID. Call this
            // before compatibility is checked, or receivers report the bare or override ID. It
            // also overwrites any displayName set in the inspector.
            this.assetName = assetName;
            this.displayName = displayName;
            this.addonCreator = addonCreator;
            this.addonName = addonName;
            this.addonVersion = addonVersion;
        }

        /// <summary>
        /// Destroys this component and the game object that is attached
        /// </summary>
        public virtual void Destroy()
        {
            // Calls the static Object.Destroy on the whole GameObject. Unity defers the
            // destruction to the end of the frame, and OnDestroy then runs.
            Destroy(gameObject);
        }

        protected virtual void OnDestroy()
        {
            // Set before the destroy event fires, so listeners and subclasses can tell teardown is
            // in progress. Attachment.Detach relies on it to leave the transform and the active
            // state alone.
            isBeingDestroyed = true;

            if (onDestroyObject != null)
            {
                onDestroyObject.Invoke(this);
            }
        }

        protected virtual void Awake()
        {
            InitAttachmentReceivers();
        }
    }
}
