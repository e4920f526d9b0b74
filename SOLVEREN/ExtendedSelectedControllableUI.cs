/*
 * Lets the selected-controllable view pick the toggle-item prefab for toggle-item params and the
 * ActionItem prefab for those actions. Unlike the contents list, it has no draggable variants and
 * no cached heights. Other params get null, and other actions fall back to the base prefab.
 */
using UnityEngine;
using UltimateCore;

namespace SOLVEREN
{
    public class ExtendedSelectedControllableUI : SelectedControllableUI
    {
        public RectTransform toggleItemPrefab;
        public RectTransform actionItemPrefab;

        protected override RectTransform GetParamPrefabExtension(Param param)
        {
            if (param.ValueType == ParamValueTypeConsts.ValueTypeToggleItem)
            {
                return toggleItemPrefab;
            }
            else
            {
                // Null means this class adds no extension prefab for that value type.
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
    }
}
