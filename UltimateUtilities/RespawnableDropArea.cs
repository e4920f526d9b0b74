using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UltimateUtilities
{
    /// <summary>
    /// Drop target for dragged Respawnable objects. It raises enter, move, exit and drop events and
    /// shows highlightGraphic while a dragging Respawnable hovers over it.
    /// </summary>
    public class RespawnableDropArea : MonoBehaviour, IPointerEnterHandler, IPointerMoveHandler,
        IPointerExitHandler, IDropHandler
    {
        /// <summary>
        /// The event fired when a <see cref="Respawnable"/> is dropped on this <see cref="RespawnableDropArea"/>
        /// </summary>
        public UnityEvent<Respawnable, PointerEventData> OnRespawnableDropped => _onRespawnableDropped;

        /// <summary>
        /// Called when a <see cref="Respawnable"/> is dropped on this <see cref="RespawnableDropArea"/>
        /// </summary>
        /// <param name="eventData"></param>
        public virtual void OnDrop(PointerEventData eventData)
        {
            // Only a Respawnable that is still dragging raises the drop event. Other dropped
            // objects are ignored.
            if (eventData.pointerDrag != null)
            {
                var respawnable = eventData.pointerDrag.GetComponent<Respawnable>();
                if (respawnable != null && respawnable.IsDragging)
                {
                    _onRespawnableDropped?.Invoke(respawnable, eventData);
                }
            }

            // Runs for every drop, so the highlight is cleared even when nothing was reported.
            ResetHighlight();
        }

        /// <summary>
        /// The event fired when a respawnable enters this <see cref="RespawnableDropArea"/>
        /// </summary>
        public UnityEvent<Respawnable, PointerEventData> OnRespawnableEnter => _onRespawnableEnter;
        public RectTransform highlightGraphic;

        protected bool _pointerInside;
        /// <summary>
        /// One-shot flag. It is cleared by the next enter from a dragging Respawnable.
        /// </summary>
        protected bool _ignoreThisPointerEnter;

        /// <summary>
        /// Call this before a respawnable is respawned under this pointer to ignore the invokation of <see cref="OnRespawnableEnter"/>
        /// </summary>
        public virtual void IgnoreThisPointerEnter()
        {
            _ignoreThisPointerEnter = true;
        }

        /// <summary>
        /// Called when a respawnable enters this <see cref="RespawnableDropArea"/>
        /// </summary>
        /// <param name="eventData"></param>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (eventData.pointerDrag != null)
            {
                var respawnable = eventData.pointerDrag.GetComponent<Respawnable>();
                if (respawnable != null && respawnable.IsDragging)
                {
                    // Enter listeners run before the flag is checked. The flag only skips setting
                    // _pointerInside and the highlight for that one enter.
                    _onRespawnableEnter?.Invoke(respawnable, eventData);

                    if (_ignoreThisPointerEnter)
                    {
                        _ignoreThisPointerEnter = false;
                        return;
                    }
                    _pointerInside = true;

                    Highlight();
                }
            }
        }

        /// <summary>
        /// The event fired when a respawnable moves over this <see cref="RespawnableDropArea"/>
        /// </summary>
        public UnityEvent<Respawnable, PointerEventData> OnRespawnableMove => _onRespawnableMove;

        /// <summary>
        /// Called when a respawnable moves over this <see cref="RespawnableDropArea"/>
        /// </summary>
        /// <param name="eventData"></param>
        public virtual void OnPointerMove(PointerEventData eventData)
        {
            // Move events need _pointerInside. After an ignored enter, no moves are reported until
            // the pointer exits and re-enters.
            if (_pointerInside && eventData.pointerDrag)
            {
                var respawnable = eventData.pointerDrag.GetComponent<Respawnable>();

                if (respawnable && respawnable.IsDragging)
                {
                    _onRespawnableMove?.Invoke(respawnable, eventData);
                }
            }
        }

        /// <summary>
        /// The event fired when a respawnable exits this <see cref="RespawnableDropArea"/>
        /// </summary>
        public UnityEvent<Respawnable, PointerEventData> OnRespawnableExit => _onRespawnableExit;

        /// <summary>
        /// Called when a respawnable exits this <see cref="RespawnableDropArea"/>
        /// </summary>
        /// <param name="eventData"></param>
        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (eventData.pointerDrag != null)
            {
                var respawnable = eventData.pointerDrag.GetComponent<Respawnable>();
                if (respawnable != null && respawnable.IsDragging)
                {
                    _onRespawnableExit?.Invoke(respawnable, eventData);
                }
            }

            // Cleared on every exit, dragged or not, so a later move is never reported without a
            // new enter.
            _pointerInside = false;
            ResetHighlight();
        }

        /// <summary>
        /// Called to highlight highlight this <see cref="RespawnableDropArea"/>
        /// </summary>
        protected virtual void Highlight()
        {
            if (highlightGraphic != null)
            {
                highlightGraphic.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Called to reset highlight this <see cref="RespawnableDropArea"/>
        /// </summary>
        protected virtual void ResetHighlight()
        {
            if (highlightGraphic != null)
            {
                highlightGraphic.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Created with the object, so the public event properties return these instances even
        /// before Awake.
        /// </summary>
        protected UnityEvent<Respawnable, PointerEventData> _onRespawnableDropped
            = new UnityEvent<Respawnable, PointerEventData>();
        protected UnityEvent<Respawnable, PointerEventData> _onRespawnableEnter
            = new UnityEvent<Respawnable, PointerEventData>();
        protected UnityEvent<Respawnable, PointerEventData> _onRespawnableMove
            = new UnityEvent<Respawnable, PointerEventData>();
        protected UnityEvent<Respawnable, PointerEventData> _onRespawnableExit
            = new UnityEvent<Respawnable, PointerEventData>();

        protected virtual void Awake()
        {
            // Starts hidden, so the highlight only shows while a dragging Respawnable is inside.
            ResetHighlight();
        }
    }
}
