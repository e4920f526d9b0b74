/*
 * Connects a ParamVector3Relative to optional widgets in two groups. The first group is X, Y and Z
 * input fields, labels and adjust sliders, registered through the target viewed as a ParamVector3.
 * The second is three relative adjust sliders, registered on the target itself. The class derives
 * from ParamUI rather than ParamVector3UI, so the first group's fields are declared again here
 * instead of being inherited. Register and Deregister each start with ParamUI's version for the
 * shared default, not-default and override widgets.
 */
#region Using statements


using UnityEngine;
using UnityEngine.UI;

using TMPro;
using UltimateUtilities;

#endregion

namespace UltimateCore
{
    public class ParamVector3RelativeUI : ParamUI
    {
        #region Variables and properties

        public virtual ParamVector3Relative ParamVector3Relative
        {
            // The cast throws InvalidCastException when Controllable is not a
            // ParamVector3Relative, which the inherited Param setter would allow.
            get { return (ParamVector3Relative)Controllable; }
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
        public SnapbackSlider valueXRelativeAdjustSlider;
        public SnapbackSlider valueYRelativeAdjustSlider;
        public SnapbackSlider valueZRelativeAdjustSlider;

        #endregion

        #region Constructors, variables and methods

        protected override void Register()
        {
            // Specify UI
            base.Register();
            ParamVector3Relative target = ParamVector3Relative;
            // This assignment needs no cast, because ParamVector3Relative converts implicitly to
            // ParamVector3. Calls made through this reference bind at compile time to
            // ParamVector3's methods. Any same-named method that ParamVector3Relative hides with
            // new is bypassed, while virtual overrides still run.
            ParamVector3 baseTarget = target;
            if (valueXInputField != null) baseTarget.RegisterValueXInputField(valueXInputField);
            if (valueYInputField != null) baseTarget.RegisterValueYInputField(valueYInputField);
            if (valueZInputField != null) baseTarget.RegisterValueZInputField(valueZInputField);
            if (valueXText != null) baseTarget.RegisterValueXText(valueXText);
            if (valueYText != null) baseTarget.RegisterValueYText(valueYText);
            if (valueZText != null) baseTarget.RegisterValueZText(valueZText);
            if (valueXAdjustSlider != null) baseTarget.RegisterValueXAdjustSlider(valueXAdjustSlider);
            if (valueYAdjustSlider != null) baseTarget.RegisterValueYAdjustSlider(valueYAdjustSlider);
            if (valueZAdjustSlider != null) baseTarget.RegisterValueZAdjustSlider(valueZAdjustSlider);
            // The relative sliders are called on the ParamVector3Relative reference rather than
            // baseTarget. They are registered after all nine absolute widgets, and each is skipped
            // when null.
            if (valueXRelativeAdjustSlider != null) target.RegisterValueXRelativeAdjustSlider(valueXRelativeAdjustSlider);
            if (valueYRelativeAdjustSlider != null) target.RegisterValueYRelativeAdjustSlider(valueYRelativeAdjustSlider);
            if (valueZRelativeAdjustSlider != null) target.RegisterValueZRelativeAdjustSlider(valueZRelativeAdjustSlider);

        }

        protected override void Deregister()
        {
            // Deregister UI
            base.Deregister();
            ParamVector3Relative target = ParamVector3Relative;
            // Same split as in Register: absolute widgets go through baseTarget and relative
            // sliders through target, using the fields' current values.
            ParamVector3 baseTarget = target;
            if (valueXInputField != null) baseTarget.DeregisterValueXInputField(valueXInputField);
            if (valueYInputField != null) baseTarget.DeregisterValueYInputField(valueYInputField);
            if (valueZInputField != null) baseTarget.DeregisterValueZInputField(valueZInputField);
            if (valueXText != null) baseTarget.DeregisterValueXText(valueXText);
            if (valueYText != null) baseTarget.DeregisterValueYText(valueYText);
            if (valueZText != null) baseTarget.DeregisterValueZText(valueZText);
            if (valueXAdjustSlider != null) baseTarget.DeregisterValueXAdjustSlider(valueXAdjustSlider);
            if (valueYAdjustSlider != null) baseTarget.DeregisterValueYAdjustSlider(valueYAdjustSlider);
            if (valueZAdjustSlider != null) baseTarget.DeregisterValueZAdjustSlider(valueZAdjustSlider);
            if (valueXRelativeAdjustSlider != null) target.DeregisterValueXRelativeAdjustSlider(valueXRelativeAdjustSlider);
            if (valueYRelativeAdjustSlider != null) target.DeregisterValueYRelativeAdjustSlider(valueYRelativeAdjustSlider);
            if (valueZRelativeAdjustSlider != null) target.DeregisterValueZRelativeAdjustSlider(valueZRelativeAdjustSlider);
        }

        #endregion
    }
}
