/*
 * Slider that also raises UnityEvents passing itself on drag, on pointer down and up, and around
 * each navigation move, with onMoveBegin firing before the base handling and onMoveEnd after it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UltimateUtilities
{
	[AddComponentMenu("UI/ExtendedSlider", 34)]
	[ExecuteAlways]
	[RequireComponent(typeof(RectTransform))]
	public class ExtendedSlider : Slider, IPointerClickHandler
	{
		public UnityEvent<ExtendedSlider> onDrag;
		public UnityEvent<ExtendedSlider> onPointerDown;
		public UnityEvent<ExtendedSlider> onPointerUp;
		public UnityEvent<ExtendedSlider> onMoveBegin;
		public UnityEvent<ExtendedSlider> onMoveEnd;


		public override void OnDrag(PointerEventData eventData)
		{
			base.OnDrag(eventData);

			onDrag?.Invoke(this);
		}
		public override void OnPointerDown(PointerEventData eventData)
		{
			// Fires before the base handler, which can jump the value to the pressed point, so
			// listeners see the value from before the press.
			onPointerDown?.Invoke(this);

			base.OnPointerDown(eventData);
		}
		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);

			onPointerUp?.Invoke(this);
		}
		/// <summary>
		/// The body is empty, but implementing the interface makes this object the click target for
		/// clicks on it, so a parent click handler does not receive them.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData) { }

		public override void OnMove(AxisEventData eventData)
		{
			onMoveBegin?.Invoke(this);

			base.OnMove(eventData);

			onMoveEnd?.Invoke(this);
		}
	}
}
