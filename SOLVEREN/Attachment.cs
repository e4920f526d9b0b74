using System.Collections.Generic;
using UltimateCore;
using UnityEngine;
using UnityEngine.Events;

namespace SOLVEREN
{
    /// <summary>
    /// An add-on object that snaps onto an AttachmentReceiver whose FullCompatibilityID exactly
    /// matches one of its configs' compatibilityID values.
    /// </summary>
    public class Attachment : AddonObject
    {
        [System.Serializable]
        public class AttachmentConfig
        {
            //The compatibility IDs this config is compatible with
            public string compatibilityID;

            //The position and rotation adjustments when this attachment is attached to an attachment receiver
            public Vector3 positionAdjustment;
            /// <summary>
            /// Euler angles in degrees, applied as localEulerAngles relative to the receiver.
            /// </summary>
            public Vector3 rotationAdjustment;

            //If this attachment should get parented to its receiver
            public bool parentToReceiver = true;

            //If this attachment should automatically adjust its position and rotation to fit its receiver
            public bool setPositionAndRotation = true;

            //The search height for a controllable container
            public int controllablesSetContainerSearchHeight = 1;
        }

        public bool autoLoad;

        /// <summary>
        /// Attachment configs for this attachment
        /// </summary>
        public AttachmentConfig[] attachmentConfigs;

        /// <summary>
        /// Quick lookup from compatibility ID to attachment config
        /// </summary>
        protected Dictionary<string, AttachmentConfig> compatibilityIDToConfig;

        /// <summary>
        /// The current attachment receiver this attachment is attached to
        /// </summary>
        protected AttachmentReceiver receiver;

        /// <summary>
        /// When this attachment gets attached
        /// </summary>
        public UnityEvent<Attachment> onAttached;

        /// <summary>
        /// When this attachment gets detached
        /// </summary>
        public UnityEvent<Attachment> onDetached;

        /// <summary>
        /// The category this object shows up in
        /// </summary>
        public override string Category => "Attachment";

        /// <summary>
        /// Return our compatibility ID to attachment config dictionary and initialize it if it doesn't already exist
        /// </summary>
        protected Dictionary<string, AttachmentConfig> CompatibilityIDToConfig
        {
            get
            {
                // Built once on first access, so later edits to attachmentConfigs are not seen.
                // attachmentConfigs must be non-null and each compatibilityID non-null. With
                // duplicate IDs the first config in the array wins.
                if (compatibilityIDToConfig == null)
                {
                    compatibilityIDToConfig = new Dictionary<string, AttachmentConfig>();

                    foreach (var config in attachmentConfigs)
                    {
                        if (!compatibilityIDToConfig.ContainsKey(config.compatibilityID))
                        {
                            compatibilityIDToConfig.Add(config.compatibilityID, config);
                        }
                    }
                }

                return compatibilityIDToConfig;
            }
        }

        /// <summary>
        /// Returns true if compatibility ID matches any of our compatibility IDs
        /// </summary>
        /// <param name="compatibilityID"></param>
        /// <returns></returns>
        public bool IsCompatibleWith(string compatibilityID)
        {
            // Exact, case-sensitive match against the full ID, so a creator-prefixed receiver
            // needs a config like "Creator:Slot", not "Slot".
            return CompatibilityIDToConfig.ContainsKey(compatibilityID);
        }

        /// <summary>
        /// Returns true if the full compatbility ID matches any of our compatibility IDs
        /// </summary>
        /// <param name="attachmentReceiver"></param>
        /// <returns></returns>
        public bool IsCompatibleWith(AttachmentReceiver attachmentReceiver)
        {
            return CompatibilityIDToConfig.ContainsKey(attachmentReceiver.FullCompatibilityID);
        }

        /// <summary>
        /// Return the attachment config for a particular compatibility ID, or null if it doesn't exist
        /// </summary>
        public AttachmentConfig GetAttachmentConfig(string compatibilityID)
        {
            CompatibilityIDToConfig.TryGetValue(compatibilityID, out AttachmentConfig config);
            return config;
        }

        /// <summary>
        /// Return the attachment config for a particular attachment receiver, or null if it doesn't exist
        /// </summary>
        public AttachmentConfig GetAttachmentConfig(AttachmentReceiver attachmentReceiver)
        {
            CompatibilityIDToConfig.TryGetValue(attachmentReceiver.FullCompatibilityID, out AttachmentConfig config);
            return config;
        }

        /// <summary>
        /// Returns the attachment receiver this attachment is attached to
        /// </summary>
        public AttachmentReceiver Receiver => receiver;

        /// <summary>
        /// Returns true if this attachment is attached to an attachment receiver
        /// </summary>
        public bool IsAttached => receiver != null;

        protected virtual void PostAttach()
        {
            //If an attachment receiver was specified to attach this attachment targeted at
            if (receiver != null)
            {
                // The receiver list is updated before onAttached fires, so listeners already see
                // this attachment in receiver.Attachments.
                receiver.AddAttachment(this);

                //Fire callback
                if (onAttached != null)
                {
                    onAttached.Invoke(this);
                }
            }
        }

        public virtual void Attach(AttachmentReceiver attachmentReceiver)
        {
            //If already attached to another attachment receiver then detach first
            if (receiver != null)
            {
                // Detach also unparents and deactivates this object. Only a matching config below
                // reactivates it.
                Detach();
            }

            //Cache the receiver
            receiver = attachmentReceiver;

            //Update position,rotation parenting to target and finally scale
            var config = GetAttachmentConfig(attachmentReceiver);
            // With no matching config, the receiver is still recorded and registered through
            // PostAttach. The transform and active state stay as Detach left them.
            if (config != null)
            {
                gameObject.SetActive(true);

                if (config.parentToReceiver)
                {
                    // SetParent keeps the world pose by default. When setPositionAndRotation is
                    // false, the attachment stays where it was in world space.
                    transform.SetParent(attachmentReceiver.transform);

                    if (config.setPositionAndRotation)
                    {
                        // Scale is never touched. Position and rotation here are relative to the
                        // receiver.
                        transform.localPosition = config.positionAdjustment;
                        transform.localEulerAngles = config.rotationAdjustment;
                    }

                    //Setup our controllables to the container hierarchy stack
                    var controllablesSetContainer = GetComponent<ControllablesSetContainer>();
                    if (controllablesSetContainer != null)
                    {
                        // Searches the receiver and its ancestors, including inactive ones, for
                        // the nearest container.
                        var container = attachmentReceiver.GetComponentInParent<ControllablesSetContainer>(true);
                        if(container != null)
                        {
                            // Search height 1 uses the nearest container. For example, height 3
                            // climbs two more containers up the hierarchy. It stops early at the
                            // root or when no container lies further up.
                            if (config.controllablesSetContainerSearchHeight > 1)
                            {
                                for (int i = 0; i < config.controllablesSetContainerSearchHeight - 1; i++)
                                {
                                    var parent = container.transform.parent;
                                    if (parent == null)
                                        break;
                                    // Starting from the parent keeps the search from finding the
                                    // same container again.
                                    var tempContainer = parent.GetComponentInParent<ControllablesSetContainer>(true);
                                    if (tempContainer == null)
                                        break;
                                    container = tempContainer;
                                }
                            }

                            // The link is set before both sides request UI visibility, so the
                            // request sees the new hierarchy.
                            controllablesSetContainer.Container = container;
                            controllablesSetContainer.RequestUIVisibility();
                            container.RequestUIVisibility();
                        }
                    }
                }
            }

            PostAttach();
        }

        protected virtual void PostDetach()
        {
            if (onDetached != null)
            {
                onDetached.Invoke(this);
            }
        }

        /// <summary>
        /// Detach this object from its current attachment, its controllables
        /// and deactivate game object.
        /// </summary>
        public virtual void Detach()
        {
            if(receiver != null)
            {
                // Deregisters from the receiver even during destruction, so the receiver's list
                // holds no destroyed objects.
                receiver.RemoveAttachment(this);
            }

            //When we are no longer being destroyed
            if (!isBeingDestroyed)
            {
                //Unparent and deactivate game object
                transform.SetParent(null);
                // Skipped once OnDestroy has set isBeingDestroyed, so an object being destroyed is
                // not reparented or deactivated.
                gameObject.SetActive(false);

                //Teardown our controllables from the container stack
                var controllablesSetContainer = GetComponent<ControllablesSetContainer>();
                if (controllablesSetContainer != null)
                {
                    controllablesSetContainer.Container = null;
                }
            }

            // Cleared before PostDetach, so onDetached listeners see IsAttached as false.
            receiver = null;

            // onDetached fires even when nothing was attached.
            PostDetach();
        }

        protected virtual void OnEnable()
        {

        }

        protected virtual void OnDisable()
        {

        }

        protected virtual void Start()
        {

        }
    }
}
