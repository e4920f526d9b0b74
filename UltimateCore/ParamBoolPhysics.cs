using UnityEngine.Events;

namespace UltimateCore
{
    /// <summary>
    /// A bool param whose change moves physics objects at once: a user edit is recorded together
    /// with a physics snapshot, either by the global physics undo manager or in a list the owner
    /// fills on BeginFillManualPhysicsStateChangeList.
    /// </summary>
    public class ParamBoolPhysics : ParamBool
    {
        protected IGlobalInteractivePhysicsObject _physicsObject;
        private readonly PhysicsUndoRecorder _physicsUndo = new PhysicsUndoRecorder();
        protected readonly UnityEvent<ParamBoolPhysics, StateChangeList> _beginFillManualPhysicsStateChangeList = new UnityEvent<ParamBoolPhysics, StateChangeList>();

        public ParamBoolPhysics(ControllablesSet set, IGlobalInteractivePhysicsObject physicsObject, string id, string type, string displayName, bool value, string groupName = "", LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, value, groupName, level)
        {
            _physicsObject = physicsObject;
        }

        public UnityEvent<ParamBoolPhysics, StateChangeList> BeginFillManualPhysicsStateChangeList => _beginFillManualPhysicsStateChangeList;

        protected override void OnBeginInteractiveChange()
        {
            base.OnBeginInteractiveChange();
            if (_interactiveStateChange != null)
            {
                StateChangeList list = _physicsUndo.Begin(_physicsObject, _interactiveStateChange);
                if (list != null) _beginFillManualPhysicsStateChangeList.Invoke(this, list);
            }
        }

        protected override void OnEndInteractiveChange()
        {
            if (_interactiveStateChange != null)
            {
                _interactiveStateChange.CaptureEndState();
                _physicsUndo.End(_interactiveStateChange, _interactiveStateChange.HasChange);
                _interactiveStateChange = null;
            }
        }
    }
}
