using TMPro;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UltimateUtilities
{
    public static class UIUtilities
    {
        /// <summary>
        /// True only while the EventSystem's selected object holds a focused, active and enabled
        /// input field. False when no EventSystem exists.
        /// </summary>
        public static bool IsInputFieldActive()
        {
            var currentEventSystem = EventSystem.current;
            // we cant retrieve any selected object if there is not any event system setup
            var selectedObject = currentEventSystem?.currentSelectedGameObject;

            // check if there is anything selected by user on screen
            if (selectedObject == null)
                return false;

            // check whether the selected object on screen has TMP_InputField (active or not)
            var tmpInputField = selectedObject.GetComponent<TMP_InputField>();
            // If a TMP_InputField is present it decides the result alone. A standard InputField on
            // the same object is then not checked.
            if (tmpInputField != null)
                return tmpInputField.isFocused && tmpInputField.isActiveAndEnabled;

            // check whether the selected object on screen has InputField (active or not)
            var standardInputField = selectedObject.GetComponent<InputField>();
            return standardInputField != null && standardInputField.isFocused && 
                standardInputField.isActiveAndEnabled;
        }
    }
}
