/*
 * Binds optional UI widgets, a toggle, three buttons and an input field, to the params and actions
 * of a DesktopCoreUIControllablesSet. Register and Deregister pair up widget by widget and skip
 * any widget left unassigned. Bindings are made or released whenever the set reference is gained
 * or dropped: in Awake, in OnDestroy, and when CoreControllablesSet is reassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UltimateControl
{
    public class DesktopCoreUIControllablesSetUI : MonoBehaviour
    {
        public Toggle desktopUIHiddenToggle;
        public Button desktopUIHideButton;
        public Button desktopUIShowButton;
        public Button desktopUIToggleButton;
        public TMP_InputField desktopUIScaleInputField;

        [SerializeField]
        protected DesktopCoreUIControllablesSet _desktopCoreUIControllablesSet;

        /// <summary>
        /// Dereferences the set's properties, which stay null until the set's InitControllables has
        /// assigned them, so the set must be initialized before this runs.
        /// </summary>
        protected virtual void Register()
        {
            if (desktopUIHiddenToggle != null)
            {
                _desktopCoreUIControllablesSet.DesktopUIHiddenParam.RegisterValueToggle(desktopUIHiddenToggle);
            }
            if(desktopUIHideButton != null)
            {
                _desktopCoreUIControllablesSet.DesktopUIHideAction.RegisterTriggerButton(desktopUIHideButton);
            }
            if (desktopUIShowButton != null)
            {
                _desktopCoreUIControllablesSet.DesktopUIShowAction.RegisterTriggerButton(desktopUIShowButton);
            }
            if (desktopUIToggleButton != null)
            {
                _desktopCoreUIControllablesSet.DesktopUIToggleAction.RegisterTriggerButton(desktopUIToggleButton);
            }
            if (desktopUIScaleInputField != null)
            {
                _desktopCoreUIControllablesSet.DesktopUIScaleParam.RegisterValueInputField(desktopUIScaleInputField);
            }
        }

        /// <summary>
        /// Releases each assigned widget from the same param or action that Register bound it to.
        /// </summary>
        protected virtual void Deregister()
        {
            if (desktopUIHiddenToggle != null)
            {
                _desktopCoreUIControllablesSet.DesktopUIHiddenParam.DeregisterValueToggle(desktopUIHiddenToggle);
            }
            if (desktopUIHideButton != null)
            {
                _desktopCoreUIControllablesSet.DesktopUIHideAction.DeregisterTriggerButton(desktopUIHideButton);
            }
            if (desktopUIShowButton != null)
            {
                _desktopCoreUIControllablesSet.DesktopUIShowAction.DeregisterTriggerButton(desktopUIShowButton);
            }
            if (desktopUIToggleButton != null)
            {
                _desktopCoreUIControllablesSet.DesktopUIToggleAction.DeregisterTriggerButton(desktopUIToggleButton);
            }
            if (desktopUIScaleInputField != null)
            {
                _desktopCoreUIControllablesSet.DesktopUIScaleParam.DeregisterValueInputField(desktopUIScaleInputField);
            }
        }

        public DesktopCoreUIControllablesSet CoreControllablesSet
        {
            get { return _desktopCoreUIControllablesSet; }
            // Assigning the current set again does nothing; otherwise the old set's bindings are
            // released before the new set's are made, and assigning null only releases.
            set
            {
                if(_desktopCoreUIControllablesSet != value)
                {
                    if(_desktopCoreUIControllablesSet != null)
                    { 
                        Deregister();
                    }
                    _desktopCoreUIControllablesSet = value;
                    if(_desktopCoreUIControllablesSet != null)
                    {
                        Register();
                    }
                }
            }
        }

        /// <summary>
        /// The set's Awake is invoked directly, ahead of Register, so that the set's properties are
        /// expected to be populated when Register reads them.
        /// </summary>
        protected virtual void Awake()
        {
            if(_desktopCoreUIControllablesSet != null)
            {
                _desktopCoreUIControllablesSet.Awake();
                Register();
            }
        }

        /// <summary>
        /// Releases bindings only if a set is still assigned.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (_desktopCoreUIControllablesSet != null)
            {
                Deregister();
            }
        }

    }
}
