/*
 * Binds a file row's button, name text, last-write-time text and size text to one
 * FileBrowserFileItem. FileBrowserContentsUI sets FileItem when the scroll view creates a row and
 * clears it before the row is destroyed. Each change deregisters the widgets from the old item and
 * registers them with the new one.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace UltimateCore
{
    public class FileBrowserFileItemUI : MonoBehaviour
    {
        #region File item UI
        public Button button;
        public TMP_Text nameText;
        public TMP_Text lastWriteTimeText;
        public TMP_Text sizeText;

        protected virtual void Register()
        {
            if (button != null)
            {
                _fileItem.RegisterOnClickButton(button);
            }
            if (nameText != null)
            {
                _fileItem.RegisterNameText(nameText);
            }
            if (lastWriteTimeText != null)
            {
                _fileItem.RegisterLastWriteTimeText(lastWriteTimeText);
            }
            if (sizeText != null)
            {
                _fileItem.RegisterSizeText(sizeText);
            }
        }
        protected virtual void Deregister()
        {
            if (button != null)
            {
                _fileItem.DeregisterOnClickButton(button);
            }
            if (nameText != null)
            {
                _fileItem.DeregisterNameText(nameText);
            }
            if (lastWriteTimeText != null)
            {
                _fileItem.DeregisterLastWriteTimeText(lastWriteTimeText);
            }
            if (sizeText != null)
            {
                _fileItem.DeregisterSizeText(sizeText);
            }
        }
        #endregion

        #region File Item Registration
        protected FileBrowserFileItem _fileItem;
        /// <summary>
        /// There is no equality check, so reassigning the same item deregisters its widgets and
        /// then registers them again.
        /// </summary>
        public FileBrowserFileItem FileItem
        {
            get => _fileItem;
            set
            {
                if (_fileItem != null)
                {
                    Deregister();
                }

                _fileItem = value;
                if (_fileItem != null)
                {
                    Register();
                }
            }
        }
        #endregion

        protected virtual void OnDestroy()
        {
            // Clearing the item on destroy detaches the widgets from it, even if the row was never
            // unbound by the scroll view.
            FileItem = null;
        }
    }
}
