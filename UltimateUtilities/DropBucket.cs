/*
 * Highlights an Image while a Draggable is held over it, and on drop moves the dragged element's
 * RectTransform under dropArea. It can receive the drop because Draggable turns off raycast
 * blocking during the drag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace UltimateUtilities
{
    [RequireComponent(typeof(Image))]
    public class DropBucket : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
    {
        protected Image image;
        protected Color originalColor;
        public RectTransform dropArea;
        public Color highlightColor = Color.yellow;

        public virtual void OnDrop(PointerEventData eventData)
        {
            // Drops are ignored unless a drop area is set and the dragged object carries a
            // Draggable.
            if (eventData.pointerDrag != null && dropArea != null && eventData.pointerDrag.GetComponent<Draggable>() != null)
            {
                eventData.pointerDrag.GetComponent<RectTransform>().SetParent(dropArea);
                ResetColor();
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (eventData.pointerDrag != null && eventData.pointerDrag.GetComponent<Draggable>() != null)
            {
                Highlight();
            }
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            // Resets on every exit, whether or not a highlight was shown.
            ResetColor();
        }

        protected virtual void Highlight()
        {
            image.color = highlightColor;
        }

        protected virtual void ResetColor()
        {
            image.color = originalColor;
        }

        protected virtual void Awake()
        {
            image = GetComponent<Image>();
            // Captured once, so ResetColor always returns to this color and overwrites any tint
            // set later.
            originalColor = image.color;
        }
    }
}
