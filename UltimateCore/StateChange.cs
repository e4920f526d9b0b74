namespace UltimateCore
{
    /// <summary>
    /// One undo step. The change captures its state before (CaptureBeginState) and after
    /// (CaptureEndState) an edit; Undo puts the begin state back, Do the end state. A registered
    /// change counts as done: Undo works once, then Do, and so on. ToString describes it.
    /// </summary>
    public abstract class StateChange
    {
        protected bool _undone;

        public void CaptureBeginState() => CaptureBeginStateInternal();

        public void CaptureEndState() => CaptureEndStateInternal();

        protected virtual void CaptureBeginStateInternal()
        {
        }

        protected virtual void CaptureEndStateInternal()
        {
        }

        protected abstract void DoInternal();

        protected abstract void UndoInternal();

        /// <summary>
        /// Reverts the change; does nothing if it is already undone.
        /// </summary>
        public void Undo()
        {
            if (_undone) return;
            UndoInternal();
            _undone = true;
        }

        /// <summary>
        /// Applies the change again after an Undo (redo).
        /// </summary>
        public void Do()
        {
            if (!_undone) return;
            DoInternal();
            _undone = false;
        }

        /// <summary>
        /// Marks the change as done again without applying anything, after its owner redid it by
        /// other means, so that a later Undo applies.
        /// </summary>
        public void Reset() => _undone = false;

        /// <summary>
        /// Puts the state between begin (t = 0) and end (t = 1); changes that can blend override it.
        /// </summary>
        public virtual void Interpolate(float t)
        {
        }
    }
}
