using System.Collections.Generic;

namespace UltimateCore
{
    /// <summary>
    /// Records user edits that move physics with a snapshot of every registered physics object, so
    /// one undo step restores the whole physics world. BeginChange and EndChange bracket an edit
    /// (nested brackets join the outer one); InstantChange records a change made at once.
    /// </summary>
    public static class GlobalPhysicsUndoManager
    {
        private static readonly List<IGlobalInteractivePhysicsObject> _objects = new List<IGlobalInteractivePhysicsObject>();
        private static readonly List<KeyValuePair<IGlobalInteractivePhysicsObject, StateChange>> _pending = new List<KeyValuePair<IGlobalInteractivePhysicsObject, StateChange>>();
        private static readonly List<StateChange> _extraStateChanges = new List<StateChange>();
        private static int _depth;

        public static bool Enabled { get; set; } = true;

        public static void RegisterObject(IGlobalInteractivePhysicsObject physicsObject)
        {
            if (!_objects.Contains(physicsObject)) _objects.Add(physicsObject);
        }

        public static void UnregisterObject(IGlobalInteractivePhysicsObject physicsObject) => _objects.Remove(physicsObject);

        internal static bool IsRegistered(IGlobalInteractivePhysicsObject physicsObject) => _objects.Contains(physicsObject);

        /// <summary>
        /// The registered objects, and the initiator when it is a physics object not registered.
        /// </summary>
        private static List<IGlobalInteractivePhysicsObject> Participants(object initiator)
        {
            List<IGlobalInteractivePhysicsObject> participants = new List<IGlobalInteractivePhysicsObject>(_objects);
            if (initiator is IGlobalInteractivePhysicsObject physicsObject && !participants.Contains(physicsObject)) participants.Add(physicsObject);
            return participants;
        }

        /// <summary>
        /// Captures the begin state of every physics object.
        /// </summary>
        public static void BeginChange(IGlobalInteractivePhysicsObject initiator)
        {
            if (_depth++ > 0) return;
            _pending.Clear();
            _extraStateChanges.Clear();
            foreach (IGlobalInteractivePhysicsObject physicsObject in Participants(initiator))
            {
                StateChange stateChange = physicsObject.BeginGlobalInteractivePhysicsChange();
                if (stateChange != null) _pending.Add(new KeyValuePair<IGlobalInteractivePhysicsObject, StateChange>(physicsObject, stateChange));
            }
        }

        /// <summary>
        /// Captures the end states and registers them, with the initiator's own change (may be
        /// null), as one undo step. Without a matching BeginChange only that change is registered.
        /// </summary>
        public static void EndChange(IGlobalInteractivePhysicsObject initiator, StateChange stateChange, bool forceStateChange)
        {
            if (_depth == 0)
            {
                UndoManager.RegisterStateChange(stateChange);
                return;
            }
            if (stateChange != null) _extraStateChanges.Add(stateChange);
            if (--_depth > 0) return;
            StateChangeList list = new StateChangeList();
            foreach (KeyValuePair<IGlobalInteractivePhysicsObject, StateChange> pending in _pending)
            {
                StateChange end = pending.Key.EndGlobalInteractivePhysicsChange(pending.Value, forceStateChange);
                if (end != null) list.Add(end);
            }
            foreach (StateChange extra in _extraStateChanges) list.Add(extra);
            _pending.Clear();
            _extraStateChanges.Clear();
            if (list.Count > 0) UndoManager.RegisterStateChange(list);
        }

        /// <summary>
        /// Records a change that the caller makes right away (it is not applied here), together with
        /// the physics state at this moment, which its undo puts back.
        /// </summary>
        public static void InstantChange(object initiator, StateChange stateChange)
        {
            StateChangeList list = new StateChangeList();
            if (Enabled)
            {
                foreach (IGlobalInteractivePhysicsObject physicsObject in Participants(initiator))
                {
                    StateChange begin = physicsObject.BeginGlobalInteractivePhysicsChange();
                    StateChange end = begin != null ? physicsObject.EndGlobalInteractivePhysicsChange(begin, true) : null;
                    if (end != null) list.Add(end);
                }
            }
            list.Add(stateChange);
            UndoManager.RegisterStateChange(list);
        }
    }
}
