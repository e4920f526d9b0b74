/*
 * Undo record for switching one attachment on in an AttachmentsControllablesSet. The constructor
 * fixes all state: the set, the set's FullPath, the attachment GUID and the GUIDs that were
 * already attached, so the capture methods are empty. Do attaches the GUID. Undo detaches it and
 * then reattaches each GUID from the earlier list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UltimateCore;

namespace SOLVEREN
{
    public class AttachmentAttachedStateChange : StateChange
    {
        protected AttachmentsControllablesSet attachmentsControllablesSet;
        /// <summary>
        /// Kept so ValidateSet can find the set again by path if the stored reference becomes null.
        /// </summary>
        protected string attachmentsControllablesSetPath;
        protected string attachmentGUID;
        protected List<string> beginAttachedGUIDs;

        protected void ValidateSet()
        {
            // For a Unity object, == null is also true once the object is destroyed, so a
            // recreated set at the same path is picked up here. If the path finds nothing, or
            // finds a set of another type, the cast leaves the field null.
            if (attachmentsControllablesSet == null)
            {
                ControllablesSet cs = ControllablesSetContainer.FindControllablesSetAtPath(attachmentsControllablesSetPath);
                attachmentsControllablesSet = cs as AttachmentsControllablesSet;
            }
        }

        public AttachmentAttachedStateChange(AttachmentsControllablesSet attachmentsControllablesSet, string attachmentGUID, List<string> beginAttachedGUIDs)
        {
            this.attachmentsControllablesSet = attachmentsControllablesSet;
            this.attachmentsControllablesSetPath = attachmentsControllablesSet.FullPath;
            this.attachmentGUID = attachmentGUID;
            this.beginAttachedGUIDs = beginAttachedGUIDs;
        }

        public override string ToString()
        {
            return "Attachment Attach " + attachmentGUID;
        }

        protected override void CaptureBeginStateInternal()
        {
        }

        protected override void CaptureEndStateInternal()
        {
        }

        protected override void DoInternal()
        {
            ValidateSet();
            attachmentsControllablesSet.AttachAttachmentNonInteractive(attachmentGUID);
        }

        protected override void UndoInternal()
        {
            ValidateSet();
            attachmentsControllablesSet.DetachAttachmentNonInteractive(attachmentGUID);
            // Need to reattach previously attached or we will not have been fully undone.
            foreach(string gid in beginAttachedGUIDs)
            {
                attachmentsControllablesSet.AttachAttachmentNonInteractive(gid);
            }
        }
    }
}
