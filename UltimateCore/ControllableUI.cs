/*
 * Binds a set of optional UI widgets to one Controllable and keeps them bound while it stays
 * connected. Assigning the Controllable property drives everything: the old controllable, if any,
 * loses its disposal listener and every assigned widget, and then the new one gets both. When
 * autoConnectPath is set, Update looks that path up each frame until a controllable is found.
 * Disposal of the connected controllable is passed on through OnNeedsDispose, and destroying the
 * component disconnects it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Assertions;
using IDString = System.String;
using UIDString = System.String;
using BaseIDString = System.String;
using PathString = System.String;
using TMPro;
using UnityEngine.UI;

namespace UltimateCore
{
    /// <summary>
    /// Every widget field is optional: Register and Deregister skip null fields, so a prefab can
    /// expose only the parts it needs.
    /// </summary>
    public class ControllableUI : MonoBehaviour
    {
        #region Controllable UI References
        // Optional:
        // Automatically connect to a controllable at a given path (keep trying until that path controllable exists)
        public string autoConnectPath;

        // Optional advanced fields
        public TMP_Text pathText;
        public TMP_Text fullPathText;
        public TMP_Text idText;
        public TMP_Text realContainerUidText;
        public TMP_Text parentIdText;
        public TMP_Text typeText;

        // Optional Standard fields
        public TMP_Text displayNameText;
        public TMP_Text levelText;
        public TMP_Text groupNameText;
        public Toggle directLockToggle;
        public Toggle visibleToggle;
        public Toggle interactableToggle;
        public GameObject UIContainer;

        // Optional global selection fields
        public Button globalSelectButton;
        public Button globalDeselectButton;
        public Button toggleGlobalSelectButton;
        public RectTransform globalSelectedIndicator;
        public Toggle globalSelectedToggle;

        // Optional selection fields
        public Button selectButton;
        public Button deselectButton;
        public Button toggleSelectButton;
        public RectTransform selectedIndicator;
        public Toggle selectedToggle;
        #endregion

        #region DisposalDetector
        /// <summary>
        /// Raised with this component as its argument when the connected controllable reports
        /// disposal. The component itself stays connected, because _controllable is not cleared
        /// here.
        /// </summary>
        public UnityEvent<ControllableUI> OnNeedsDispose => _onNeedsDispose;
        /// <summary>
        /// Created at field initialisation, so OnNeedsDispose does not return null unless a
        /// subclass replaces the field.
        /// </summary>
        protected UnityEvent<ControllableUI> _onNeedsDispose = new UnityEvent<ControllableUI>();
        /// <summary>
        /// Hooked to the controllable's OnDisposed in Register and unhooked in Deregister, so only
        /// the currently connected controllable can trigger it.
        /// </summary>
        protected virtual void OnControllableDisposed(Controllable controllable)
        {
            _onNeedsDispose?.Invoke(this);
        }
        #endregion

        #region Controllable Registration
        protected Controllable _controllable;
        /// <summary>
        /// Setting the same instance again does nothing, so Update can assign a null lookup result
        /// every frame without side effects.
        /// </summary>
        public virtual Controllable Controllable
        {
            get => _controllable;
            set
            {
                if(_controllable != value)
                {
                    if(_controllable != null)
                    {
                        // This must run before the assignment below: Deregister works on
                        // _controllable, so the field has to still hold the old instance.
                        Deregister();
                    }

                    _controllable = value;

                    if(_controllable != null)
                    {
                        // Register reads the widget fields at this moment, so widgets assigned
                        // later are not picked up until a controllable is set again.
                        Register();
                    }
                }
            }
        }
        /// <summary>
        /// Requires _controllable to be non-null, which holds because only the setter calls it,
        /// after its null check. The disposal listener is added first, then each non-null widget
        /// field is handed to the matching Register method of the controllable.
        /// </summary>
        protected virtual void Register()
        {
            _controllable.OnDisposed.AddListener(OnControllableDisposed);

            if (pathText != null)
            {
                _controllable.RegisterPathText(pathText);
            }
            if (fullPathText != null)
            {
                _controllable.RegisterFullPathText(fullPathText);
            }
            if (idText != null)
            {
                _controllable.RegisterIdText(idText);
            }
            if (realContainerUidText != null)
            {
                _controllable.RegisterRealContainerUidText(realContainerUidText);
            }
            if (parentIdText != null)
            {
                _controllable.RegisterParentIdText(parentIdText);
            }
            if (typeText != null)
            {
                _controllable.RegisterTypeText(typeText);
            }
            if (displayNameText != null)
            {
                _controllable.RegisterDisplayNameText(displayNameText);
            }
            if (levelText != null)
            {
                _controllable.RegisterLevelText(levelText);
            }
            if (groupNameText != null)
            {
                _controllable.RegisterGroupNameText(groupNameText);
            }
            if (directLockToggle != null)
            {
                _controllable.RegisterDirectLockToggle(directLockToggle);
            }
            if (visibleToggle != null)
            {
                _controllable.RegisterVisibleToggle(visibleToggle);
            }
            if (interactableToggle != null)
            {
                _controllable.RegisterInteractableToggle(interactableToggle);
            }
            if (UIContainer != null)
            {
                _controllable.RegisterUIContainer(UIContainer);
            }
            if (globalSelectButton != null)
            {
                _controllable.RegisterGlobalSelectButton(globalSelectButton);
            }
            if (globalDeselectButton != null)
            {
                _controllable.RegisterGlobalDeselectButton(globalDeselectButton);
            }
            if (toggleGlobalSelectButton != null)
            {
                _controllable.RegisterToggleGlobalSelectButton(toggleGlobalSelectButton);
            }
            if (globalSelectedIndicator != null)
            {
                _controllable.RegisterGlobalSelectedIndicator(globalSelectedIndicator);
            }
            if (globalSelectedToggle != null)
            {
                _controllable.RegisterGlobalSelectedToggle(globalSelectedToggle);
            }
            if (selectButton != null)
            {
                _controllable.RegisterSelectButton(selectButton);
            }
            if (deselectButton != null)
            {
                _controllable.RegisterDeselectButton(deselectButton);
            }
            if (toggleSelectButton != null)
            {
                _controllable.RegisterToggleSelectButton(toggleSelectButton);
            }
            if (selectedIndicator != null)
            {
                _controllable.RegisterSelectedIndicator(selectedIndicator);
            }
            if (selectedToggle != null)
            {
                _controllable.RegisterSelectedToggle(selectedToggle);
            }
        }
        /// <summary>
        /// Mirrors Register, with the same field checks in the same order. It passes whatever each
        /// field holds at call time, so widget fields should not be reassigned while a controllable
        /// is connected, or the removal would name a different widget than the one that was
        /// registered.
        /// </summary>
        protected virtual void Deregister()
        {
            // Removing the listener means a later disposal of the old controllable no longer
            // raises OnNeedsDispose on this UI.
            _controllable.OnDisposed.RemoveListener(OnControllableDisposed);

            if (pathText != null)
            {
                _controllable.DeregisterPathText(pathText);
            }
            if (fullPathText != null)
            {
                _controllable.DeregisterFullPathText(fullPathText);
            }
            if (idText != null)
            {
                _controllable.DeregisterIdText(idText);
            }
            if (realContainerUidText != null)
            {
                _controllable.DeregisterRealContainerUidText(realContainerUidText);
            }
            if (parentIdText != null)
            {
                _controllable.DeregisterParentIdText(parentIdText);
            }
            if (typeText != null)
            {
                _controllable.DeregisterTypeText(typeText);
            }
            if (displayNameText != null)
            {
                _controllable.DeregisterDisplayNameText(displayNameText);
            }
            if (levelText != null)
            {
                _controllable.DeregisterLevelText(levelText);
            }
            if (groupNameText != null)
            {
                _controllable.DeregisterGroupNameText(groupNameText);
            }
            if (directLockToggle != null)
            {
                _controllable.DeregisterDirectLockToggle(directLockToggle);
            }
            if (visibleToggle != null)
            {
                _controllable.DeregisterVisibleToggle(visibleToggle);
            }
            if (interactableToggle != null)
            {
                _controllable.DeregisterInteractableToggle(interactableToggle);
            }
            if (UIContainer != null)
            {
                _controllable.DeregisterUIContainer(UIContainer);
            }
            if (globalSelectButton != null)
            {
                _controllable.DeregisterGlobalSelectButton(globalSelectButton);
            }
            if (globalDeselectButton != null)
            {
                _controllable.DeregisterGlobalDeselectButton(globalDeselectButton);
            }
            if (toggleGlobalSelectButton != null)
            {
                _controllable.DeregisterToggleGlobalSelectButton(toggleGlobalSelectButton);
            }
            if (globalSelectedIndicator != null)
            {
                _controllable.DeregisterGlobalSelectedIndicator(globalSelectedIndicator);
            }
            if (globalSelectedToggle != null)
            {
                _controllable.DeregisterGlobalSelectedToggle(globalSelectedToggle);
            }
            if (selectButton != null)
            {
                _controllable.DeregisterSelectButton(selectButton);
            }
            if (deselectButton != null)
            {
                _controllable.DeregisterDeselectButton(deselectButton);
            }
            if (toggleSelectButton != null)
            {
                _controllable.DeregisterToggleSelectButton(toggleSelectButton);
            }
            if (selectedIndicator != null)
            {
                _controllable.DeregisterSelectedIndicator(selectedIndicator);
            }
            if (selectedToggle != null)
            {
                _controllable.DeregisterSelectedToggle(selectedToggle);
            }
        }
        #endregion

        /// <summary>
        /// Polls every frame while nothing is connected. Once a controllable is set, even one that
        /// has since been disposed, the lookup stops, because the check only tests for null.
        /// </summary>
        protected virtual void Update()
        {
            if(_controllable == null && !string.IsNullOrEmpty(autoConnectPath))
            {
                // If the lookup gives null, the setter sees no change and the next frame tries
                // again.
                Controllable = ControllablesSetContainer.FindControllableAtPath(autoConnectPath);
            }
        }

        protected virtual void OnDestroy()
        {
            // Setting null runs Deregister before the object goes away, so the controllable is
            // told to drop this component's widgets and its disposal listener.
            Controllable = null;
        }
    }
}
