/*
 * Ties optional text, image, selection and indicator widgets to one ControllablesSetGroup. For
 * each assigned widget field it calls the group's paired Register and Deregister methods. All
 * switching goes through the ControllablesSetGroup property, which releases the widgets from the
 * old group before binding them to the new one and ignores a reassignment of the same group. A
 * group assigned in the Inspector is bound in Awake. Otherwise, while unbound, Update resolves
 * autoConnectPath each frame through ControllablesSetContainer.FindControllablesSetGroupAtPath.
 * OnDestroy unbinds.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UltimateCore
{
	public class ControllablesSetGroupUI : MonoBehaviour
	{
		/// <summary>
		/// Group path looked up by Update while no group is bound; leave it empty to disable
		/// lookups.
		/// </summary>
		public string autoConnectPath;
		//Properties
		public TMP_Text	idText;
		public TMP_Text	pathText;
		public TMP_Text	fullPathText;

		public Image	highlightImage;

        public Button	globalSelectButton;
        public Button	globalDeselectButton;
        public Button	toggleGlobalSelectButton;
        public RectTransform	globalSelectedIndicator;
        public Toggle	globalSelectedToggle;

        public Button		selectButton;
        public Button		deselectButton;
        public Button		toggleSelectButton;
        public RectTransform	selectedIndicator;
        public Toggle		selectedToggle;

		public Toggle		collapsedToggle;

		/// <summary>
		/// Serialized so a group dragged in through the Inspector is bound in Awake. Runtime
		/// changes should go through the property so the widgets are registered and released.
		/// </summary>
		[SerializeField]
		protected ControllablesSetGroup	_controllablesSetGroup;

		/// <summary>
		/// Each block runs only for an assigned widget, so unassigned ones are simply skipped.
		/// _controllablesSetGroup must be non-null; both callers check before calling.
		/// </summary>
		protected virtual void Register()
		{
			if(idText != null)
			{
				_controllablesSetGroup.RegisterIdText(idText);
			}
			if(pathText != null)
			{
				_controllablesSetGroup.RegisterPathText(pathText);
			}
			if(fullPathText != null)
			{
				_controllablesSetGroup.RegisterFullPathText(fullPathText);
			}

			if(highlightImage != null)
			{
				_controllablesSetGroup.RegisterHighlightImage(highlightImage);
			}

			if(globalSelectButton != null)
            {
                _controllablesSetGroup.RegisterGlobalSelectButton(globalSelectButton);
            }
			if(globalDeselectButton != null)
            {
                _controllablesSetGroup.RegisterGlobalDeselectButton(globalDeselectButton);
            }
			if(toggleGlobalSelectButton != null)
            {
                _controllablesSetGroup.RegisterToggleGlobalSelectButton(toggleGlobalSelectButton);
            }
			if(globalSelectedIndicator != null)
            {
                _controllablesSetGroup.RegisterGlobalSelectedIndicator(globalSelectedIndicator);
            }
			if(globalSelectedToggle != null)
            {
                _controllablesSetGroup.RegisterGlobalSelectedToggle(globalSelectedToggle);
            }
			
			//Selected
			if(selectButton != null)
            {
                _controllablesSetGroup.RegisterSelectButton(selectButton);
            }
			if(deselectButton != null)
            {
                _controllablesSetGroup.RegisterDeselectButton(deselectButton);
            }
			if(toggleSelectButton != null)
            {
                _controllablesSetGroup.RegisterToggleSelectButton(toggleSelectButton);
            }
			if(selectedIndicator != null)
            {
                _controllablesSetGroup.RegisterSelectedIndicator(selectedIndicator);
            }
			if(selectedToggle != null)
            {
                _controllablesSetGroup.RegisterSelectedToggle(selectedToggle);
            }
		}
		/// <summary>
		/// Must see the same widget fields and group as the matching Register call, because it
		/// reads them at call time and keeps no record of what was registered.
		/// </summary>
		protected virtual void Deregister()
		{
			if(idText != null)
			{
				_controllablesSetGroup.DeregisterIdText(idText);
			}
			if(pathText != null)
			{
				_controllablesSetGroup.DeregisterPathText(pathText);
			}
			if(fullPathText != null)
			{
				_controllablesSetGroup.DeregisterFullPathText(fullPathText);
			}

			if(highlightImage != null)
			{
				_controllablesSetGroup.DeregisterHighlightImage(highlightImage);
			}
			
			if(globalSelectButton != null)
            {
                _controllablesSetGroup.DeregisterGlobalSelectButton(globalSelectButton);
            }
			if(globalDeselectButton != null)
            {
                _controllablesSetGroup.DeregisterGlobalDeselectButton(globalDeselectButton);
            }
			if(toggleGlobalSelectButton != null)
            {
                _controllablesSetGroup.DeregisterToggleGlobalSelectButton(toggleGlobalSelectButton);
            }
			if(globalSelectedIndicator != null)
            {
                _controllablesSetGroup.DeregisterGlobalSelectedIndicator(globalSelectedIndicator);
            }
			if(globalSelectedToggle != null)
            {
                _controllablesSetGroup.DeregisterGlobalSelectedToggle(globalSelectedToggle);
            }
			
			//Selected
			if(selectButton != null)
            {
                _controllablesSetGroup.DeregisterSelectButton(selectButton);
            }
			if(deselectButton != null)
            {
                _controllablesSetGroup.DeregisterDeselectButton(deselectButton);
            }
			if(toggleSelectButton != null)
            {
                _controllablesSetGroup.DeregisterToggleSelectButton(toggleSelectButton);
            }
			if(selectedIndicator != null)
            {
                _controllablesSetGroup.DeregisterSelectedIndicator(selectedIndicator);
            }
			if(selectedToggle != null)
            {
                _controllablesSetGroup.DeregisterSelectedToggle(selectedToggle);
            }
		}

		public virtual ControllablesSetGroup ControllablesSetGroup
		{
			get{return _controllablesSetGroup;}
			set
			{
				// Skipping equal values stops a repeated assignment of the current group from
				// registering its widgets a second time.
				if(_controllablesSetGroup != value)
				{
					if(_controllablesSetGroup != null)
					{
						// Called before the field changes so the widgets leave the old group,
						// which Deregister reads from the field.
						Deregister();
					}

					_controllablesSetGroup = value;

					if(_controllablesSetGroup != null)
					{
						Register();
					}
				}
			}
		}

		/// <summary>
		/// Uses Register directly because the serialized field is already set, so the setter would
		/// see no change.
		/// </summary>
		protected virtual void Awake()
		{
			if(_controllablesSetGroup != null)
			{
				Register();
			}
		}

		protected virtual void Update()
		{
			// try to auto-connect if not connected
			if((_controllablesSetGroup == null) && !string.IsNullOrEmpty(autoConnectPath))
			{
				// If the lookup yields null, the setter does nothing and the lookup retries next
				// frame. A group that is found gets registered, and polling ends because the field
				// is no longer null.
				ControllablesSetGroup = ControllablesSetContainer.FindControllablesSetGroupAtPath(autoConnectPath);
			}
		}

		protected virtual void OnDestroy()
		{
			// Assigning null through the setter withdraws all widgets from the group before
			// destruction.
			ControllablesSetGroup = null;
		}
	}
}
