/*
 * Connects one text and one panel to PopupMessaging for this object's lifetime.
 */
using UnityEngine;
using TMPro;

namespace UltimateUtilities
{
    public class PopupMessagingUI : MonoBehaviour
    {
        public TMP_Text messageText;
        public GameObject messagePanel;

        /// <summary>
        /// Registering in Start lets a PopupMessaging in the same scene set itself in Awake first.
        /// </summary>
        void Start()
        {
            PopupMessaging.RegisterMessageText(messageText);
            PopupMessaging.RegisterMessagePanel(messagePanel);
        }

        void OnDestroy()
        {
            PopupMessaging.DeregisterMessageText(messageText);
            PopupMessaging.DeregisterMessagePanel(messagePanel);
        }
    }
}
