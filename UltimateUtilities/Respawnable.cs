using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UltimateUtilities
{
	/// <summary>
	/// Draggable that can spawn a copy and drag that instead. Any dragged object not claimed by the
	/// drop target is destroyed when the drag ends.
	/// </summary>
	public class Respawnable : Draggable
	{
		public RectTransform prefab;
		public bool spawnCopyOnDrag;
		protected UnityEvent<Respawnable> _onRespawnableCopyCreated = new UnityEvent<Respawnable>();

		protected bool _dontDestroyOnEndDrag;

		public UnityEvent<Respawnable> OnRespawnableCopyCreated { get { return _onRespawnableCopyCreated; } }

		public override void OnBeginDrag(PointerEventData eventData)
		{
			if(spawnCopyOnDrag && prefab != null)
			{
				Canvas parentCanvas = GetComponentInParent<Canvas>();
				RectTransform rectTransform = GetComponent<RectTransform>();

				// Instantiate copy
				RectTransform copy = Instantiate(prefab, rectTransform.parent);
				copy.position = rectTransform.position;

				// ensure this respawnable class is executed
				Respawnable respawnable = copy.GetComponent<Respawnable>();
				if(respawnable == null)
				{
					respawnable = copy.gameObject.AddComponent<Respawnable>();
					respawnable.prefab = prefab;
				}
				
				// Let the outside know this created a copy so they can do stuff
				_onRespawnableCopyCreated?.Invoke(respawnable);

				// Actually start the drag event
				respawnable.spawnCopyOnDrag = false;
				// Redirecting pointerDrag sends the remaining drag events to the copy, while the
				// original stays in place.
				eventData.pointerDrag = respawnable.gameObject;
				respawnable.OnBeginDrag(eventData);
			}
			else
			{
				base.OnBeginDrag(eventData);
			}
		}

		/// Use this to claim ownership of a dragged respawnable when dropping it to prevent it from being destroyed
		public void Claim()
		{
			_dontDestroyOnEndDrag = true;
		}

		/// Override for EndDrag, also destroys object if not claimed
		public override void OnEndDrag(PointerEventData eventData)
		{
			base.OnEndDrag(eventData);

			if(!_dontDestroyOnEndDrag)
			{
				Destroy(gameObject);
			}
            // Reset so a claim covers one drag only.
            _dontDestroyOnEndDrag = false;
		}
	}
}
