/*
 * Vertical list that instantiates only the items overlapping the visible height of content, taking
 * each from a per-prefab pool and returning it when it leaves view. Scroll position is a 0–1 value
 * moved by pointer drag, the wheel, the scrollbar and inertia. Each change only flags needsRedraw,
 * and LateUpdate runs at most one Redraw per frame. A controller supplies item count, total size,
 * item positions and prefabs, and is told when an item is created or returned. Changing the
 * controller clears drawn items, and data changes need InvalidateData.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UltimateUtilities
{
	public class OptimizedScrollView : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
	{
		/// <summary>
		/// With no controller, Redraw places and releases nothing and only hides the scrollbar when
		/// auto-hide is on.
		/// </summary>
		protected OptimizedScrollViewController _controller;
		/// <summary>
		/// Content height seen last frame; LateUpdate compares against it to detect resizes.
		/// </summary>
		protected float contentSize;

		// Inspector settings
		public RectTransform content; // on this transform is where everything will be drawn, instantiated at content's position
		public Scrollbar scrollbar;
		public float leftPadding = 5;
		public float rightPadding = 5;
		public bool autoHideScrollbar = true;
		public bool inertia = true;
		/// <summary>
		/// Fraction of velocity kept after one second of unscaled time; 0.135 leaves 13.5%.
		/// </summary>
		public float decelerationRate = 0.135f; // Only used when inertia is enabled
		public float scrollSensitivity = 1.0f;

		// Internal state
		protected Dictionary<int, Stack<RectTransform>> prefabPools = new Dictionary<int, Stack<RectTransform>>();
		/// <summary>
		/// 0 puts the first item at the top of content; 1 puts the end of the list at its bottom.
		/// </summary>
		protected float _scrollValue;
		/// <summary>
		/// Measured in content local units per second; positive values raise the scroll value.
		/// </summary>
		protected float velocity; // scroll velocity
		protected bool dragging;

		// Lazy redraw
		protected bool needsRedraw;
		protected Vector2 lastDragPoint = Vector2.zero;
		protected Vector2 dragPoint = Vector2.zero;


		/// <summary>
		/// Holds only the items placed by the last Redraw; indexToPrefab records each item's prefab
		/// so ReturnToPool can find the right pool.
		/// </summary>
		protected Dictionary<int, RectTransform> indexToItem = new Dictionary<int, RectTransform>();
		protected Dictionary<int, RectTransform> indexToPrefab = new Dictionary<int, RectTransform>();
		protected HashSet<int> usedIndices = new HashSet<int>();


		public virtual OptimizedScrollViewController Controller
		{
			get { return _controller; }
			set
			{
				if(_controller != value)
				{
					if(_controller != null)
					{
						// Returns the old controller's drawn items to the pools and notifies it.
						// Nothing is redrawn until a later invalidation.
						Clear();
					}
					_controller = value;
				}
			}
		}

		/// <summary>
		/// Writes the field directly, so the value is not echoed back to the scrollbar and velocity
		/// is not zeroed at the ends.
		/// </summary>
		protected virtual void OnScrollbarValueChanged(float value)
		{
			_scrollValue = value;
			InvalidateDraw();
		}
		public float ScrollValue
		{
			get { return _scrollValue; }
			set
			{
				if(_scrollValue != value)
				{
					_scrollValue = value;

					// Reaching either end stops inertia so LateUpdate stops pushing against the
					// clamp.
					if(_scrollValue == 0 || _scrollValue == 1)
					{
						velocity = 0;
					}

					if(scrollbar != null)
					{
						scrollbar.SetValueWithoutNotify(_scrollValue); // set it without the "slider has changed" callback getting triggered
					}

					InvalidateDraw();
				}
			}
		}

		#region Interface Methods
		public virtual void OnInitializePotentialDrag(PointerEventData eventData)
		{
			// Only allow left mouse button drag
			if(eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}

			// A left-button press stops any ongoing inertia.
			velocity = 0;
		}
		
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if(eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}

			if(!IsActive())
			{
				return;
			}

			// Starting point in content local space. Content itself is never moved here, because
			// items are repositioned inside it, so later points measure pointer travel only.
			dragPoint = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				content, eventData.position, eventData.pressEventCamera,
				out dragPoint
			);
			dragging = true;
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if(eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}

			// LateUpdate stops sampling velocity and lets the last sampled value decay.
			dragging = false;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if(!dragging)
			{
				return;
			}

			if(eventData.button != PointerEventData.InputButton.Left)
			{
				return;
			}
			if(!IsActive())
			{
				return;
			}

			Vector2 localPoint;
			// Skips this event when the screen point cannot be mapped onto the content plane.
			if(RectTransformUtility.ScreenPointToLocalPointInRectangle(
				content, eventData.position, eventData.pressEventCamera,
				out localPoint))
			{
				Vector2 dragDelta = (localPoint - dragPoint);
				lastDragPoint = dragPoint;
				dragPoint = localPoint;

				float viewportHeight = content.rect.height; // AKA view height
				// Despite its name, this is the scrollable range: total size minus the visible
				// height.
				float totalHeight = _controller.GetTotalSize() - viewportHeight;

				if(totalHeight > 0)
				{
					// Convert drag delta to scroll value change
					float positionChange = _scrollValue * totalHeight + dragDelta.y;
					// Example: with range 800, scroll 0.25 is offset 200; moving the pointer up 40
					// gives 240, so scroll becomes 0.3.
					ScrollValue = Mathf.Clamp01((positionChange) / totalHeight);
				}
				else
				{
					ScrollValue = 0;
				}
			}
		}
		
		public virtual void OnScroll(PointerEventData data)
		{
			if(!IsActive())
			{
				return;
			}

			velocity = 0;
			Vector2 delta = data.scrollDelta;

			float viewportHeight = content.rect.height; // AKA view height
			float totalHeight = _controller.GetTotalSize() - viewportHeight;

			if(totalHeight > 0)
			{
				// Convert scroll delta to scroll value change
				float positionChange = _scrollValue * totalHeight - delta.y * scrollSensitivity;
				// Positive wheel y moves toward the top. With range 800, scroll 0.5, delta 1 and
				// sensitivity 20, the result is (400 − 20) / 800 = 0.475.
				ScrollValue = Mathf.Clamp01((positionChange) / totalHeight);
			}
			else
			{
				ScrollValue = 0;
			}
		}
		#endregion

		#region Item Interactions
		public virtual bool ItemVisible(int index)
		{
			return indexToItem.ContainsKey(index);
		}

		public virtual void MakeItemVisible(int index)
		{
			// Items already drawn by the last Redraw are left where they are.
			if(!indexToItem.ContainsKey(index))
			{
				float viewportHeight = content.rect.height; // AKA view height
				// Aims to center the item: its position minus half the view height, floored at 0.
				// With position 900, view 200 and total 1000, the offset is 800 over a range of
				// 800, giving scroll 1.
				float offset = Mathf.Max(_controller.GetIndexPosition(index) - viewportHeight * 0.5f, 0);
				float totalHeight = _controller.GetTotalSize() - viewportHeight;

				if(totalHeight > 0)
				{
					float positionChange = offset / totalHeight;
					ScrollValue = Mathf.Clamp01(positionChange);
				}
				else
				{
					ScrollValue = 0;
				}
			}
		}
		#endregion

		#region Redraw
		public virtual void InvalidateDraw()
		{
			needsRedraw = true;
		}

		/// Call this after every data change, or any time you need to do a total data refresh
		/// ideally, implement your own callbacks or other mechanisms to do this less frequently
		public virtual void InvalidateData()
		{
			// Returns every drawn item so the next Redraw rebuilds them from the controller's
			// current data.
			Clear(); // If we're invalidating the data, get rid of the current draws

			// Update scrollbar size
			if(scrollbar != null)
			{
				float totalSize = 0;
				if(_controller != null)
				{
					totalSize = _controller.GetTotalSize();
				}
				if(totalSize > 0)
				{
					// The thumb size is the visible fraction, so view 200 over total 1000 gives
					// 0.2. An empty list or a missing controller gives a full thumb.
					scrollbar.size = content.rect.height / totalSize;
				}
				else
				{
					scrollbar.size = 1;
				}
			}

			needsRedraw = true;
		}

		// Pooling
		protected int GetPrefabHash(RectTransform prefab)
		{
			// Keyed by the prefab object's instance ID, so each distinct prefab gets its own pool.
			return prefab.GetInstanceID();
		}

		protected RectTransform GetPooledItem(RectTransform prefab)
		{
			int hash = GetPrefabHash(prefab);
			if(!prefabPools.TryGetValue(hash, out Stack<RectTransform> pool))
			{
				pool = new Stack<RectTransform>();
				prefabPools[hash] = pool;
			}
			
			if(pool.Count > 0)
			{
				// Reuse pooled item
				RectTransform item = pool.Pop();
				item.gameObject.SetActive(true);
				item.gameObject.transform.SetParent(content);
				// SetParent keeps world transform by default, which can change local scale, so
				// scale is reset after reparenting.
				item.gameObject.transform.localScale = Vector3.one;
				return item;
			}
			else
			{
				// Create new item
				return Instantiate(prefab, content);
			}
		}

		protected void ReturnToPool(RectTransform item, int index)
		{
			if(_controller != null)
			{
				// The controller is notified even though the item is pooled rather than destroyed.
				_controller.ItemWillBeDestroyed(item, index);
			}

			if(indexToPrefab.TryGetValue(index, out RectTransform prefab) && prefab != null)
			{
				int hash = GetPrefabHash(prefab);
				if(!prefabPools.TryGetValue(hash, out Stack<RectTransform> pool))
				{
					pool = new Stack<RectTransform>();
					prefabPools[hash] = pool;
				}

				item.gameObject.SetActive(false);
				// Pooled items wait inactive and unparented until GetPooledItem reparents them
				// under content.
				item.gameObject.transform.SetParent(null);
				pool.Push(item);
			}
			else
			{
				// Without a recorded prefab the item has no pool, so it is destroyed instead.
				Debug.LogError(
					"Falling back to destroy because "
					+ "indexToPrefab does not contain index " + index
				);
				Destroy(item.gameObject);
			}
		}

		public virtual void Clear()
		{
			// Return all items to their pools
			foreach(var kvp in indexToItem)
			{
				ReturnToPool(kvp.Value, kvp.Key);
			}
			// The dictionaries are cleared only after the loop, because changing them while
			// enumerating would throw.
			indexToItem.Clear(); // don't actually destroy them                
			indexToPrefab.Clear();
		}

		// Clean up pools when done
		protected void ClearAllPools()
		{
			// Destroys only pooled items, so drawn items must be returned with Clear first, as
			// OnDestroy does.
			foreach(var pool in prefabPools.Values)
			{
				foreach(var item in pool)
				{
					if(item != null)
					{
						Destroy(item.gameObject);
					}
				}
				pool.Clear();
			}
			prefabPools.Clear();
		}

		// Common sizing logic i.e. this is same for all scroll views
		protected virtual void SetItemPosition(RectTransform item, float position, int index)
		{
			// Stretches the item across content's width at its top edge, inset by the paddings;
			// its height is left as the prefab set it.
			item.anchorMin = new Vector2(0, 1);
			item.anchorMax = new Vector2(1, 1);
			item.offsetMin = new Vector2(leftPadding, item.offsetMin.y);
			item.offsetMax = new Vector2(-rightPadding, item.offsetMax.y);
			item.pivot = new Vector2(0, 1); // important: anywhere else breaks
			// With the top-left pivot, the y given is the item's top edge, and values below
			// content's top are negative.
			item.anchoredPosition = new Vector2(leftPadding, position);
		}

		protected virtual void Redraw()
		{
			if(_controller != null)
			{
				usedIndices.Clear(); // Reset without allocation

				int itemCount = _controller.GetItemCount();
				
				if(itemCount > 0)
				{
					float viewportHeight = content.rect.height;
					float totalSize = _controller.GetTotalSize();
					// Offset of the view's top into the list: total 1000, view 200 and scroll 0.5
					// give 400.
					float totalHeight = _scrollValue * (totalSize - viewportHeight);

					if(totalSize < viewportHeight) // Don't scroll if we don't need it
					{
						totalHeight = 0;
					}

					// Update scrollbar visibility
					if(autoHideScrollbar && scrollbar != null)
					{
						// The scrollbar is shown only when the list is taller than the view.
						scrollbar.gameObject.SetActive(totalSize > viewportHeight);
					}

					// This is a fraction of the total size, not of the scroll range: offset 400 of
					// 1000 gives 0.4, from which the controller picks the first item to draw.
					float scrollValue = Mathf.Clamp01(totalHeight / totalSize);
					int startIndex = _controller.FindIndexForScrollValue(scrollValue);

					float itemPos = _controller.GetIndexPosition(startIndex);
					// Item top relative to the view top. Offset 400 and item position 380 give 20,
					// placing the item 20 units above the top so it shows partly.
					float localYPos = totalHeight - itemPos;

					// Continues while an item's top lies above the view's bottom. With view 200,
					// an item at position 600 gives −200 and ends the loop.
					while(-localYPos < viewportHeight && startIndex < itemCount)
					{
						// Check if we already have this item instantiated
						RectTransform item = null;
						// Items kept from the last pass are only repositioned. New ones come from
						// the pool and are handed to the controller through ItemCreated.
						if(!indexToItem.TryGetValue(startIndex, out item))
						{
							RectTransform prefab = _controller.GetItemPrefab(startIndex);
							// A null prefab leaves that index empty and unmarked.
							if(prefab != null)
							{
								// Get item from pool
								item = GetPooledItem(prefab);
								indexToItem[startIndex] = item;
								indexToPrefab[startIndex] = prefab;
								_controller.ItemCreated(item, startIndex);
							}
						}

						if(item != null)
						{
							SetItemPosition(item, localYPos, startIndex);
							usedIndices.Add(startIndex);
						}

						startIndex++;
						if(startIndex < itemCount)
						{
							itemPos = _controller.GetIndexPosition(startIndex);
							localYPos = totalHeight - itemPos;
						}
					}
				}
				else if(autoHideScrollbar && scrollbar != null)
				{
					scrollbar.gameObject.SetActive(false);
				}
				
				// Remove unused items
				List<int> itemsToRemove = new List<int>();

				// Required because we can't mutate from within enumerator loop
				foreach(var kvp in indexToItem)
				{
					// Anything drawn but not placed in this pass goes back to its pool, including
					// every item when the list is empty.
					if(!usedIndices.Contains(kvp.Key))
					{
						itemsToRemove.Add(kvp.Key);
					}
				}

				foreach(int index in itemsToRemove)
				{
					RectTransform item = indexToItem[index];
					ReturnToPool(item, index);
					indexToItem.Remove(index);
					indexToPrefab.Remove(index);
				}
			}
			else if(autoHideScrollbar && scrollbar != null)
			{
				scrollbar.gameObject.SetActive(false);
			}
		}
		#endregion

		#region Unity Callbacks
		protected override void Awake()
		{     
			// if scrollbar isn't null, then add a listener for scroll value changed
			if(scrollbar != null)
			{
				scrollbar.onValueChanged.AddListener(OnScrollbarValueChanged);
			}       
			
			// more initialization
			if(content != null)
			{
				// Seeds the tracked size so the first LateUpdate does not count as a resize.
				contentSize = content.rect.height;
			}

			// With no controller yet, this sets a full scrollbar thumb and schedules a redraw.
			InvalidateData();
		}
		
		protected virtual void LateUpdate()
		{
			float unscaledDeltaTime = Time.unscaledDeltaTime;          

			// Scroller inertia change
			if(unscaledDeltaTime > 0)
			{
				if(!dragging && velocity != 0)
				{
					// Frame-rate independent decay: at rate 0.135, about 37% of the velocity
					// remains after half a second. Speeds under one unit per second stop outright.
					velocity *= Mathf.Pow(decelerationRate, unscaledDeltaTime);
					if(Mathf.Abs(velocity) < 1)
					{
						velocity = 0;
					}

					float totalHeight = content.rect.height;
					if(_controller != null)
					{
						totalHeight = _controller.GetTotalSize();
					}

					// Velocity is turned into a scroll change by dividing by the whole total size,
					// or by the view height when there is no controller.
					ScrollValue = Mathf.Clamp01(_scrollValue + velocity * unscaledDeltaTime / totalHeight);
				}

				if(dragging && inertia)
				{
					// Pointer travel per second since the previous frame. Resetting lastDragPoint
					// here and in OnDrag makes a pointer at rest yield zero.
					float newVelocity = (dragPoint.y - lastDragPoint.y) / unscaledDeltaTime;
					// Smoothed toward the sample with weight ten times the frame time, about 0.17
					// at 60 frames per second.
					velocity = Mathf.Lerp(velocity, newVelocity, unscaledDeltaTime * 10);
					lastDragPoint = dragPoint;
				}
			}

			float viewHeight = content.rect.height;

			// A change in content height alters which items fit, so a redraw is scheduled.
			if(viewHeight != contentSize)
			{
				contentSize = viewHeight;

				InvalidateDraw();
			}

			if(needsRedraw)
			{
				// The flag is cleared before Redraw, so a redraw requested during Redraw runs next
				// frame.
				needsRedraw = false;
				Redraw();
			}
		}

		/// Cleanup on destroy
		protected override void OnDestroy()
		{
			// Drawn items are returned first so that ClearAllPools then destroys all of them.
			Clear();
			ClearAllPools();
			if(scrollbar != null)
			{
				scrollbar.onValueChanged.RemoveListener(OnScrollbarValueChanged);
			}
		}
		#endregion
	}
}
