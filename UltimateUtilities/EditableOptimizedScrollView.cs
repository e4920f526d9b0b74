using UnityEngine;
using UnityEngine.EventSystems;

namespace UltimateUtilities
{
	/// <summary>
	/// Awake wires this view to the drop area's four events, so without this component nothing can
	/// be dropped into the list.
	/// </summary>
	[RequireComponent(typeof(RespawnableDropArea))]
	public class EditableOptimizedScrollView : OptimizedScrollView
	{
		protected RespawnableDropArea respawnableDropArea;

		/// Get/Set controller in EditableOptimizedScrollView
		public override OptimizedScrollViewController Controller
		{
			get { return _controller; }
			set
			{
				if(_controller != value)
				{
					if(_controller != null)
					{
						Clear();
					}
					_controller = value;
				}
			}
		}

		/// Get/Set editable controller in EditableOptimizedScrollView
		public virtual EditableOptimizedScrollViewController EditableController
		{
			get { return _controller as EditableOptimizedScrollViewController; }
			set { Controller = value; }
		}

		#region Drag & Drop
		/// <summary>
		/// Turns the pointer into a distance from the top of the whole list and asks the controller
		/// for the slot there. Local y = 0 is treated as the middle of the view. Example: total
		/// 1000, view 200, scroll 0.5 gives topOffset 400, and a pointer at y = 0 maps to 400 + 100
		/// = 500.
		/// </summary>
		protected virtual int GetIndexInScrollViewForEvent(PointerEventData eventData)
		{
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				content, eventData.position, eventData.pressEventCamera,
				out localPoint
			);
			float viewportHeight = content.rect.height; // AKA view height
			float totalHeight = _controller.GetTotalSize();
			float topOffset = _scrollValue * (totalHeight - viewportHeight);
			// A list shorter than the view never scrolls, which matches the offset Redraw uses.
			if(totalHeight < viewportHeight)
			{
				topOffset = 0;
			}
			float localCenterY = topOffset + viewportHeight * 0.5f - localPoint.y;

			return EditableController.FindInsertIndexForPosition(localCenterY);
		}

		/// Remove item from indexing
		public virtual void RemoveItem(int index)
		{
			// Only the bookkeeping is dropped. The item object is neither pooled nor destroyed
			// here.
			indexToItem.Remove(index);
			indexToPrefab.Remove(index);
		}

		/// Called when a Respawnable is dragged on top of the scroll view
		public virtual void OnRespawnableEnter(Respawnable respawnable, PointerEventData eventData)
		{
			EditableOptimizedScrollViewController controller = EditableController;
			if(controller == null)
			{
				return;
			}

			// is this Respawnable compatible?
			if(!controller.IsItemCompatible(respawnable))
			{
				// if not then ignore pointer entering this drop area
				respawnableDropArea.IgnoreThisPointerEnter();
			}
		}

		/// Called when a Respawnable is dropped
		public virtual void OnRespawnableDrop(Respawnable respawnable, PointerEventData eventData)
		{
			EditableOptimizedScrollViewController controller = EditableController;
			if(controller == null)
			{
				return;
			}

			// is this Respawnable compatible?
			if(controller.IsItemCompatible(respawnable))
			{
				// this will make sure this Respawnable doesn't get destroyed
				respawnable.Claim();

				// insert the item
				int index = GetIndexInScrollViewForEvent(eventData);
				controller.InsertItem(respawnable, index);

				// remove temp space
				controller.ClearTempSpace();
			}
		}

		/// Called when a Respawnable is moved inside a scroll view
		public virtual void OnRespawnableMove(Respawnable respawnable, PointerEventData eventData)
		{
			EditableOptimizedScrollViewController controller = EditableController;
			if(controller == null)
			{
				return;
			}

			// is this Respawnable compatible?
			if(controller.IsItemCompatible(respawnable))
			{
				int index = GetIndexInScrollViewForEvent(eventData);
				// The gap is sized from the prefab's height, not the dragged instance's.
				controller.SetTempSpace(respawnable.prefab.rect.height, index);
			}
		}

		/// Called when a Respawnable exits the viewport of a scroll view
		public virtual void OnRespawnableExit(Respawnable respawnable, PointerEventData eventData)
		{
			EditableOptimizedScrollViewController controller = EditableController;
			if(controller != null)
			{
				// remove temp space
				controller.ClearTempSpace();
			}
		}
		#endregion

		#region Unity Callbacks
		protected override void Awake()
		{
			base.Awake();

			respawnableDropArea = GetComponent<RespawnableDropArea>();
			if(respawnableDropArea != null)
			{
				respawnableDropArea.OnRespawnableDropped.AddListener(OnRespawnableDrop);
				respawnableDropArea.OnRespawnableEnter.AddListener(OnRespawnableEnter);
				respawnableDropArea.OnRespawnableMove.AddListener(OnRespawnableMove);
				respawnableDropArea.OnRespawnableExit.AddListener(OnRespawnableExit);
			}
		}
		/// <summary>
		/// Removes exactly the listeners Awake added.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if(respawnableDropArea != null)
			{
				respawnableDropArea.OnRespawnableDropped.RemoveListener(OnRespawnableDrop);
				respawnableDropArea.OnRespawnableEnter.RemoveListener(OnRespawnableEnter);
				respawnableDropArea.OnRespawnableMove.RemoveListener(OnRespawnableMove);
				respawnableDropArea.OnRespawnableExit.RemoveListener(OnRespawnableExit);
			}
		}
		#endregion
	}
}
