/*
 * Shows a UI for whichever Controllable is selected globally, inside one container. It listens to
 * the global selection event and picks a prefab by the Param value type, or uses the action prefab
 * for an Action. On each selection it destroys the previous instance and collapses the container
 * to zero height. It then instantiates the new prefab along the container's top edge with padding
 * and grows the container to the prefab height plus the top and bottom padding. When the instance
 * starts being dragged, the drag handler forgets it rather than destroying it. With
 * spawnCopyOnDrag, a Respawnable leaves behind a copy bound to the same controllable.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;

using UltimateUtilities;

namespace UltimateCore
{
    /// <summary>
    /// An UI that displays the globally selected Controllable
    /// </summary>
    public class SelectedControllableUI : MonoBehaviour
    {
        /// <summary>
        /// Parent of the shown instance; when null, SetSelectedControllable ignores every
        /// selection. Its height, and the preferred height of any LayoutElement on it, is resized
        /// to fit whatever is shown.
        /// </summary>
        public RectTransform selectedControllableContainer;

        /// <summary>
        /// Prefabs chosen by GetPrefab, one per Param value type; a null prefab means nothing is
        /// shown for a param of that type.
        /// </summary>
        public RectTransform intParamPrefab;
        public RectTransform intOverrideParamPrefab;
        public RectTransform floatParamPrefab;
        public RectTransform floatOverrideParamPrefab;
        public RectTransform floatAdjusterParamPrefab;
        public RectTransform angleParamPrefab;
        public RectTransform boolParamPrefab;
        public RectTransform boolOverrideParamPrefab;
        public RectTransform stringParamPrefab;
        public RectTransform stringOverrideParamPrefab;
        public RectTransform stringParamMultiLinePrefab;
        public RectTransform stringChooserParamPrefab;
        public RectTransform stringChooserOverrideParamPrefab;
        public RectTransform vector2ParamPrefab;
        public RectTransform vector3ParamPrefab;
        public RectTransform vector3ParamRelativePrefab;
        public RectTransform vector4ParamPrefab;
        public RectTransform quaternionParamPrefab;
        public RectTransform colorParamPrefab;
        public RectTransform colorOverrideParamPrefab;
        public RectTransform filePathPrefab;
        public RectTransform textureParamPrefab;
        public RectTransform textureOverrideParamPrefab;
        public RectTransform actionPrefab;
        
        /// <summary>
        /// When true, each new instance gets a Respawnable that leaves a copy behind on drag, bound
        /// to the same controllable.
        /// </summary>
        public bool spawnCopyOnDrag = false;
        
        /// <summary>
        /// Padding in UI units; top and bottom are added to the container height, while left and
        /// right inset the instance from the container's sides.
        /// </summary>
        public float topPadding = 5f;
        public float leftPadding = 5f;
        public float bottomPadding = 5f;
        public float rightPadding = 5f;

        /// <summary>
        /// The instance currently shown, or null when nothing is shown or it has been dragged away.
        /// </summary>
        protected RectTransform selectedControllableInstance;

        /// <summary>
        /// Drag-begin handler: it unsubscribes itself, then forgets the instance without destroying
        /// it so the drag can carry it out of the container. The container collapses to zero height
        /// because it no longer shows anything.
        /// </summary>
        protected virtual void RemoveSelectedControllable(Draggable draggable)
        {
            draggable.OnDragBegin.RemoveListener(RemoveSelectedControllable);
            
            selectedControllableInstance = null;
            if (selectedControllableContainer != null)
            {
                LayoutElement layoutElement = selectedControllableContainer.GetComponent<LayoutElement>();
                if (layoutElement != null)
                {
                    layoutElement.preferredHeight = 0f;
                }
                selectedControllableContainer.sizeDelta = new Vector2(selectedControllableContainer.sizeDelta.x, 0f);
            }
        }

        /// <summary>
        /// Hook for value types the switch in GetPrefab doesn't handle; the base returns null, so
        /// such params show nothing unless a subclass overrides it.
        /// </summary>
        protected virtual RectTransform GetParamPrefabExtension(Param param)
        {
            return null;
        }
        
        /// <summary>
        /// Returns the single actionPrefab for any Action; subclasses can override this to pick a
        /// prefab per action.
        /// </summary>
        protected virtual RectTransform GetActionPrefab(Action action)
        {
            // Many classes will use custom actions.  For this reason we won't check that the action
            // is not custom
            
            return actionPrefab;
        }

        /// <summary>
        /// Maps a Controllable to a prefab. Params go by ValueType, with STRING split on
        /// requestMultiLineUI, and Actions go through GetActionPrefab. Any other Controllable, and
        /// any unmatched type, yields null.
        /// </summary>
        protected virtual RectTransform GetPrefab(Controllable controllable)
        {
            RectTransform prefab = null;

            if (controllable is Param param)
            {
                switch (param.ValueType)
                {
                    case Param.ValueTypeEnum.INT:
                        prefab = intParamPrefab;
                        break;
                    case Param.ValueTypeEnum.INT_OVERRIDE:
                        prefab = intOverrideParamPrefab;
                        break;
                    case Param.ValueTypeEnum.FLOAT:
                        prefab = floatParamPrefab;
                        break;
                    case Param.ValueTypeEnum.FLOAT_OVERRIDE:
                        prefab = floatOverrideParamPrefab;
                        break;
                    case Param.ValueTypeEnum.FLOAT_ADJUSTER:
                        prefab = floatAdjusterParamPrefab;
                        break;
                    case Param.ValueTypeEnum.ANGLE:
                        prefab = angleParamPrefab;
                        break;
                    case Param.ValueTypeEnum.BOOL:
                        prefab = boolParamPrefab;
                        break;
                    case Param.ValueTypeEnum.BOOL_OVERRIDE:
                        prefab = boolOverrideParamPrefab;
                        break;
                    case Param.ValueTypeEnum.STRING:
                        // A STRING param is read as a ParamString so its requestMultiLineUI flag
                        // can pick the multi-line text prefab.
                        if ((param as ParamString).requestMultiLineUI)
                        {
                            prefab = stringParamMultiLinePrefab;
                        }
                        else
                        {
                            prefab = stringParamPrefab;
                        }
                        break;
                    case Param.ValueTypeEnum.STRING_OVERRIDE:
                        prefab = stringOverrideParamPrefab;
                        break;
                    case Param.ValueTypeEnum.STRING_CHOOSER:
                        prefab = stringChooserParamPrefab;
                        break;
                    case Param.ValueTypeEnum.STRING_CHOOSER_OVERRIDE:
                        prefab = stringChooserOverrideParamPrefab;
                        break;
                    case Param.ValueTypeEnum.VECTOR2:
                        prefab = vector2ParamPrefab;
                        break;
                    case Param.ValueTypeEnum.VECTOR3:
                        prefab = vector3ParamPrefab;
                        break;
                    case Param.ValueTypeEnum.VECTOR3_RELATIVE:
                        prefab = vector3ParamRelativePrefab;
                        break;
                    case Param.ValueTypeEnum.VECTOR4:
                        prefab = vector4ParamPrefab;
                        break;
                    case Param.ValueTypeEnum.QUATERNION:
                        prefab = quaternionParamPrefab;
                        break;
                    case Param.ValueTypeEnum.COLOR:
                        prefab = colorParamPrefab;
                        break;
                    case Param.ValueTypeEnum.COLOR_OVERRIDE:
                        prefab = colorOverrideParamPrefab;
                        break;
                    case Param.ValueTypeEnum.FILE_PATH:
                        prefab = filePathPrefab;
                        break;
                    case Param.ValueTypeEnum.TEXTURE:
                        prefab = textureParamPrefab;
                        break;
                    case Param.ValueTypeEnum.TEXTURE_OVERRIDE:
                        prefab = textureOverrideParamPrefab;
                        break;
                    default:
                        // Value types without a field of their own defer to the subclass hook.
                        prefab = GetParamPrefabExtension(param);
                        break;
                }
                return prefab;
            }
            
            // Not a Param: only an Action gets a prefab here, and any other kind returns null.
            Action action = controllable as Action;
            if (action != null)
            {
                prefab = GetActionPrefab(action);
            }

            return prefab;
        }

        /// <summary>
        /// Replaces the shown UI with one for the given controllable; passing null, or a
        /// controllable without a prefab, leaves an empty zero-height container. Awake subscribes
        /// this to the global selection event, and the instance's dispose request calls it with
        /// null.
        /// </summary>
        public virtual void SetSelectedControllable(Controllable controllable)
        {
            // If there is already a selectedControllableUI, destroy it
            if (selectedControllableContainer != null)
            {
                if (selectedControllableInstance != null)
                {
                    // Unity defers Destroy until the end of the frame, so the field is cleared
                    // right away to stop any further use of the dying instance.
                    Destroy(selectedControllableInstance.gameObject);
                    selectedControllableInstance = null;
                }
                
                // In case it was just destroyed
                LayoutElement layoutElement = selectedControllableContainer.GetComponent<LayoutElement>();
                if (layoutElement != null)
                {
                    // Collapsing before the new instance is built means that every early exit
                    // below ends with the container empty and zero high.
                    layoutElement.preferredHeight = 0f;
                }
                selectedControllableContainer.sizeDelta = new Vector2(selectedControllableContainer.sizeDelta.x, 0f);
                
                // If there is a new controllable selected, create a new UI
                if (controllable != null)
                {
                    // Get prefab
                    RectTransform prefab = GetPrefab(controllable);
                    if (prefab != null)
                    {
                        // Instantiated as a child of the container, so that it moves with the
                        // container and is laid out inside it.
                        selectedControllableInstance = GameObject.Instantiate(prefab, selectedControllableContainer);
                        // Anchors stretch across the top edge and the pivot sits top-left. The
                        // offsets then inset the left and right by the padding, and
                        // anchoredPosition puts the top edge topPadding below the container's top.
                        selectedControllableInstance.anchorMin = new Vector2(0f, 1f);
                        selectedControllableInstance.anchorMax = new Vector2(1f, 1f);
                        selectedControllableInstance.offsetMin = new Vector2(leftPadding, selectedControllableInstance.offsetMin.y);
                        selectedControllableInstance.offsetMax = new Vector2(-rightPadding, selectedControllableInstance.offsetMax.y);
                        selectedControllableInstance.pivot = new Vector2(0f, 1f);
                        selectedControllableInstance.anchoredPosition = new Vector2(leftPadding, -topPadding);

                        // The height comes from the prefab's rect. For example, a prefab 40 high
                        // with the default 5 and 5 padding gives a container 50 high.
                        float containerHeight = prefab.rect.height + topPadding + bottomPadding;
                        if (layoutElement != null)
                        {
                            layoutElement.preferredHeight = prefab.rect.height + topPadding + bottomPadding;
                        }
                        selectedControllableContainer.sizeDelta = new Vector2(selectedControllableContainer.sizeDelta.x, containerHeight);

                        // Set spawn on drag stuff
                        if (spawnCopyOnDrag)
                        {
                            // An existing Respawnable on the prefab is reused; otherwise one is
                            // added.
                            Respawnable respawnable = selectedControllableInstance.GetComponent<Respawnable>();
                            if (respawnable == null)
                            {
                                respawnable = selectedControllableInstance.gameObject.AddComponent<Respawnable>();
                            }
                            
                            // Copies are spawned from the same prefab, and the listener binds each
                            // copy's ControllableUI to the controllable captured here. A copy
                            // therefore edits the same object as the original.
                            respawnable.prefab = prefab;
                            respawnable.spawnCopyOnDrag = true;
                            respawnable.OnRespawnableCopyCreated.AddListener((Respawnable copy) => {
                                ControllableUI controllableUI = copy.GetComponent<ControllableUI>();
                                if (controllableUI != null)
                                {
                                    controllableUI.Controllable = controllable;
                                }
                            });
                        }

                        // A dragged instance leaves the container, so it is forgotten rather than
                        // destroyed by the next selection.
                        Draggable draggable = selectedControllableInstance.GetComponent<Draggable>();
                        if (draggable != null)
                        {
                            // The handler removes itself on the first drag, so only the first drag
                            // out detaches the instance from this component.
                            draggable.OnDragBegin.AddListener(RemoveSelectedControllable);
                        }
                        
                        // Set the controllable
                        ControllableUI instanceControllableUI = selectedControllableInstance.GetComponent<ControllableUI>();
                        if (instanceControllableUI != null)
                        {
                            // The instance is bound to the selected controllable, and its dispose
                            // request clears the selection, which destroys the instance.
                            instanceControllableUI.Controllable = controllable;
                            instanceControllableUI.OnNeedsDispose.AddListener((ControllableUI ui) => {
                                SetSelectedControllable(null);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Equivalent to selecting null: it destroys any shown instance and collapses the
        /// container.
        /// </summary>
        public virtual void ClearSelectedControllable()
        {
            SetSelectedControllable(null);
        }

        /// <summary>
        /// Starts with a collapsed container and subscribes to the global selection event, so only
        /// selections made after Awake are shown.
        /// </summary>
        protected virtual void Awake()
        {
            if (selectedControllableContainer != null)
            {
                LayoutElement layoutElement = selectedControllableContainer.GetComponent<LayoutElement>();
                if (layoutElement != null)
                {
                    layoutElement.preferredHeight = 0f;
                }
                selectedControllableContainer.sizeDelta = new Vector2(selectedControllableContainer.sizeDelta.x, 0f);
            }
            Controllable.OnGlobalSelectControllable.AddListener(SetSelectedControllable);
        }

        protected virtual void OnDestroy()
        {
            // Unsubscribes so that the static event never calls into this destroyed component.
            Controllable.OnGlobalSelectControllable.RemoveListener(SetSelectedControllable);
        }
    }
}
