/*
 * Holds a switch value and binds it to a toggle and to indicators shown for true or for false. It
 * overrides the base's InvokeValueChanged so that each call also fires one of two extra events,
 * chosen by whether the change was interactive. JSON restore parses the text and assigns it
 * through the plain Value setter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UltimateCore
{
    /// <summary>
    /// A bool param (a switch). Besides OnValueChanged it tells interactive changes (user edits,
    /// ValueInteractive) from plain ones (Value) through two more events.
    /// </summary>
    public class ParamBool : ParamValue<ParamBool, bool>
    {
        #region Construction

        /// <summary>
        /// menuNames is passed on as the group name; ParamBoolOverride and ParamBoolPhysics both
        /// construct through this overload.
        /// </summary>
        public ParamBool(ControllablesSet set, string id, string type, string displayName, bool value, string menuNames = "", LevelOption level = LevelOption.Simple)
            : this(set, id, type, displayName, value, menuNames, null, true, level)
        {
        }

        public ParamBool(ControllablesSet set, string id, string type, string displayName, bool value, string groupName, List<string> altGroupNames, bool alsoAddToSet, LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, groupName, altGroupNames, alsoAddToSet, level)
        {
            InitValue(value);
        }

        /// <summary>
        /// With no set, ValueChangedInternal's null-conditional call skips the set notification, so
        /// the param still works standalone.
        /// </summary>
        public ParamBool(string id, string type, string displayName, bool value, LevelOption level = LevelOption.Simple)
            : this(null, id, type, displayName, value, "", null, true, level)
        {
        }

        #endregion

        #region Value

        public override int ValueType => ParamValueType.Bool;

        public bool ValueNoCallback
        {
            set => SetValue(value, false, false);
        }

        public bool ValueInteractive
        {
            set => SetValueInteractive(value);
        }

        protected readonly UnityEvent<ParamBool> _onValueChangedInteractive = new UnityEvent<ParamBool>();
        protected readonly UnityEvent<ParamBool> _onValueChangedNonInteractive = new UnityEvent<ParamBool>();

        public UnityEvent<ParamBool> OnValueChangedInteractive => _onValueChangedInteractive;
        public UnityEvent<ParamBool> OnValueChangedNonInteractive => _onValueChangedNonInteractive;

        /// <summary>
        /// The base notification runs first, so OnValueChanged listeners see the change before the
        /// interactive or non-interactive listeners do; each call fires exactly one of those two.
        /// </summary>
        protected override void InvokeValueChanged(bool interactive)
        {
            base.InvokeValueChanged(interactive);
            (interactive ? _onValueChangedInteractive : _onValueChangedNonInteractive).Invoke(this);
        }

        /// <summary>
        /// The text is lowercase, but bool.TryParse below is case-insensitive and trims whitespace,
        /// so "True" or " false " also restore.
        /// </summary>
        protected override string ValueToJSON() => _value ? "true" : "false";

        protected override bool ValueFromJSON(string text)
        {
            // Returning false lets RestoreFromJSON reset the value to its default when
            // setMissingToDefault is set, instead of keeping the old value.
            if (!bool.TryParse(text, out bool value)) return false;
            Value = value;
            return true;
        }

        #endregion

        #region UI registration

        /// <summary>
        /// The toggle is enabled only while UserCanEditValue holds, so an override param whose
        /// OverrideEnabled is off shows a locked toggle.
        /// </summary>
        public void RegisterValueToggle(Toggle toggle) => _ui.Toggle("ValueToggle", toggle, () => Value, SetValueFromUI, () => UserCanEditValue);
        public void DeregisterValueToggle(Toggle toggle) => _ui.Deregister("ValueToggle", toggle);
        public void RegisterValueIndicator(RectTransform indicator) => _ui.Shown("ValueIndicator", indicator, () => Value);
        public void DeregisterValueIndicator(RectTransform indicator) => _ui.Deregister("ValueIndicator", indicator);
        public void RegisterNegativeValueIndicator(RectTransform indicator) => _ui.Shown("NegativeValueIndicator", indicator, () => !Value);
        public void DeregisterNegativeValueIndicator(RectTransform indicator) => _ui.Deregister("NegativeValueIndicator", indicator);

        #endregion
    }
}
