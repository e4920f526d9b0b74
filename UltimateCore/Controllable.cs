using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace UltimateCore
{
    /// <summary>
    /// Something the user can control: a Param (a value) or an Action (a command). It belongs to a
    /// ControllablesSet (or directly to a container) and to a group of that set, given as a "/" path.
    /// It carries the flags the UIs show (level, visible, interactable, locked), the global selection
    /// (one controllable app-wide, with static events) and the widgets registered on it.
    /// </summary>
    public abstract class Controllable
    {
        #region Level

        /// <summary>
        /// How advanced a controllable is. The filter shows levels up to its choice, 0 Basic,
        /// 1 Advanced, 2 Expert; Silent ones are never listed. Both spellings callers use exist.
        /// </summary>
        public enum LevelOption
        {
            Simple = 0,
            Beginner = 0,
            Novice = 0,
            Normal = 0,
            Advanced = 1,
            ADVANCED = 1,
            Expert = 2,
            EXPERT = 2,
            Silent = 3,
        }

        protected static readonly string[] LevelNames = { "Basic", "Advanced", "Expert", "Silent" };

        #endregion

        #region Fields

        protected string _id;
        protected string _type;
        protected string _displayName;
        protected string _groupName;
        protected internal List<string> _altGroupNames;
        protected LevelOption _level;

        protected ControllablesSet _set;
        protected ControllablesSetGroup _group;
        protected ControllablesSetContainer _container;

        protected bool _visible = true;
        protected bool _interactable = true;
        protected bool _neverInteractable;
        protected bool _locked;
        protected bool _alwaysLocked;
        protected bool _selected;
        protected bool _disposed;
        protected HashSet<string> _tags = new HashSet<string>();

        protected readonly UIBindings _ui = new UIBindings();

        /// <summary>
        /// False: interactive changes record no undo step.
        /// </summary>
        public bool undoEnabled = true;

        /// <summary>
        /// True: interactive changes fire the *Interactive events and record no undo step of their
        /// own; the listener records its own.
        /// </summary>
        public bool useCustomInteractiveUndo;

        #endregion

        #region Construction

        /// <summary>
        /// groupName and altGroupNames are "/" paths of the groups the set puts the controllable in.
        /// alsoAddToSet is true at every call: the controllable is listed with its set as well.
        /// </summary>
        protected Controllable(ControllablesSet set, string id, string type, string displayName, string groupName, List<string> altGroupNames, bool alsoAddToSet, LevelOption level)
        {
            _set = set;
            _id = id;
            _type = type;
            _displayName = displayName;
            _groupName = groupName ?? "";
            _altGroupNames = altGroupNames;
            _level = level;
            Init();
        }

        /// <summary>
        /// Called by the constructor; subclasses add tags and the like.
        /// </summary>
        protected virtual void Init()
        {
        }

        #endregion

        #region Identity

        public string Id => _id;
        public string Type => _type;
        public string DisplayName => _displayName;
        public LevelOption Level => _level;

        /// <summary>
        /// The "/" path of the controllable's group in its set ("" for none); it follows renames.
        /// </summary>
        public string GroupName => _group != null ? _group.Path : _groupName;

        public ControllablesSetGroup Group => _group;
        public ControllablesSet Set => _set;
        public ControllablesSetContainer Container => _set != null ? _set.Container : _container;
        public bool WasDisposed => _disposed;

        /// <summary>
        /// The path inside the set: group path and id.
        /// </summary>
        public string Path => GroupName == "" ? Id : GroupName + "/" + Id;

        /// <summary>
        /// The path from the root container, which ControllablesSetContainer.FindControllableAtPath
        /// resolves.
        /// </summary>
        public string FullPath
        {
            get
            {
                string parent = _group != null ? _group.FullPath : _set != null ? _set.FullPath : _container != null ? _container.FullPath : null;
                return parent == null ? Id : parent + "/" + Id;
            }
        }

        protected string ParentId => _group != null ? _group.Id : _set != null ? _set.Id : _container != null ? _container.Uid : "";

        protected string RealContainerUid
        {
            get
            {
                ControllablesSetContainer container = Container;
                while (container != null && container.IsOrganizational) container = container.Container;
                return container != null ? container.Uid : "";
            }
        }

        internal void AttachTo(ControllablesSet set, ControllablesSetContainer container)
        {
            if (set != null) _set = set;
            _container = container;
        }

        internal void SetGroup(ControllablesSetGroup group)
        {
            _group = group;
            _ui.RefreshAll();
        }

        public void AddTag(string tag) => _tags.Add(tag);

        #endregion

        #region Flags

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    RefreshUI();
                    _set?.ControllableVisibilityChanged(this);
                }
            }
        }

        public bool Interactable
        {
            get => _interactable && !_neverInteractable;
            set
            {
                _interactable = value;
                RefreshUI();
            }
        }

        public void SetInteractable(bool interactable) => Interactable = interactable;

        /// <summary>
        /// The user can no longer make this interactable (its interactable toggle is disabled too).
        /// Values set from code still apply.
        /// </summary>
        public void SetNeverInteractable()
        {
            _neverInteractable = true;
            RefreshUI();
        }

        public bool Locked => _locked || _alwaysLocked;

        /// <summary>
        /// Locks the controllable for the user for good (the lock toggle is disabled).
        /// </summary>
        public void SetAlwaysLocked()
        {
            _alwaysLocked = true;
            RefreshUI();
        }

        /// <summary>
        /// Whether the user may change the controllable through its widgets.
        /// </summary>
        protected virtual bool UserCanEdit => Interactable && !Locked;

        protected internal void RefreshUI() => _ui.RefreshAll();

        #endregion

        #region Global selection

        protected static Controllable _globalSelectedControllable;

        public static Controllable GlobalSelectedControllable => _globalSelectedControllable;

        /// <summary>
        /// Raised on every change of the global selection, with the new selection (null when
        /// cleared); the NonInteractive and Interactive events tell where the change came from.
        /// </summary>
        public static UnityEvent<Controllable> OnGlobalSelectControllable { get; } = new UnityEvent<Controllable>();
        public static UnityEvent<Controllable> OnGlobalSelectControllableNonInteractive { get; } = new UnityEvent<Controllable>();
        public static UnityEvent<Controllable> OnGlobalSelectControllableInteractive { get; } = new UnityEvent<Controllable>();

        public bool GlobalSelected
        {
            get => _globalSelectedControllable == this;
            set => SetGlobalSelected(value, false);
        }

        public void SetGlobalSelected(bool selected) => SetGlobalSelected(selected, false);

        public void GlobalSelect() => SetGlobalSelected(true, false);

        protected void SetGlobalSelected(bool selected, bool interactive)
        {
            if (selected == GlobalSelected) return;
            Controllable previous = _globalSelectedControllable;
            _globalSelectedControllable = selected ? this : null;
            previous?.RefreshUI();
            RefreshUI();
            OnGlobalSelectControllable.Invoke(_globalSelectedControllable);
            (interactive ? OnGlobalSelectControllableInteractive : OnGlobalSelectControllableNonInteractive).Invoke(_globalSelectedControllable);
        }

        #endregion

        #region Disposal

        protected readonly UnityEvent<Controllable> _onDisposed = new UnityEvent<Controllable>();
        protected readonly UnityEvent<Controllable> _onBeginDisposeInteractive = new UnityEvent<Controllable>();
        protected readonly UnityEvent<Controllable> _onEndDisposeInteractive = new UnityEvent<Controllable>();

        public UnityEvent<Controllable> OnDisposed => _onDisposed;
        public UnityEvent<Controllable> OnBeginDisposeInteractive => _onBeginDisposeInteractive;
        public UnityEvent<Controllable> OnEndDisposeInteractive => _onEndDisposeInteractive;

        /// <summary>
        /// Ends the controllable: it leaves the global selection and its set, tells its listeners and
        /// lets go of its widgets. A second call does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (GlobalSelected) SetGlobalSelected(false, false);
            _set?.ControllableDisposed(this);
            _container?.DeregisterControllable(this);
            _onDisposed.Invoke(this);
            _ui.DeregisterAll();
        }

        /// <summary>
        /// Dispose as a user action: listeners (selection UIs) can record the selection around it.
        /// </summary>
        public void DisposeInteractive()
        {
            _onBeginDisposeInteractive.Invoke(this);
            Dispose();
            _onEndDisposeInteractive.Invoke(this);
        }

        #endregion

        #region UI registration

        public void RegisterPathText(TMP_Text text) => _ui.Text("PathText", text, () => Path);
        public void DeregisterPathText(TMP_Text text) => _ui.Deregister("PathText", text);
        public void RegisterFullPathText(TMP_Text text) => _ui.Text("FullPathText", text, () => FullPath);
        public void DeregisterFullPathText(TMP_Text text) => _ui.Deregister("FullPathText", text);
        public void RegisterIdText(TMP_Text text) => _ui.Text("IdText", text, () => Id);
        public void DeregisterIdText(TMP_Text text) => _ui.Deregister("IdText", text);
        public void RegisterRealContainerUidText(TMP_Text text) => _ui.Text("RealContainerUidText", text, () => RealContainerUid);
        public void DeregisterRealContainerUidText(TMP_Text text) => _ui.Deregister("RealContainerUidText", text);
        public void RegisterParentIdText(TMP_Text text) => _ui.Text("ParentIdText", text, () => ParentId);
        public void DeregisterParentIdText(TMP_Text text) => _ui.Deregister("ParentIdText", text);
        public void RegisterTypeText(TMP_Text text) => _ui.Text("TypeText", text, () => Type);
        public void DeregisterTypeText(TMP_Text text) => _ui.Deregister("TypeText", text);
        public void RegisterDisplayNameText(TMP_Text text) => _ui.Text("DisplayNameText", text, () => DisplayName);
        public void DeregisterDisplayNameText(TMP_Text text) => _ui.Deregister("DisplayNameText", text);
        public void RegisterLevelText(TMP_Text text) => _ui.Text("LevelText", text, () => LevelNames[(int)Level]);
        public void DeregisterLevelText(TMP_Text text) => _ui.Deregister("LevelText", text);
        public void RegisterGroupNameText(TMP_Text text) => _ui.Text("GroupNameText", text, () => GroupName);
        public void DeregisterGroupNameText(TMP_Text text) => _ui.Deregister("GroupNameText", text);

        public void RegisterDirectLockToggle(Toggle toggle) => _ui.Toggle("DirectLockToggle", toggle, () => Locked, v => { _locked = v; RefreshUI(); }, () => !_alwaysLocked);
        public void DeregisterDirectLockToggle(Toggle toggle) => _ui.Deregister("DirectLockToggle", toggle);
        public void RegisterVisibleToggle(Toggle toggle) => _ui.Toggle("VisibleToggle", toggle, () => Visible, v => Visible = v);
        public void DeregisterVisibleToggle(Toggle toggle) => _ui.Deregister("VisibleToggle", toggle);
        public void RegisterInteractableToggle(Toggle toggle) => _ui.Toggle("InteractableToggle", toggle, () => Interactable, v => Interactable = v, () => !_neverInteractable);
        public void DeregisterInteractableToggle(Toggle toggle) => _ui.Deregister("InteractableToggle", toggle);
        public void RegisterUIContainer(GameObject container) => _ui.Shown("UIContainer", container, () => Visible);
        public void DeregisterUIContainer(GameObject container) => _ui.Deregister("UIContainer", container);

        public void RegisterGlobalSelectButton(Button button) => _ui.Button("GlobalSelectButton", button, () => SetGlobalSelected(true, true));
        public void DeregisterGlobalSelectButton(Button button) => _ui.Deregister("GlobalSelectButton", button);
        public void RegisterGlobalDeselectButton(Button button) => _ui.Button("GlobalDeselectButton", button, () => SetGlobalSelected(false, true));
        public void DeregisterGlobalDeselectButton(Button button) => _ui.Deregister("GlobalDeselectButton", button);
        public void RegisterToggleGlobalSelectButton(Button button) => _ui.Button("ToggleGlobalSelectButton", button, () => SetGlobalSelected(!GlobalSelected, true));
        public void DeregisterToggleGlobalSelectButton(Button button) => _ui.Deregister("ToggleGlobalSelectButton", button);
        public void RegisterGlobalSelectedIndicator(RectTransform indicator) => _ui.Shown("GlobalSelectedIndicator", indicator, () => GlobalSelected);
        public void DeregisterGlobalSelectedIndicator(RectTransform indicator) => _ui.Deregister("GlobalSelectedIndicator", indicator);
        public void RegisterGlobalSelectedToggle(Toggle toggle) => _ui.Toggle("GlobalSelectedToggle", toggle, () => GlobalSelected, v => SetGlobalSelected(v, true));
        public void DeregisterGlobalSelectedToggle(Toggle toggle) => _ui.Deregister("GlobalSelectedToggle", toggle);

        public void RegisterSelectButton(Button button) => _ui.Button("SelectButton", button, () => SetSelected(true));
        public void DeregisterSelectButton(Button button) => _ui.Deregister("SelectButton", button);
        public void RegisterDeselectButton(Button button) => _ui.Button("DeselectButton", button, () => SetSelected(false));
        public void DeregisterDeselectButton(Button button) => _ui.Deregister("DeselectButton", button);
        public void RegisterToggleSelectButton(Button button) => _ui.Button("ToggleSelectButton", button, () => SetSelected(!_selected));
        public void DeregisterToggleSelectButton(Button button) => _ui.Deregister("ToggleSelectButton", button);
        public void RegisterSelectedIndicator(RectTransform indicator) => _ui.Shown("SelectedIndicator", indicator, () => _selected);
        public void DeregisterSelectedIndicator(RectTransform indicator) => _ui.Deregister("SelectedIndicator", indicator);
        public void RegisterSelectedToggle(Toggle toggle) => _ui.Toggle("SelectedToggle", toggle, () => _selected, SetSelected);
        public void DeregisterSelectedToggle(Toggle toggle) => _ui.Deregister("SelectedToggle", toggle);

        /// <summary>
        /// The local selection: a mark the user sets on several controllables at once.
        /// </summary>
        protected void SetSelected(bool selected)
        {
            _selected = selected;
            RefreshUI();
        }

        #endregion
    }
}
