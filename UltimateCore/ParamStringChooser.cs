using System.Collections.Generic;
using UnityEngine.Events;
using TMPro;

namespace UltimateCore
{
    /// <summary>
    /// A string param whose value is picked from a list of choices (a dropdown). It stays a
    /// ParamString (its input fields and texts work as well); its own OnValueChanged carries the
    /// chooser, and fires after the ParamString one.
    /// </summary>
    public class ParamStringChooser : ParamString
    {
        protected List<string> _choices;
        protected readonly UnityEvent<ParamStringChooser> _onChooserValueChanged = new UnityEvent<ParamStringChooser>();

        public ParamStringChooser(ControllablesSet set, string id, string type, string displayName, string value, List<string> choices, string groupName = "", LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, value, groupName, level)
        {
            _choices = new List<string>(choices ?? new List<string>());
        }

        public ParamStringChooser(string id, string type, string displayName, string value, List<string> choices)
            : this(null, id, type, displayName, value, choices)
        {
        }

        public override int ValueType => ParamValueType.StringChooser;

        public new UnityEvent<ParamStringChooser> OnValueChanged => _onChooserValueChanged;

        protected override void InvokeValueChanged(bool interactive)
        {
            base.InvokeValueChanged(interactive);
            _onChooserValueChanged.Invoke(this);
        }

        /// <summary>
        /// The value's position in the choices (-1 when it is none of them). Setting an index out
        /// of range is ignored.
        /// </summary>
        public int ValueIndex
        {
            get => _choices.IndexOf(_value);
            set
            {
                if (value >= 0 && value < _choices.Count) Value = _choices[value];
            }
        }

        /// <summary>
        /// Replaces the choices; the value is kept.
        /// </summary>
        public void SetChoices(List<string> choices)
        {
            _choices = new List<string>(choices);
            RefreshUI();
        }

        public void AddChoice(string choice)
        {
            _choices.Add(choice);
            RefreshUI();
        }

        public void RemoveChoice(string choice)
        {
            _choices.Remove(choice);
            RefreshUI();
        }

        public void RegisterValueDropdown(TMP_Dropdown dropdown) =>
            _ui.Dropdown("ValueDropdown", dropdown, () => _choices, () => ValueIndex, i => { if (i >= 0 && i < _choices.Count) SetValueFromUI(_choices[i]); }, () => UserCanEditValue);
        public void DeregisterValueDropdown(TMP_Dropdown dropdown) => _ui.Deregister("ValueDropdown", dropdown);
    }
}
