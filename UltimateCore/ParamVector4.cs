/*
 * Holds a four-component vector param. The generic base already works in Vector4 form, so both
 * conversions pass the value through unchanged and AxisCount opens all four axes. The constructor
 * builds the base and then hands the initial value to InitValue. Input fields, texts and adjust
 * sliders are offered per axis, with indices 0 to 3 for x, y, z and w. Each is registered under a
 * role name that its Deregister method repeats, because removal finds the widget by role and does
 * nothing when the role or the widget does not match.
 */
using UnityEngine;
using TMPro;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// A Vector4 param (see ParamVector).
    /// </summary>
    public class ParamVector4 : ParamVector<ParamVector4, Vector4>
    {
        public ParamVector4(ControllablesSet set, string id, string type, string displayName, Vector4 value, int maxDecimalCounts, string groupName = "", LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, maxDecimalCounts, groupName, level)
        {
            // By C# order this runs after the base constructor has finished, so the value meets a
            // fully built base.
            InitValue(value);
        }

        public override int ValueType => ParamValueType.Vector4;
        protected override int AxisCount => 4;
        /// <summary>
        /// No padding or truncation: (1, 2, 3, 4) goes in and comes out as (1, 2, 3, 4). Unlike in
        /// the smaller vector params, w is a real, editable axis here.
        /// </summary>
        protected override Vector4 ToVector4(Vector4 value) => value;
        protected override Vector4 FromVector4(Vector4 value) => value;

        public void RegisterValueXInputField(TMP_InputField field) => RegisterAxisInputField(0, "ValueXInputField", field);
        public void DeregisterValueXInputField(TMP_InputField field) => _ui.Deregister("ValueXInputField", field);
        public void RegisterValueYInputField(TMP_InputField field) => RegisterAxisInputField(1, "ValueYInputField", field);
        public void DeregisterValueYInputField(TMP_InputField field) => _ui.Deregister("ValueYInputField", field);
        public void RegisterValueZInputField(TMP_InputField field) => RegisterAxisInputField(2, "ValueZInputField", field);
        public void DeregisterValueZInputField(TMP_InputField field) => _ui.Deregister("ValueZInputField", field);
        public void RegisterValueXText(TMP_Text text) => RegisterAxisText(0, "ValueXText", text);
        public void DeregisterValueXText(TMP_Text text) => _ui.Deregister("ValueXText", text);
        public void RegisterValueYText(TMP_Text text) => RegisterAxisText(1, "ValueYText", text);
        public void DeregisterValueYText(TMP_Text text) => _ui.Deregister("ValueYText", text);
        public void RegisterValueZText(TMP_Text text) => RegisterAxisText(2, "ValueZText", text);
        public void DeregisterValueZText(TMP_Text text) => _ui.Deregister("ValueZText", text);
        /// <summary>
        /// W is index 3, the one axis only this param exposes; it is in range only because
        /// AxisCount is 4.
        /// </summary>
        public void RegisterValueWInputField(TMP_InputField field) => RegisterAxisInputField(3, "ValueWInputField", field);
        public void DeregisterValueWInputField(TMP_InputField field) => _ui.Deregister("ValueWInputField", field);
        public void RegisterValueWText(TMP_Text text) => RegisterAxisText(3, "ValueWText", text);
        public void DeregisterValueWText(TMP_Text text) => _ui.Deregister("ValueWText", text);
        public void RegisterValueXAdjustSlider(SnapbackSlider slider) => RegisterAxisAdjustSlider(0, "ValueXAdjustSlider", slider);
        public void DeregisterValueXAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueXAdjustSlider", slider);
        public void RegisterValueYAdjustSlider(SnapbackSlider slider) => RegisterAxisAdjustSlider(1, "ValueYAdjustSlider", slider);
        public void DeregisterValueYAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueYAdjustSlider", slider);
        public void RegisterValueZAdjustSlider(SnapbackSlider slider) => RegisterAxisAdjustSlider(2, "ValueZAdjustSlider", slider);
        public void DeregisterValueZAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueZAdjustSlider", slider);
        public void RegisterValueWAdjustSlider(SnapbackSlider slider) => RegisterAxisAdjustSlider(3, "ValueWAdjustSlider", slider);
        public void DeregisterValueWAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueWAdjustSlider", slider);
    }
}
