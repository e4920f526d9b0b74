/*
 * Connects optional text, button, toggle and indicator widgets to a ControllablesSetFilter through
 * its Register and Deregister methods. The id, path and full-path texts go instead to the filter's
 * ControllablesSet. Changing the ControllablesSetFilter property deregisters everything from the
 * previous filter and then registers with the new one. OnDestroy assigns null to release all
 * widgets. Unlike the container, group and set UI components, this one has no auto-connect path,
 * so something must assign the filter through the property.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace UltimateCore
{
	public class ControllablesSetFilterUI : MonoBehaviour
	{
		//Properties
		public TMP_Text	displayNameText;
		public TMP_Text	idText;
		public TMP_Text	pathText;
		public TMP_Text	fullPathText;
		public TMP_Text	booleanExpressionText;

        public Button   globalSelectButton;
        public Button   globalDeselectButton;
        public Button   toggleGlobalSelectButton;
        public RectTransform   globalSelectedIndicator;
        public Toggle   globalSelectedToggle;

        public Button      selectButton;
        public Button      deselectButton;
        public Button      toggleSelectButton;
        public RectTransform   selectedIndicator;
        public Toggle      selectedToggle;

		/// <summary>
		/// Not serialized, so Unity leaves it null when the component loads. Awake finds a filter
		/// here only if a subclass set the field before Awake runs.
		/// </summary>
		protected ControllablesSetFilter	_controllablesSetFilter;

		#region Unity Methods
		
		/// <summary>
		/// Requires _controllablesSetFilter to be non-null. Its ControllablesSet must also be
		/// non-null whenever idText, pathText or fullPathText is assigned, because those three are
		/// registered on that set rather than on the filter itself.
		/// </summary>
		protected virtual void Register()
		{
			if(displayNameText != null)
			{
				_controllablesSetFilter.RegisterDisplayNameText(displayNameText);
			}
			if(idText != null)
			{
				_controllablesSetFilter.ControllablesSet.RegisterIdText(idText);
			}
			if(pathText != null)
			{
				_controllablesSetFilter.ControllablesSet.RegisterPathText(pathText);
			}
			if(fullPathText != null)
			{
				_controllablesSetFilter.ControllablesSet.RegisterFullPathText(fullPathText);
			}
			if(booleanExpressionText != null)
			{
				_controllablesSetFilter.RegisterBooleanExpressionText(booleanExpressionText);
			}

			if(globalSelectButton!=null)
            {
                _controllablesSetFilter.RegisterGlobalSelectButton(globalSelectButton);
            }
			if(globalDeselectButton!=null)
            {
                _controllablesSetFilter.RegisterGlobalDeselectButton(globalDeselectButton);
            }
			if(toggleGlobalSelectButton!=null)
            {
                _controllablesSetFilter.RegisterToggleGlobalSelectButton(toggleGlobalSelectButton);
            }
            if(globalSelectedIndicator!=null)
            {
                _controllablesSetFilter.RegisterGlobalSelectedIndicator(globalSelectedIndicator);
            }
            if(globalSelectedToggle!=null)
            {
                _controllablesSetFilter.RegisterGlobalSelectedToggle(globalSelectedToggle);
            }
			
			//Selected
            if(selectButton!=null)
            {
                _controllablesSetFilter.RegisterSelectButton(selectButton);
            }
			if(deselectButton!=null)
            {
                _controllablesSetFilter.RegisterDeselectButton(deselectButton);
            }
			if(toggleSelectButton!=null)
            {
                _controllablesSetFilter.RegisterToggleSelectButton(toggleSelectButton);
            }
            if(selectedIndicator!=null)
            {
                _controllablesSetFilter.RegisterSelectedIndicator(selectedIndicator);
            }
            if(selectedToggle!=null)
            {
                _controllablesSetFilter.RegisterSelectedToggle(selectedToggle);
            }
		}
		/// <summary>
		/// Undoes Register item by item using the current widget fields and the filter's current
		/// ControllablesSet. Keep both unchanged while connected so each call here matches the
		/// earlier Register.
		/// </summary>
		protected virtual void Deregister()
		{
			if(displayNameText != null)
			{
				_controllablesSetFilter.DeregisterDisplayNameText(displayNameText);
			}
			if(idText != null)
			{
				_controllablesSetFilter.ControllablesSet.DeregisterIdText(idText);
			}
			if(pathText != null)
			{
				_controllablesSetFilter.ControllablesSet.DeregisterPathText(pathText);
			}
			if(fullPathText != null)
			{
				_controllablesSetFilter.ControllablesSet.DeregisterFullPathText(fullPathText);
			}
			if(booleanExpressionText != null)
			{
				_controllablesSetFilter.DeregisterBooleanExpressionText(booleanExpressionText);
			}
			
			if(globalSelectButton!=null)
            {
                _controllablesSetFilter.DeregisterGlobalSelectButton(globalSelectButton);
            }
			if(globalDeselectButton!=null)
            {
                _controllablesSetFilter.DeregisterGlobalDeselectButton(globalDeselectButton);
            }
			if(toggleGlobalSelectButton!=null)
            {
                _controllablesSetFilter.DeregisterToggleGlobalSelectButton(toggleGlobalSelectButton);
            }
            if(globalSelectedIndicator!=null)
            {
                _controllablesSetFilter.DeregisterGlobalSelectedIndicator(globalSelectedIndicator);
            }
            if(globalSelectedToggle!=null)
            {
                _controllablesSetFilter.DeregisterGlobalSelectedToggle(globalSelectedToggle);
            }
			
			//Selected
            if(selectButton!=null)
            {
                _controllablesSetFilter.DeregisterSelectButton(selectButton);
            }
			if(deselectButton!=null)
            {
                _controllablesSetFilter.DeregisterDeselectButton(deselectButton);
            }
			if(toggleSelectButton!=null)
            {
                _controllablesSetFilter.DeregisterToggleSelectButton(toggleSelectButton);
            }
            if(selectedIndicator!=null)
            {
                _controllablesSetFilter.DeregisterSelectedIndicator(selectedIndicator);
            }
            if(selectedToggle!=null)
            {
                _controllablesSetFilter.DeregisterSelectedToggle(selectedToggle);
            }
		}

		public virtual ControllablesSetFilter ControllablesSetFilter
		{
			get{return _controllablesSetFilter;}
			set
			{
				// A same-value assignment is ignored, so assigning the current filter again does
				// not register the widgets twice.
				if(_controllablesSetFilter != value)
				{
					if(_controllablesSetFilter != null)
					{
						// Runs while the field still points at the old filter, because Deregister
						// reads the field.
						Deregister();
					}

					_controllablesSetFilter = value;

					if(_controllablesSetFilter != null)
					{
						Register();
					}
				}
			}
		}

		/// <summary>
		/// Registers directly rather than through the setter, because the setter would see no
		/// change for a field that is already set.
		/// </summary>
		protected virtual void Awake()
		{
			if(_controllablesSetFilter != null)
			{
				Register();
			}
		}

		protected virtual void OnDestroy()
		{
			// Passing null through the setter deregisters from the current filter and leaves the
			// field null.
			ControllablesSetFilter = null;
		}
		#endregion // Unity Methods
	}
}
