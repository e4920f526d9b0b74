/*
 * Gives toggle-item params and ActionItem actions their own row prefabs in the controllables
 * contents list. Each kind has a plain prefab and a draggable one, and the draggable one is used
 * when the inherited _isActiveGroup flag is true. SetPrefabHeights reads each prefab's rect height
 * once, and the height getters return those cached values so the layout matches the prefab that
 * gets chosen. Other params get null or 0 from the extension hooks, while other actions fall back
 * to the base lookups.
 */
using UnityEngine;
using UltimateCore;

namespace SOLVEREN
{
    public class ExtendedControllablesSetContentsUI : ControllablesContentsUI
    {
        /// <summary>
        /// Plain and draggable prefab pairs; if one is left unassigned, its cached height keeps its
        /// previous value, which is 0 by default.
        /// </summary>
        public RectTransform toggleItemPrefab;
        public RectTransform draggableToggleItemPrefab;
        public RectTransform actionItemPrefab;
        public RectTransform draggableActionItemPrefab;

        /// <summary>
        /// Filled by SetPrefabHeights and read by the height getters, so prefab rects are measured
        /// once rather than on every layout pass.
        /// </summary>
        protected float toggleItemParamHeight;
        protected float actionItemHeight;
        protected float draggableToggleItemParamHeight;
        protected float draggableActionItemHeight;

        protected override void SetPrefabHeights()
        {
            // Runs the base first so the base prefab heights are cached as well as these four.
            base.SetPrefabHeights();
            if (toggleItemPrefab != null)
            {
                toggleItemParamHeight = toggleItemPrefab.rect.height;
            }
            if (actionItemPrefab != null)
            {
                actionItemHeight = actionItemPrefab.rect.height;
            }
            if (draggableToggleItemPrefab != null)
            {
                draggableToggleItemParamHeight = draggableToggleItemPrefab.rect.height;
            }
            if (draggableActionItemPrefab != null)
            {
                draggableActionItemHeight = draggableActionItemPrefab.rect.height;
            }
        }

        protected override float GetParamHeightExtension(Param param)
        {
            // The height choice here mirrors the prefab choice in GetParamPrefabExtension and
            // GetParamDraggablePrefabExtension, so a toggle item's row height matches the prefab
            // that will be used.
            if (param.ValueType == ParamValueTypeConsts.ValueTypeToggleItem)
            {
                if (_isActiveGroup)
                {
                    return draggableToggleItemParamHeight;
                }
                else
                {
                    return toggleItemParamHeight;
                }
            }
            else
            {
                // Any other value type gets no extension height from this class.
                return 0;
            }
        }

        protected override float GetActionHeight(Action action)
        {
            // The type test matches ActionItem and any subclass of it.
            if (action is ActionItem)
            {
                if (_isActiveGroup)
                {
                    return draggableActionItemHeight;
                }
                else
                {
                    return actionItemHeight;
                }
            }
            else
            {
                // Other actions keep the base heights.
                return base.GetActionHeight(action);
            }
        }

        protected override RectTransform GetParamPrefabExtension(Param param)
        {
            if (param.ValueType == ParamValueTypeConsts.ValueTypeToggleItem)
            {
                return toggleItemPrefab;
            }
            else
            {
                // Returning null leaves non-toggle-item params to the base class's own prefab
                // choice.
                return null;
            }
        }

        protected override RectTransform GetActionPrefab(Action action)
        {
            if (action is ActionItem)
            {
                return actionItemPrefab;
            }
            else
            {
                return base.GetActionPrefab(action);
            }
        }

        protected override RectTransform GetParamDraggablePrefabExtension(Param param)
        {
            if (param.ValueType == ParamValueTypeConsts.ValueTypeToggleItem)
            {
                return draggableToggleItemPrefab;
            }
            else
            {
                return null;
            }
        }

        protected override RectTransform GetActionDraggablePrefab(Action action)
        {
            if (action is ActionItem)
            {
                return draggableActionItemPrefab;
            }
            else
            {
                return base.GetActionDraggablePrefab(action);
            }
        }
    }
}
