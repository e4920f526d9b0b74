/*
 * Extends the string parameter UI for a ParamStringChooser with a TMP_Dropdown. Because this class
 * derives from ParamStringUI, base.Register first runs that class's input field and label
 * registration, which itself starts with ParamUI's shared widgets. Only then is the dropdown
 * registered. Deregister follows the same chain.
 */
#region Using statements


using UnityEngine;
using UnityEngine.UI;

using TMPro;
using UltimateUtilities;

#endregion

namespace UltimateCore
{
    public class ParamStringChooserUI : ParamStringUI
    {
        #region Variables and properties

        public virtual ParamStringChooser ParamStringChooser
        {
            // The cast throws InvalidCastException when the controllable is not a
            // ParamStringChooser, for example when it was set as a plain ParamString through the
            // inherited setter.
            get { return (ParamStringChooser)Controllable; }
            set { Controllable = value; }
        }

        #endregion

        #region UI specification

        public TMP_Dropdown valueDropdown;

        #endregion

        #region Constructors, variables and methods

        protected override void Register()
        {
            // Specify UI
            base.Register();
            ParamStringChooser target = ParamStringChooser;
            if (valueDropdown != null) target.RegisterValueDropdown(valueDropdown);
        }

        protected override void Deregister()
        {
            // Deregister UI
            base.Deregister();
            ParamStringChooser target = ParamStringChooser;
            if (valueDropdown != null) target.DeregisterValueDropdown(valueDropdown);
        }

        #endregion
    }
}
