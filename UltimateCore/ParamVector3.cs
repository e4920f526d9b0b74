/*
 * Holds a three-component vector param on the generic Vector4-based vector base, with z carried
 * and w fixed at 0, and adds events that bracket an interactive edit. The begin and end overrides
 * run the base handling first and then raise the matching event with this param, so listeners see
 * the state the base has just set. Per-axis widgets for x, y and z register with axis indices 0 to
 * 2, under role names that their Deregister counterparts repeat exactly.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// A Vector3 param (see ParamVector). A user edit is bracketed by OnBeginInteractiveValueChange
    /// and OnEndInteractiveValueChange (a whole adjust-slider drag is one edit).
    /// </summary>
    public class ParamVector3 : ParamVector<ParamVector3, Vector3>
    {
        /// <summary>
        /// Created once and readonly, and exposed only through the getters below, so listeners can
        /// be added or removed but the event object itself cannot be replaced.
        /// </summary>
        protected readonly UnityEvent<ParamVector3> _onBeginInteractiveValueChange = new UnityEvent<ParamVector3>();
        protected readonly UnityEvent<ParamVector3> _onEndInteractiveValueChange = new UnityEvent<ParamVector3>();

        public ParamVector3(ControllablesSet set, string id, string type, string displayName, Vector3 value, int maxDecimalCounts, string groupName = "", LevelOption level = LevelOption.Simple)
            : base(set, id, type, displayName, maxDecimalCounts, groupName, level)
        {
            InitValue(value);
        }

        public override int ValueType => ParamValueType.Vector3;
        protected override int AxisCount => 3;
        protected override Vector4 ToVector4(Vector3 value) => new Vector4(value.x, value.y, value.z, 0f);
        /// <summary>
        /// Drops w, so (1, 2, 3, 9) comes back as (1, 2, 3); a Vector3 never carries a fourth axis.
        /// </summary>
        protected override Vector3 FromVector4(Vector4 value) => new Vector3(value.x, value.y, value.z);

        /// <summary>
        /// The vector rounded the way the param holds its values.
        /// </summary>
        public static Vector3 Round(Vector3 v, int precision) =>
            new Vector3((float)System.Math.Round(v.x, precision), (float)System.Math.Round(v.y, precision), (float)System.Math.Round(v.z, precision));

        /// <summary>
        /// Listeners receive the param itself, so one handler can serve several params and tell
        /// them apart.
        /// </summary>
        public UnityEvent<ParamVector3> OnBeginInteractiveValueChange => _onBeginInteractiveValueChange;
        public UnityEvent<ParamVector3> OnEndInteractiveValueChange => _onEndInteractiveValueChange;

        protected override void OnBeginInteractiveChange()
        {
            // The base runs first, so the event is raised only after the base has started its
            // change handling.
            base.OnBeginInteractiveChange();
            _onBeginInteractiveValueChange.Invoke(this);
        }

        protected override void OnEndInteractiveChange()
        {
            base.OnEndInteractiveChange();
            // Raised after the base's end handling, so a listener reading the value here sees it
            // as the base left it at the end of the edit.
            _onEndInteractiveValueChange.Invoke(this);
        }

        public void RegisterValueXInputField(TMP_InputField field) => RegisterAxisInputField(0, "ValueXInputField", field);
        public void DeregisterValueXInputField(TMP_InputField field) => _ui.Deregister("ValueXInputField", field);
        public void RegisterValueYInputField(TMP_InputField field) => RegisterAxisInputField(1, "ValueYInputField", field);
        public void DeregisterValueYInputField(TMP_InputField field) => _ui.Deregister("ValueYInputField", field);
        /// <summary>
        /// Index 2 reaches the z axis, which is in range because AxisCount is 3 here.
        /// </summary>
        public void RegisterValueZInputField(TMP_InputField field) => RegisterAxisInputField(2, "ValueZInputField", field);
        public void DeregisterValueZInputField(TMP_InputField field) => _ui.Deregister("ValueZInputField", field);
        public void RegisterValueXText(TMP_Text text) => RegisterAxisText(0, "ValueXText", text);
        public void DeregisterValueXText(TMP_Text text) => _ui.Deregister("ValueXText", text);
        public void RegisterValueYText(TMP_Text text) => RegisterAxisText(1, "ValueYText", text);
        public void DeregisterValueYText(TMP_Text text) => _ui.Deregister("ValueYText", text);
        public void RegisterValueZText(TMP_Text text) => RegisterAxisText(2, "ValueZText", text);
        public void DeregisterValueZText(TMP_Text text) => _ui.Deregister("ValueZText", text);
        public void RegisterValueXAdjustSlider(SnapbackSlider slider) => RegisterAxisAdjustSlider(0, "ValueXAdjustSlider", slider);
        public void DeregisterValueXAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueXAdjustSlider", slider);
        public void RegisterValueYAdjustSlider(SnapbackSlider slider) => RegisterAxisAdjustSlider(1, "ValueYAdjustSlider", slider);
        public void DeregisterValueYAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueYAdjustSlider", slider);
        public void RegisterValueZAdjustSlider(SnapbackSlider slider) => RegisterAxisAdjustSlider(2, "ValueZAdjustSlider", slider);
        public void DeregisterValueZAdjustSlider(SnapbackSlider slider) => _ui.Deregister("ValueZAdjustSlider", slider);
    }
}
