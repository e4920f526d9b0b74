/*
 * Binds a row's button, name text and last-write-time text to one FileBrowserDirectoryItem.
 * Setting DirectoryItem deregisters the widgets from the previous item and registers them with the
 * new one, and destroying the component clears the item.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace UltimateCore
{
    public class FileBrowserDirectoryItemUI : MonoBehaviour
    {
        #region Directory item UI
        public Button button;
        public TMP_Text nameText;
        public TMP_Text lastWriteTimeText;

        /// <summary>
        /// Needs _directoryItem to be set, which holds because only the setter calls it, after its
        /// null check. Null widget fields are skipped.
        /// </summary>
        protected virtual void Register()
        {
            if (button != null)
            {
                _directoryItem.RegisterOnClickButton(button);
            }
            if (nameText != null)
            {
                _directoryItem.RegisterNameText(nameText);
            }
            if (lastWriteTimeText != null)
            {
                _directoryItem.RegisterLastWriteTimeText(lastWriteTimeText);
            }
        }
        protected virtual void Deregister()
        {
            if (button != null)
            {
                _directoryItem.DeregisterOnClickButton(button);
            }
            if (nameText != null)
            {
                _directoryItem.DeregisterNameText(nameText);
            }
            if (lastWriteTimeText != null)
            {
                _directoryItem.DeregisterLastWriteTimeText(lastWriteTimeText);
            }
        }
        #endregion

        #region Directory Item Registration
        protected FileBrowserDirectoryItem _directoryItem;
        /// <summary>
        /// There is no equality check, so assigning the current item again deregisters its widgets
        /// and then registers them again.
        /// </summary>
        public FileBrowserDirectoryItem DirectoryItem
        {
            get => _directoryItem;
            set
            {
                if (_directoryItem != null)
                {
                    Deregister();
                }

                _directoryItem = value;
                if (_directoryItem != null)
                {
                    Register();
                }
            }
        }
        #endregion

        protected virtual void OnDestroy()
        {
            DirectoryItem = null;
        }
    }
}
