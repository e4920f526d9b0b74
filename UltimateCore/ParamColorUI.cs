/*
 * Connects a ColorPicker to a ParamColor in addition to the base parameter widgets. Because
 * ParamColor casts Controllable, connecting a controllable of another type makes Register throw.
 */
using UnityEngine;
using UnityEngine.UI;
using UltimateUtilities;

namespace UltimateCore
{
    public class ParamColorUI : ParamUI
    {
        #region Param UI
        public ColorPicker colorPicker;

        protected override void Register()
        {
            base.Register();
            var paramColor = ParamColor;
            if (colorPicker != null)
            {
                paramColor.RegisterColorPicker(colorPicker);
            }
        }
        /// <summary>
        /// The base widgets are removed first, matching the order used in Register.
        /// </summary>
        protected override void Deregister()
        {
            base.Deregister();
            var paramColor = ParamColor;
            if (colorPicker != null)
            {
                paramColor.DeregisterColorPicker(colorPicker);
            }
        }
        #endregion

        #region Controllable Registration
        public virtual ParamColor ParamColor
        {
            get => (ParamColor)Controllable;
            set => Controllable = value;
        }
        #endregion
    }
}
