/*
 * Holds a rotation as a quaternion and shows it in two ways: per-axis Euler angle fields and
 * texts, and snap-back sliders that keep turning it while held. Both paths end in SetValueFromUI,
 * so they are user edits gated by UserCanEditValue. The sliders also call BeginInteractiveChange
 * and EndInteractiveChange around a drag, and those raise the begin and end events after the base
 * has run. Storage writes the four components in x, y, z, w order and reads them back through the
 * Value property, so a load is a plain set from code.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// A rotation param, shown and typed as Euler angles (degrees), turned with snap-back sliders
    /// about its local or the global axes, stored as "x,y,z,w". A user edit is bracketed by
    /// OnBeginInteractiveValueChange and OnEndInteractiveValueChange.
    /// </summary>
    public class ParamQuaternion : ParamValue<ParamQuaternion, Quaternion>
    {
        /// <summary>
        /// Degrees per second a rotate slider turns at full deflection.
        /// </summary>
        protected const float RotateSpeed = 90f;

        /// <summary>
        /// Raised after the base begin handling, so listeners run once the interactive change has
        /// been started.
        /// </summary>
        protected readonly UnityEvent<ParamQuaternion> _onBeginInteractiveValueChange = new UnityEvent<ParamQuaternion>();
        protected readonly UnityEvent<ParamQuaternion> _onEndInteractiveValueChange = new UnityEvent<ParamQuaternion>();

        public ParamQuaternion(ControllablesSet set, string id, string type, string displayName, Quaternion value)
            : base(set, id, type, displayName, "", null, true, LevelOption.Simple)
        {
            InitValue(value);
        }

        public override int ValueType => ParamValueType.Quaternion;

        /// <summary>
        /// True when both describe the same rotation (q and -q included), within float error.
        /// </summary>
        public static bool IsQuaternionEqual(Quaternion a, Quaternion b) =>
            Mathf.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 0.999999f;

        public UnityEvent<ParamQuaternion> OnBeginInteractiveValueChange => _onBeginInteractiveValueChange;
        public UnityEvent<ParamQuaternion> OnEndInteractiveValueChange => _onEndInteractiveValueChange;

        protected override void OnBeginInteractiveChange()
        {
            base.OnBeginInteractiveChange();
            _onBeginInteractiveValueChange.Invoke(this);
        }

        protected override void OnEndInteractiveChange()
        {
            // The base end handling runs before the event, so listeners are called after it.
            base.OnEndInteractiveChange();
            _onEndInteractiveValueChange.Invoke(this);
        }

        protected override string ValueToJSON() => UIBindings.JoinFloats(_value.x, _value.y, _value.z, _value.w);

        protected override bool ValueFromJSON(string text)
        {
            // Four floats are required; on a null result the method returns false and leaves the
            // value as it was.
            float[] c = UIBindings.SplitFloats(text, 4);
            if (c == null) return false;
            // The components are used as read, with no normalization here.
            Value = new Quaternion(c[0], c[1], c[2], c[3]);
            return true;
        }

        #region UI registration

        protected float EulerAxis(int axis)
        {
            // eulerAngles is recomputed from the quaternion each time, so angles come back in
            // Unity's 0 to 360 form: a typed -30 shows as 330.
            Vector3 euler = _value.eulerAngles;
            return axis == 0 ? euler.x : axis == 1 ? euler.y : euler.z;
        }

        protected void SetEulerAxisFromUI(int axis, float degrees)
        {
            // The other two angles are re-read from the current rotation, not kept from the last
            // typing, so editing one axis can change how the others display when the rotation has
            // more than one Euler form.
            Vector3 euler = _value.eulerAngles;
            if (axis == 0) euler.x = degrees;
            else if (axis == 1) euler.y = degrees;
            else euler.z = degrees;
            // The new rotation is rebuilt from all three angles with Quaternion.Euler.
            SetValueFromUI(Quaternion.Euler(euler));
        }

        /// <summary>
        /// Angles are shown with one decimal; text that does not parse is ignored.
        /// </summary>
        protected void RegisterAngleInputField(int axis, string role, TMP_InputField field) =>
            _ui.Input(role, field, () => UIBindings.Format(EulerAxis(axis), 1), s => { if (UIBindings.TryParse(s, out float v)) SetEulerAxisFromUI(axis, v); }, () => UserCanEditValue);

        protected void RegisterAngleText(int axis, string role, TMP_Text text) => _ui.Text(role, text, () => UIBindings.Format(EulerAxis(axis), 1));

        /// <summary>
        /// A slider turning the rotation about an axis: its own (local) or the world's (global).
        /// </summary>
        protected void RegisterRotateSlider(Vector3 axis, bool local, string role, SnapbackSlider slider) =>
            _ui.AdjustSlider(role, slider, _set, d =>
            {
                // d is scaled by RotateSpeed, so a d of 0.1 turns 9 degrees about the given axis.
                Quaternion turn = Quaternion.AngleAxis(d * RotateSpeed, axis);
                // Multiplying on the right applies the turn in the rotation's own frame (local
                // axes); multiplying on the left turns it about the world axes.
                SetValueFromUI(local ? _value * turn : turn * _value);
            }, () => UserCanEditValue, BeginInteractiveChange, EndInteractiveChange);

        /// <summary>
        /// Axes 0, 1 and 2 pick x, y and z. The role string names the binding and must match the
        /// one given to the matching Deregister call.
        /// </summary>
        public void RegisterValueAsAngleXInputField(TMP_InputField field) => RegisterAngleInputField(0, "ValueAsAngleXInputField", field);
        public void DeregisterValueAsAngleXInputField(TMP_InputField field) => _ui.Deregister("ValueAsAngleXInputField", field);
        public void RegisterValueAsAngleYInputField(TMP_InputField field) => RegisterAngleInputField(1, "ValueAsAngleYInputField", field);
        public void DeregisterValueAsAngleYInputField(TMP_InputField field) => _ui.Deregister("ValueAsAngleYInputField", field);
        public void RegisterValueAsAngleZInputField(TMP_InputField field) => RegisterAngleInputField(2, "ValueAsAngleZInputField", field);
        public void DeregisterValueAsAngleZInputField(TMP_InputField field) => _ui.Deregister("ValueAsAngleZInputField", field);
        public void RegisterValueAsAngleXText(TMP_Text text) => RegisterAngleText(0, "ValueAsAngleXText", text);
        public void DeregisterValueAsAngleXText(TMP_Text text) => _ui.Deregister("ValueAsAngleXText", text);
        public void RegisterValueAsAngleYText(TMP_Text text) => RegisterAngleText(1, "ValueAsAngleYText", text);
        public void DeregisterValueAsAngleYText(TMP_Text text) => _ui.Deregister("ValueAsAngleYText", text);
        public void RegisterValueAsAngleZText(TMP_Text text) => RegisterAngleText(2, "ValueAsAngleZText", text);
        public void DeregisterValueAsAngleZText(TMP_Text text) => _ui.Deregister("ValueAsAngleZText", text);
        /// <summary>
        /// Vector3.right, up and forward are the x, y and z axes for the rotate sliders.
        /// </summary>
        public void RegisterValueRotateLocalXSlider(SnapbackSlider slider) => RegisterRotateSlider(Vector3.right, true, "ValueRotateLocalXSlider", slider);
        public void DeregisterValueRotateLocalXSlider(SnapbackSlider slider) => _ui.Deregister("ValueRotateLocalXSlider", slider);
        public void RegisterValueRotateLocalYSlider(SnapbackSlider slider) => RegisterRotateSlider(Vector3.up, true, "ValueRotateLocalYSlider", slider);
        public void DeregisterValueRotateLocalYSlider(SnapbackSlider slider) => _ui.Deregister("ValueRotateLocalYSlider", slider);
        public void RegisterValueRotateLocalZSlider(SnapbackSlider slider) => RegisterRotateSlider(Vector3.forward, true, "ValueRotateLocalZSlider", slider);
        public void DeregisterValueRotateLocalZSlider(SnapbackSlider slider) => _ui.Deregister("ValueRotateLocalZSlider", slider);
        public void RegisterValueRotateGlobalXSlider(SnapbackSlider slider) => RegisterRotateSlider(Vector3.right, false, "ValueRotateGlobalXSlider", slider);
        public void DeregisterValueRotateGlobalXSlider(SnapbackSlider slider) => _ui.Deregister("ValueRotateGlobalXSlider", slider);
        public void RegisterValueRotateGlobalYSlider(SnapbackSlider slider) => RegisterRotateSlider(Vector3.up, false, "ValueRotateGlobalYSlider", slider);
        public void DeregisterValueRotateGlobalYSlider(SnapbackSlider slider) => _ui.Deregister("ValueRotateGlobalYSlider", slider);
        public void RegisterValueRotateGlobalZSlider(SnapbackSlider slider) => RegisterRotateSlider(Vector3.forward, false, "ValueRotateGlobalZSlider", slider);
        public void DeregisterValueRotateGlobalZSlider(SnapbackSlider slider) => _ui.Deregister("ValueRotateGlobalZSlider", slider);

        #endregion
    }
}
