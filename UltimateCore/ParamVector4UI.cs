/*
 * Connects a ParamVector4 to optional per-component widgets for X, Y, Z and W: an input field, a
 * label and an adjust SnapbackSlider for each component. Register first calls ParamUI's Register
 * for the shared default button, not-default indicator and override toggle. It then registers each
 * assigned widget with the target method named for its component. Deregister repeats the same
 * twelve pairings with the Deregister methods. Unassigned fields are skipped throughout.
 */
#region Using statements


using UnityEngine;
using UnityEngine.UI;

using TMPro;
using UltimateUtilities;

#endregion

namespace UltimateCore
{
    public class ParamVector4UI : ParamUI
    {
        #region Variables and properties

        public virtual ParamVector4 ParamVector4
        {
            // The cast throws InvalidCastException if Controllable holds a Param of another type,
            // which the inherited Param setter allows.
            get { return (ParamVector4)Controllable; }
            set
            {
				Controllable = value;
            }
        }

        #endregion

        #region UI specification

        public TMP_InputField valueXInputField;
        public TMP_InputField valueYInputField;
        public TMP_InputField valueZInputField;
        public TMP_InputField valueWInputField;
        public TMP_Text valueXText;
        public TMP_Text valueYText;
        public TMP_Text valueZText;
        public TMP_Text valueWText;
        /// <summary>
        /// Each of the four components has its own adjust slider field, and each is registered only
        /// if assigned.
        /// </summary>
        public SnapbackSlider valueXAdjustSlider;
        public SnapbackSlider valueYAdjustSlider;
        public SnapbackSlider valueZAdjustSlider;
        public SnapbackSlider valueWAdjustSlider;

        #endregion

        #region Constructors, variables and methods

        protected override void Register()
        {
            // Specify UI
            base.Register();
            // One cast serves all twelve calls. The calls are grouped as input fields, then
            // labels, then sliders, each in X, Y, Z, W order.
            ParamVector4 target = ParamVector4;
            if (valueXInputField != null) target.RegisterValueXInputField(valueXInputField);
            if (valueYInputField != null) target.RegisterValueYInputField(valueYInputField);
            if (valueZInputField != null) target.RegisterValueZInputField(valueZInputField);
            if (valueWInputField != null) target.RegisterValueWInputField(valueWInputField);
            if (valueXText != null) target.RegisterValueXText(valueXText);
            if (valueYText != null) target.RegisterValueYText(valueYText);
            if (valueZText != null) target.RegisterValueZText(valueZText);
            if (valueWText != null) target.RegisterValueWText(valueWText);
            if (valueXAdjustSlider != null) target.RegisterValueXAdjustSlider(valueXAdjustSlider);
            if (valueYAdjustSlider != null) target.RegisterValueYAdjustSlider(valueYAdjustSlider);
            if (valueZAdjustSlider != null) target.RegisterValueZAdjustSlider(valueZAdjustSlider);
            if (valueWAdjustSlider != null) target.RegisterValueWAdjustSlider(valueWAdjustSlider);
        }

        protected override void Deregister()
        {
            // Deregister UI
            base.Deregister();

            // Deregister reads the fields again rather than recording what Register passed.
            // Changing a field between the two calls hands the target a widget it never
            // registered, and this call does not deregister the original.
            ParamVector4 target = ParamVector4;
            if (valueXInputField != null) target.DeregisterValueXInputField(valueXInputField);
            if (valueYInputField != null) target.DeregisterValueYInputField(valueYInputField);
            if (valueZInputField != null) target.DeregisterValueZInputField(valueZInputField);
            if (valueWInputField != null) target.DeregisterValueWInputField(valueWInputField);
            if (valueXText != null) target.DeregisterValueXText(valueXText);
            if (valueYText != null) target.DeregisterValueYText(valueYText);
            if (valueZText != null) target.DeregisterValueZText(valueZText);
            if (valueWText != null) target.DeregisterValueWText(valueWText);
            if (valueXAdjustSlider != null) target.DeregisterValueXAdjustSlider(valueXAdjustSlider);
            if (valueYAdjustSlider != null) target.DeregisterValueYAdjustSlider(valueYAdjustSlider);
            if (valueZAdjustSlider != null) target.DeregisterValueZAdjustSlider(valueZAdjustSlider);
            if (valueWAdjustSlider != null) target.DeregisterValueWAdjustSlider(valueWAdjustSlider);
        }

        #endregion
    }
}
