/*
 * ControllablesFilter presents a filtered, indexed view of the controllables of one source at a
 * time: a container, a set or a group. It keeps each controllable whose Visible flag is set, or
 * every one when ShowHidden is on, and whose Level cast to int is no greater than the MaxLevel
 * index. Source changes, param changes, source disposal and content changes of a set or group only
 * mark the filter dirty and fire OnFilteredControllablesChanged. The list and its index dictionary
 * are rebuilt lazily by RecalculateIfDirty on the next query. ControllablesFilterUI binds a
 * dropdown and a toggle to a filter's two params, registering them when a filter is assigned and
 * deregistering them when it is replaced or destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UltimateCore
{
	/// <summary>
	/// A class that is used to filter a set of controllables from a container, set, or group.
	/// </summary>
	public class ControllablesFilter : ControllablesSet
	{
		// -----------------------------------------------------------------------
		// Storage

		protected ParamStringChooser _maxLevelParam;
		protected ParamBool _showHiddenParam;

		/// <summary>
		/// Each source setter clears the other two sources before it assigns, so after a setter
		/// runs at most one of these three fields holds a value.
		/// </summary>
		protected ControllablesSetContainer _controllablesSetContainerToFilter;
		protected ControllablesSet _controllablesSetToFilter;
		protected ControllablesSetGroup _controllablesSetGroupToFilter;

		protected UnityEvent<ControllablesFilter> _onFilteredControllablesChanged = new UnityEvent<ControllablesFilter>();
		/// <summary>
		/// Maps each kept controllable to its position in _filteredControllablesList, so
		/// IndexOfFilteredControllable is a lookup rather than a scan; both collections are cleared
		/// and refilled together.
		/// </summary>
		protected Dictionary<Controllable, int> _filteredControllablesToIndex = new Dictionary<Controllable, int>();
		protected List<Controllable> _filteredControllablesList = new List<Controllable>();
		/// <summary>
		/// Every handler and setter here sets this flag; only the end of RecalculateIfDirty clears
		/// it.
		/// </summary>
		protected bool _dirty;

		// -----------------------------------------------------------------------
		// MaxLevel 

		protected virtual void OnLevelParamValueChanged(ParamStringChooser param)
		{ 
			// A level change only flags a rebuild, so listeners that query from the event still
			// receive a freshly filtered list.
			_dirty = true;
			_onFilteredControllablesChanged.Invoke(this);
		}

		public int MaxLevel
		{
			// This is the chooser's selected index, which InitControllables fixes as Basic 0,
			// Advanced 1 and Expert 2, and RecalculateIfDirty compares it against each
			// controllable's Level.
			get => _maxLevelParam.ValueIndex;
			set => _maxLevelParam.ValueIndex = value;
		}

		public virtual void RegisterMaxLevelDropdown(TMP_Dropdown dropdown) =>
			_maxLevelParam.RegisterValueDropdown(dropdown);

		public virtual void DeregisterMaxLevelDropdown(TMP_Dropdown dropdown) =>
			_maxLevelParam.DeregisterValueDropdown(dropdown);

		// -----------------------------------------------------------------------
		// ShowHidden

		protected virtual void OnShowHiddenParamValueChanged(ParamBool param)
		{ 
			_dirty = true;
			_onFilteredControllablesChanged.Invoke(this);
		}

		public bool ShowHidden
		{
			get => _showHiddenParam.Value;
			set => _showHiddenParam.Value = value;
		}

		public virtual void RegisterShowHiddenToggle(Toggle toggle) => _showHiddenParam.RegisterValueToggle(toggle);

		public virtual void DeregisterShowHiddenToggle(Toggle toggle) => _showHiddenParam.DeregisterValueToggle(toggle);

		// -----------------------------------------------------------------------
		// OnFilteredControllablesChanged

		public virtual UnityEvent<ControllablesFilter> OnFilteredControllablesChanged => _onFilteredControllablesChanged;

		// -----------------------------------------------------------------------
		// ControllablesSetContainers

		protected virtual void OnControllablesSetContainerDisposed(ControllablesSetContainer controllablesSetContainer)
		{
			// Dropping the reference leaves the filter with no source, so the next rebuild yields
			// an empty list.
			_controllablesSetContainerToFilter = null;
			_dirty = true;
			_onFilteredControllablesChanged.Invoke(this);
		}

		protected virtual void SetControllablesSetContainerToFilter(ControllablesSetContainer controllablesSetContainer, bool doCallback = true)
		{
			// Assigning the current value does nothing: it neither marks the filter dirty nor
			// fires the event.
			if( _controllablesSetContainerToFilter != controllablesSetContainer)
			{
				// The old container is unsubscribed before the swap so that its later disposal
				// cannot null out the new source.
				if( _controllablesSetContainerToFilter != null) _controllablesSetContainerToFilter.OnDisposed.RemoveListener(OnControllablesSetContainerDisposed);
				// The other sources are cleared with doCallback false, so a single change fires
				// the event at most once, at the end.
				SetControllablesSetToFilter(null, false);
				SetControllablesSetGroupToFilter(null, false);
				_controllablesSetContainerToFilter = controllablesSetContainer;
				if( _controllablesSetContainerToFilter != null) _controllablesSetContainerToFilter.OnDisposed.AddListener(OnControllablesSetContainerDisposed);
				_dirty = true;
				if(doCallback) _onFilteredControllablesChanged.Invoke(this);
			}
		}

		public virtual ControllablesSetContainer ControllablesSetContainerToFilter
		{
			get => _controllablesSetContainerToFilter;
			set => SetControllablesSetContainerToFilter(value, true);
		}

		public virtual ControllablesSetContainer ControllablesSetContainerToFilterNoCallback
		{
			get => _controllablesSetContainerToFilter;
			set => SetControllablesSetContainerToFilter(value, false);
		}

		// -----------------------------------------------------------------------
		// ControllablesSet

		protected virtual void OnControllablesSetDisposed(ControllablesSet controllablesSet)
		{
			_controllablesSetToFilter = null;
			_dirty = true;
			_onFilteredControllablesChanged.Invoke(this);
		}

		/// <summary>
		/// This subscription lets content changes of a set reach listeners; a container source has
		/// only its disposal subscribed.
		/// </summary>
		protected void OnControllablesSetControllablesChanged(ControllablesSet controllablesSet)
		{
			_dirty = true;
			_onFilteredControllablesChanged.Invoke(this);
		}

		protected virtual void SetControllablesSetToFilter(ControllablesSet controllablesSet, bool doCallback = true)
		{
			if (_controllablesSetToFilter != controllablesSet)
			{
				// Clearing the container and group first keeps a single active source.
				SetControllablesSetContainerToFilter(null, false);
				SetControllablesSetGroupToFilter(null, false);

				if (_controllablesSetToFilter != null)
				{
					_controllablesSetToFilter.OnDisposed.RemoveListener(OnControllablesSetDisposed);
					_controllablesSetToFilter.OnControllablesChanged.RemoveListener(OnControllablesSetControllablesChanged);
				}
				_controllablesSetToFilter = controllablesSet;
				if (_controllablesSetToFilter != null)
				{
					_controllablesSetToFilter.OnDisposed.AddListener(OnControllablesSetDisposed);
					_controllablesSetToFilter.OnControllablesChanged.AddListener(OnControllablesSetControllablesChanged);
				}

				_dirty = true;
				if (doCallback) _onFilteredControllablesChanged.Invoke(this);
			}
		}

		public virtual ControllablesSet ControllablesSetToFilter
		{
			get => _controllablesSetToFilter;
			set => SetControllablesSetToFilter(value, true);
		}

		public virtual ControllablesSet ControllablesSetToFilterNoCallback
		{
			get => _controllablesSetToFilter;
			set => SetControllablesSetToFilter(value, false);
		}

		// -----------------------------------------------------------------------
		// ControllablesSetGroup

		protected virtual void OnControllablesSetGroupDisposed(ControllablesSetGroup controllablesSetGroup)
		{
			_controllablesSetGroupToFilter = null;
			_dirty = true;
			_onFilteredControllablesChanged.Invoke(this);
		}

		protected void OnControllablesGroupControllablesChanged(ControllablesSetGroup controllablesSetGroup)
		{
			_dirty = true;
			_onFilteredControllablesChanged.Invoke(this);
		}

		public bool IsActiveParamGroup { get; internal set; }

		protected virtual void SetControllablesSetGroupToFilter(ControllablesSetGroup controllablesSetGroup, bool doCallback = true)
		{
			if (_controllablesSetGroupToFilter != controllablesSetGroup)
			{
				SetControllablesSetContainerToFilter(null, false);
				SetControllablesSetToFilter(null, false);

				if (_controllablesSetGroupToFilter != null)
				{
					_controllablesSetGroupToFilter.OnDisposed.RemoveListener(OnControllablesSetGroupDisposed);
					_controllablesSetGroupToFilter.OnControllablesChanged.RemoveListener(OnControllablesGroupControllablesChanged);
				}
				_controllablesSetGroupToFilter = controllablesSetGroup;
				if (_controllablesSetGroupToFilter != null)
				{
					// The flag is copied from the group when it is assigned and is not refreshed
					// afterwards.
					IsActiveParamGroup = _controllablesSetGroupToFilter.IsActiveParamGroup;
					_controllablesSetGroupToFilter.OnDisposed.AddListener(OnControllablesSetGroupDisposed);
					_controllablesSetGroupToFilter.OnControllablesChanged.AddListener(OnControllablesGroupControllablesChanged);
				}
				else
				{
					IsActiveParamGroup = false;
				}

				_dirty = true;
				if (doCallback) _onFilteredControllablesChanged.Invoke(this);
			}
		}

		public virtual ControllablesSetGroup ControllablesSetGroupToFilter
		{
			get => _controllablesSetGroupToFilter;
			set => SetControllablesSetGroupToFilter(value, true);
		}

		public virtual ControllablesSetGroup ControllablesSetGroupToFilterNoCallback
		{
			get => _controllablesSetGroupToFilter;
			set => SetControllablesSetGroupToFilter(value, false);
		}

		// ---------------------------------------------------------------------------
		// Filtered Controllables

		public virtual IEnumerable<Controllable> GetFilteredControllables()
		{
			// Each public read rebuilds first if anything has changed since the last rebuild.
			RecalculateIfDirty();
			// The returned object is the live internal list, so a later rebuild clears and refills
			// the same instance a caller still holds.
			return _filteredControllablesList;
		}

		public virtual int IndexOfFilteredControllable(Controllable controllable)
		{
			RecalculateIfDirty();
			if (_filteredControllablesToIndex.TryGetValue(controllable, out var index)) return index;
			return -1;
		}

		public Controllable GetFilteredControllable(int index)
		{
			RecalculateIfDirty();
			// An out-of-range index returns null rather than throwing.
			if (index >= 0 && index < _filteredControllablesList.Count) return _filteredControllablesList[index];
			return null;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void RecalculateIfDirty()
		{
			if (_dirty)
			{
				_filteredControllablesToIndex.Clear();
				_filteredControllablesList.Clear();

				IEnumerable<Controllable> filterEnumeration = null;
				// The checks run in order container, set, group; with at most one of them
				// assigned, the order does not pick between sources.
				if (_controllablesSetContainerToFilter != null)
				{ 
					filterEnumeration = _controllablesSetContainerToFilter.GetControllables();
				}
				else if(_controllablesSetToFilter != null)
				{ 
					filterEnumeration = _controllablesSetToFilter.GetControllables();
				}
				else if( _controllablesSetGroupToFilter != null)
				{ 
					filterEnumeration = _controllablesSetGroupToFilter.GetControllables();
				}

				int index = 0;
				if( filterEnumeration != null)
				{ 
					foreach (Controllable controllable in filterEnumeration)
					{
						// Hidden controllables pass only while ShowHidden is on.
						if (controllable.Visible || _showHiddenParam.Value)
						{
							// For example, a controllable whose Level casts to 1 is kept when
							// MaxLevel is 1 or 2 and skipped when it is 0.
							if (((int)controllable.Level) <= _maxLevelParam.ValueIndex)
							{
								// Dictionary.Add throws if the source yields the same controllable
								// twice.
								_filteredControllablesToIndex.Add(controllable, index);
								_filteredControllablesList.Add(controllable);
								// The index advances only for kept items, so positions run
								// contiguously from 0 to Count minus 1.
								index++;
							}
						}
					}
				}
				// The flag is cleared even when no source exists, so the empty result is cached
				// until the next change.
				_dirty = false;
			}
		}

		// --------------------------------------------------------------
		// ControllablesSet

		protected override List<Controllable> InitControllables()
		{
			var controllables = new List<Controllable>();
			// The order of the choices fixes the numeric levels that MaxLevel compares against.
			controllables.Add(_maxLevelParam = new ParamStringChooser("MaxLevel", "MaxLevel", "Max Level To Show", "Basic", new List<string>() { "Basic", "Advanced", "Expert" }));
			// With this listener, changes made through a registered dropdown also mark the filter
			// dirty.
			_maxLevelParam.OnValueChanged.AddListener(OnLevelParamValueChanged);
			controllables.Add(_showHiddenParam = new ParamBool("ShowHidden", "ShowHidden", "Show Hidden", false));
			_showHiddenParam.OnValueChanged.AddListener(OnShowHiddenParamValueChanged);
			return controllables;
		}

		public override void Dispose()
		{
			// Each source is detached without a callback, which removes this filter's listeners
			// from it before base disposal.
			SetControllablesSetContainerToFilter(null, false);
			SetControllablesSetToFilter(null, false);
			SetControllablesSetGroupToFilter(null, false);
			base.Dispose();
		}
	}

	// --------------------------------------------------------------------------

	public class ControllablesFilterUI : MonoBehaviour
	{
		public TMP_Dropdown maxLevelDropdown;
		public Toggle showHiddenToggle;
		/// <summary>
		/// The filter can be assigned in the inspector; Awake handles that case.
		/// </summary>
		[SerializeField]
		protected ControllablesFilter _controllablesFilter;

		protected virtual void Register()
		{
			if( maxLevelDropdown != null) ControllablesFilter.RegisterMaxLevelDropdown(maxLevelDropdown);
			if( showHiddenToggle != null) ControllablesFilter.RegisterShowHiddenToggle(showHiddenToggle);
		}

		protected virtual void Deregister()
		{
			if( maxLevelDropdown != null) ControllablesFilter.DeregisterMaxLevelDropdown(maxLevelDropdown);
			if( showHiddenToggle != null) ControllablesFilter.DeregisterShowHiddenToggle(showHiddenToggle);
		}

		public virtual ControllablesFilter ControllablesFilter
		{
			get => _controllablesFilter;
			set
			{
				// Deregister reads the property, so it must run while the field still holds the
				// old filter.
				if( _controllablesFilter != value)
				{
					if( _controllablesFilter != null)
					{
						Deregister();
					}
					_controllablesFilter = value;
					if( _controllablesFilter != null)
					{
						Register();
					}
				}
			}
		}
			
		protected virtual void Awake() 
		{
			// Only a filter present at Awake is woken here; one assigned later through the
			// property is registered but not woken by this component.
			if(_controllablesFilter != null) 
			{ 
				_controllablesFilter.Awake(); 
				Register();
			}
		}

		/// <summary>
		/// Setting the property to null deregisters the dropdown and toggle from the current
		/// filter.
		/// </summary>
		protected virtual void OnDestroy() => ControllablesFilter = null;
	}
}
