using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SOLVEREN
{
    /// <summary>
    /// An attachment point on an add-on object. Attachments whose config ID equals
    /// FullCompatibilityID may attach here, and several may be attached at once.
    /// </summary>
    public class AttachmentReceiver : MonoBehaviour
    {
        /// <summary>
        /// Compatibility ID. Used for identifying compatible attachments.
        /// </summary>
        public string compatibilityID;

        /// <summary>
        /// Compatibility override. Used to override the creator of the compatibility ID
        /// </summary>
        public string overrideCreatorName;

        /// <summary>
        /// Created by object
        /// </summary>
        public AddonObject addonObject;

        /// <summary>
        /// Stores the attachment list
        /// </summary>
        protected LinkedList<Attachment> attachments = new LinkedList<Attachment>();

        /// <summary>
        /// When a attachment is assigned to this receiver
        /// </summary>
        public UnityEvent<AttachmentReceiver> onAttachmentAdded;

        /// <summary>
        /// When a attachment is removed from this receiver
        /// </summary>
        public UnityEvent<AttachmentReceiver> onAttachmentRemoved;

        /// <summary>
        /// Get the attachments currently bound to this receiver
        /// </summary>
        public IEnumerable<Attachment> Attachments => attachments;

        /// <summary>
        /// Add an attachment to this receiver
        /// </summary>
        /// <param name="attachment"></param>
        public void AddAttachment(Attachment attachment)
        {
            // There is no duplicate check. Attachment.Attach detaches first, so that path never
            // adds the same attachment twice.
            attachments.AddLast(attachment);

            if (onAttachmentAdded != null)
            {
                onAttachmentAdded.Invoke(this);
            }
        }

        /// <summary>
        /// Remove an attachment bound to this receiver
        /// </summary>
        /// <param name="attachment"></param>
        public void RemoveAttachment(Attachment attachment)
        {
            // Removes only the first occurrence. The removed event fires even if the attachment
            // was not in the list.
            attachments.Remove(attachment);

            if (onAttachmentRemoved != null)
            {
                onAttachmentRemoved.Invoke(this);
            }
        }

        /// <summary>
        /// Returns the CreatorName:CompatibilityID or null if not defined
        /// Order is as follows
        /// 1. Return CompatibilityID if overrideCreatorName and creator name are null
        /// 2. Return overrideCreatorName:CompatibilityID if set.
        /// 3. Return creator:CompatibilityID use addonObject.
        /// </summary>
        public string FullCompatibilityID
        {
            get
            {
                // With creator "A", override "B" and ID "Slot" the result is "B:Slot". With no
                // override it is "A:Slot", and with neither it is "Slot".
                return !string.IsNullOrEmpty(overrideCreatorName) ? overrideCreatorName + ":" + compatibilityID :
                    (addonObject == null || string.IsNullOrEmpty(addonObject.AddonCreator) ? compatibilityID : addonObject.AddonCreator + ":" + compatibilityID);
            }
        }
    }
}
