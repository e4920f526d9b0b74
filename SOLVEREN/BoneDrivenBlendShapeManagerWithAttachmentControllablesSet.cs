/*
 * Ties a blend-shape manager's controls to whether its attachment is attached. When attached, it
 * looks for a container and asks for UI visibility. When detached, it clears the container and
 * deselects. The listeners are added in Awake after base.Awake, but only if
 * boneDrivenBlendShapeManager is set and has the attachment component. The awakeCalled guard keeps
 * them from being added twice, and OnDestroy removes the same two listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using UltimateCore;
using UltimateControl;

namespace SOLVEREN
{
    public class BoneDrivenBlendShapeManagerWithAttachmentControllablesSet : BoneDrivenBlendShapeManagerControllablesSet
    {
        protected BoneDrivenBlendShapeManagerAttachment boneDrivenBlendShapeManagerAttachment;

        protected void OnManagerAttached(Attachment attachment)
        {
            SearchForContainer();
            RequestUIVisibility();
        }

        protected void OnManagerDetached(Attachment attachment)
        {
            Container = null;
            GlobalSelected = false;
        }

        public override void Awake()
        {
            if (!awakeCalled)
            {
                base.Awake();

                if (boneDrivenBlendShapeManager != null)
                {
                    boneDrivenBlendShapeManagerAttachment = boneDrivenBlendShapeManager.GetComponent<BoneDrivenBlendShapeManagerAttachment>();
                    if (boneDrivenBlendShapeManagerAttachment != null)
                    {
                        boneDrivenBlendShapeManagerAttachment.onAttached.AddListener(OnManagerAttached);
                        boneDrivenBlendShapeManagerAttachment.onDetached.AddListener(OnManagerDetached);
                    }
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (boneDrivenBlendShapeManagerAttachment != null)
            {
                boneDrivenBlendShapeManagerAttachment.onAttached.RemoveListener(OnManagerAttached);
                boneDrivenBlendShapeManagerAttachment.onDetached.RemoveListener(OnManagerDetached);
            }
        }
    }
}
