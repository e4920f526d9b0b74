using UnityEngine.EventSystems;

using TMPro;

namespace UltimateUtilities
{
	public class NoScrollTMP_InputField : TMP_InputField
	{
		public override void OnScroll(PointerEventData eventData)
		{
			// Get parent scroll rect handler and forward the event
			IScrollHandler parentScrollRect = transform.parent.GetComponentInParent<IScrollHandler>();
			if(parentScrollRect != null)
			{
				parentScrollRect.OnScroll(eventData);
			}
		}
	}
}
