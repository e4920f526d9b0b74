/*
 * Undo records for pins made through an InteractionSystem. The abstract base holds what is needed
 * to find or rebuild a pin after the objects involved may have been destroyed and recreated:
 * transform paths resolved by UndoManager, plus the pin's position, joint anchor and name. State
 * is captured in the constructor, so the capture hooks throw; the created-pin record recreates the
 * pin on Do and destroys it on Undo.
 */
using UnityEngine;
using UltimatePhysicsRig;
using UltimateCore;

namespace UltimateControl
{
    public abstract class InteractionSystemPinStateChange : StateChange
    {
        #region Protected Data Members
        protected InteractionSystem _interactionSystem;
        protected InteractionSystem.Pin _pin;
        protected string _pinPath;
        protected Rigidbody _onRigidbody;
        protected string _onRigidbodyPath;
        protected Vector3 _atPosition;
        protected Vector3 _connectedAnchor;
        protected string _pinName;
        #endregion // Protected Data Members

        #region Protected Methods
        /// <summary>
        /// Keeps the cached Rigidbody while it is alive and only falls back to a path lookup when
        /// it is missing or destroyed; if the path no longer resolves, it stays null.
        /// </summary>
        protected void ValidateOnRigidbody()
        {
            if (_onRigidbody == null)
            {
                Transform onTransform = UndoManager.FindTransform(_onRigidbodyPath);
                if (onTransform != null)
                {
                    _onRigidbody = onTransform.GetComponent<Rigidbody>();
                }
            }
        }

        /// <summary>
        /// A pin whose GameObject was destroyed, for instance by an earlier undo, is looked up
        /// again by path and fetched from the system; _pin ends up null if either lookup fails.
        /// </summary>
        protected void ValidatePin()
        {
            if (_pin == null || _pin.pinGameObject == null)
            {
                Transform pinTransform = UndoManager.FindTransform(_pinPath);
                _pin = pinTransform != null ? _interactionSystem.GetPin(pinTransform.gameObject) : null;
            }
        }

        /// <summary>
        /// Begin and end capture are not part of how this record is used; the constructor records
        /// everything at once.
        /// </summary>
        protected override void CaptureBeginStateInternal()
        {
            throw new System.Exception("CaptureBeginState should not be called for InteractionSystemPinStateChange");
        }

        protected override void CaptureEndStateInternal()
        {
            throw new System.Exception("CaptureEndState should not be called for InteractionSystemPinStateChange");
        }
        #endregion // Protected Methods
    }

    public class InteractionSystemPinCreatedStateChange : InteractionSystemPinStateChange
    {
        #region Public Constructors
        /// <summary>
        /// Needs a pin with a GameObject, a pinned Rigidbody and a joint; the paths are stored so
        /// later Do and Undo calls can find the objects again.
        /// </summary>
        public InteractionSystemPinCreatedStateChange(InteractionSystem interaction, InteractionSystem.Pin pin)
        {
            _interactionSystem = interaction;
            _pin = pin;
            _pinPath = UndoManager.GetTransformPath(_pin.pinGameObject.transform);
            _onRigidbody = _pin.pinnedRigidbody;
            _onRigidbodyPath = UndoManager.GetTransformPath(_onRigidbody.transform);
            _atPosition = _pin.pinGameObject.transform.position;
            _connectedAnchor = _pin.joint.connectedAnchor;
            _pinName = _pin.pinGameObject.name;
        }
        #endregion // Public Constructors

        #region Public Methods
        public override string ToString()
        {
            return "Pin " + _pinName + " Created";
        }
        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// Recreates the pin on the re-resolved Rigidbody with the stored position, anchor and
        /// name, and keeps the new pin for a later undo; nothing happens if the Rigidbody cannot be
        /// found.
        /// </summary>
        protected override void DoInternal()
        {
            ValidateOnRigidbody();
            if (_onRigidbody != null)
            {
                _pin = _interactionSystem.CreatePinNonInteractive(_onRigidbody, _atPosition, _connectedAnchor, _pinName);
            }
        }

        protected override void UndoInternal()
        {
            ValidatePin();
            if (_pin != null)
            {
                _interactionSystem.DestroyPinNonInteractive(_pin);
            }
            // Cleared even when nothing was destroyed, so the next ValidatePin looks the pin up by
            // path.
            _pin = null;
        }
        #endregion // Protected Methods
    }
}
