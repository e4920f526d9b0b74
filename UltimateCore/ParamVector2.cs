/*
 * Holds a two-component vector param on top of the generic vector base, which works in Vector4
 * form. ToVector4 widens a value with z and w set to 0, and FromVector4 drops them again.
 * AxisCount limits the base to axes 0 and 1. The constructor hands the initial value to InitValue
 * once the base is built. Each axis widget is registered under a fixed role name with its axis
 * index, and its Deregister method must pass the same role string to find that widget again.
 */
using UnityEngine;
using TMPro;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// A Vector2 param (see ParamVector).
    /// </summary>
    public class ParamVector2 : ParamVector<ParamVector2, Vector2>
    {
        public ParamVector2(ControllablesSet set, string id, string type, string displayName, Vector2 value, int maxDecimalCounts, string groupName = "", LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, maxDecimalCounts, groupName, level)
        {
            InitValue(value);
        }

        public override int ValueType => ParamValueType.Vector2;
        protected override int AxisCount => 2;
        protected override Vector4 ToVector4(Vector2 value) => new Vector4(value.x, value.y, 0f, 0f);
        /// <summary>
        /// Round trip example: (3, -1) becomes (3, -1, 0, 0) and comes back as (3, -1); any z or w
        /// the base holds is discarded.
        /// </summary>
        protected override Vector2 FromVector4(Vector4 value) => new Vector2(value.x, value.y);

        public void RegisterValueXInputField(TMP_InputField field) => RegisterAxisInputField(0, "ValueXInputField", field);
        public void DeregisterValueXInputField(TMP_InputField field) => _ui.Deregister("ValueXInputField", field);
        public void RegisterValueYInputField(TMP_InputField field) => RegisterAxisInputField(1, "ValueYInputField", field);
        public void DeregisterValueYInputField(TMP_InputField field) => _ui.Deregister("ValueYInputField", field);
        public void RegisterValueXText(TMP_Text text) => RegisterAxisText(0, "ValueXText", text);
        public void DeregisterValueXText(TMP_Text text) => _ui.Deregister("ValueXText", text);
        public void RegisterValueYText(TMP_Text text) => RegisterAxisText(1, "ValueYText", text);
        public void DeregisterValueYText(TMP_Text text) => _ui.Deregister("ValueYText", text);
        public void RegisterValueXAdjustSlider(SnapbackSlider slider) => RegisterAxisAdjustSlider(0, "ValueXAdjustSlider", slider);
        public void DeregisterValueXAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueXAdjustSlider", slider);
        public void RegisterValueYAdjustSlider(SnapbackSlider slider) => RegisterAxisAdjustSlider(1, "ValueYAdjustSlider", slider);
        public void DeregisterValueYAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueYAdjustSlider", slider);
    }
}
