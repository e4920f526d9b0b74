using System.Collections.Generic;

namespace UltimateCore
{
    /// <summary>
    /// Several changes as one undo step: redone in order and undone in reverse order, or in order
    /// when isSimultaneous (the changes do not depend on each other).
    /// </summary>
    public class StateChangeList : StateChange
    {
        protected readonly List<StateChange> _stateChanges = new List<StateChange>();

        public bool isSimultaneous;

        public void Add(StateChange stateChange) => _stateChanges.Add(stateChange);

        public StateChange this[int index] => _stateChanges[index];

        public int Count => _stateChanges.Count;

        protected override void DoInternal()
        {
            foreach (StateChange stateChange in _stateChanges) stateChange.Do();
        }

        protected override void UndoInternal()
        {
            if (isSimultaneous)
            {
                foreach (StateChange stateChange in _stateChanges) stateChange.Undo();
            }
            else
            {
                for (int i = _stateChanges.Count - 1; i >= 0; i--) _stateChanges[i].Undo();
            }
        }

        public override string ToString() => string.Join("\n", _stateChanges.ConvertAll(s => s.ToString()));
    }
}
