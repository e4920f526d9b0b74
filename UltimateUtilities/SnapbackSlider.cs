/*
 * A slider that snaps its value back to zero when the pointer is released.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UltimateUtilities
{
    [AddComponentMenu("UI/SnapbackSlider", 34)]
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class SnapbackSlider : ExtendedSlider
    {
        public override void OnPointerUp(PointerEventData eventData)
        {
            value = 0;
            base.OnPointerUp(eventData);
        }

        /// <summary>
        /// Left empty, so move input neither changes the value nor reaches the base handler.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
        }
    }
}
