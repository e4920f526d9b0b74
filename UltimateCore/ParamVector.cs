/*
 * Supplies shared machinery for the vector params through a Vector4 bridge. Each subclass states
 * how many axes it uses and converts to and from Vector4, and everything else works on those
 * components. Every stored value is rounded per component to the precision. Storage writes only
 * the used components and reads them back into a zeroed Vector4. Widget edits rebuild the whole
 * value with one component replaced and pass it through SetValueFromUI.
 */
using UnityEngine;
using TMPro;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// The part shared by the vector params: components rounded to the precision (decimals), one
    /// input field, text and snap-back "adjust" slider per axis, stored as "x,y[,z[,w]]".
    /// </summary>
    public abstract class ParamVector<TParam, T> : ParamValue<TParam, T> where TParam : ParamVector<TParam, T>
    {
        /// <summary>
        /// Units per second an adjust slider moves a component at full deflection.
        /// </summary>
        protected const float AdjustSpeed = 1f;

        protected int _precision;

        protected ParamVector(ControllablesSet set, string id, string type, string displayName, int precision, string groupName, LevelOption level)
            : base(set, id, type, displayName, groupName, null, true, level)
        {
            // Precision is held between 0 and 7 decimals: 9 becomes 7 and -1 becomes 0.
            _precision = Mathf.Clamp(precision, 0, 7);
        }

        public int Precision => _precision;

        protected abstract int AxisCount { get; }
        protected abstract Vector4 ToVector4(T value);
        protected abstract T FromVector4(Vector4 value);

        /// <summary>
        /// Any axis above 2 reads w.
        /// </summary>
        protected static float GetAxis(Vector4 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : axis == 2 ? v.z : v.w;

        protected static Vector4 SetAxis(Vector4 v, int axis, float value)
        {
            if (axis == 0) v.x = value;
            else if (axis == 1) v.y = value;
            else if (axis == 2) v.z = value;
            else v.w = value;
            return v;
        }

        protected override T Sanitize(T value)
        {
            Vector4 v = ToVector4(value);
            // Only the first AxisCount components are rounded: with precision 2, 1.23456 becomes
            // 1.23.
            for (int axis = 0; axis < AxisCount; axis++) v = SetAxis(v, axis, (float)System.Math.Round(GetAxis(v, axis), _precision));
            return FromVector4(v);
        }

        protected override string ValueToJSON()
        {
            Vector4 v = ToVector4(_value);
            float[] components = new float[AxisCount];
            for (int axis = 0; axis < AxisCount; axis++) components[axis] = GetAxis(v, axis);
            // A two-axis value of (1.5, 2) writes two floats.
            return UIBindings.JoinFloats(components);
        }

        protected override bool ValueFromJSON(string text)
        {
            float[] components = UIBindings.SplitFloats(text, AxisCount);
            if (components == null) return false;
            // Unused components start at zero before the conversion.
            Vector4 v = Vector4.zero;
            for (int axis = 0; axis < AxisCount; axis++) v = SetAxis(v, axis, components[axis]);
            Value = FromVector4(v);
            return true;
        }

        /// <summary>
        /// The value with one component changed.
        /// </summary>
        protected T WithAxis(int axis, float component) => FromVector4(SetAxis(ToVector4(_value), axis, component));

        protected string AxisString(int axis) => UIBindings.Format(GetAxis(ToVector4(_value), axis), _precision);

        protected void RegisterAxisInputField(int axis, string role, TMP_InputField field) =>
            _ui.Input(role, field, () => AxisString(axis), s => { if (UIBindings.TryParse(s, out float v)) SetValueFromUI(WithAxis(axis, v)); }, () => UserCanEditValue);

        protected void RegisterAxisText(int axis, string role, TMP_Text text) => _ui.Text(role, text, () => AxisString(axis));

        /// <summary>
        /// Each step adds d times AdjustSpeed to the current component, and Sanitize then rounds
        /// it: with precision 0, a step of 0.2 from 3 rounds back to 3, so no change is stored.
        /// </summary>
        protected void RegisterAxisAdjustSlider(int axis, string role, SnapbackSlider slider) =>
            _ui.AdjustSlider(role, slider, _set, d => SetValueFromUI(WithAxis(axis, GetAxis(ToVector4(_value), axis) + d * AdjustSpeed)), () => UserCanEditValue, BeginInteractiveChange, EndInteractiveChange);
    }
}
