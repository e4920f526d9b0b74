/*
 * Hooks optional id, path, highlight, selection and indicator widgets up to a single
 * ControllablesSet. Each assigned widget goes to the set's matching Register method and later to
 * the matching Deregister method. The ControllablesSet property carries every connection change,
 * releasing widgets from the previous set before registering them with the next. A set assigned in
 * the Inspector is connected in Awake, an unset one is searched for each frame in Update via
 * autoConnectPath, and OnDestroy disconnects.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;

namespace UltimateCore
{
	public class ControllablesSetUI : MonoBehaviour
	{
		/// <summary>
		/// Path passed to ControllablesSetContainer.FindControllablesSetAtPath each frame while no
		/// set is connected; null or empty turns the search off.
		/// </summary>
		public string autoConnectPath;
		//Properties
		public TMP_Text		idText;
		public TMP_Text		pathText;
		public TMP_Text		fullPathText;

		public Image		highlightImage;

        public Button   globalSelectButton;
        public Button   globalDeselectButton;
        public Button   toggleGlobalSelectButton;
        public RectTransform   globalSelectedIndicator;
        public Toggle   globalSelectedToggle;

        public Button      	selectButton;
        public Button      	deselectButton;
        public Button      	toggleSelectButton;
        public RectTransform   selectedIndicator;
        public Toggle      	selectedToggle;

		public Toggle		collapsedToggle;

		/// <summary>
		/// Serialized for Inspector assignment, which Awake connects. Assign at runtime through the
		/// property rather than the field so registration stays in step.
		/// </summary>
		[SerializeField]
		protected ControllablesSet	_controllablesSet;


		/// <summary>
		/// Registers only the assigned widgets. _controllablesSet must be non-null, which both
		/// callers check first.
		/// </summary>
		protected virtual void Register()
		{
			if(idText != null)
			{
				_controllablesSet.RegisterIdText(idText);
			}
			if(pathText != null)
			{
				_controllablesSet.RegisterPathText(pathText);
			}
			if(fullPathText != null)
			{
				_controllablesSet.RegisterFullPathText(fullPathText);
			}

			if(highlightImage != null)
			{
				_controllablesSet.RegisterHighlightImage(highlightImage);
			}
			
			if(globalSelectButton!=null)
            {
                _controllablesSet.RegisterGlobalSelectButton(globalSelectButton);
            }
			if(globalDeselectButton!=null)
            {
                _controllablesSet.RegisterGlobalDeselectButton(globalDeselectButton);
            }
			if(toggleGlobalSelectButton!=null)
            {
                _controllablesSet.RegisterToggleGlobalSelectButton(toggleGlobalSelectButton);
            }
            if(globalSelectedIndicator!=null)
            {
                _controllablesSet.RegisterGlobalSelectedIndicator(globalSelectedIndicator);
            }
            if(globalSelectedToggle!=null)
            {
                _controllablesSet.RegisterGlobalSelectedToggle(globalSelectedToggle);
            }
			
			//Selected
            if(selectButton!=null)
            {
                _controllablesSet.RegisterSelectButton(selectButton);
            }
			if(deselectButton!=null)
            {
                _controllablesSet.RegisterDeselectButton(deselectButton);
            }
			if(toggleSelectButton!=null)
            {
                _controllablesSet.RegisterToggleSelectButton(toggleSelectButton);
            }
            if(selectedIndicator!=null)
            {
                _controllablesSet.RegisterSelectedIndicator(selectedIndicator);
            }
            if(selectedToggle!=null)
            {
                _controllablesSet.RegisterSelectedToggle(selectedToggle);
            }
		}
		/// <summary>
		/// Reverses Register using the widget fields and the set as they are at call time, so those
		/// fields should not change while a set is connected.
		/// </summary>
		protected virtual void Deregister()
		{
			if(idText != null)
			{
				_controllablesSet.DeregisterIdText(idText);
			}
			if(pathText != null)
			{
				_controllablesSet.DeregisterPathText(pathText);
			}
			if(fullPathText != null)
			{
				_controllablesSet.DeregisterFullPathText(fullPathText);
			}

			if(highlightImage != null)
			{
				_controllablesSet.DeregisterHighlightImage(highlightImage);
			}
			

			if(globalSelectButton!=null)
            {
                _controllablesSet.DeregisterGlobalSelectButton(globalSelectButton);
            }
			if(globalDeselectButton!=null)
            {
                _controllablesSet.DeregisterGlobalDeselectButton(globalDeselectButton);
            }
			if(toggleGlobalSelectButton!=null)
            {
                _controllablesSet.DeregisterToggleGlobalSelectButton(toggleGlobalSelectButton);
            }
            if(globalSelectedIndicator!=null)
            {
                _controllablesSet.DeregisterGlobalSelectedIndicator(globalSelectedIndicator);
            }
            if(globalSelectedToggle!=null)
            {
                _controllablesSet.DeregisterGlobalSelectedToggle(globalSelectedToggle);
            }
			
			//Selected
            if(selectButton!=null)
            {
                _controllablesSet.DeregisterSelectButton(selectButton);
            }
			if(deselectButton!=null)
            {
                _controllablesSet.DeregisterDeselectButton(deselectButton);
            }
			if(toggleSelectButton!=null)
            {
                _controllablesSet.DeregisterToggleSelectButton(toggleSelectButton);
            }
            if(selectedIndicator!=null)
            {
                _controllablesSet.DeregisterSelectedIndicator(selectedIndicator);
            }
            if(selectedToggle!=null)
            {
                _controllablesSet.DeregisterSelectedToggle(selectedToggle);
            }
		}

		public virtual ControllablesSet ControllablesSet
		{
			get{return _controllablesSet;}
			set
			{
				// An equal value is ignored, so reassigning the current set cannot register the
				// widgets twice.
				if(_controllablesSet != value)
				{
					if(_controllablesSet != null)
					{
						// Runs before the field is overwritten because Deregister targets whatever
						// set the field holds.
						Deregister();
					}

					_controllablesSet = value;

					if(_controllablesSet != null)
					{
						Register();
					}
				}
			}
		}

		/// <summary>
		/// Calls Register directly; the setter would find the serialized set equal to itself and
		/// skip registration.
		/// </summary>
		protected virtual void Awake()
		{
			if(_controllablesSet != null)
			{
				Register();
			}
		}
		
		protected virtual void Update()
		{
			// try to auto-connect if not connected
			if((_controllablesSet == null) && !string.IsNullOrEmpty(autoConnectPath))
			{
				// Example: with autoConnectPath set and no set found, the lookup's null goes
				// through the setter as null replacing null, so nothing happens and the next frame
				// tries again. Once a set is returned, Register runs and the null check above
				// stops further lookups.
				ControllablesSet = ControllablesSetContainer.FindControllablesSetAtPath(autoConnectPath);
			}
		}

		protected virtual void OnDestroy()
		{
			// Clearing through the setter deregisters every widget from the connected set.
			ControllablesSet = null;
		}
	}
}
