/*
 * Holds a float with a number of decimals and optional limits, and binds it to a slider, an input
 * field, a text and editors for the limits. Every change of Min, Max or Constrained goes through
 * LimitsChanged, which sanitizes the default and the current value again and refreshes the
 * widgets. The slider brackets each drag with BeginInteractiveChange and EndInteractiveChange.
 * Text input is parsed through UIBindings, and text that cannot be parsed is ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// A float param. The value is held rounded to its precision (decimals); while Constrained it is
    /// also clamped to [Min, Max]. Unconstrained, Min and Max only set the slider's range, which
    /// then widens to include the value.
    /// </summary>
    public class ParamFloat : ParamValue<ParamFloat, float>
    {
        #region Fields

        /// <summary>
        /// The constructor keeps this between 0 and 7, which is inside the digits range that
        /// System.Math.Round accepts.
        /// </summary>
        protected int _precision;
        protected float _min = 0f;
        protected float _max = 1f;
        protected bool _constrained;

        /// <summary>
        /// True: sliders cannot change the value (input fields still can).
        /// </summary>
        public bool disableSliders;

        protected readonly UnityEvent<ParamFloat> _onMinChanged = new UnityEvent<ParamFloat>();
        protected readonly UnityEvent<ParamFloat> _onMaxChanged = new UnityEvent<ParamFloat>();
        protected readonly UnityEvent<ParamFloat> _onConstrainedChanged = new UnityEvent<ParamFloat>();

        #endregion

        #region Construction

        public ParamFloat(ControllablesSet set, string id, string type, string displayName, float value, int precision = 2, string groupName = "", LevelOption level = LevelOption.Simple)
            : this(set, id, type, displayName, value, precision, groupName, null, true, level)
        {
        }

        public ParamFloat(ControllablesSet set, string id, string type, string displayName, float value, int precision, string groupName, List<string> altGroupNames, bool alsoAddToSet, LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, groupName, altGroupNames, alsoAddToSet, level)
        {
            // The precision is assigned before InitValue because Sanitize reads it.
            _precision = Mathf.Clamp(precision, 0, 7);
            InitValue(value);
        }

        public ParamFloat(string id, string type, string displayName, float value, int precision = 2, LevelOption level = LevelOption.Simple)
            : this(null, id, type, displayName, value, precision, "", null, true, level)
        {
        }

        #endregion

        #region Value and limits

        public override int ValueType => ParamValueType.Float;

        /// <summary>
        /// Clamps first, then rounds. With limits 0 to 1, precision 2 and Constrained on, 1.237
        /// gives 1; with Constrained off it gives 1.24. Math.Round rounds halves to even, so 0.125
        /// gives 0.12.
        /// </summary>
        protected override float Sanitize(float value)
        {
            if (_constrained) value = Mathf.Clamp(value, _min, _max);
            return (float)System.Math.Round(value, _precision);
        }

        public float Min
        {
            get => _min;
            // The event fires before LimitsChanged runs, so its listeners may still see a value
            // that the new limit has not yet clamped.
            set
            {
                _min = value;
                _onMinChanged.Invoke(this);
                LimitsChanged();
            }
        }

        public float Max
        {
            get => _max;
            set
            {
                _max = value;
                _onMaxChanged.Invoke(this);
                LimitsChanged();
            }
        }

        public bool Constrained
        {
            get => _constrained;
            set
            {
                // Turning this on clamps the current value and the default; turning it off leaves
                // both where the clamping put them.
                _constrained = value;
                _onConstrainedChanged.Invoke(this);
                LimitsChanged();
            }
        }

        public UnityEvent<ParamFloat> OnMinChanged => _onMinChanged;
        public UnityEvent<ParamFloat> OnMaxChanged => _onMaxChanged;
        public UnityEvent<ParamFloat> OnConstrainedChanged => _onConstrainedChanged;

        /// <summary>
        /// Clamps value (and default) into new limits.
        /// </summary>
        protected void LimitsChanged()
        {
            // This keeps the default inside the limits so IsDefault still matches. With a default
            // of 0.8 and a constrained Max of 0.5, both become 0.5. The default stays 0.5 even
            // after Constrained is turned off again.
            _defaultValue = Sanitize(_defaultValue);
            SetValue(_value, true, false);
            // Runs even when the value did not move, because SliderRange and the limit fields
            // depend on the limits themselves.
            RefreshUI();
        }

        /// <summary>
        /// When unconstrained, the range grows to include the value. Limits 0 to 1 with a value of
        /// 2.5 give 0 to 2.5, and a value of -0.3 gives -0.3 to 1.
        /// </summary>
        protected Vector2 SliderRange => _constrained ? new Vector2(_min, _max) : new Vector2(Mathf.Min(_min, _value), Mathf.Max(_max, _value));

        /// <summary>
        /// "R" with the invariant culture writes a number that parses back exactly, with a dot as
        /// separator whatever the user's locale is.
        /// </summary>
        protected override string ValueToJSON() => _value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);

        protected override bool ValueFromJSON(string text)
        {
            if (!UIBindings.TryParse(text, out float value)) return false;
            Value = value;
            return true;
        }

        protected string ValueString => UIBindings.Format(_value, _precision);

        #endregion

        #region UI registration

        public void RegisterValueSlider(ExtendedSlider slider) =>
            _ui.Slider("ValueSlider", slider, () => Value, () => SliderRange, SetValueFromUI, () => UserCanEditValue && !disableSliders, false, BeginInteractiveChange, EndInteractiveChange);
        public void DeregisterValueSlider(ExtendedSlider slider) => _ui.Deregister("ValueSlider", slider);
        /// <summary>
        /// Text that does not parse is dropped, and the value stays as it was.
        /// </summary>
        public void RegisterValueInputField(TMP_InputField field) =>
            _ui.Input("ValueInputField", field, () => ValueString, s => { if (UIBindings.TryParse(s, out float v)) SetValueFromUI(v); }, () => UserCanEditValue);
        public void DeregisterValueInputField(TMP_InputField field) => _ui.Deregister("ValueInputField", field);
        public void RegisterValueText(TMP_Text text) => _ui.Text("ValueText", text, () => ValueString);
        public void DeregisterValueText(TMP_Text text) => _ui.Deregister("ValueText", text);
        public void RegisterConstrainedToggle(Toggle toggle) => _ui.Toggle("ConstrainedToggle", toggle, () => Constrained, v => Constrained = v, () => UserCanEdit);
        public void DeregisterConstrainedToggle(Toggle toggle) => _ui.Deregister("ConstrainedToggle", toggle);
        /// <summary>
        /// The lambda checks UserCanEdit again, and Min takes the number unrounded; only its
        /// display uses the param's precision.
        /// </summary>
        public void RegisterMinInputField(TMP_InputField field) =>
            _ui.Input("MinInputField", field, () => UIBindings.Format(_min, _precision), s => { if (UserCanEdit && UIBindings.TryParse(s, out float v)) Min = v; }, () => UserCanEdit);
        public void DeregisterMinInputField(TMP_InputField field) => _ui.Deregister("MinInputField", field);
        public void RegisterMaxInputField(TMP_InputField field) =>
            _ui.Input("MaxInputField", field, () => UIBindings.Format(_max, _precision), s => { if (UserCanEdit && UIBindings.TryParse(s, out float v)) Max = v; }, () => UserCanEdit);
        public void DeregisterMaxInputField(TMP_InputField field) => _ui.Deregister("MaxInputField", field);

        #endregion
    }
}
