#if ULTIMATE_CONTROL_INCLUDED

using UnityEngine;
using UltimatePhysicsRig;
using UltimateCore;
using UnityEngine.Events;

namespace UltimateControl
{
	// Add this Component to a Player on which a InteractionSystem is attached. It will manage undo and redo for the grabs created by the InteractionSystem.
    [AddComponentMenu("Ultimate Control/Interaction System Undo Management")]
    public class InteractionSystemUndoManagement : MonoBehaviour
	{
		protected InteractionSystem interactionSystem;

		protected void OnGameObjectGrabbed(GameObject go)
		{
			TransformControllablesSet transformControllablesSet = go.GetComponent<TransformControllablesSet>();
			if (transformControllablesSet != null)
			{
				transformControllablesSet.BeginInteractiveChange();
			}
		}

		protected void OnGameObjectReleased(GameObject go)
		{
            TransformControllablesSet transformControllablesSet = go.GetComponent<TransformControllablesSet>();
            if (transformControllablesSet != null)
            {
                transformControllablesSet.EndInteractiveChange();
            }
        }

		protected void OnPinCreated(InteractionSystem.Pin pin)
		{
            UndoManager.RegisterStateChange(new InteractionSystemPinCreatedStateChange(interactionSystem, pin));
        }

		protected void OnPinWillBeDestroyed(InteractionSystem.Pin pin)
		{
            UndoManager.RegisterStateChange(new InteractionSystemPinDestroyedStateChange(interactionSystem, pin));
        }

		protected void OnPinsWillBeDestroyed(InteractionSystem.Pin[] pins)
		{
            UndoManager.RegisterStateChange(new InteractionSystemPinsDestroyedStateChange(interactionSystem, pins));
        }

		protected void OnEnable()
		{
			interactionSystem = InteractionSystem.singleton;
			if (interactionSystem == null)
			{
				interactionSystem = GetComponent<InteractionSystem>();
			}

			if (interactionSystem != null)
			{
				interactionSystem.onGameObjectGrabbed.AddListener(OnGameObjectGrabbed);
				interactionSystem.onGameObjectReleased.AddListener(OnGameObjectReleased);
				interactionSystem.onPinCreated.AddListener(OnPinCreated);
				interactionSystem.onPinWillBeDestroyed.AddListener(OnPinWillBeDestroyed);
				interactionSystem.onPinsWillBeDestroyed.AddListener(OnPinsWillBeDestroyed);
			}
		}

		private void OnDisable()
		{
			if (interactionSystem != null)
			{
				interactionSystem.onGameObjectGrabbed.RemoveListener(OnGameObjectGrabbed);
				interactionSystem.onGameObjectReleased.RemoveListener(OnGameObjectReleased);
				interactionSystem.onPinCreated.RemoveListener(OnPinCreated);
				interactionSystem.onPinWillBeDestroyed.RemoveListener(OnPinWillBeDestroyed);
				interactionSystem.onPinsWillBeDestroyed.RemoveListener(OnPinsWillBeDestroyed);
			}
		}
	}
}
#endif
