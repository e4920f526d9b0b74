/*
 * Provides a scene-wide popup message board through static calls: a caller registers a message and
 * gets back an id for removing it later. Messages sit on a stack as id, colon, text, and only the
 * newest is shown. Showing it copies the text into every registered text component and activates
 * every registered panel; an empty stack clears the texts and hides the panels. The display
 * refreshes after each message change and whenever a new text or panel is registered. Every static
 * call does nothing, or returns null, until an instance has run Awake.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

namespace UltimateUtilities
{
    public class PopupMessaging : MonoBehaviour
    {
        /// <summary>
        /// These are the UI targets updated on each refresh; null and duplicate registrations are
        /// refused.
        /// </summary>
        private List<TMP_Text> messageTexts = new List<TMP_Text>();
        private List<GameObject> messagePanels = new List<GameObject>();
        // using a Stack instead of List helps ensure that the most recent message is the one displayed
        private Stack<string> messageStack = new Stack<string>();
        #region Static Function Calls

        #region EXTERNAL FUNCTIONS
        // RegisterMessage, DeregisterMessage
        public static string RegisterMessage(string message)
        {
            // Without an instance the message is dropped and the caller gets null, which
            // deregistration ignores.
            if (singleton == null)
            {
                return null;
            }

            return singleton._RegisterMessage(message);
        }
        public static void DeregisterMessage(string messageId)
        {
            if (singleton == null)
            {
                return;
            }

            singleton._DeregisterMessage(messageId);
        }
        #endregion

        #region UI FUNCTIONS
        public static void RegisterMessageText(TMP_Text messageText)
        {
            if (singleton == null)
            {
                return;
            }

            if (messageText != null && !singleton.messageTexts.Contains(messageText))
            {
                // A newly registered text shows the current message at once.
                singleton.messageTexts.Add(messageText);
                singleton.UpdateDisplay();
            }
        }
        public static void DeregisterMessageText(TMP_Text messageText)
        {
            if (singleton == null)
            {
                return;
            }

            if (messageText != null && singleton.messageTexts.Contains(messageText))
            {
                // A deregistered text keeps whatever it last displayed.
                singleton.messageTexts.Remove(messageText);
            }
        }
        public static void RegisterMessagePanel(GameObject messagePanel)
        {
            if (singleton == null)
            {
                return;
            }

            if (messagePanel != null && !singleton.messagePanels.Contains(messagePanel))
            {
                singleton.messagePanels.Add(messagePanel);
                singleton.UpdateDisplay();
            }
        }
        public static void DeregisterMessagePanel(GameObject messagePanel)
        {
            if (singleton == null)
            {
                return;
            }

            if (messagePanel != null && singleton.messagePanels.Contains(messagePanel))
            {
                singleton.messagePanels.Remove(messagePanel);
            }
        }
        #endregion
        #endregion

        #region Local Function Calls

        // Message format: "id:message"
        private string _RegisterMessage(string message)
        {
            // Null or empty text is not stored and yields a null id.
            if (string.IsNullOrEmpty(message))
            {
                return null;
            }

            // A GUID makes each id unique, so removing one message never drops another, even one
            // with identical text.
            string messageId = System.Guid.NewGuid().ToString();
            messageStack.Push(messageId + ":" + message);
            UpdateDisplay();

            return messageId;
        }

        private void _DeregisterMessage(string messageId)
        {
            if (string.IsNullOrEmpty(messageId) || messageStack.Count == 0)
            {
                return;
            }

            // Create a new list for messages we want to keep
            List<string> tempMessages = new List<string>();

            // Pop all messages, dropping the one we want to remove
            while (messageStack.Count > 0)
            {
                string current = messageStack.Pop();
                // The colon after the id ensures the whole id matches; every entry with this id is
                // dropped.
                if (!current.StartsWith(messageId + ":"))
                {
                    tempMessages.Add(current);
                }
            }

            // Push back the messages we want to keep in reverse order
            for (int i = tempMessages.Count - 1; i >= 0; i--)
            {
                // Pushing in reverse restores the order. Take A, B, C with C on top: removing B
                // pops them into [C, A], and pushing A then C leaves C on top again.
                messageStack.Push(tempMessages[i]);
            }

            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            if (messageStack.Count > 0)
            {
                // Get the latest message from the top of the stack
                string latestMessage = messageStack.Peek();
                // Takes the text after the first colon. GUID strings contain no colon, so colons
                // inside the message survive.
                string displayMessage = latestMessage.Substring(latestMessage.IndexOf(':') + 1);

                // Update all registered text UI components
                foreach (TMP_Text messageText in messageTexts)
                {
                    // Skips destroyed components, which Unity's null comparison reports as null.
                    if (messageText != null)
                    {
                        messageText.text = displayMessage;
                    }
                }

                // Activate all registered message panels
                foreach (GameObject messagePanel in messagePanels)
                {
                    if (messagePanel != null)
                    {
                        messagePanel.SetActive(true);
                    }
                }
            }
            else
            {
                // Clear all registered text UI components
                foreach (TMP_Text messageText in messageTexts)
                {
                    if (messageText != null)
                    {
                        messageText.text = string.Empty;
                    }
                }

                // Deactivate all registered message panels
                foreach (GameObject messagePanel in messagePanels)
                {
                    if (messagePanel != null)
                    {
                        messagePanel.SetActive(false);
                    }
                }
            }
        }
        #endregion


        private static PopupMessaging singleton;

        private void Awake()
        {
            // Each Awake overwrites the reference, so the last instance to wake receives every
            // static call.
            singleton = this;
        }
    }
}
