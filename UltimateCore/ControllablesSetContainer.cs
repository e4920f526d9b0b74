/*
 * Builds a tree of MonoBehaviour containers: each one finds its parent container through the
 * transform hierarchy in Awake, and then keeps the parent link, child list, sets and loose
 * controllables in its own lists. A static registry of live containers backs the string path
 * lookups, which compare full paths computed on demand from the parent chain. Tree changes are
 * reported by walking the parent chain to the root, so a root listener hears every change below
 * it. Storing and restoring walk the same depth-first order, and entries are matched by full path.
 * Disposal runs recursively down the tree before the GameObject is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// A node of the controllables tree: it holds child containers, the ControllablesSets that
    /// found it above them, and loose controllables (its Enabled param among them). Paths are the
    /// container uids from the root, then set id, group path and controllable id
    /// ("Root/Figure/PhysicsRig/Joints/Spine/complyEnabled"); the static Find*AtPath methods resolve
    /// them. A container stores its tree as a JSON array of entries {"uid", "params", "sets"}, and
    /// restores it in the three phases (early, normal, late) over all of its sets.
    /// </summary>
    public class ControllablesSetContainer : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Empty means the GameObject name is used; MakeUidUnique writes a suffixed name here,
        /// after which the name no longer follows the GameObject.
        /// </summary>
        [SerializeField]
        protected string _uid;

        /// <summary>
        /// Set by the first Awake call, so the Enabled param and the registry entry are made only
        /// once.
        /// </summary>
        protected bool awakeCalled;
        /// <summary>
        /// When isRoot is true, Awake does not search for a parent. canBeModified gates uid edits
        /// from the input field and DisposeInteractive. isOrganizational also blocks
        /// DisposeInteractive.
        /// </summary>
        protected bool isRoot;
        protected bool canBeModified;
        protected bool isOrganizational;
        /// <summary>
        /// Local selection, separate from the shared global selection; it only drives this
        /// container's UI bindings.
        /// </summary>
        protected bool _selected;
        /// <summary>
        /// Makes Dispose run its body once, however many paths reach it.
        /// </summary>
        protected bool _disposed;
        /// <summary>
        /// Set by OnDestroy so that Dispose does not destroy a GameObject Unity is already
        /// destroying.
        /// </summary>
        protected bool _destroyed;

        protected ControllablesSetContainer _container;
        /// <summary>
        /// Kept in step by the Container setter: removed from the old parent's list and added to
        /// the new one's.
        /// </summary>
        protected readonly List<ControllablesSetContainer> _children = new List<ControllablesSetContainer>();
        protected internal readonly List<ControllablesSet> _sets = new List<ControllablesSet>();
        /// <summary>
        /// Loose controllables that belong to the container itself rather than to a set; the
        /// Enabled param is registered here in Awake.
        /// </summary>
        protected readonly List<Controllable> _controllables = new List<Controllable>();
        protected ParamBool _enabledParam;
        /// <summary>
        /// Written on every container by StoreJSON just before that container's StoreContainer
        /// runs, so overrides read it from this field.
        /// </summary>
        protected BooleanExpression _storeTagMatchExpression;
        protected readonly UIBindings _ui = new UIBindings();

        /// <summary>
        /// Filled in Awake and emptied in Dispose; each Find*AtPath call scans it linearly.
        /// </summary>
        protected static readonly List<ControllablesSetContainer> _allContainers = new List<ControllablesSetContainer>();

        #endregion

        #region Lifecycle

        /// <summary>
        /// Registers the container for path lookups, makes its Enabled param and, unless it is a
        /// root, links it under the nearest container above it. Safe to call more than once.
        /// </summary>
        public virtual void Awake()
        {
            if (awakeCalled) return;
            awakeCalled = true;
            _allContainers.Add(this);
            _enabledParam = new ParamBool("enabled", "Enabled", "Enabled", true);
            // An Enabled change bubbles up as a hierarchy change, so tree listeners learn that
            // sets were shown or hidden.
            _enabledParam.OnValueChanged.AddListener(p => NotifyHierarchyChanged());
            RegisterControllable(_enabledParam);
            // A parent assigned before Awake is kept. The search starts at transform.parent
            // because GetComponentInParent checks the object itself first and would otherwise
            // return this container.
            if (!isRoot && _container == null && transform.parent != null)
            {
                Container = transform.parent.GetComponentInParent<ControllablesSetContainer>();
            }
        }

        protected virtual void OnDestroy()
        {
            // Must come before Dispose, which reads it to skip Destroy.
            _destroyed = true;
            Dispose();
        }

        #endregion

        #region Identity and hierarchy

        /// <summary>
        /// The container's name in paths (the GameObject's name unless set).
        /// </summary>
        public string Uid
        {
            // Both null and "" fall back to the GameObject name.
            get => string.IsNullOrEmpty(_uid) ? name : _uid;
            set
            {
                _uid = value;
                // The uid is made unique before the UI refresh and the notification, so listeners
                // only ever see the final name.
                MakeUidUnique();
                _ui.RefreshAll();
                NotifyHierarchyChanged();
            }
        }

        /// <summary>
        /// A uid that a sibling container already uses gets a number (" 2", " 3"...), so that paths
        /// and stored entries stay unique (several copies of one object under a container).
        /// </summary>
        protected void MakeUidUnique()
        {
            // A container with no parent has no siblings to clash with.
            if (_container == null) return;
            string uid = Uid;
            string unique = uid;
            // The lambda reads the current value of unique on each test. With siblings "Arm" and
            // "Arm 2", a new "Arm" first becomes "Arm 2" (n=2), then "Arm 3" (n=3), which is free.
            // c != this stops the container from clashing with itself.
            for (int n = 2; _container._children.Exists(c => c != this && c.Uid == unique); n++) unique = uid + " " + n;
            // _uid is written only on a clash, so an unset _uid keeps tracking the GameObject
            // name.
            if (unique != uid) _uid = unique;
        }

        /// <summary>
        /// The key of this container's entry in a stored array (its full path).
        /// </summary>
        public string StoreUid => FullPath;

        /// <summary>
        /// Recomputed on every read, so renaming or moving a parent changes every descendant's path
        /// at once, e.g. "Root" then "Root/Figure".
        /// </summary>
        public string FullPath => _container != null ? _container.FullPath + "/" + Uid : Uid;

        public bool IsRoot => isRoot;
        internal bool IsOrganizational => isOrganizational;

        public ParamBool EnabledParam => _enabledParam;

        /// <summary>
        /// A disabled container keeps its child containers in the tree but hides its sets.
        /// </summary>
        public bool Enabled
        {
            // Reads as enabled before Awake has made the param.
            get => _enabledParam == null || _enabledParam.Value;
            set => _enabledParam.Value = value;
        }

        /// <summary>
        /// The parent container. Setting it moves this container in the tree.
        /// </summary>
        public ControllablesSetContainer Container
        {
            get => _container;
            set
            {
                // Re-assigning the same parent, or the container itself, changes nothing and
                // raises no events.
                if (_container == value || value == this) return;
                ControllablesSetContainer previous = _container;
                if (previous != null)
                {
                    previous._children.Remove(this);
                    // The old branch is notified after the removal, so its listeners see the tree
                    // without this container.
                    previous.NotifyHierarchyChanged();
                }
                _container = value;
                if (value != null)
                {
                    // Runs after _container is set, because MakeUidUnique reads the new parent's
                    // children; this container is not yet among them.
                    MakeUidUnique();
                    value._children.Add(this);
                    value.NotifyHierarchyChanged();
                }
                _ui.RefreshAll();
            }
        }

        public IEnumerable<ControllablesSetContainer> Children => _children;
        public IEnumerable<ControllablesSet> ControllablesSets => _sets;

        /// <summary>
        /// Adds this container and every container below it.
        /// </summary>
        public void GetAllContainers(HashSet<ControllablesSetContainer> containers)
        {
            containers.Add(this);
            foreach (ControllablesSetContainer child in _children) child.GetAllContainers(containers);
        }

        /// <summary>
        /// Depth-first pre-order: this container, then each child's subtree in list order. Storing
        /// and restoring both rely on this order.
        /// </summary>
        protected void GetAllContainers(List<ControllablesSetContainer> containers)
        {
            containers.Add(this);
            foreach (ControllablesSetContainer child in _children) child.GetAllContainers(containers);
        }

        /// <summary>
        /// Goes through the set's own Container property rather than adding to _sets directly.
        /// </summary>
        public void AddControllablesSet(ControllablesSet controllablesSet) => controllablesSet.Container = this;

        internal void AddSet(ControllablesSet controllablesSet)
        {
            if (_sets.Contains(controllablesSet)) return;
            // The id is made unique against the sets already here, before this set joins them.
            controllablesSet.MakeIdUnique(_sets);
            _sets.Add(controllablesSet);
            NotifyHierarchyChanged();
        }

        internal void RemoveSet(ControllablesSet controllablesSet)
        {
            // Raises no event when the set was not in the list.
            if (_sets.Remove(controllablesSet)) NotifyHierarchyChanged();
        }

        protected readonly UnityEvent<ControllablesSetContainer> _onHierarchyChanged = new UnityEvent<ControllablesSetContainer>();

        /// <summary>
        /// Raised on this container and every container above it when the tree below changes
        /// (containers, sets, groups, controllables, enabled).
        /// </summary>
        public UnityEvent<ControllablesSetContainer> OnHierarchyChanged => _onHierarchyChanged;

        internal void NotifyHierarchyChanged()
        {
            // Each container up to the root raises its own event with itself as the argument, not
            // the container where the change happened.
            for (ControllablesSetContainer container = this; container != null; container = container._container)
            {
                container._onHierarchyChanged.Invoke(container);
            }
        }

        #endregion

        #region Loose controllables

        protected readonly UnityEvent<ControllablesSetContainer> _onControllablesChanged = new UnityEvent<ControllablesSetContainer>();
        public UnityEvent<ControllablesSetContainer> OnControllablesChanged => _onControllablesChanged;

        public void RegisterControllable(Controllable controllable)
        {
            // A duplicate registration is ignored and raises no events.
            if (_controllables.Contains(controllable)) return;
            _controllables.Add(controllable);
            // Attached with a null first argument and this container as owner.
            controllable.AttachTo(null, this);
            _onControllablesChanged.Invoke(this);
            NotifyHierarchyChanged();
        }

        public void DeregisterControllable(Controllable controllable)
        {
            // An unknown controllable returns without raising events.
            if (!_controllables.Remove(controllable)) return;
            _onControllablesChanged.Invoke(this);
            NotifyHierarchyChanged();
        }

        public IEnumerable<Controllable> GetControllables() => _controllables;
        /// <summary>
        /// An out-of-range index gives null instead of throwing.
        /// </summary>
        public Controllable GetControllable(int index) => index >= 0 && index < _controllables.Count ? _controllables[index] : null;
        public int IndexOf(Controllable controllable) => _controllables.IndexOf(controllable);
        public bool HasControllable(Controllable controllable) => _controllables.Contains(controllable);

        #endregion

        #region Path lookups

        /// <summary>
        /// FindAll builds a new list on each call. Unity's overloaded null test drops containers
        /// whose objects were destroyed but are still in the list.
        /// </summary>
        protected static IEnumerable<ControllablesSetContainer> LiveContainers => _allContainers.FindAll(c => c != null);

        /// <summary>
        /// The container at a full path, or null.
        /// </summary>
        public static ControllablesSetContainer FindControllablesSetContainerAtPath(string path)
        {
            if (path == null) return null;
            foreach (ControllablesSetContainer container in LiveContainers)
            {
                // The first match in registration order wins.
                if (container.FullPath == path) return container;
            }
            return null;
        }

        public static ControllablesSet FindControllablesSetAtPath(string path)
        {
            if (path == null) return null;
            foreach (ControllablesSetContainer container in LiveContainers)
            {
                foreach (ControllablesSet set in container._sets)
                {
                    // Each set's full path is built per comparison, so the cost grows with the
                    // number of sets times the path depth.
                    if (set != null && set.FullPath == path) return set;
                }
            }
            return null;
        }

        public static ControllablesSetGroup FindControllablesSetGroupAtPath(string path)
        {
            if (path == null) return null;
            foreach (ControllablesSetContainer container in LiveContainers)
            {
                foreach (ControllablesSet set in container._sets)
                {
                    // The trailing "/" stops "Root/Fig" from prefix-matching "Root/Figure". For
                    // "Root/Figure/PhysicsRig/Joints/Spine" and the set "Root/Figure/PhysicsRig",
                    // FindGroup receives "Joints/Spine".
                    string setPath = set.FullPath + "/";
                    if (!path.StartsWith(setPath)) continue;
                    ControllablesSetGroup group = set.FindGroup(path.Substring(setPath.Length));
                    if (group != null) return group;
                }
            }
            return null;
        }

        public static Controllable FindControllableAtPath(string path)
        {
            if (path == null) return null;
            foreach (ControllablesSetContainer container in LiveContainers)
            {
                // Every ancestor's path is also a prefix, so the loose controllables of the root
                // and of the intermediate containers are compared too. Only exact FullPath
                // equality returns a result.
                if (!path.StartsWith(container.FullPath + "/")) continue;
                foreach (Controllable controllable in container._controllables)
                {
                    if (controllable.FullPath == path) return controllable;
                }
                foreach (ControllablesSet set in container._sets)
                {
                    if (!path.StartsWith(set.FullPath + "/")) continue;
                    // Walks the set's controllables by index up to its total count.
                    for (int i = 0; i < set.GetTotalControllableCount(); i++)
                    {
                        Controllable controllable = set.GetControllable(i);
                        if (controllable.FullPath == path) return controllable;
                    }
                }
            }
            return null;
        }

        #endregion

        #region Global selection

        /// <summary>
        /// One selection shared by every container. Set receives a callback that refreshes a
        /// container's UI bindings.
        /// </summary>
        internal static readonly GlobalSelection<ControllablesSetContainer> _globalSelection = new GlobalSelection<ControllablesSetContainer>();

        public static ControllablesSetContainer GlobalSelectedControllablesSetContainer => _globalSelection.selected;
        public static UnityEvent<ControllablesSetContainer> OnGlobalSelectControllablesSetContainer => _globalSelection.onSelect;
        public static UnityEvent<ControllablesSetContainer> OnGlobalSelectControllablesSetContainerNonInteractive => _globalSelection.onSelectNonInteractive;
        public static UnityEvent<ControllablesSetContainer> OnGlobalSelectControllablesSetContainerInteractive => _globalSelection.onSelectInteractive;
        public static UnityEvent<ControllablesSetContainer> OnRequestedUIVisibility => _globalSelection.onRequestedUIVisibility;

        public bool GlobalSelected
        {
            get => _globalSelection.IsSelected(this);
            set => SetGlobalSelected(value, false);
        }

        public void GlobalSelect() => SetGlobalSelected(true, false);
        public void GlobalSelectInteractive() => SetGlobalSelected(true, true);
        /// <summary>
        /// Only raises the event; the selection is left unchanged.
        /// </summary>
        public void RequestUIVisibility() => _globalSelection.onRequestedUIVisibility.Invoke(this);

        /// <summary>
        /// The GlobalSelected setter and GlobalSelect pass interactive=false; the UI buttons and
        /// the toggle pass true.
        /// </summary>
        protected void SetGlobalSelected(bool selected, bool interactive) => _globalSelection.Set(this, selected, interactive, c => c._ui.RefreshAll());

        protected void SetSelected(bool selected)
        {
            _selected = selected;
            _ui.RefreshAll();
        }

        #endregion

        #region Disposal

        protected readonly UnityEvent<ControllablesSetContainer> _onDisposed = new UnityEvent<ControllablesSetContainer>();
        protected readonly UnityEvent<ControllablesSetContainer> _onBeginDisposeInteractive = new UnityEvent<ControllablesSetContainer>();
        protected readonly UnityEvent<ControllablesSetContainer> _onEndDisposeInteractive = new UnityEvent<ControllablesSetContainer>();

        public UnityEvent<ControllablesSetContainer> OnDisposed => _onDisposed;
        public UnityEvent<ControllablesSetContainer> OnBeginDisposeInteractive => _onBeginDisposeInteractive;
        public UnityEvent<ControllablesSetContainer> OnEndDisposeInteractive => _onEndDisposeInteractive;

        /// <summary>
        /// Ends the container with everything below it, and destroys its GameObject.
        /// </summary>
        public void Dispose() => Dispose(true);

        protected void Dispose(bool destroyGameObject)
        {
            if (_disposed) return;
            _disposed = true;
            // Deselects first, so selection listeners never keep a disposed container.
            if (GlobalSelected) SetGlobalSelected(false, false);
            // Children are disposed without destroying their own GameObjects. Each child's Dispose
            // sets its Container to null, which removes it from _children, so the loop runs over a
            // copy; sets and controllables are also looped over copies.
            foreach (ControllablesSetContainer child in new List<ControllablesSetContainer>(_children)) child.Dispose(false);
            foreach (ControllablesSet set in new List<ControllablesSet>(_sets)) set.Dispose();
            foreach (Controllable controllable in new List<Controllable>(_controllables)) controllable.Dispose();
            // Detaches from the parent, which removes it from the parent's children and notifies
            // the parent's branch.
            Container = null;
            _allContainers.Remove(this);
            _onDisposed.Invoke(this);
            _ui.DeregisterAll();
            // Skipped when the call came from OnDestroy.
            if (destroyGameObject && !_destroyed) Destroy(gameObject);
        }

        /// <summary>
        /// Dispose as a user action, for containers the user may remove (modifiable, not
        /// organizational).
        /// </summary>
        public virtual void DisposeInteractive()
        {
            // Otherwise nothing happens and neither event fires. The end event fires after the
            // container is already detached and deregistered.
            if (canBeModified && !isOrganizational)
            {
                _onBeginDisposeInteractive.Invoke(this);
                Dispose();
                _onEndDisposeInteractive.Invoke(this);
            }
        }

        #endregion

        #region JSON

        /// <summary>
        /// Stores this container and all below it: one entry per container that stored anything.
        /// isRootOfStore tells this container's StoreContainer that it heads the store.
        /// </summary>
        public JSONArray StoreJSON(BooleanExpression tagMatchExpression, bool forceStore, bool isRootOfStore)
        {
            JSONArray ja = new JSONArray();
            List<ControllablesSetContainer> containers = new List<ControllablesSetContainer>();
            // Pre-order, so the entries appear parent before children.
            GetAllContainers(containers);
            foreach (ControllablesSetContainer container in containers)
            {
                container._storeTagMatchExpression = tagMatchExpression;
                JSONClass jc = new JSONClass();
                // isRootOfStore stays true only for this container. Containers that stored nothing
                // add no entry at all.
                if (container.StoreContainer(jc, forceStore, isRootOfStore && container == this)) ja.Add(jc);
            }
            return ja;
        }

        /// <summary>
        /// Writes this container's entry (uid, loose params, sets); true when anything was stored.
        /// </summary>
        protected virtual bool StoreContainer(JSONClass jc, bool forceStore, bool isRootOfStore)
        {
            // The key is the full path rather than Uid, so a restore can only match containers
            // found at the same paths.
            jc["uid"] = StoreUid;
            // True when any loose param, the Enabled param among them, was written.
            bool stored = ControllablesSet.StoreParams(jc, _controllables, _storeTagMatchExpression, forceStore);
            JSONArray setsJA = new JSONArray();
            foreach (ControllablesSet set in _sets)
            {
                JSONClass setJC = set.StoreJSON(_storeTagMatchExpression, forceStore);
                // Sets that return null are left out, and the "sets" key is written only when at
                // least one set stored something.
                if (setJC != null) setsJA.Add(setJC);
            }
            if (setsJA.Count > 0)
            {
                jc["sets"] = setsJA;
                stored = true;
            }
            return stored;
        }

        /// <summary>
        /// Restores this container's tree from a stored array; null (a new scene) puts everything
        /// back to its defaults.
        /// </summary>
        public virtual void RestoreJSON(JSONArray ja) => DoMainRestore(ja);

        /// <summary>
        /// Restores every container below and including this one, phase by phase: all sets early,
        /// then all normally, then all late. Containers and sets made by an early phase take part in
        /// the later ones.
        /// </summary>
        protected void DoMainRestore(JSONArray ja)
        {
            foreach (Param.RestoreTime restoreTime in new[] { Param.RestoreTime.Early, Param.RestoreTime.Normal, Param.RestoreTime.Late })
            {
                // Re-collected in every phase, and the sets are copied, because the previous phase
                // may have added containers or sets.
                List<ControllablesSetContainer> containers = new List<ControllablesSetContainer>();
                GetAllContainers(containers);
                foreach (ControllablesSetContainer container in containers)
                {
                    // A container with no entry gets null, the same input that RestoreJSON(null)
                    // gives every container.
                    JSONClass jc = FindEntry(ja, "uid", container.StoreUid);
                    ControllablesSet.RestoreParams(jc, container._controllables, null, true, restoreTime);
                    // Without a "sets" key every set's lookup returns null.
                    JSONArray setsJA = jc != null && jc.HasKey("sets") ? jc["sets"].AsArray : null;
                    foreach (ControllablesSet set in new List<ControllablesSet>(container._sets))
                    {
                        // Sets marked excludeFromStore are not restored in any phase.
                        if (set == null || set.excludeFromStore) continue;
                        // Sets are matched by Id within their container's entry.
                        JSONClass setJC = FindEntry(setsJA, "id", set.Id);
                        switch (restoreTime)
                        {
                            case Param.RestoreTime.Early: set.EarlyRestoreFromJSON(setJC, null, true); break;
                            case Param.RestoreTime.Normal: set.RestoreFromJSON(setJC, null, true); break;
                            case Param.RestoreTime.Late: set.LateRestoreFromJSON(setJC, null, true); break;
                        }
                    }
                }
            }
        }

        protected static JSONClass FindEntry(JSONArray ja, string key, string value)
        {
            // A null array gives null, so every lookup against it also misses.
            if (ja == null) return null;
            foreach (JSONNode node in ja)
            {
                JSONClass jc = node.AsObject;
                // Nodes that are not objects are skipped. Values are compared as strings, and the
                // first match wins.
                if (jc != null && jc.HasKey(key) && jc[key].Value == value) return jc;
            }
            return null;
        }

        #endregion

        #region UI registration

        /// <summary>
        /// Bindings are keyed by name, and the getter lambdas are read again on every
        /// _ui.RefreshAll.
        /// </summary>
        public void RegisterUidText(TMP_Text text) => _ui.Text("UidText", text, () => Uid);
        public void DeregisterUidText(TMP_Text text) => _ui.Deregister("UidText", text);
        /// <summary>
        /// Typed text is applied only when the container is modifiable and the text is not empty;
        /// setting Uid then makes it unique, so the field can show a suffixed name.
        /// </summary>
        public void RegisterUidInputField(TMP_InputField field) => _ui.Input("UidInputField", field, () => Uid, s => { if (canBeModified && !string.IsNullOrEmpty(s)) Uid = s; }, () => canBeModified);
        public void DeregisterUidInputField(TMP_InputField field) => _ui.Deregister("UidInputField", field);
        /// <summary>
        /// Enabled toggles and indicators are bound through the param, so they follow its value
        /// rather than _ui.RefreshAll.
        /// </summary>
        public void RegisterEnabledToggle(Toggle toggle) => _enabledParam.RegisterValueToggle(toggle);
        public void DeregisterEnabledToggle(Toggle toggle) => _enabledParam.DeregisterValueToggle(toggle);
        public void RegisterEnabledIndicator(RectTransform indicator) => _enabledParam.RegisterValueIndicator(indicator);
        public void DeregisterEnabledIndicator(RectTransform indicator) => _enabledParam.DeregisterValueIndicator(indicator);
        public void RegisterEnabledNegativeIndicator(RectTransform indicator) => _enabledParam.RegisterNegativeValueIndicator(indicator);
        public void DeregisterEnabledNegativeIndicator(RectTransform indicator) => _enabledParam.DeregisterNegativeValueIndicator(indicator);
        public void RegisterFullPathText(TMP_Text text) => _ui.Text("FullPathText", text, () => FullPath);
        public void DeregisterFullPathText(TMP_Text text) => _ui.Deregister("FullPathText", text);
        /// <summary>
        /// On each refresh the image is enabled exactly when this container is globally selected.
        /// </summary>
        public void RegisterHighlightImage(Image image) => _ui.Register("HighlightImage", image, i => i.enabled = GlobalSelected);
        public void DeregisterHighlightImage(Image image) => _ui.Deregister("HighlightImage", image);

        /// <summary>
        /// Selection through these buttons and the toggle is interactive, unlike the GlobalSelected
        /// setter.
        /// </summary>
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

        /// <summary>
        /// These bindings change only the local _selected flag; they raise no selection events.
        /// </summary>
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
