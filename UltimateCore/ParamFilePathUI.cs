/*
 * Adds file path widgets to the parameter UI: a browse button, texts for the base path and file
 * path, and an input field and a text for the value. Each non-null widget is registered with the
 * ParamFilePath after the base widgets and removed again in the same order.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace UltimateCore
{
    public class ParamFilePathUI : ParamUI
    {
        #region Param UI
        public Button browseButton;
        public TMP_Text basePathText;
        public TMP_Text filePathText;

        public TMP_InputField valueInputField;
        public TMP_Text valueText;

        protected override void Register()
        {
            base.Register();

            var paramFilePath = ParamFilePath;
            if (browseButton != null)
            {
                paramFilePath.RegisterBrowseButton(browseButton);
            }
            if(basePathText != null)
            {
                paramFilePath.RegisterBasePathText(basePathText);
            }
            if(filePathText != null)
            {
                paramFilePath.RegisterFilePathText(filePathText);
            }

            // The value widgets are registered separately from the path texts, so a prefab can
            // leave either group empty.
            if(valueInputField != null)
            {
                paramFilePath.RegisterValueInputField(valueInputField);
            }
            if(valueText != null)
            {
                paramFilePath.RegisterValueText(valueText);
            }
        }
        protected override void Deregister()
        {
            base.Deregister();

            var paramFilePath = ParamFilePath;
            if (browseButton != null)
            {
                paramFilePath.DeregisterBrowseButton(browseButton);
            }
            if (basePathText != null)
            {
                paramFilePath.DeregisterBasePathText(basePathText);
            }
            if (filePathText != null)
            {
                paramFilePath.DeregisterFilePathText(filePathText);
            }

            if (valueInputField != null)
            {
                paramFilePath.DeregisterValueInputField(valueInputField);
            }
            if (valueText != null)
            {
                paramFilePath.DeregisterValueText(valueText);
            }
        }
        #endregion

        #region Controllable Registration
        /// <summary>
        /// Casts Controllable, so only a ParamFilePath may be connected. Assigning goes through
        /// Controllable, which runs the deregister and register steps.
        /// </summary>
        public virtual ParamFilePath ParamFilePath
        {
            get => (ParamFilePath)Controllable;
            set => Controllable = value;
        }
        #endregion
    }
}
