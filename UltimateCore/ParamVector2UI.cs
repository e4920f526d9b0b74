/*
 * Connects a ParamVector2 to optional per-component widgets: X and Y input fields, X and Y labels
 * and X and Y adjust SnapbackSliders. Register first calls ParamUI's Register for the shared
 * default button, not-default indicator and override toggle, then registers each assigned widget
 * with the target's method for that component. Deregister repeats the same pairings with the
 * Deregister methods, so each widget is paired with the same component on the way in and on the
 * way out.
 */
#region Using statements


using UnityEngine;
using UnityEngine.UI;

using TMPro;
using UltimateUtilities;

#endregion

namespace UltimateCore
{
    public class ParamVector2UI : ParamUI
    {
        #region Variables and properties

        public virtual ParamVector2 ParamVector2
        {
            // The cast throws InvalidCastException if Controllable holds a Param of another type,
            // which the inherited Param setter does not prevent.
            get { return (ParamVector2)Controllable; }
            set
            {
				Controllable = value;
            }
        }

        #endregion

        #region UI specification

        public TMP_InputField valueXInputField;
        public TMP_InputField valueYInputField;
        public TMP_Text valueXText;
        public TMP_Text valueYText;
        public SnapbackSlider valueXAdjustSlider;
        public SnapbackSlider valueYAdjustSlider;

        #endregion

        #region Constructors, variables and methods

        protected override void Register()
        {
            // Specify UI
            base.Register();
            // The target is cast once and reused. Null fields are skipped, so X and Y may be given
            // different kinds of widget or left out entirely.
            ParamVector2 target = ParamVector2;
            if (valueXInputField != null) target.RegisterValueXInputField(valueXInputField);
            if (valueYInputField != null) target.RegisterValueYInputField(valueYInputField);
            if (valueXText != null) target.RegisterValueXText(valueXText);
            if (valueYText != null) target.RegisterValueYText(valueYText);
            if (valueXAdjustSlider != null) target.RegisterValueXAdjustSlider(valueXAdjustSlider);
            if (valueYAdjustSlider != null) target.RegisterValueYAdjustSlider(valueYAdjustSlider);
        }

        protected override void Deregister()
        {
            // Deregister UI
            base.Deregister();
            // Deregister passes whatever the fields hold now. A widget reassigned after Register
            // is not the one that was registered.
            ParamVector2 target = ParamVector2;
            if (valueXInputField != null) target.DeregisterValueXInputField(valueXInputField);
            if (valueYInputField != null) target.DeregisterValueYInputField(valueYInputField);
            if (valueXText != null) target.DeregisterValueXText(valueXText);
            if (valueYText != null) target.DeregisterValueYText(valueYText);
            if (valueXAdjustSlider != null) target.DeregisterValueXAdjustSlider(valueXAdjustSlider);
            if (valueYAdjustSlider != null) target.DeregisterValueYAdjustSlider(valueYAdjustSlider);
        }

        #endregion
    }
}
