#region Using statements


using UnityEngine;
using UnityEngine.UI;

using UltimateUtilities;

#endregion

namespace UltimateCore
{
    /// <summary>
    /// A Param-UI.
    /// </summary>
    public class ParamUI : ControllableUI
    {
        #region Variables and properties

		// The target Param
        // Override this property in derived classes so that it refers to the specific type of Param
        public virtual Param Param
        {
            // Derived panels cast the same Controllable to their own type, so every typed property
            // refers to one shared target.
            get { return (Param)Controllable; }
            set
            {
				Controllable = value;
			}
		}

        /// <summary>
        /// These three controls are available to every Param panel, because each derived Register
        /// and Deregister calls into this class first.
        /// </summary>
        public Button defaultButton;
        public RectTransform notDefaultValueIndicator;
        public Toggle overrideEnabledToggle;    // optional for external use

        #endregion

        #region Constructors

        // no constructors

        #endregion

        #region (De)Registration

        protected override void Register()
        {
			// Specify the UI elements to control the Param target
			base.Register();

            // Each control is optional. A null field is skipped, so a panel without a reset button
            // still registers its other controls.
            if (defaultButton != null)
                Param.RegisterDefaultButton(defaultButton);

            if (notDefaultValueIndicator != null)
                Param.RegisterNotDefaultValueIndicator(notDefaultValueIndicator);

            if (overrideEnabledToggle != null)
                Param.RegisterOverrideEnabledToggle(overrideEnabledToggle);
        }

		protected override void Deregister()
        {
			// Deregister the UI elements from the target controllable
			base.Deregister();

            if (defaultButton != null)
                Param.DeregisterDefaultButton(defaultButton);

            if (notDefaultValueIndicator != null)
                Param.DeregisterNotDefaultValueIndicator(notDefaultValueIndicator);

            // Param is read again at teardown, so the controls are deregistered from whatever
            // target is current at that point.
            if (overrideEnabledToggle != null)
                Param.DeregisterOverrideEnabledToggle(overrideEnabledToggle);
        }

        #endregion
    }
}
