/*
 * Ties a float param's user edits to undo snapshots of a physics object. When an interactive edit
 * begins, the base runs first, and recording goes ahead only if a state change is then present. A
 * non-null list from the recorder means the owner must fill it, and the begin event hands that
 * list over. At the end, the end state is captured, the owner is told to finish its list, and the
 * recorder is closed with whether anything changed.
 */
using UnityEngine.Events;

namespace UltimateCore
{
    /// <summary>
    /// A float param whose edits move physics objects over the drag: a user edit is recorded with
    /// physics snapshots, either by the global physics undo manager or in a list the owner fills
    /// on BeginFillManualPhysicsStateChangeList and completes on EndFillManualPhysicsStateChangeList.
    /// </summary>
    public class ParamFloatPhysics : ParamFloat
    {
        protected IGlobalInteractivePhysicsObject _physicsObject;
        private readonly PhysicsUndoRecorder _physicsUndo = new PhysicsUndoRecorder();
        /// <summary>
        /// True while the current edit uses a list the owner fills; it is read at the end so the
        /// end event fires only for edits whose begin event fired.
        /// </summary>
        private bool _manualList;
        protected readonly UnityEvent<ParamFloatPhysics, StateChangeList> _beginFillManualPhysicsStateChangeList = new UnityEvent<ParamFloatPhysics, StateChangeList>();
        protected readonly UnityEvent<ParamFloatPhysics> _endFillManualPhysicsStateChangeList = new UnityEvent<ParamFloatPhysics>();

        public ParamFloatPhysics(ControllablesSet set, IGlobalInteractivePhysicsObject physicsObject, string id, string type, string displayName, float value, int precision, string groupName = "", LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, value, precision, groupName, level)
        {
            _physicsObject = physicsObject;
        }

        public UnityEvent<ParamFloatPhysics, StateChangeList> BeginFillManualPhysicsStateChangeList => _beginFillManualPhysicsStateChangeList;
        public UnityEvent<ParamFloatPhysics> EndFillManualPhysicsStateChangeList => _endFillManualPhysicsStateChangeList;

        protected override void OnBeginInteractiveChange()
        {
            base.OnBeginInteractiveChange();
            if (_interactiveStateChange != null)
            {
                // A null list means the recorder takes the snapshots itself and the owner is not
                // involved.
                StateChangeList list = _physicsUndo.Begin(_physicsObject, _interactiveStateChange);
                _manualList = list != null;
                if (_manualList) _beginFillManualPhysicsStateChangeList.Invoke(this, list);
            }
        }

        protected override void OnEndInteractiveChange()
        {
            if (_interactiveStateChange != null)
            {
                // The end state is captured before the owner completes its list and before
                // HasChange is read, so HasChange compares the value at the drag's start with its
                // end.
                _interactiveStateChange.CaptureEndState();
                if (_manualList) _endFillManualPhysicsStateChangeList.Invoke(this);
                _physicsUndo.End(_interactiveStateChange, _interactiveStateChange.HasChange);
                // Cleared so that a later end without a matching begin does nothing.
                _interactiveStateChange = null;
            }
        }
    }
}
