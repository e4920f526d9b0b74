/*
 * Adds a value toggle and two value indicators to the parameter UI. They are registered with a
 * ParamBool after the base widgets, and in Deregister they are removed after the base widgets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UltimateCore
{
    public class ParamBoolUI : ParamUI
    {
        #region Param UI
        public Toggle valueToggle;
        public RectTransform valueIndicator;
        public RectTransform negativeValueIndicator;

        protected override void Register()
        {
            base.Register();
            var paramBool = ParamBool;
            if (valueToggle != null)
            {
                paramBool.RegisterValueToggle(valueToggle);
            }
            if (valueIndicator != null)
            {
                paramBool.RegisterValueIndicator(valueIndicator);
            }
            if (negativeValueIndicator != null)
            {
                paramBool.RegisterNegativeValueIndicator(negativeValueIndicator);
            }
        }
        protected override void Deregister()
        {
            base.Deregister();
            var paramBool = ParamBool;
            if (valueToggle != null)
            {
                paramBool.DeregisterValueToggle(valueToggle);
            }
            if (valueIndicator != null)
            {
                paramBool.DeregisterValueIndicator(valueIndicator);
            }
            if (negativeValueIndicator != null)
            {
                paramBool.DeregisterNegativeValueIndicator(negativeValueIndicator);
            }
        }
        #endregion

        #region Controllable Registration
        /// <summary>
        /// The getter casts Controllable, so the connected controllable must be a ParamBool or
        /// Register throws. Assigning goes through Controllable, which triggers the same deregister
        /// and register steps.
        /// </summary>
        public virtual ParamBool ParamBool
        {
            get => (ParamBool)Controllable;
            set => Controllable = value;
        }
        #endregion
    }
}
