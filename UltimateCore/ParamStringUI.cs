/*
 * Connects a ParamString to an optional value input field and value label. ParamUI's shared
 * widgets are registered first. Deregister mirrors Register with the same null checks.
 * ParamStringChooserUI builds on this class through base.Register and base.Deregister.
 */
#region Using statements


using UnityEngine;
using UnityEngine.UI;

using TMPro;

#endregion

namespace UltimateCore
{
    public class ParamStringUI : ParamUI
    {
        #region Variables and properties

        public virtual ParamString ParamString
        {
            // The cast throws InvalidCastException for a controllable that is not a ParamString.
            get { return (ParamString)Controllable; }
            set { Controllable = value; }
        }

        #endregion

        #region UI specification

        public TMP_InputField valueInputField;
        public TMP_Text valueText;

        #endregion

        #region Constructors

        // no constructors

        #endregion

        protected override void Register()
        {
            // Specify UI
            base.Register();
            // Each widget is passed only if assigned, so a label-only or input-only setup works.
            ParamString target = ParamString;
            if (valueInputField != null) target.RegisterValueInputField(valueInputField);
            if (valueText != null) target.RegisterValueText(valueText);
        }

        protected override void Deregister()
        {
            // Deregister UI
            base.Deregister();
            ParamString target = ParamString;
            if (valueInputField != null) target.DeregisterValueInputField(valueInputField);
            if (valueText != null) target.DeregisterValueText(valueText);

        }
    }
}
