/*
 * Shows the globally selected ControllablesSetContainer, ControllablesSet or ControllablesSetGroup
 * inside selectedContainer, using one prefab per kind and three static selection events. Selecting
 * a non-null object of one kind tears down the instances of all three kinds, so at most one
 * instance is shown. Selecting null clears only that kind. The OnDisposed event of each shown
 * object is subscribed so that its UI goes away when the object is disposed. The Destroy helpers
 * unsubscribe, drop the reference and destroy the instance, and they reset the container's
 * preferred height to zero when an instance existed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// An UI that displays the globally selected ControllablesSetContainer, ControllablesSet
    /// or ControllablesSetGroup
    /// </summary>
    public class SelectedControllablesUI : MonoBehaviour
    {
        /// <summary>
        /// Parent of the shown instance; when null, all three set methods ignore selections.
        /// </summary>
        public RectTransform selectedContainer;

        public RectTransform controllablesSetContainerUIPrefab;
        public RectTransform controllablesSetUIPrefab;
        public RectTransform controllablesSetGroupUIPrefab;
        
        /// <summary>
        /// The selected objects whose OnDisposed is subscribed; each is null when that kind isn't
        /// shown.
        /// </summary>
        protected ControllablesSetContainer selectedSetContainer;
        protected ControllablesSet selectedSet;
        protected ControllablesSetGroup selectedSetGroup;

        /// <summary>
        /// The UI instances spawned for the matching selected objects.
        /// </summary>
        protected RectTransform selectedSetContainerInstance;
        protected RectTransform selectedSetInstance;
        protected RectTransform selectedSetGroupInstance;

        /// <summary>
        /// Unsubscribes before dropping the reference so that a later disposal no longer calls back
        /// here. The preferred height is reset only when an instance actually existed.
        /// </summary>
        protected virtual void DestroySelectedSetContainerInstance()
        {
            if (selectedSetContainer != null)
            {
                selectedSetContainer.OnDisposed.RemoveListener(ControllablesSetContainerDisposed);
                selectedSetContainer = null;
            }

            if (selectedSetContainerInstance != null)
            {
                Destroy(selectedSetContainerInstance.gameObject);
                selectedSetContainerInstance = null;
                
                LayoutElement layoutElement = selectedContainer.GetComponent<LayoutElement>();
                if (layoutElement != null)
                {
                    layoutElement.preferredHeight = 0f;
                }
            }
        }

        /// <summary>
        /// Same teardown as for the container kind, applied to the selected ControllablesSet.
        /// </summary>
        protected virtual void DestroySelectedSetInstance()
        {
            if (selectedSet != null)
            {
                selectedSet.OnDisposed.RemoveListener(ControllablesSetDisposed);
                selectedSet = null;
            }

            if (selectedSetInstance != null)
            {
                Destroy(selectedSetInstance.gameObject);
                selectedSetInstance = null;
                
                LayoutElement layoutElement = selectedContainer.GetComponent<LayoutElement>();
                if (layoutElement != null)
                {
                    layoutElement.preferredHeight = 0f;
                }
            }
        }

        /// <summary>
        /// Same teardown, applied to the selected ControllablesSetGroup.
        /// </summary>
        protected virtual void DestroySelectedSetGroupInstance()
        {
            if (selectedSetGroup != null)
            {
                selectedSetGroup.OnDisposed.RemoveListener(ControllablesSetGroupDisposed);
                selectedSetGroup = null;
            }

            if (selectedSetGroupInstance != null)
            {
                Destroy(selectedSetGroupInstance.gameObject);
                selectedSetGroupInstance = null;
                
                LayoutElement layoutElement = selectedContainer.GetComponent<LayoutElement>();
                if (layoutElement != null)
                {
                    layoutElement.preferredHeight = 0f;
                }
            }
        }

        /// <summary>
        /// Disposal handler: it clears this kind's UI when the shown object is disposed, leaving
        /// the other kinds untouched.
        /// </summary>
        protected virtual void ControllablesSetContainerDisposed(ControllablesSetContainer controllablesSetContainer)
        {
            DestroySelectedSetContainerInstance();
        }

        protected virtual void ControllablesSetDisposed(ControllablesSet controllablesSet)
        {
            DestroySelectedSetInstance();
        }

        protected virtual void ControllablesSetGroupDisposed(ControllablesSetGroup controllablesSetGroup)
        {
            DestroySelectedSetGroupInstance();
        }

        /// <summary>
        /// Sets the selected ControllablesSetContainer
        /// </summary>
        protected virtual void SetSelectedControllablesSetContainer(ControllablesSetContainer controllablesSetContainer)
        {
            if (selectedContainer != null)
            {
                // This kind is always cleared, even for null. The other kinds are cleared only for
                // a non-null selection, so deselecting one kind leaves another kind's UI in place.
                DestroySelectedSetContainerInstance();
                
                if (controllablesSetContainer != null)
                {
                    DestroySelectedSetInstance();
                    DestroySelectedSetGroupInstance();
                }

                // Without a prefab the selection is neither stored nor subscribed, even though the
                // other kinds were already cleared, so the container ends up empty.
                if (controllablesSetContainer != null && controllablesSetContainerUIPrefab != null)
                {
                    selectedSetContainer = controllablesSetContainer;
                    selectedSetContainer.OnDisposed.AddListener(ControllablesSetContainerDisposed);

                    LayoutElement layoutElement = selectedContainer.GetComponent<LayoutElement>();
                    if (layoutElement != null)
                    {
                        // The container's preferred height is the prefab's rect height, with no
                        // padding added.
                        layoutElement.preferredHeight = controllablesSetContainerUIPrefab.rect.height;
                    }
                    
                    selectedSetContainerInstance = Instantiate(controllablesSetContainerUIPrefab, selectedContainer);
                    ControllablesSetContainerUI controllablesSetContainerUI = selectedSetContainerInstance.GetComponent<ControllablesSetContainerUI>();
                    if (controllablesSetContainerUI != null)
                    {
                        // Binds the new instance to the selected container so that it shows that
                        // container's contents.
                        controllablesSetContainerUI.ControllablesSetContainer = controllablesSetContainer;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the selected ControllablesSet
        /// </summary>
        protected virtual void SetSelectedControllablesSet(ControllablesSet controllablesSet)
        {
            if (selectedContainer != null)
            {
                // Same ordering as for the container kind: clear this kind, then the others only
                // for a non-null set.
                DestroySelectedSetInstance();
                
                if (controllablesSet != null)
                {
                    DestroySelectedSetContainerInstance();
                    DestroySelectedSetGroupInstance();
                }

                if (controllablesSet != null && controllablesSetUIPrefab != null)
                {
                    selectedSet = controllablesSet;
                    selectedSet.OnDisposed.AddListener(ControllablesSetDisposed);

                    LayoutElement layoutElement = selectedContainer.GetComponent<LayoutElement>();
                    if (layoutElement != null)
                    {
                        layoutElement.preferredHeight = controllablesSetUIPrefab.rect.height;
                    }
                    
                    selectedSetInstance = Instantiate(controllablesSetUIPrefab, selectedContainer);
                    ControllablesSetUI controllablesSetUI = selectedSetInstance.GetComponent<ControllablesSetUI>();
                    if (controllablesSetUI != null)
                    {
                        controllablesSetUI.ControllablesSet = controllablesSet;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the selected ControllablesSetGroup
        /// </summary>
        protected virtual void SetSelectedControllablesSetGroup(ControllablesSetGroup controllablesSetGroup)
        {
            if (selectedContainer != null)
            {
                // The LayoutElement is looked up before the teardown here. The Destroy helpers
                // look it up on their own and may set it to zero before it is raised again below.
                LayoutElement layoutElement = selectedContainer.GetComponent<LayoutElement>();
                
                DestroySelectedSetGroupInstance();
                
                if (controllablesSetGroup != null)
                {
                    DestroySelectedSetContainerInstance();
                    DestroySelectedSetInstance();
                }

                if (controllablesSetGroup != null && controllablesSetGroupUIPrefab != null)
                {
                    selectedSetGroup = controllablesSetGroup;
                    selectedSetGroup.OnDisposed.AddListener(ControllablesSetGroupDisposed);

                    if (layoutElement != null)
                    {
                        layoutElement.preferredHeight = controllablesSetGroupUIPrefab.rect.height;
                    }
                    
                    selectedSetGroupInstance = Instantiate(controllablesSetGroupUIPrefab, selectedContainer);
                    ControllablesSetGroupUI controllablesSetGroupUI = selectedSetGroupInstance.GetComponent<ControllablesSetGroupUI>();
                    if (controllablesSetGroupUI != null)
                    {
                        controllablesSetGroupUI.ControllablesSetGroup = controllablesSetGroup;
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes to all three static selection events; selections made before Awake are not
        /// shown.
        /// </summary>
        protected virtual void Awake()
        {
            ControllablesSetContainer.OnGlobalSelectControllablesSetContainer.AddListener(SetSelectedControllablesSetContainer);
            ControllablesSet.OnGlobalSelectControllablesSet.AddListener(SetSelectedControllablesSet);
            ControllablesSetGroup.OnGlobalSelectControllablesSetGroup.AddListener(SetSelectedControllablesSetGroup);
        }

        protected virtual void OnDestroy()
        {
            // Tearing down first also removes the OnDisposed listeners from any selected objects,
            // before the static events are unsubscribed.
            DestroySelectedSetContainerInstance();
            DestroySelectedSetInstance();
            DestroySelectedSetGroupInstance();
            
            ControllablesSetContainer.OnGlobalSelectControllablesSetContainer.RemoveListener(SetSelectedControllablesSetContainer);
            ControllablesSet.OnGlobalSelectControllablesSet.RemoveListener(SetSelectedControllablesSet);
            ControllablesSetGroup.OnGlobalSelectControllablesSetGroup.RemoveListener(SetSelectedControllablesSetGroup);
        }
    }
}
