using System.Globalization;
using System.IO;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace UltimateCore
{
    /// <summary>
    /// One file listed by the file browser: its name, last write time and size, shown on the
    /// registered widgets. A click on a registered button raises OnSelected with this item.
    /// </summary>
    public class FileBrowserFileItem
    {
        #region Data
        protected readonly FileInfo _fileInfo;
        protected readonly UIBindings _ui = new UIBindings();
        protected readonly UnityEvent<FileBrowserFileItem> _onSelected = new UnityEvent<FileBrowserFileItem>();

        public FileBrowserFileItem(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        /// <summary>
        /// The file name with its extension, e.g. "scene.json".
        /// </summary>
        public string Name => _fileInfo.Name;
        public UnityEvent<FileBrowserFileItem> OnSelected => _onSelected;
        #endregion

        #region UI registration
        public void RegisterOnClickButton(Button button) => _ui.Button("OnClickButton", button, () => _onSelected.Invoke(this));
        public void DeregisterOnClickButton(Button button) => _ui.Deregister("OnClickButton", button);
        public void RegisterNameText(TMP_Text text) => _ui.Text("NameText", text, () => Name);
        public void DeregisterNameText(TMP_Text text) => _ui.Deregister("NameText", text);
        public void RegisterLastWriteTimeText(TMP_Text text) =>
            _ui.Text("LastWriteTimeText", text, () => _fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
        public void DeregisterLastWriteTimeText(TMP_Text text) => _ui.Deregister("LastWriteTimeText", text);
        /// <summary>
        /// The size in kilobytes, e.g. "12.3 KB".
        /// </summary>
        public void RegisterSizeText(TMP_Text text) =>
            _ui.Text("SizeText", text, () => (_fileInfo.Length / 1024f).ToString("0.0", CultureInfo.InvariantCulture) + " KB");
        public void DeregisterSizeText(TMP_Text text) => _ui.Deregister("SizeText", text);
        #endregion
    }
}
