/*
 * Logs rig control changes and interaction-system grab, release and select events to the console.
 * Awake subscribes the handlers to whichever of the two referenced components is assigned.
 */
using UltimateUtilities;
using UnityEngine;

namespace UltimatePhysicsRig
{
    public class NoticationTests : MonoBehaviour
    {
        /// <summary>
        /// Either reference can be left empty in the inspector; a null one simply skips its own
        /// subscriptions in Awake.
        /// </summary>
        public PhysicsRig physicsRig;
        public InteractionSystem interactionSystem;

        protected void OnControlChange(PhysicsRigNode node)
        {
            Debug.Log("OnControlChange to physics node " + node.NodeName);
        }

        protected void OnControlGrabbed(GameObject go)
        {
            Debug.Log("Control grabbed " + go);
        }

        protected void OnControlReleased(GameObject go)
        {
            Debug.Log("Control released " + go);
        }

        protected void OnSelect(GameObject go)
        {
            Debug.Log("Select " + go);
        }

        /// <summary>
        /// The handlers are attached once, on Awake, and are never removed here. An assigned
        /// interaction system gets all three of its listeners, and the rig gets only the
        /// control-change listener.
        /// </summary>
        void Awake()
        {
            if (physicsRig != null)
                physicsRig.onControlChange.AddListener(new UnityEngine.Events.UnityAction<PhysicsRigNode>(OnControlChange));

            if (interactionSystem != null)
            {
                interactionSystem.onControlGrabbed.AddListener(new UnityEngine.Events.UnityAction<GameObject>(OnControlGrabbed));
                interactionSystem.onControlReleased.AddListener(new UnityEngine.Events.UnityAction<GameObject>(OnControlReleased));
                interactionSystem.onGameObjectSelect.AddListener(new UnityEngine.Events.UnityAction<GameObject>(OnSelect));
            }
        }
    }
}
