namespace UltimateCore
{
    /// <summary>
    /// Records one user edit of a physics param or action. When the global physics undo manager
    /// is enabled and knows the physics object, the whole physics world is snapshotted around the
    /// edit; otherwise a StateChangeList is started that the owner fills with its own snapshots
    /// (through the param's Fill events).
    /// </summary>
    internal class PhysicsUndoRecorder
    {
        protected IGlobalInteractivePhysicsObject _physicsObject;
        protected bool _global;
        protected StateChangeList _list;

        /// <summary>
        /// Starts the record; returns the list to fill, or null on the global path.
        /// </summary>
        public StateChangeList Begin(IGlobalInteractivePhysicsObject physicsObject, StateChange ownChange)
        {
            _physicsObject = physicsObject;
            _global = GlobalPhysicsUndoManager.Enabled && GlobalPhysicsUndoManager.IsRegistered(physicsObject);
            if (_global)
            {
                GlobalPhysicsUndoManager.BeginChange(physicsObject);
                _list = null;
            }
            else
            {
                _list = new StateChangeList();
                if (ownChange != null) _list.Add(ownChange);
            }
            return _list;
        }

        /// <summary>
        /// Ends the record; ownChange is kept only when the edit changed it.
        /// </summary>
        public void End(StateChange ownChange, bool changed)
        {
            if (_global) GlobalPhysicsUndoManager.EndChange(_physicsObject, changed ? ownChange : null, false);
            else if (changed && _list.Count > 0) UndoManager.RegisterStateChange(_list);
            _list = null;
        }
    }
}
