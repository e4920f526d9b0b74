using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// A component that exposes controllables (params and actions) of the object it sits on. On
    /// Awake it finds its container above it and builds its controllables once (InitControllables),
    /// then keeps them in "/"-path groups. Its container stores and restores it as JSON
    /// ({"id", "type", "params": {path: param JSON}}) in the three restore phases.
    /// </summary>
    public class ControllablesSet : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        protected string _id;

        protected bool awakeCalled;
        protected bool _controllablesWereInit;
        protected bool _visible = true;
        protected bool _selected;
        protected bool _disposed;
        protected bool _destroyed;

        /// <summary>
        /// True: the container's store and restore skip this set.
        /// </summary>
        protected internal bool excludeFromStore;

        protected ControllablesSetContainer _container;
        protected List<Controllable> _controllablesList = new List<Controllable>();
        protected internal readonly List<ControllablesSetGroup> _groups = new List<ControllablesSetGroup>();
        protected ControllablesSetGroup _activeParamsGroup;
        protected readonly UIBindings _ui = new UIBindings();

        #endregion

        #region Lifecycle

        /// <summary>
        /// Finds the container, then builds the controllables. Safe to call more than once (others
        /// call it to read the controllables before Unity's own Awake).
        /// </summary>
        public virtual void Awake()
        {
            if (awakeCalled) return;
            awakeCalled = true;
            if (_container == null) SearchForContainer();
            if (ShouldCreateActiveParamsGroup)
            {
                _activeParamsGroup = GetOrCreateGroup("Active");
                _activeParamsGroup.IsActiveParamGroup = true;
            }
            RebuildControllablesFrom(InitControllables());
            _controllablesWereInit = true;
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
            _destroyed = true;
            Dispose();
        }

        protected void OnTransformParentChanged() => HierarchyChanged();

        /// <summary>
        /// Called when the object moved in the hierarchy: the container above it is looked up again.
        /// </summary>
        protected virtual void HierarchyChanged() => SearchForContainer();

        /// <summary>
        /// Builds the controllables; may return null (none yet).
        /// </summary>
        protected virtual List<Controllable> InitControllables() => new List<Controllable>();

        protected bool ControllablesWereInit => _controllablesWereInit;

        /// <summary>
        /// True for sets that keep an "Active" group of their params not at default.
        /// </summary>
        protected virtual bool ShouldCreateActiveParamsGroup => false;

        #endregion

        #region Identity and container

        /// <summary>
        /// The set's id in its container (the GameObject's name unless set).
        /// </summary>
        public string Id
        {
            get => string.IsNullOrEmpty(_id) ? name : _id;
            set
            {
                _id = value;
                if (_container != null)
                {
                    MakeIdUnique(_container._sets);
                    _container.NotifyHierarchyChanged();
                }
                RefreshUIRecursive();
            }
        }

        /// <summary>
        /// An id that another set of the container already uses gets a number (" 2", " 3"...), so
        /// that paths and stored entries stay unique (sets added at run time have no id of their
        /// own and take their GameObject's name).
        /// </summary>
        internal void MakeIdUnique(List<ControllablesSet> siblings)
        {
            string id = Id;
            string unique = id;
            for (int n = 2; siblings.Exists(s => s != this && s.Id == unique); n++) unique = id + " " + n;
            if (unique != id) _id = unique;
        }

        public string FullPath => _container != null ? _container.FullPath + "/" + Id : Id;

        public ControllablesSetContainer Container
        {
            get => _container;
            set
            {
                if (_container == value) return;
                ControllablesSetContainer previous = _container;
                _container = value;
                if (previous != null) previous.RemoveSet(this);
                if (value != null) value.AddSet(this);
                RefreshUIRecursive();
            }
        }

        /// <summary>
        /// Takes the nearest container on this object or above it.
        /// </summary>
        public void SearchForContainer()
        {
            ControllablesSetContainer container = GetComponentInParent<ControllablesSetContainer>();
            if (container != null) Container = container;
        }

        public bool Visible => _visible;

        protected void RefreshUIRecursive()
        {
            _ui.RefreshAll();
            foreach (Controllable controllable in _controllablesList) controllable.RefreshUI();
        }

        #endregion

        #region Controllables

        protected readonly UnityEvent<ControllablesSet> _onControllablesChanged = new UnityEvent<ControllablesSet>();
        public UnityEvent<ControllablesSet> OnControllablesChanged => _onControllablesChanged;

        public IEnumerable<Controllable> GetControllables() => _controllablesList;
        public Controllable GetControllable(int index) => index >= 0 && index < _controllablesList.Count ? _controllablesList[index] : null;
        public int IndexOf(Controllable controllable) => _controllablesList.IndexOf(controllable);
        public bool HasControllable(Controllable controllable) => _controllablesList.Contains(controllable);
        public int GetTotalControllableCount() => _controllablesList.Count;

        /// <summary>
        /// The first param with this id, or null.
        /// </summary>
        public Param GetParam(string id) => _controllablesList.Find(c => c is Param && c.Id == id) as Param;

        public void RegisterAction(Action action) => RegisterControllablesFromList(new List<Controllable> { action });

        /// <summary>
        /// Replaces the controllables by the list: those no longer in it are disposed, kept ones stay
        /// the same objects, and emptied groups go.
        /// </summary>
        protected void RebuildControllablesFrom(List<Controllable> controllables)
        {
            List<Controllable> newList = controllables != null ? new List<Controllable>(controllables) : new List<Controllable>();
            List<Controllable> dropped = _controllablesList.FindAll(c => !newList.Contains(c));
            RegisterControllablesFromList(newList);
            DeregisterControllablesFromList(dropped, true);
            foreach (Controllable controllable in dropped) controllable.Dispose();
        }

        /// <summary>
        /// Adds controllables and puts them in their groups. With addAtIndex at 0 or more, the groups
        /// this makes are placed at that position among their sibling groups (so a pose goes back to
        /// its place).
        /// </summary>
        protected void RegisterControllablesFromList(List<Controllable> controllables, int addAtIndex = -1)
        {
            if (controllables == null) return;
            foreach (Controllable controllable in controllables)
            {
                if (controllable == null || _controllablesList.Contains(controllable)) continue;
                controllable.AttachTo(this, null);
                _controllablesList.Add(controllable);
                ControllablesSetGroup group = GetOrCreateGroup(controllable.GroupName, addAtIndex);
                controllable.SetGroup(group);
                group?.Add(controllable);
                if (controllable._altGroupNames != null)
                {
                    foreach (string altGroupName in controllable._altGroupNames) GetOrCreateGroup(altGroupName, addAtIndex)?.Add(controllable);
                }
                if (controllable is Param param) ParamValueChanged(param);
            }
            ControllablesChanged();
        }

        /// <summary>
        /// Removes controllables from the set and its groups (they are not disposed); with
        /// disposeEmptyGroups, the groups left empty go too.
        /// </summary>
        protected void DeregisterControllablesFromList(List<Controllable> controllables, bool disposeEmptyGroups = false)
        {
            DeregisterControllables(controllables, disposeEmptyGroups);
            ControllablesChanged();
        }

        protected void DeregisterControllables(List<Controllable> controllables, bool disposeEmptyGroups)
        {
            foreach (Controllable controllable in new List<Controllable>(controllables))
            {
                if (!_controllablesList.Remove(controllable)) continue;
                foreach (ControllablesSetGroup group in AllGroups()) group.Remove(controllable);
            }
            if (disposeEmptyGroups) DisposeEmptyGroups(_groups);
        }

        protected void DisposeEmptyGroups(List<ControllablesSetGroup> groups)
        {
            foreach (ControllablesSetGroup group in new List<ControllablesSetGroup>(groups))
            {
                DisposeEmptyGroups(group._groups);
                if (group.IsEmpty && !group.IsActiveParamGroup) group.Dispose();
            }
            GroupsChanged();
        }

        protected void ControllablesChanged()
        {
            _onControllablesChanged.Invoke(this);
            if (_container != null) _container.NotifyHierarchyChanged();
        }

        /// <summary>
        /// Called when a controllable is disposed while still in the set.
        /// </summary>
        internal void ControllableDisposed(Controllable controllable)
        {
            if (_controllablesList.Contains(controllable)) DeregisterControllablesFromList(new List<Controllable> { controllable });
        }

        internal void ControllableVisibilityChanged(Controllable controllable) => _onControllablesChanged.Invoke(this);

        /// <summary>
        /// Keeps the "Active" group: a param is in it while it is not at its default.
        /// </summary>
        internal void ParamValueChanged(Param param)
        {
            if (_activeParamsGroup == null || !_controllablesList.Contains(param)) return;
            if (param.IsDefault) _activeParamsGroup.Remove(param);
            else _activeParamsGroup.Add(param);
        }

        #endregion

        #region Groups

        public IEnumerable<ControllablesSetGroup> ControllablesSetGroups => _groups;
        public int ControllableSetGroupsCount => _groups.Count;

        /// <summary>
        /// The group at a "/" path, made (with its parents) when missing; null for an empty path.
        /// </summary>
        protected ControllablesSetGroup GetOrCreateGroup(string path) => GetOrCreateGroup(path, -1);

        protected ControllablesSetGroup GetOrCreateGroup(string path, int insertAtIndex)
        {
            ControllablesSetGroup group = null;
            bool created = false;
            foreach (string id in (path ?? "").Split('/'))
            {
                if (id == "") continue;
                List<ControllablesSetGroup> siblings = group != null ? group._groups : _groups;
                ControllablesSetGroup child = siblings.Find(g => g.Id == id);
                if (child == null)
                {
                    child = new ControllablesSetGroup(this, group, id);
                    if (insertAtIndex >= 0 && insertAtIndex < siblings.Count) siblings.Insert(insertAtIndex, child);
                    else siblings.Add(child);
                    created = true;
                }
                group = child;
            }
            if (created) GroupsChanged();
            return group;
        }

        /// <summary>
        /// The existing group at a path inside the set, or null.
        /// </summary>
        internal ControllablesSetGroup FindGroup(string path)
        {
            ControllablesSetGroup group = null;
            foreach (string id in path.Split('/'))
            {
                group = group != null ? group.FindChild(id) : _groups.Find(g => g.Id == id);
                if (group == null) return null;
            }
            return group;
        }

        /// <summary>
        /// Sorts the groups by name at every level; the Active group stays first.
        /// </summary>
        protected void SortGroups()
        {
            SortGroups(_groups);
            GroupsChanged();
        }

        protected static void SortGroups(List<ControllablesSetGroup> groups)
        {
            groups.Sort((a, b) => a.IsActiveParamGroup != b.IsActiveParamGroup ? (a.IsActiveParamGroup ? -1 : 1) : string.CompareOrdinal(a.Id, b.Id));
            foreach (ControllablesSetGroup group in groups) SortGroups(group._groups);
        }

        internal void GroupsChanged()
        {
            if (_container != null) _container.NotifyHierarchyChanged();
        }

        protected IEnumerable<ControllablesSetGroup> AllGroups()
        {
            List<ControllablesSetGroup> all = new List<ControllablesSetGroup>();
            void Collect(List<ControllablesSetGroup> groups)
            {
                foreach (ControllablesSetGroup group in groups)
                {
                    all.Add(group);
                    Collect(group._groups);
                }
            }
            Collect(_groups);
            return all;
        }

        #endregion

        #region Global selection

        internal static readonly GlobalSelection<ControllablesSet> _globalSelection = new GlobalSelection<ControllablesSet>();

        public static ControllablesSet GlobalSelectedControllablesSet => _globalSelection.selected;
        public static UnityEvent<ControllablesSet> OnGlobalSelectControllablesSet => _globalSelection.onSelect;
        public static UnityEvent<ControllablesSet> OnGlobalSelectControllablesSetNonInteractive => _globalSelection.onSelectNonInteractive;
        public static UnityEvent<ControllablesSet> OnGlobalSelectControllablesSetInteractive => _globalSelection.onSelectInteractive;
        public static UnityEvent<ControllablesSet> OnRequestedUIVisibility => _globalSelection.onRequestedUIVisibility;

        public bool GlobalSelected
        {
            get => _globalSelection.IsSelected(this);
            set => SetGlobalSelected(value, false);
        }

        public void GlobalSelect() => SetGlobalSelected(true, false);
        public void GlobalSelectInteractive() => SetGlobalSelected(true, true);

        /// <summary>
        /// Asks the UIs to show this set (expand and scroll to it).
        /// </summary>
        public void RequestUIVisibility() => _globalSelection.onRequestedUIVisibility.Invoke(this);

        protected void SetGlobalSelected(bool selected, bool interactive) => _globalSelection.Set(this, selected, interactive, s => s._ui.RefreshAll());

        protected void SetSelected(bool selected)
        {
            _selected = selected;
            _ui.RefreshAll();
        }

        #endregion

        #region Disposal

        protected readonly UnityEvent<ControllablesSet> _onDisposed = new UnityEvent<ControllablesSet>();
        protected readonly UnityEvent<ControllablesSet> _onBeginDisposeInteractive = new UnityEvent<ControllablesSet>();
        protected readonly UnityEvent<ControllablesSet> _onEndDisposeInteractive = new UnityEvent<ControllablesSet>();

        public UnityEvent<ControllablesSet> OnDisposed => _onDisposed;
        public UnityEvent<ControllablesSet> OnBeginDisposeInteractive => _onBeginDisposeInteractive;
        public UnityEvent<ControllablesSet> OnEndDisposeInteractive => _onEndDisposeInteractive;

        /// <summary>
        /// Ends the set: its controllables and groups are disposed, it leaves its container and the
        /// selection, and the component is destroyed.
        /// </summary>
        public virtual void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (GlobalSelected) SetGlobalSelected(false, false);
            foreach (Controllable controllable in new List<Controllable>(_controllablesList)) controllable.Dispose();
            foreach (ControllablesSetGroup group in new List<ControllablesSetGroup>(_groups)) group.Dispose();
            Container = null;
            _onDisposed.Invoke(this);
            _ui.DeregisterAll();
            if (!_destroyed) Destroy(this);
        }

        public void DisposeInteractive()
        {
            _onBeginDisposeInteractive.Invoke(this);
            Dispose();
            _onEndDisposeInteractive.Invoke(this);
        }

        #endregion

        #region JSON

        /// <summary>
        /// The set's stored form, or null when excluded or nothing was stored.
        /// </summary>
        internal JSONClass StoreJSON(BooleanExpression tagMatchExpression, bool forceStore)
        {
            if (excludeFromStore) return null;
            JSONClass jc = new JSONClass();
            jc["id"] = Id;
            jc["type"] = GetType().Name;
            return StoreJSONInternal(jc, tagMatchExpression, forceStore) ? jc : null;
        }

        /// <summary>
        /// Writes the params into jc["params"]; true when any was stored.
        /// </summary>
        protected virtual bool StoreJSONInternal(JSONClass jc, BooleanExpression tagMatchExpression, bool forceStore) =>
            StoreParams(jc, _controllablesList, tagMatchExpression, forceStore);

        public virtual void EarlyRestoreFromJSON(JSONClass jc, BooleanExpression tagMatchExpression = null, bool setMissingToDefault = true) =>
            RestoreFromJSONInternal(jc, tagMatchExpression, setMissingToDefault, Param.RestoreTime.Early);

        public virtual void RestoreFromJSON(JSONClass jc, BooleanExpression tagMatchExpression = null, bool setMissingToDefault = true) =>
            RestoreFromJSONInternal(jc, tagMatchExpression, setMissingToDefault, Param.RestoreTime.Normal);

        public virtual void LateRestoreFromJSON(JSONClass jc, BooleanExpression tagMatchExpression = null, bool setMissingToDefault = true) =>
            RestoreFromJSONInternal(jc, tagMatchExpression, setMissingToDefault, Param.RestoreTime.Late);

        /// <summary>
        /// Restores the params in one phase; jc null means nothing stored (defaults when
        /// setMissingToDefault).
        /// </summary>
        protected virtual void RestoreFromJSONInternal(JSONClass jc, BooleanExpression tagMatchExpression, bool setMissingToDefault, Param.RestoreTime restoreTime) =>
            RestoreParams(jc, _controllablesList, tagMatchExpression, setMissingToDefault, restoreTime);

        internal static bool StoreParams(JSONClass jc, IEnumerable<Controllable> controllables, BooleanExpression tagMatchExpression, bool forceStore)
        {
            JSONClass paramsJC = new JSONClass();
            bool stored = false;
            foreach (Controllable controllable in controllables)
            {
                JSONClass pJC = (controllable as Param)?.StoreJSON(tagMatchExpression, forceStore);
                if (pJC != null)
                {
                    paramsJC[controllable.Path] = pJC;
                    stored = true;
                }
            }
            if (stored) jc["params"] = paramsJC;
            return stored;
        }

        internal static void RestoreParams(JSONClass jc, IEnumerable<Controllable> controllables, BooleanExpression tagMatchExpression, bool setMissingToDefault, Param.RestoreTime restoreTime)
        {
            JSONClass paramsJC = jc != null && jc.HasKey("params") ? jc["params"].AsObject : null;
            foreach (Controllable controllable in new List<Controllable>(controllables))
            {
                if (!(controllable is Param param) || !param.isRestorable) continue;
                JSONClass pJC = paramsJC != null && paramsJC.HasKey(param.Path) ? paramsJC[param.Path].AsObject : null;
                switch (restoreTime)
                {
                    case Param.RestoreTime.Early: param.EarlyRestoreFromJSON(pJC, tagMatchExpression, setMissingToDefault); break;
                    case Param.RestoreTime.Normal: param.RestoreFromJSON(pJC, tagMatchExpression, setMissingToDefault); break;
                    case Param.RestoreTime.Late: param.LateRestoreFromJSON(pJC, tagMatchExpression, setMissingToDefault); break;
                }
            }
        }

        #endregion

        #region UI registration

        public void RegisterIdText(TMP_Text text) => _ui.Text("IdText", text, () => Id);
        public void DeregisterIdText(TMP_Text text) => _ui.Deregister("IdText", text);
        public void RegisterPathText(TMP_Text text) => _ui.Text("PathText", text, () => Id);
        public void DeregisterPathText(TMP_Text text) => _ui.Deregister("PathText", text);
        public void RegisterFullPathText(TMP_Text text) => _ui.Text("FullPathText", text, () => FullPath);
        public void DeregisterFullPathText(TMP_Text text) => _ui.Deregister("FullPathText", text);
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
        public void RegisterToggleSelectButton(Button button) => _ui.Button("ToggleSelectButton", button, () => SetSelected(!_selected));
        public void DeregisterToggleSelectButton(Button button) => _ui.Deregister("ToggleSelectButton", button);
        public void RegisterSelectedIndicator(RectTransform indicator) => _ui.Shown("SelectedIndicator", indicator, () => _selected);
        public void DeregisterSelectedIndicator(RectTransform indicator) => _ui.Deregister("SelectedIndicator", indicator);
        public void RegisterSelectedToggle(Toggle toggle) => _ui.Toggle("SelectedToggle", toggle, () => _selected, SetSelected);
        public void DeregisterSelectedToggle(Toggle toggle) => _ui.Deregister("SelectedToggle", toggle);

        #endregion
    }
}
