/*
 * Keeps one node of a tree of named groups within a ControllablesSet: each group has a parent
 * group, or, at the top level, sits in the set's own _groups list, and Siblings picks whichever
 * list applies. Renaming checks the new name against those siblings, then refreshes the whole
 * subtree's widgets, because every descendant's Path contains this id, and tells the set through
 * GroupsChanged. Membership changes raise OnControllablesChanged only when the list actually
 * changes. Global selection is one static slot shared by every group, while _selected is a
 * separate per-group flag seen only by this group's widgets. Dispose works bottom-up: it removes
 * the subgroups first, then this group.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace UltimateCore
{
    /// <summary>
    /// A named group of controllables inside a ControllablesSet, nested by "/" paths ("Joints/Spine").
    /// Made by ControllablesSet.GetOrCreateGroup. The set's "Active" group (IsActiveParamGroup)
    /// lists the params that are not at their defaults.
    /// </summary>
    public class ControllablesSetGroup
    {
        #region Fields

        protected string _id;
        protected ControllablesSet _controllablesSet;
        /// <summary>
        /// Null means a top-level group, whose siblings are the set's _groups list.
        /// </summary>
        protected ControllablesSetGroup _containerGroup;
        /// <summary>
        /// protected internal, so the owning set can read and change these lists directly.
        /// </summary>
        protected internal readonly List<ControllablesSetGroup> _groups = new List<ControllablesSetGroup>();
        protected internal readonly List<Controllable> _controllables = new List<Controllable>();
        protected bool _disposed;
        /// <summary>
        /// The group's own selection flag, separate from the global selection; only the
        /// Select/Deselect widgets below change or show it, and no event is raised for it.
        /// </summary>
        protected bool _selected;
        protected readonly UIBindings _ui = new UIBindings();

        #endregion

        /// <summary>
        /// The constructor does not add the group to any list; Dispose later removes it from
        /// Siblings, so inserting it is left to the code that creates it.
        /// </summary>
        internal ControllablesSetGroup(ControllablesSet controllablesSet, ControllablesSetGroup containerGroup, string id)
        {
            _controllablesSet = controllablesSet;
            _containerGroup = containerGroup;
            _id = id;
        }

        #region Identity and hierarchy

        /// <summary>
        /// The group's name. A new name that is empty, holds a "/" or is taken by a sibling group is
        /// refused (the old name stays), so callers read it back to see whether it was taken.
        /// </summary>
        public string Id
        {
            get => _id;
            set
            {
                // Renaming to the current name returns at once, so no refresh or GroupsChanged
                // happens. The comparison is case-sensitive: with a sibling "Arm", "Arm" is
                // refused but "arm" is accepted.
                if (string.IsNullOrEmpty(value) || value.Contains("/") || value == _id) return;
                // Siblings includes this group itself, but it cannot block the rename, because
                // equal-to-current was already rejected above.
                foreach (ControllablesSetGroup sibling in Siblings)
                {
                    if (sibling.Id == value) return;
                }
                _id = value;
                // Refresh first, then notify the set, so listeners of GroupsChanged see widgets
                // that already show the new name.
                RefreshUIRecursive();
                _controllablesSet.GroupsChanged();
            }
        }

        protected List<ControllablesSetGroup> Siblings => _containerGroup != null ? _containerGroup._groups : _controllablesSet._groups;

        public ControllablesSet ControllablesSet => _controllablesSet;
        public ControllablesSetGroup ContainerGroup => _containerGroup;
        public IEnumerable<ControllablesSetGroup> ControllableSetGroups => _groups;
        public int ControllableSetGroupsCount => _groups.Count;
        public bool WasDisposed => _disposed;
        public bool IsActiveParamGroup { get; internal set; }

        /// <summary>
        /// The path inside the set ("Joints/Spine").
        /// </summary>
        public string Path => _containerGroup != null ? _containerGroup.Path + "/" + _id : _id;

        /// <summary>
        /// Path is rebuilt on each call by walking up the parents; with set FullPath "Scene/Rig"
        /// and Path "Joints/Spine" this gives "Scene/Rig/Joints/Spine".
        /// </summary>
        public string FullPath => _controllablesSet.FullPath + "/" + Path;

        /// <summary>
        /// Searches direct children only and returns the first match by id, or null.
        /// </summary>
        internal ControllablesSetGroup FindChild(string id) => _groups.Find(g => g.Id == id);

        /// <summary>
        /// Refreshes the widgets of this group, its controllables and its subgroups (after a rename).
        /// </summary>
        protected void RefreshUIRecursive()
        {
            // Refreshes this group's own widgets, then its controllables, then each subgroup in
            // turn, depth first.
            _ui.RefreshAll();
            foreach (Controllable controllable in _controllables) controllable.RefreshUI();
            foreach (ControllablesSetGroup group in _groups) group.RefreshUIRecursive();
        }

        #endregion

        #region Controllables

        public IEnumerable<Controllable> GetControllables() => _controllables;
        /// <summary>
        /// An index out of range gives null rather than an exception.
        /// </summary>
        public Controllable GetControllable(int index) => index >= 0 && index < _controllables.Count ? _controllables[index] : null;
        public int IndexOf(Controllable controllable) => _controllables.IndexOf(controllable);
        public bool HasControllable(Controllable controllable) => _controllables.Contains(controllable);

        protected readonly UnityEvent<ControllablesSetGroup> _onControllablesChanged = new UnityEvent<ControllablesSetGroup>();
        public UnityEvent<ControllablesSetGroup> OnControllablesChanged => _onControllablesChanged;

        internal void Add(Controllable controllable)
        {
            // Adding a controllable twice is ignored and raises no event.
            if (_controllables.Contains(controllable)) return;
            _controllables.Add(controllable);
            _onControllablesChanged.Invoke(this);
        }

        internal void Remove(Controllable controllable)
        {
            // The event fires only if the controllable was present and removed.
            if (_controllables.Remove(controllable)) _onControllablesChanged.Invoke(this);
        }

        /// <summary>
        /// True only when the group has neither controllables nor subgroups.
        /// </summary>
        internal bool IsEmpty => _controllables.Count == 0 && _groups.Count == 0;

        #endregion

        #region Global selection

        /// <summary>
        /// Static, so at most one group across all sets is globally selected at a time.
        /// </summary>
        internal static readonly GlobalSelection<ControllablesSetGroup> _globalSelection = new GlobalSelection<ControllablesSetGroup>();

        public static ControllablesSetGroup GlobalSelectedControllablesSetGroup => _globalSelection.selected;
        public static UnityEvent<ControllablesSetGroup> OnGlobalSelectControllablesSetGroup => _globalSelection.onSelect;
        public static UnityEvent<ControllablesSetGroup> OnGlobalSelectControllablesSetGroupNonInteractive => _globalSelection.onSelectNonInteractive;
        public static UnityEvent<ControllablesSetGroup> OnGlobalSelectControllablesSetGroupInteractive => _globalSelection.onSelectInteractive;
        public static UnityEvent<ControllablesSetGroup> OnRequestedUIVisibility => _globalSelection.onRequestedUIVisibility;

        public bool GlobalSelected
        {
            get => _globalSelection.IsSelected(this);
            // Setting the property counts as a change from code (not interactive); the buttons and
            // toggle below pass interactive = true instead.
            set => SetGlobalSelected(value, false);
        }

        public void GlobalSelect() => SetGlobalSelected(true, false);
        public void GlobalSelectInteractive() => SetGlobalSelected(true, true);

        /// <summary>
        /// The refresh callback updates the widgets of both the previously selected group and this
        /// one, so highlights move together with the selection.
        /// </summary>
        protected void SetGlobalSelected(bool selected, bool interactive) => _globalSelection.Set(this, selected, interactive, g => g._ui.RefreshAll());

        /// <summary>
        /// Refreshes even when the value is unchanged.
        /// </summary>
        protected void SetSelected(bool selected)
        {
            _selected = selected;
            _ui.RefreshAll();
        }

        #endregion

        #region Disposal

        protected readonly UnityEvent<ControllablesSetGroup> _onDisposed = new UnityEvent<ControllablesSetGroup>();
        protected readonly UnityEvent<ControllablesSetGroup> _onBeginDisposeInteractive = new UnityEvent<ControllablesSetGroup>();
        protected readonly UnityEvent<ControllablesSetGroup> _onEndDisposeInteractive = new UnityEvent<ControllablesSetGroup>();

        public UnityEvent<ControllablesSetGroup> OnDisposed => _onDisposed;
        public UnityEvent<ControllablesSetGroup> OnBeginDisposeInteractive => _onBeginDisposeInteractive;
        public UnityEvent<ControllablesSetGroup> OnEndDisposeInteractive => _onEndDisposeInteractive;

        /// <summary>
        /// Ends the group and its subgroups (their controllables stay with the set).
        /// </summary>
        internal void Dispose()
        {
            // The flag is set before the recursion, so a second call, or a re-entry during
            // disposal, returns at once.
            if (_disposed) return;
            _disposed = true;
            // Iterates over a copy, because each child's Dispose removes it from _groups (its
            // Siblings) while the loop is running.
            foreach (ControllablesSetGroup group in new List<ControllablesSetGroup>(_groups)) group.Dispose();
            // Clears the static selection so that it does not keep pointing at a disposed group;
            // this is raised as a non-interactive change.
            if (GlobalSelected) SetGlobalSelected(false, false);
            // Removes this group from its parent's list, or from the set's top-level list.
            Siblings.Remove(this);
            _onDisposed.Invoke(this);
            // Widgets are released last, after the OnDisposed listeners have run.
            _ui.DeregisterAll();
        }

        #endregion

        #region UI registration

        public void RegisterIdText(TMP_Text text) => _ui.Text("IdText", text, () => Id);
        public void DeregisterIdText(TMP_Text text) => _ui.Deregister("IdText", text);
        public void RegisterPathText(TMP_Text text) => _ui.Text("PathText", text, () => Path);
        public void DeregisterPathText(TMP_Text text) => _ui.Deregister("PathText", text);
        public void RegisterFullPathText(TMP_Text text) => _ui.Text("FullPathText", text, () => FullPath);
        public void DeregisterFullPathText(TMP_Text text) => _ui.Deregister("FullPathText", text);
        /// <summary>
        /// The image is enabled only while this group is globally selected; it updates on each
        /// refresh of this group.
        /// </summary>
        public void RegisterHighlightImage(Image image) => _ui.Register("HighlightImage", image, i => i.enabled = GlobalSelected);
        public void DeregisterHighlightImage(Image image) => _ui.Deregister("HighlightImage", image);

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
        /// <summary>
        /// Toggles the per-group _selected flag, not the global selection.
        /// </summary>
        public void RegisterToggleSelectButton(Button button) => _ui.Button("ToggleSelectButton", button, () => SetSelected(!_selected));
        public void DeregisterToggleSelectButton(Button button) => _ui.Deregister("ToggleSelectButton", button);
        public void RegisterSelectedIndicator(RectTransform indicator) => _ui.Shown("SelectedIndicator", indicator, () => _selected);
        public void DeregisterSelectedIndicator(RectTransform indicator) => _ui.Deregister("SelectedIndicator", indicator);
        /// <summary>
        /// The toggle writes its value through SetSelected, so any change made by the user
        /// refreshes every widget of this group.
        /// </summary>
        public void RegisterSelectedToggle(Toggle toggle) => _ui.Toggle("SelectedToggle", toggle, () => _selected, SetSelected);
        public void DeregisterSelectedToggle(Toggle toggle) => _ui.Deregister("SelectedToggle", toggle);

        #endregion
    }
}
