#if ULTIMATE_CONTROL_INCLUDED
using UltimatePhysicsRig;
using UltimateCore;
using UnityEngine;
using System.Collections.Generic;

namespace UltimateControl
{
    public class InteractionSystemPinsDestroyedStateChange : StateChange
    {
		protected InteractionSystem _interactionSystem;

		protected InteractionSystem.Pin[] _pins;
		protected string[] _pinPaths;	// child of pin.
		protected Rigidbody[] _onRigidbodies;
		protected string[] _onRigidbodyPaths;
		protected Vector3[] _atPositions;
		protected Vector3[] _connectedAnchors;
		protected string[] _pinNames;

		protected List<PhysicsRigNodesInstantStateChange> _physicsRigNodesInstantStateChanges;

		// Interaction Nodes, Pins and Rigidbodies can be null if they were destroyed. If so, find them back from their path.
        protected void ValidateOnRigidbodies()
        {
			for (int i = 0; i < _onRigidbodies.Length; i++)
			{
				if (_onRigidbodies[i] == null)
				{
					Transform t = UndoManager.FindTransform(_onRigidbodyPaths[i]);
					if (t != null)
					{
						_onRigidbodies[i] = t.GetComponent<Rigidbody>();
					}
				}
            }
        }

		protected void ValidatePins()
        {
			for (int i = 0; i < _pins.Length; i++)
			{
				if (_pins[i] == null || _pins[i].pinGameObject == null)
				{
					Transform t = UndoManager.FindTransform(_pinPaths[i]);
					_pins[i] = t != null ? _interactionSystem.GetPin(t.gameObject) : null;
				}
			}
        }

        public InteractionSystemPinsDestroyedStateChange(InteractionSystem interactionSystem, InteractionSystem.Pin[] pins)
        {
			_interactionSystem = interactionSystem;
			_pins = pins;

			_pinPaths = new string[_pins.Length];
			_onRigidbodies = new Rigidbody[_pins.Length];
			_onRigidbodyPaths = new string[_pins.Length];
			_atPositions = new Vector3[_pins.Length];
			_connectedAnchors = new Vector3[_pins.Length];
			_pinNames = new string[_pins.Length];

			HashSet<PhysicsRig> physicsRigs = new HashSet<PhysicsRig>();
			for (int i = 0; i < _pins.Length; i++)
			{
				_pinPaths[i] = UndoManager.GetTransformPath(_pins[i].pinGameObject.transform);
				_onRigidbodies[i] = _pins[i].pinnedRigidbody;
				_onRigidbodyPaths[i] = UndoManager.GetTransformPath(_onRigidbodies[i].transform);
				_atPositions[i] = _pins[i].pinGameObject.transform.position;
				_connectedAnchors[i] = _pins[i].joint.connectedAnchor;
				_pinNames[i] = _pins[i].pinGameObject.name;

				if (_pins[i].rig != null)
				{
					physicsRigs.Add(_pins[i].rig);
				}
			}

			_physicsRigNodesInstantStateChanges = new List<PhysicsRigNodesInstantStateChange>();
			foreach (PhysicsRig physicsRig in physicsRigs)
			{
				_physicsRigNodesInstantStateChanges.Add(new PhysicsRigNodesInstantStateChange(physicsRig));
			}
        }
		
        protected override void CaptureBeginStateInternal()
        {
			throw new System.Exception("CaptureBeginState should not be called for InteractionSystemPinsDestroyedStateChange");
        }
		
        protected override void CaptureEndStateInternal()
        {
			throw new System.Exception("CaptureEndState should not be called for InteractionSystemPinsDestroyedStateChange");
        }

        public override string ToString()
        {
            return "Pins Destroyed";
        }

        protected override void DoInternal()
        {
			ValidatePins();

			for (int i = 0; i < _pins.Length; i++)
			{
				if (_pins[i] != null)
				{
					_interactionSystem.DestroyPinNonInteractive(_pins[i]);
				}
			}

			foreach (PhysicsRigNodesInstantStateChange physicsRigNodesInstantStateChange in _physicsRigNodesInstantStateChanges)
			{
				physicsRigNodesInstantStateChange.Reset();
            }

			for (int i = 0; i < _pins.Length; i++)
			{
				_pins[i] = null;
            }
        }

        protected override void UndoInternal()
        {
			ValidateOnRigidbodies();

			for (int i = 0; i < _onRigidbodies.Length; i++)
			{
				if (_onRigidbodies[i] != null)
				{
					_pins[i] = _interactionSystem.CreatePinNonInteractive(_onRigidbodies[i], _atPositions[i], _connectedAnchors[i], _pinNames[i]);
				}
            }

			foreach (PhysicsRigNodesInstantStateChange physicsRigNodesInstantStateChange in _physicsRigNodesInstantStateChanges)
			{
				physicsRigNodesInstantStateChange.Undo();
            }
        }
    }
}
#endif
