using System.Collections.Generic;
using TMPro;

namespace UltimateCore
{
    /// <summary>
    /// A string param, edited through input fields (applied at the end of an edit).
    /// </summary>
    public class ParamString : ParamValue<ParamString, string>
    {
        /// <summary>
        /// Asks the UIs for a multi-line view of the value.
        /// </summary>
        public bool requestMultiLineUI;

        /// <summary>
        /// Marks a param that names its group (the owner renames the group when the value changes).
        /// </summary>
        public bool controlsPath;

        public ParamString(ControllablesSet set, string id, string type, string displayName, string value, string groupName = "", LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, groupName, null, true, level)
        {
            InitValue(value);
        }

        public ParamString(string id, string type, string displayName, string value, LevelOption level = LevelOption.Simple)
            : this(null, id, type, displayName, value, "", level)
        {
        }

        public override int ValueType => ParamValueType.String;

        protected override string Sanitize(string value) => value ?? "";

        public string ValueNoCallback
        {
            set => SetValue(value, false, false);
        }

        public string ValueInteractive
        {
            set => SetValueInteractive(value);
        }

        /// <summary>
        /// Sets the value from code without making it a user edit, so nothing is recorded for undo
        /// (as with Value).
        /// </summary>
        public string ValueNoUndo
        {
            set => SetValue(value, true, false);
        }

        protected override string ValueToJSON() => _value;

        protected override bool ValueFromJSON(string text)
        {
            Value = text;
            return true;
        }

        public void RegisterValueInputField(TMP_InputField field) => _ui.Input("ValueInputField", field, () => Value, SetValueFromUI, () => UserCanEditValue);
        public void DeregisterValueInputField(TMP_InputField field) => _ui.Deregister("ValueInputField", field);
        public void RegisterValueText(TMP_Text text) => _ui.Text("ValueText", text, () => Value);
        public void DeregisterValueText(TMP_Text text) => _ui.Deregister("ValueText", text);
    }
}
