/*
 * Holds a path relative to a fixed base folder and shows the base, relative and full path in text
 * widgets. The relative part is edited through an input field, and browsing is left to whoever
 * listens to the browse event. Only the relative value goes into JSON, so the base folder always
 * comes from the constructor.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace UltimateCore
{
    /// <summary>
    /// A file path param: Value is the path relative to a base folder, FilePath the whole path. Its
    /// browse button asks the owner (OnBeginBrowseRequested) to open a file browser.
    /// </summary>
    public class ParamFilePath : ParamValue<ParamFilePath, string>
    {
        /// <summary>
        /// Set once in the constructor; nothing in this class changes it afterwards.
        /// </summary>
        protected string _basePath;
        protected readonly UnityEvent<ParamFilePath> _onBeginBrowseRequested = new UnityEvent<ParamFilePath>();

        /// <summary>
        /// True: the browse button works even while the param is not interactable.
        /// </summary>
        public bool BrowseButtonsAlwaysInteractable { get; set; }

        public ParamFilePath(ControllablesSet set, string id, string type, string displayName, string basePath)
            : base(set, id, type, displayName, "", null, true, LevelOption.Simple)
        {
            _basePath = basePath;
            InitValue("");
        }

        public override int ValueType => ParamValueType.FilePath;

        /// <summary>
        /// Null is mapped to "", the same value InitValue starts with.
        /// </summary>
        protected override string Sanitize(string value) => value ?? "";

        /// <summary>
        /// The parts are always joined with "/": base "Data" and value "a.png" give "Data/a.png",
        /// and an empty value gives "Data/".
        /// </summary>
        public string FilePath => _basePath + "/" + _value;

        public UnityEvent<ParamFilePath> OnBeginBrowseRequested => _onBeginBrowseRequested;

        protected override string ValueToJSON() => _value;

        /// <summary>
        /// Any text is accepted, so restore never falls back to the default here; an empty entry
        /// sets an empty path.
        /// </summary>
        protected override bool ValueFromJSON(string text)
        {
            Value = text;
            return true;
        }

        protected bool BrowseInteractable => BrowseButtonsAlwaysInteractable || UserCanEditValue;

        /// <summary>
        /// The click handler checks BrowseInteractable again, so the request is raised only while
        /// browsing is allowed, whatever state the button currently shows.
        /// </summary>
        public void RegisterBrowseButton(Button button) => _ui.Button("BrowseButton", button, () => { if (BrowseInteractable) _onBeginBrowseRequested.Invoke(this); }, () => BrowseInteractable);
        public void DeregisterBrowseButton(Button button) => _ui.Deregister("BrowseButton", button);
        public void RegisterBasePathText(TMP_Text text) => _ui.Text("BasePathText", text, () => _basePath);
        public void DeregisterBasePathText(TMP_Text text) => _ui.Deregister("BasePathText", text);
        public void RegisterFilePathText(TMP_Text text) => _ui.Text("FilePathText", text, () => FilePath);
        public void DeregisterFilePathText(TMP_Text text) => _ui.Deregister("FilePathText", text);
        public void RegisterValueText(TMP_Text text) => _ui.Text("ValueText", text, () => Value);
        public void DeregisterValueText(TMP_Text text) => _ui.Deregister("ValueText", text);
        /// <summary>
        /// Typed text becomes the relative path as it is, with no checks.
        /// </summary>
        public void RegisterValueInputField(TMP_InputField field) => _ui.Input("ValueInputField", field, () => Value, SetValueFromUI, () => UserCanEditValue);
        public void DeregisterValueInputField(TMP_InputField field) => _ui.Deregister("ValueInputField", field);
    }
}
