using System.Globalization;
using System.IO;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace UltimateCore
{
    /// <summary>
    /// One folder listed by the file browser: its name and last write time, shown on the
    /// registered widgets. A click on a registered button raises _onSelected with this item.
    /// </summary>
    public class FileBrowserDirectoryItem
    {
        #region Data
        protected readonly DirectoryInfo _directoryInfo;
        protected readonly UIBindings _ui = new UIBindings();
        protected readonly UnityEvent<FileBrowserDirectoryItem> _onSelected = new UnityEvent<FileBrowserDirectoryItem>();

        public FileBrowserDirectoryItem(DirectoryInfo directoryInfo)
        {
            _directoryInfo = directoryInfo;
        }

        public string Name => _directoryInfo.Name;
        #endregion

        #region UI registration
        public void RegisterOnClickButton(Button button) => _ui.Button("OnClickButton", button, () => _onSelected.Invoke(this));
        public void DeregisterOnClickButton(Button button) => _ui.Deregister("OnClickButton", button);
        public void RegisterNameText(TMP_Text text) => _ui.Text("NameText", text, () => Name);
        public void DeregisterNameText(TMP_Text text) => _ui.Deregister("NameText", text);
        public void RegisterLastWriteTimeText(TMP_Text text) =>
            _ui.Text("LastWriteTimeText", text, () => _directoryInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
        public void DeregisterLastWriteTimeText(TMP_Text text) => _ui.Deregister("LastWriteTimeText", text);
        #endregion
    }
}
