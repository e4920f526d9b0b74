namespace UltimateCore
{
    /// <summary>
    /// An object whose physics state the global physics undo manager snapshots around a user edit
    /// anywhere, so that one undo step restores the whole physics world.
    /// </summary>
    public interface IGlobalInteractivePhysicsObject
    {
        /// <summary>
        /// Captures the begin state; null when the object takes no part.
        /// </summary>
        StateChange BeginGlobalInteractivePhysicsChange();

        /// <summary>
        /// Captures the end state into the change Begin returned; null when there is nothing to record.
        /// </summary>
        StateChange EndGlobalInteractivePhysicsChange(StateChange stateChange, bool forceStateChange);
    }
}
