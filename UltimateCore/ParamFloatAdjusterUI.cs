/*
 * Connects a SnapbackSlider to a ParamFloatAdjuster after the base parameter widgets are
 * registered, and removes it after them.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UltimateUtilities;

namespace UltimateCore
{
    public class ParamFloatAdjusterUI : ParamUI
    {
        #region Param UI
        public SnapbackSlider valueSlider;

        protected override void Register()
        {
            base.Register();
            var paramFloatAdjuster = ParamFloatAdjuster;
            if (valueSlider != null)
            {
                paramFloatAdjuster.RegisterValueSlider(valueSlider);
            }
        }
        protected override void Deregister()
        {
            base.Deregister();
            var paramFloatAdjuster = ParamFloatAdjuster;
            if (valueSlider != null)
            {
                paramFloatAdjuster.DeregisterValueSlider(valueSlider);
            }
        }
        #endregion

        #region Controllable Registration
        /// <summary>
        /// The cast means the connected controllable must be a ParamFloatAdjuster. A null
        /// Controllable gives null here.
        /// </summary>
        public virtual ParamFloatAdjuster ParamFloatAdjuster
        {
            get => (ParamFloatAdjuster)Controllable;
            set => Controllable = value;
        }
        #endregion
    }
}
