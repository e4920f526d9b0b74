/*
 * Lets a UI element be dragged by lifting it to the root of its enclosing canvas, moving it with
 * the pointer, and raising begin and end events. During the drag it turns semi-transparent and
 * stops blocking raycasts, so targets beneath it receive pointer events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UltimateUtilities;

namespace UltimateUtilities
{
    [RequireComponent(typeof(RectTransform))]
    public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        protected Canvas canvas;
        protected RectTransform rectTransform;
        protected CanvasGroup canvasGroup;
        protected UnityEvent<Draggable> _onDragBegin = new UnityEvent<Draggable>();
        public virtual UnityEvent<Draggable> OnDragBegin { get { return _onDragBegin; } }
        protected bool _isDragging;
        public virtual bool IsDragging { get { return _isDragging; } }
        protected UnityEvent<Draggable> _onDragEnd = new UnityEvent<Draggable>();
        public virtual UnityEvent<Draggable> OnDragEnd { get { return _onDragEnd; } }
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            // Retried here when Awake found no canvas. If there is still none, the drag never
            // starts, and OnDrag and OnEndDrag do nothing.
            if (canvas == null)
            {
                canvas = GetComponentInParent<Canvas>();
            }
            if (canvas != null)
            {
                canvasGroup.alpha = 0.6f;
                canvasGroup.blocksRaycasts = false;
                // Position and size are read before reparenting, because the new parent and the
                // top-left anchors would otherwise change where and how large the rect is.
                Vector3 oldWorldPosition = rectTransform.position;
                float oldHeight = rectTransform.rect.height;
                float oldWidth = rectTransform.rect.width;
                rectTransform.SetParent(canvas.transform);
                rectTransform.anchorMin = new Vector2(0, 1);
                rectTransform.anchorMax = new Vector2(0, 1);
                // With both anchors at one point, sizeDelta equals the rect size, so this keeps
                // the width and height unchanged.
                rectTransform.sizeDelta = new Vector2(oldWidth, oldHeight);
                rectTransform.position = oldWorldPosition;
                _isDragging = true;
                _onDragBegin?.Invoke(this);
            }
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (_isDragging)
            {
                // The pointer delta is in screen pixels; dividing by scaleFactor converts it to
                // canvas units, so at scale 2 a 10-pixel move shifts the element 5 units.
                rectTransform.anchoredPosition += eventData.delta / canvas.scaleFactor;
            }
        }
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (_isDragging)
            {
                canvasGroup.alpha = 1;
                canvasGroup.blocksRaycasts = true;
                // Listeners still see IsDragging as true. The element is not returned to its
                // earlier parent; it stays under the canvas unless a drop handler moved it.
                _onDragEnd?.Invoke(this);
                _isDragging = false;
            }
        }

        protected virtual void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = this.gameObject.AddComponent<CanvasGroup>();
            }
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
            canvas = GetComponentInParent<Canvas>();
        }
    }
}
