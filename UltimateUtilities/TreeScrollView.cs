/*
 * Positions each OptimizedScrollView item top-anchored, indented by indentWidth per level from a
 * TreeScrollViewController.
 */
using UnityEngine;

namespace UltimateUtilities
{
    public class TreeScrollView : OptimizedScrollView
    {
        public float indentWidth = 20f;

        protected override void SetItemPosition(UnityEngine.RectTransform item, float position, int index)
        {
            item.anchorMin = new Vector2(0f, 1f);
            item.anchorMax = new Vector2(1f, 1f);
            var indentLevel = ((TreeScrollViewController)Controller).GetIndentLevel(index);
            var leftMargin = leftPadding;
            if (indentLevel > 0)
            {
                // Example: leftPadding 10, indentWidth 20 and level 2 give a left margin of 50.
                leftMargin += indentWidth * indentLevel;
            }

            item.offsetMin = new Vector2(leftMargin, item.offsetMin.y);
            item.offsetMax = new Vector2(-rightPadding, item.offsetMax.y);
            item.pivot = new Vector2(0f, 1f);
            item.anchoredPosition = new Vector2(leftMargin, position);
        }
    }
}
