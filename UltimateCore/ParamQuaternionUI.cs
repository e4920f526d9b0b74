/*
 * Connects a ParamQuaternion to optional widgets: input fields and labels for its X, Y and Z
 * angles, and six SnapbackSliders for rotation about local or global axes. Register first calls
 * ParamUI's Register, which attaches the shared default button, not-default indicator and override
 * toggle. It then registers each assigned widget with the target through a dedicated method per
 * field. Deregister repeats the same pairing with the Deregister methods. Which widget reaches
 * which target method is fixed only by the pairings written in these two methods, so adding a
 * field means adding a line to both.
 */
#region Using statements


using UnityEngine;
using UnityEngine.UI;

using TMPro;
using UltimateUtilities;

#endregion

namespace UltimateCore
{
    public class ParamQuaternionUI : ParamUI
    {
        #region Variables and properties

        public virtual ParamQuaternion ParamQuaternion
        {
            // The cast throws InvalidCastException if Controllable holds a Param that is not a
            // ParamQuaternion, which the inherited Param setter allows.
            get { return (ParamQuaternion)Controllable; }
            set
            {
				Controllable = value;
            }
        }

        #endregion

        #region UI specification

        // The values should be displayed as angles in degrees
        public TMP_InputField valueAsAngleXInputField;
        public TMP_InputField valueAsAngleYInputField;
        public TMP_InputField valueAsAngleZInputField;
        public TMP_Text valueAsAngleXText;
        public TMP_Text valueAsAngleYText;
        public TMP_Text valueAsAngleZText;

        // Sliders for rotating quaternions, in either local or global frame, about the X, Y and Z axes, either one at a time, or all at once
        public SnapbackSlider rotateLocalXSlider;
        public SnapbackSlider rotateLocalYSlider;
        public SnapbackSlider rotateLocalZSlider;
        public SnapbackSlider rotateGlobalXSlider;
        public SnapbackSlider rotateGlobalYSlider;
        public SnapbackSlider rotateGlobalZSlider;

        #endregion

        #region Constructors, variables and methods

        protected override void Register()
        {
            // Specify UI
            base.Register();
            // A single cast serves all twelve calls. Every widget field is optional, and a null
            // one is simply not registered.
            ParamQuaternion target = ParamQuaternion;
            if (valueAsAngleXInputField != null) target.RegisterValueAsAngleXInputField(valueAsAngleXInputField);
            if (valueAsAngleYInputField != null) target.RegisterValueAsAngleYInputField(valueAsAngleYInputField);
            if (valueAsAngleZInputField != null) target.RegisterValueAsAngleZInputField(valueAsAngleZInputField);
            if (valueAsAngleXText != null) target.RegisterValueAsAngleXText(valueAsAngleXText);
            if (valueAsAngleYText != null) target.RegisterValueAsAngleYText(valueAsAngleYText);
            if (valueAsAngleZText != null) target.RegisterValueAsAngleZText(valueAsAngleZText);
            // Each rotate slider goes to the target method with the matching axis and frame, for
            // example rotateLocalXSlider to RegisterValueRotateLocalXSlider. Any new slider field
            // needs a line here and the matching line in Deregister.
            if (rotateLocalXSlider != null) target.RegisterValueRotateLocalXSlider(rotateLocalXSlider);
            if (rotateLocalYSlider != null) target.RegisterValueRotateLocalYSlider(rotateLocalYSlider);
            if (rotateLocalZSlider != null) target.RegisterValueRotateLocalZSlider(rotateLocalZSlider);
            if (rotateGlobalXSlider != null) target.RegisterValueRotateGlobalXSlider(rotateGlobalXSlider);
            if (rotateGlobalYSlider != null) target.RegisterValueRotateGlobalYSlider(rotateGlobalYSlider);
            if (rotateGlobalZSlider != null) target.RegisterValueRotateGlobalZSlider(rotateGlobalZSlider);
        }

        protected override void Deregister()
        {
            // Deregister UI
            base.Deregister();
            // Deregister uses the fields' current values. A slider or field reassigned after
            // Register is handed to the target here, and this call does not deregister the one
            // originally registered.
            ParamQuaternion target = ParamQuaternion;
            if (valueAsAngleXInputField != null) target.DeregisterValueAsAngleXInputField(valueAsAngleXInputField);
            if (valueAsAngleYInputField != null) target.DeregisterValueAsAngleYInputField(valueAsAngleYInputField);
            if (valueAsAngleZInputField != null) target.DeregisterValueAsAngleZInputField(valueAsAngleZInputField);
            if (valueAsAngleXText != null) target.DeregisterValueAsAngleXText(valueAsAngleXText);
            if (valueAsAngleYText != null) target.DeregisterValueAsAngleYText(valueAsAngleYText);
            if (valueAsAngleZText != null) target.DeregisterValueAsAngleZText(valueAsAngleZText);
            if (rotateLocalXSlider != null) target.DeregisterValueRotateLocalXSlider(rotateLocalXSlider);
            if (rotateLocalYSlider != null) target.DeregisterValueRotateLocalYSlider(rotateLocalYSlider);
            if (rotateLocalZSlider != null) target.DeregisterValueRotateLocalZSlider(rotateLocalZSlider);
            if (rotateGlobalXSlider != null) target.DeregisterValueRotateGlobalXSlider(rotateGlobalXSlider);
            if (rotateGlobalYSlider != null) target.DeregisterValueRotateGlobalYSlider(rotateGlobalYSlider);
            if (rotateGlobalZSlider != null) target.DeregisterValueRotateGlobalZSlider(rotateGlobalZSlider);

        }

        #endregion
    }
}
