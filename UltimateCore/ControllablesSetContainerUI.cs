/*
 * Binds optional uGUI and TextMeshPro widgets to one ControllablesSetContainer. Each assigned
 * widget is passed to the container's matching Register method and later withdrawn with the
 * matching Deregister method. The ControllablesSetContainer property is the single switch point:
 * assigning it releases the widgets from the old container before registering them with the new
 * one, so through this component a widget is tied to at most one container. A container set in the
 * Inspector is connected in Awake. Otherwise Update resolves autoConnectPath each frame until a
 * container is found, and OnDestroy clears the property to release the widgets.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;


namespace UltimateCore
{
	public class ControllablesSetContainerUI : MonoBehaviour
	{
		/// <summary>
		/// Path handed to ControllablesSetContainer.FindControllablesSetContainerAtPath by Update;
		/// null or empty turns auto-connection off.
		/// </summary>
		public string autoConnectPath;
		//Properties
		public TMP_Text	uidText;
		public Toggle	enabledToggle;
		public RectTransform	enabledIndicator;
		public RectTransform	enabledNegativeIndicator;
		public TMP_InputField	uidInputField;

		public TMP_Text	fullPathText;

		public Image	highlightImage;

		public Toggle	globalSelectedToggle;
		public RectTransform	globalSelectedIndicator;
		public Button	globalSelectButton;
		public Button	globalDeselectButton;
		public Button	toggleGlobalSelectButton;

		//Selected
		public RectTransform	selectedIndicator;
		public Toggle	selectedToggle;
		public Button	selectButton;
		public Button	deselectButton;
		public Button	toggleSelectButton;

		public Toggle	collapsedToggle;

		/// <summary>
		/// Serialized so an Inspector-assigned container is already present when Awake runs. Change
		/// it at runtime through the ControllablesSetContainer property, because writing the field
		/// directly skips Register and Deregister.
		/// </summary>
		[SerializeField]
		protected ControllablesSetContainer	_controllablesSetContainer;


		/// <summary>
		/// Registers only the widget fields that are assigned, so any subset of the widgets may be
		/// wired up. _controllablesSetContainer must be non-null; the setter and Awake both check
		/// this before calling.
		/// </summary>
		protected virtual void Register()
		{
			if(uidText != null)
			{
				_controllablesSetContainer.RegisterUidText(uidText);
			}

			if(enabledToggle != null)
			{
				_controllablesSetContainer.RegisterEnabledToggle(enabledToggle);
			}
			if(enabledIndicator != null)
			{
				_controllablesSetContainer.RegisterEnabledIndicator(enabledIndicator);
			}
			if(enabledNegativeIndicator != null)
			{
				_controllablesSetContainer.RegisterEnabledNegativeIndicator(enabledNegativeIndicator);
			}
			if(uidInputField != null)
			{
				_controllablesSetContainer.RegisterUidInputField(uidInputField);
			}

			if(fullPathText != null)
			{
				_controllablesSetContainer.RegisterFullPathText(fullPathText);
			}

			if(highlightImage != null)
			{
				_controllablesSetContainer.RegisterHighlightImage(highlightImage);
			}

			if(globalSelectedToggle != null)
			{
				_controllablesSetContainer.RegisterGlobalSelectedToggle(globalSelectedToggle);
			}
			if(globalSelectedIndicator)
			{
				_controllablesSetContainer.RegisterGlobalSelectedIndicator(globalSelectedIndicator);
			}
			if(globalSelectButton != null)
			{
				_controllablesSetContainer.RegisterGlobalSelectButton(globalSelectButton);
			}
			if(globalDeselectButton != null)
			{
				_controllablesSetContainer.RegisterGlobalDeselectButton(globalDeselectButton);
			}
			if(toggleGlobalSelectButton != null)
			{
				_controllablesSetContainer.RegisterToggleGlobalSelectButton(toggleGlobalSelectButton);
			}
			
			//Selected
			if(selectedToggle != null)
			{
				_controllablesSetContainer.RegisterSelectedToggle(selectedToggle);
			}
			if(selectedIndicator != null)
			{
				_controllablesSetContainer.RegisterSelectedIndicator(selectedIndicator);
			}
			if(selectButton != null)
			{
				_controllablesSetContainer.RegisterSelectButton(selectButton);
			}
			if(deselectButton != null)
			{
				_controllablesSetContainer.RegisterDeselectButton(deselectButton);
			}
			if(toggleSelectButton != null)
			{
				_controllablesSetContainer.RegisterToggleSelectButton(toggleSelectButton);
			}
		}
		/// <summary>
		/// Mirrors Register widget by widget and reads the fields as they are now. Reassign a
		/// widget field only while no container is connected, so the widget deregistered is the one
		/// registered earlier.
		/// </summary>
		protected virtual void Deregister()
		{
			if(uidText != null)
			{
				_controllablesSetContainer.DeregisterUidText(uidText);
			}

			if(enabledToggle != null)
			{
				_controllablesSetContainer.DeregisterEnabledToggle(enabledToggle);
			}
			if(enabledIndicator != null)
			{
				_controllablesSetContainer.DeregisterEnabledIndicator(enabledIndicator);
			}
			if(enabledNegativeIndicator != null)
			{
				_controllablesSetContainer.DeregisterEnabledNegativeIndicator(enabledNegativeIndicator);
			}
			if(uidInputField != null)
			{
				_controllablesSetContainer.DeregisterUidInputField(uidInputField);
			}
			
			if(fullPathText != null)
			{
				_controllablesSetContainer.DeregisterFullPathText(fullPathText);
			}

			if(highlightImage != null)
			{
				_controllablesSetContainer.DeregisterHighlightImage(highlightImage);
			}

			if(globalSelectedToggle != null)
			{
				_controllablesSetContainer.DeregisterGlobalSelectedToggle(globalSelectedToggle);
			}
			if(globalSelectedIndicator != null)
			{
				_controllablesSetContainer.DeregisterGlobalSelectedIndicator(globalSelectedIndicator);
			}
			if(globalSelectButton != null)
			{
				_controllablesSetContainer.DeregisterGlobalSelectButton(globalSelectButton);
			}
			if(globalDeselectButton != null)
			{
				_controllablesSetContainer.DeregisterGlobalDeselectButton(globalDeselectButton);
			}
			if(toggleGlobalSelectButton != null)
			{
				_controllablesSetContainer.DeregisterToggleGlobalSelectButton(toggleGlobalSelectButton);
			}
			
			//Selected
			if(selectedToggle != null)
			{
				_controllablesSetContainer.DeregisterSelectedToggle(selectedToggle);
			}
			if(selectedIndicator != null)
			{
				_controllablesSetContainer.DeregisterSelectedIndicator(selectedIndicator);
			}
			if(selectButton != null)
			{
				_controllablesSetContainer.DeregisterSelectButton(selectButton);
			}
			if(deselectButton != null)
			{
				_controllablesSetContainer.DeregisterDeselectButton(deselectButton);
			}
			if(toggleSelectButton != null)
			{
				_controllablesSetContainer.DeregisterToggleSelectButton(toggleSelectButton);
			}
		}

		public virtual ControllablesSetContainer ControllablesSetContainer
		{
			get{return _controllablesSetContainer;}
			set
			{
				// Reassigning the container already held does nothing, so the widgets are never
				// registered with it a second time.
				if(_controllablesSetContainer != value)
				{
					if(_controllablesSetContainer != null)
					{
						// Must run before the field is overwritten, because Deregister works on
						// whatever _controllablesSetContainer holds at that moment.
						Deregister();
					}

					_controllablesSetContainer = value;

					if(_controllablesSetContainer != null)
					{
						Register();
					}
				}
			}
		}

		/// <summary>
		/// Calls Register directly because the serialized field is already set, so the setter would
		/// see no change and skip registration.
		/// </summary>
		protected virtual void Awake()
		{
			if(_controllablesSetContainer != null)
			{
				Register();
			}
		}
		
		protected virtual void Update()
		{
			// try to auto-connect if not connected
			if((_controllablesSetContainer == null) && !string.IsNullOrEmpty(autoConnectPath))
			{
				// If the lookup yields null, the setter sees null replacing null and does nothing,
				// and the search repeats next frame. Once a container is found, Register runs
				// through the setter and the null check above stops further lookups.
				ControllablesSetContainer = ControllablesSetContainer.FindControllablesSetContainerAtPath(autoConnectPath);
			}
		}

		protected virtual void OnDestroy()
		{
			// Routing null through the setter deregisters every widget from the current container
			// before this component goes away.
			ControllablesSetContainer = null;
		}
	}
}
