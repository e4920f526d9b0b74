using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UltimateCore
{
    /// <summary>
    /// A command the user can trigger (from a bound button) or code can trigger. OnTriggered fires
    /// on every trigger; OnTriggeredInteractive or OnTriggeredNonInteractive after it tell whether the
    /// user triggered it.
    /// </summary>
    public class Action : Controllable
    {
        protected readonly UnityEvent<Action> _onTriggered = new UnityEvent<Action>();
        protected readonly UnityEvent<Action> _onTriggeredInteractive = new UnityEvent<Action>();
        protected readonly UnityEvent<Action> _onTriggeredNonInteractive = new UnityEvent<Action>();

        #region Construction

        public Action(string id, string type, string displayName, LevelOption level = LevelOption.Simple)
            : this(null, id, type, displayName, "", null, true, level)
        {
        }

        public Action(ControllablesSet set, string id, string type, string displayName, string menuNames = "", LevelOption level = LevelOption.Simple)
            : this(set, id, type, displayName, menuNames, null, true, level)
        {
        }

        public Action(ControllablesSet set, string id, string type, string displayName, string groupName, List<string> altGroupNames, bool alsoAddToSet, LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, groupName, altGroupNames, alsoAddToSet, level)
        {
        }

        #endregion

        #region Triggering

        public UnityEvent<Action> OnTriggered => _onTriggered;
        public UnityEvent<Action> OnTriggeredInteractive => _onTriggeredInteractive;
        public UnityEvent<Action> OnTriggeredNonInteractive => _onTriggeredNonInteractive;

        /// <summary>
        /// Triggers the action from code.
        /// </summary>
        public void Trigger()
        {
            _onTriggered.Invoke(this);
            _onTriggeredNonInteractive.Invoke(this);
        }

        /// <summary>
        /// Triggers the action as a user action (a bound button does this).
        /// </summary>
        public virtual void TriggerInteractive()
        {
            _onTriggered.Invoke(this);
            _onTriggeredInteractive.Invoke(this);
        }

        public void RegisterTriggerButton(Button button) => _ui.Button("TriggerButton", button, () => { if (UserCanEdit) TriggerInteractive(); }, () => UserCanEdit);
        public void DeregisterTriggerButton(Button button) => _ui.Deregister("TriggerButton", button);

        #endregion
    }
}
