using UnityEngine.Events;

namespace UltimateCore
{
    /// <summary>
    /// An action that moves physics objects at once: a user trigger is recorded for undo with
    /// physics snapshots, either by the global physics undo manager or in a list the owner fills on
    /// FillManualPhysicsStateChangeList before the action runs.
    /// </summary>
    public class ActionPhysics : Action
    {
        protected IGlobalInteractivePhysicsObject _physicsObject;
        private readonly PhysicsUndoRecorder _physicsUndo = new PhysicsUndoRecorder();
        protected readonly UnityEvent<ActionPhysics, StateChangeList> _fillManualPhysicsStateChangeList = new UnityEvent<ActionPhysics, StateChangeList>();

        public ActionPhysics(ControllablesSet set, IGlobalInteractivePhysicsObject physicsObject, string id, string type, string displayName, string groupName, LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, groupName, level)
        {
            _physicsObject = physicsObject;
        }

        public UnityEvent<ActionPhysics, StateChangeList> FillManualPhysicsStateChangeList => _fillManualPhysicsStateChangeList;

        public override void TriggerInteractive()
        {
            if (!undoEnabled || useCustomInteractiveUndo)
            {
                base.TriggerInteractive();
                return;
            }
            StateChangeList list = _physicsUndo.Begin(_physicsObject, null);
            if (list != null) _fillManualPhysicsStateChangeList.Invoke(this, list);
            base.TriggerInteractive();
            _physicsUndo.End(null, true);
        }
    }
}
