/*
 * Extends the three-component param, used as a position, with adjust sliders that move it along
 * the axes of a linked rotation param rather than the world axes. The constructor stores the
 * rotation param, and every adjust step reads it again, so a rotation that changes during a drag
 * bends the path at once.
 */
using UnityEngine;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// A Vector3 param (a position) with three more adjust sliders that move it along the axes of
    /// a rotation param (its local axes).
    /// </summary>
    public class ParamVector3Relative : ParamVector3
    {
        protected ParamQuaternion _relativeToRotation;

        /// <summary>
        /// precision fills the base's decimal count; the group name and level keep their defaults.
        /// </summary>
        public ParamVector3Relative(ControllablesSet set, string id, string type, string displayName, ParamQuaternion relativeToRotation, Vector3 value, int precision)
            : base(set, id, type, displayName, value, precision)
        {
            _relativeToRotation = relativeToRotation;
        }

        public override int ValueType => ParamValueType.Vector3Relative;

        /// <summary>
        /// Each step rotates the unit axis by the current rotation, scales it by d times
        /// AdjustSpeed and adds it to the current value, so steps accumulate. Example: a 90° turn
        /// about Y maps Vector3.right to (0, 0, -1); with d = 0.01 and AdjustSpeed 2, the position
        /// moves 0.02 along -Z.
        /// </summary>
        protected void RegisterRelativeAdjustSlider(Vector3 axis, string role, SnapbackSlider slider) =>
            _ui.AdjustSlider(role, slider, _set, d => SetValueFromUI(_value + _relativeToRotation.Value * axis * (d * AdjustSpeed)), () => UserCanEditValue, BeginInteractiveChange, EndInteractiveChange);

        public void RegisterValueXRelativeAdjustSlider(SnapbackSlider slider) => RegisterRelativeAdjustSlider(Vector3.right, "ValueXRelativeAdjustSlider", slider);
        public void DeregisterValueXRelativeAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueXRelativeAdjustSlider", slider);
        public void RegisterValueYRelativeAdjustSlider(SnapbackSlider slider) => RegisterRelativeAdjustSlider(Vector3.up, "ValueYRelativeAdjustSlider", slider);
        public void DeregisterValueYRelativeAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueYRelativeAdjustSlider", slider);
        public void RegisterValueZRelativeAdjustSlider(SnapbackSlider slider) => RegisterRelativeAdjustSlider(Vector3.forward, "ValueZRelativeAdjustSlider", slider);
        public void DeregisterValueZRelativeAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueZRelativeAdjustSlider", slider);
    }
}
