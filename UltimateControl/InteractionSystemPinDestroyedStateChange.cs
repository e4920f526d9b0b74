#if ULTIMATE_CONTROL_INCLUDED
using UltimatePhysicsRig;
using UltimateCore;
using UnityEngine;

namespace UltimateControl
{
    public class InteractionSystemPinDestroyedStateChange : InteractionSystemPinStateChange
    {
		protected PhysicsRigNodesInstantStateChange _physicsRigNodesInstantStateChange;
		
		public InteractionSystemPinDestroyedStateChange(InteractionSystem interaction, InteractionSystem.Pin pin)
        {
			_interactionSystem = interaction;
			_pin = pin;
			_pinPath = UndoManager.GetTransformPath(_pin.pinGameObject.transform);
			_onRigidbody = _pin.pinnedRigidbody;
			_onRigidbodyPath = UndoManager.GetTransformPath(_onRigidbody.transform);
			_atPosition = _pin.pinGameObject.transform.position;
			_connectedAnchor = _pin.joint.connectedAnchor;
			_pinName = _pin.pinGameObject.name;

			if (pin.rig != null)
			{
				_physicsRigNodesInstantStateChange = new PhysicsRigNodesInstantStateChange(pin.rig);
			}
        }

        public override string ToString()
        {
            return "Pin " + _pinName + " Destroyed";
        }

        protected override void DoInternal()
        {
			ValidatePin();

			if (_pin != null)
			{
				_interactionSystem.DestroyPinNonInteractive(_pin);
			}

			if (_physicsRigNodesInstantStateChange != null)
			{
				_physicsRigNodesInstantStateChange.Reset();
			}
				
            _pin = null;
        }

        protected override void UndoInternal()
        {
			ValidateOnRigidbody();

            if (_onRigidbody != null)
            {
                _pin = _interactionSystem.CreatePinNonInteractive(_onRigidbody, _atPosition, _connectedAnchor, _pinName);

				if (_pin.rig != null)
				{
					_physicsRigNodesInstantStateChange.Undo();
				}
            }
        }
    }
}
#endif
