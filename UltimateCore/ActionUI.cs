using UnityEngine.UI;

namespace UltimateCore
{
    /// <summary>
    /// Adds the trigger button on top of the common widgets that ControllableUI registers.
    /// </summary>
    public class ActionUI : ControllableUI
    {
        #region Action UI
        public Button triggerButton;

        protected override void Register()
        {
            base.Register();
            if (triggerButton != null)
            {
                Action.RegisterTriggerButton(triggerButton);
            }
        }
        protected override void Deregister()
        {
            base.Deregister();
            if (triggerButton != null)
            {
                Action.DeregisterTriggerButton(triggerButton);
            }
        }
        #endregion

        #region Controllable Registration
        public virtual Action Action
        {
            // The cast throws if the bound controllable is not an Action.
            get => (Action)Controllable;
        }
        #endregion
    }
}
