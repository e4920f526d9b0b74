/*
 * Connects a ParamVector3 to optional per-component widgets: X, Y and Z input fields, X, Y and Z
 * labels and X, Y and Z adjust SnapbackSliders. Register first calls ParamUI's Register, which
 * attaches the shared default button, not-default indicator and override toggle. It then registers
 * each assigned widget with the target's method for that component. Deregister undoes both steps,
 * field for field and in the same order.
 */
#region Using statements


using UnityEngine;
using UnityEngine.UI;

using TMPro;
using UltimateUtilities;

#endregion

namespace UltimateCore
{
    public class ParamVector3UI : ParamUI
    {
        #region Variables and properties

        public virtual ParamVector3 ParamVector3
        {
            // The cast throws InvalidCastException when Controllable is not a ParamVector3.
            // ParamVector3RelativeUI does not derive from this class; it declares its own fields
            // and casting property.
            get { return (ParamVector3)Controllable; }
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
        public TMP_Text valueXText;
        public TMP_Text valueYText;
        public TMP_Text valueZText;
        public SnapbackSlider valueXAdjustSlider;
        public SnapbackSlider valueYAdjustSlider;
        public SnapbackSlider valueZAdjustSlider;

        #endregion

        #region Constructors, variables and methods

        protected override void Register()
        {
            // Specify UI
            base.Register();
            // The target is read once and reused for all nine calls. A null field is skipped, so a
            // layout with only labels, or only some axes, registers just those widgets.
            ParamVector3 target = ParamVector3;
            if (valueXInputField != null) target.RegisterValueXInputField(valueXInputField);
            if (valueYInputField != null) target.RegisterValueYInputField(valueYInputField);
            if (valueZInputField != null) target.RegisterValueZInputField(valueZInputField);
            if (valueXText != null) target.RegisterValueXText(valueXText);
            if (valueYText != null) target.RegisterValueYText(valueYText);
            if (valueZText != null) target.RegisterValueZText(valueZText);
            if (valueXAdjustSlider != null) target.RegisterValueXAdjustSlider(valueXAdjustSlider);
            if (valueYAdjustSlider != null) target.RegisterValueYAdjustSlider(valueYAdjustSlider);
            if (valueZAdjustSlider != null) target.RegisterValueZAdjustSlider(valueZAdjustSlider);
        }

        protected override void Deregister()
        {
            // Deregister UI
            base.Deregister();
            // Deregister uses the fields as they are now. A widget swapped in after Register is
            // handed over in place of the registered one, and this call does not deregister the
            // original.
            ParamVector3 target = ParamVector3;
            if (valueXInputField != null) target.DeregisterValueXInputField(valueXInputField);
            if (valueYInputField != null) target.DeregisterValueYInputField(valueYInputField);
            if (valueZInputField != null) target.DeregisterValueZInputField(valueZInputField);
            if (valueXText != null) target.DeregisterValueXText(valueXText);
            if (valueYText != null) target.DeregisterValueYText(valueYText);
            if (valueZText != null) target.DeregisterValueZText(valueZText);
            if (valueXAdjustSlider != null) target.DeregisterValueXAdjustSlider(valueXAdjustSlider);
            if (valueYAdjustSlider != null) target.DeregisterValueYAdjustSlider(valueYAdjustSlider);
            if (valueZAdjustSlider != null) target.DeregisterValueZAdjustSlider(valueZAdjustSlider);
        }

        #endregion
    }
}
