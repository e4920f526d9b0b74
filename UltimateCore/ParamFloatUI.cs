/*
 * Connects a ParamFloat to whichever float widgets have been assigned in the inspector: a value
 * slider, a value input field, a value label, a constrained toggle and min and max input fields.
 * Register first calls ParamUI's Register, which attaches the shared default button, not-default
 * indicator and override toggle. It then passes each assigned widget to the matching Register
 * method on the target. Deregister runs the same sequence with the Deregister methods.
 */
#region Using statements


using UnityEngine;
using UnityEngine.UI;

using TMPro;
using UltimateUtilities;

#endregion

namespace UltimateCore
{
    public class ParamFloatUI : ParamUI
    {
        #region Constructors, variables and methods

        public virtual ParamFloat ParamFloat
        {
            // The cast throws InvalidCastException if Controllable holds some other kind of Param,
            // and the inherited Param setter would accept one.
            get { return (ParamFloat)Controllable; }
            set
            {
                Controllable = value;
            }
        }

        public ExtendedSlider valueSlider;
        public TMP_InputField valueInputField;
        public TMP_Text valueText;
        public Toggle constrainedToggle;
        public TMP_InputField minInputField;
        public TMP_InputField maxInputField;

        protected override void Register()
        {
            // Specify UI
            base.Register();
            // The target is read once and reused. Any field left unassigned is null and is
            // skipped, so any subset of widgets works. Deregister reads the fields again, so a
            // field reassigned in between hands over a different widget than the one registered.
            ParamFloat target = ParamFloat;
            if (valueSlider != null) target.RegisterValueSlider(valueSlider);
            if (valueInputField != null) target.RegisterValueInputField(valueInputField);
            if (valueText != null) target.RegisterValueText(valueText);
            if (constrainedToggle != null) target.RegisterConstrainedToggle(constrainedToggle);
            if (minInputField != null) target.RegisterMinInputField(minInputField);
            if (maxInputField != null) target.RegisterMaxInputField(maxInputField);
        }

        protected override void Deregister()
        {
            // Deregister UI
            base.Deregister();
            ParamFloat target = ParamFloat;
            if (valueSlider != null) target.DeregisterValueSlider(valueSlider);
            if (valueInputField != null) target.DeregisterValueInputField(valueInputField);
            if (valueText != null) target.DeregisterValueText(valueText);
            if (constrainedToggle != null) target.DeregisterConstrainedToggle(constrainedToggle);
            if (minInputField != null) target.DeregisterMinInputField(minInputField);
            if (maxInputField != null) target.DeregisterMaxInputField(maxInputField);

        }

        #endregion
    }
}
