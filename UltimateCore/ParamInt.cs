/*
 * Holds an integer with optional clamping and binds it to a slider, input fields, a text and a
 * toggle. Every write passes through Sanitize, which clamps only while constrained. Changing Min,
 * Max or Constrained re-sanitizes the default and the current value, then refreshes the widgets.
 * Value widgets go through the interactive path, so their edits are user edits gated by
 * UserCanEditValue. The limit widgets write the properties directly and are gated by UserCanEdit.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// An int param; while Constrained the value is clamped to [Min, Max]. Unconstrained, Min and
    /// Max only set the slider's range, which then widens to include the value.
    /// </summary>
    public class ParamInt : ParamValue<ParamInt, int>
    {
        protected int _min = 0;
        protected int _max = 10;
        protected bool _constrained;

        public ParamInt(ControllablesSet set, string id, string type, string displayName, int value, string groupName = "", LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, groupName, null, true, level)
        {
            InitValue(value);
        }

        public override int ValueType => ParamValueType.Int;

        /// <summary>
        /// With Min 0 and Max 10, constrained, 15 becomes 10 and -3 becomes 0; unconstrained, 15
        /// stays 15.
        /// </summary>
        protected override int Sanitize(int value) => _constrained ? Mathf.Clamp(value, _min, _max) : value;

        public int Min
        {
            get => _min;
            set { _min = value; LimitsChanged(); }
        }

        public int Max
        {
            get => _max;
            set { _max = value; LimitsChanged(); }
        }

        public bool Constrained
        {
            get => _constrained;
            set { _constrained = value; LimitsChanged(); }
        }

        protected void LimitsChanged()
        {
            // The default is clamped too, so a reset after tightening the limits lands inside
            // them.
            _defaultValue = Sanitize(_defaultValue);
            // Re-applies the current value so the new limits clamp it: a value of 15,
            // unconstrained, becomes 10 once Constrained is set true, and OnValueChanged fires. If
            // the value already fits, SetValue finds no change and fires nothing.
            SetValue(_value, true, false);
            RefreshUI();
        }

        /// <summary>
        /// Unconstrained, the range widens to include the value so the slider can still show it:
        /// Min 0, Max 10 and value 25 give a range of 0 to 25.
        /// </summary>
        protected Vector2 SliderRange => _constrained ? new Vector2(_min, _max) : new Vector2(Mathf.Min(_min, _value), Mathf.Max(_max, _value));

        protected override string ValueToJSON() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        protected override bool ValueFromJSON(string text)
        {
            // Uses invariant culture and integer style only: "-42" parses, while "1.5" or an
            // out-of-range number fails and the value is kept.
            if (!TryParse(text, out int value)) return false;
            Value = value;
            return true;
        }

        protected static bool TryParse(string text, out int value) =>
            int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value);

        protected string ValueString => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        #region UI registration

        /// <summary>
        /// The slider works in floats, rounded with Mathf.RoundToInt, which rounds halves to even
        /// (2.5 gives 2, 3.5 gives 4). The begin and end callbacks bracket a drag as one change.
        /// </summary>
        public void RegisterValueSlider(ExtendedSlider slider) =>
            _ui.Slider("ValueSlider", slider, () => Value, () => SliderRange, v => SetValueFromUI(Mathf.RoundToInt(v)), () => UserCanEditValue, true, BeginInteractiveChange, EndInteractiveChange);
        public void DeregisterValueSlider(ExtendedSlider slider) => _ui.Deregister("ValueSlider", slider);
        /// <summary>
        /// Text that does not parse is ignored and the value stays as it was.
        /// </summary>
        public void RegisterValueInputField(TMP_InputField field) =>
            _ui.Input("ValueInputField", field, () => ValueString, s => { if (TryParse(s, out int v)) SetValueFromUI(v); }, () => UserCanEditValue);
        public void DeregisterValueInputField(TMP_InputField field) => _ui.Deregister("ValueInputField", field);
        public void RegisterValueText(TMP_Text text) => _ui.Text("ValueText", text, () => ValueString);
        public void DeregisterValueText(TMP_Text text) => _ui.Deregister("ValueText", text);
        public void RegisterConstrainedToggle(Toggle toggle) => _ui.Toggle("ConstrainedToggle", toggle, () => Constrained, v => Constrained = v, () => UserCanEdit);
        public void DeregisterConstrainedToggle(Toggle toggle) => _ui.Deregister("ConstrainedToggle", toggle);
        /// <summary>
        /// Limit edits check UserCanEdit again in the callback and set the Min property directly,
        /// not through SetValueInteractive.
        /// </summary>
        public void RegisterMinInputField(TMP_InputField field) =>
            _ui.Input("MinInputField", field, () => _min.ToString(System.Globalization.CultureInfo.InvariantCulture), s => { if (UserCanEdit && TryParse(s, out int v)) Min = v; }, () => UserCanEdit);
        public void DeregisterMinInputField(TMP_InputField field) => _ui.Deregister("MinInputField", field);
        public void RegisterMaxInputField(TMP_InputField field) =>
            _ui.Input("MaxInputField", field, () => _max.ToString(System.Globalization.CultureInfo.InvariantCulture), s => { if (UserCanEdit && TryParse(s, out int v)) Max = v; }, () => UserCanEdit);
        public void DeregisterMaxInputField(TMP_InputField field) => _ui.Deregister("MaxInputField", field);

        #endregion
    }
}
