/*
 * Feeds a recycling scroll view with one row per controllable (params and actions), taken from a
 * filter, a set container, a set or a set group, in that order of preference. RebuildData gathers
 * the current list, clears the view, computes every row's top position and the total height from
 * per-type prefab heights, then invalidates the view. The view then asks GetItemPrefab for each
 * index and reports ItemCreated and ItemWillBeDestroyed, which bind rows to their controllable and
 * release them. When the source reports an active param group, draggable prefabs and their heights
 * replace the normal ones. Sources are attached through three properties that hold at most one
 * source each time one is assigned, and Awake and OnDestroy wire and unwire the listeners.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using UltimateCore;
using UltimateUtilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Action = UltimateCore.Action;
using Object = UnityEngine.Object;

namespace UltimateCore
{
	/// <summary>
	/// Optimized scroll-view (supports data recycling) UI that handles the instantiation and destruction of Controllable UI objects
	/// </summary>
	public class ControllablesContentsUI : GenericOptimizedScrollViewController
	{
		public OptimizedScrollView scrollView; //The target OptimizedScrollView
		
		/// <summary>
		/// Normal row prefabs, one per param value type plus one for actions. GetControllablePrefab
		/// chooses among them and SetPrefabHeights reads their heights, so leaving one unassigned
		/// gives that type a null prefab and a height of 0.
		/// </summary>
		public RectTransform intParamPrefab;
		public RectTransform intOverrideParamPrefab;
		public RectTransform floatParamPrefab;
		public RectTransform floatOverrideParamPrefab;
		public RectTransform floatAdjusterParamPrefab;
		public RectTransform angleParamPrefab;
		public RectTransform boolParamPrefab;
		public RectTransform boolOverrideParamPrefab;
		public RectTransform stringParamPrefab;
		public RectTransform stringOverrideParamPrefab;
		public RectTransform stringParamMultiLinePrefab;
		public RectTransform stringChooserParamPrefab;
		public RectTransform stringChooserOverrideParamPrefab;
		public RectTransform vector2ParamPrefab;
		public RectTransform vector3ParamPrefab;
		public RectTransform vector3ParamRelativePrefab;
		public RectTransform vector4ParamPrefab;
		public RectTransform quaternionParamPrefab;
		public RectTransform colorParamPrefab;
		public RectTransform colorOverrideParamPrefab;
		public RectTransform filePathParamPrefab;
		public RectTransform textureParamPrefab;
		public RectTransform textureOverrideParamPrefab;
		public RectTransform actionPrefab;
		
		/// <summary>
		/// Draggable row prefabs, used instead of the normal ones when the source is an active
		/// param group, and as the prefab a drag copy spawns from. When one is unassigned, its
		/// normal counterpart is used for both the prefab (GetControllableDraggablePrefab) and the
		/// height (SetPrefabHeights), so the layout and the created rows stay in step.
		/// </summary>
		public RectTransform draggableIntParamPrefab;
		public RectTransform draggableIntOverrideParamPrefab;
		public RectTransform draggableFloatParamPrefab;
		public RectTransform draggableFloatOverrideParamPrefab;
		public RectTransform draggableFloatAdjusterParamPrefab;
		public RectTransform draggableAngleParamPrefab;
		public RectTransform draggableBoolParamPrefab;
		public RectTransform draggableBoolOverrideParamPrefab;
		public RectTransform draggableStringParamPrefab;
		public RectTransform draggableStringOverrideParamPrefab;
		public RectTransform draggableStringParamMultiLinePrefab;
		public RectTransform draggableStringChooserParamPrefab;
		public RectTransform draggableStringChooserOverrideParamPrefab;
		public RectTransform draggableVector2ParamPrefab;
		public RectTransform draggableVector3ParamPrefab;
		public RectTransform draggableVector3RelativeParamPrefab;
		public RectTransform draggableVector4ParamPrefab;
		public RectTransform draggableQuaternionParamPrefab;
		public RectTransform draggableColorParamPrefab;
		public RectTransform draggableColorOverrideParamPrefab;
		public RectTransform draggableFilePathParamPrefab;
		public RectTransform draggableTextureParamPrefab;
		public RectTransform draggableTextureOverrideParamPrefab;
		public RectTransform draggableActionPrefab;
		
		/// <summary>
		/// Gap above the first row: the first row's position and the starting total size both equal
		/// this value.
		/// </summary>
		public float topPadding = 5f;
		/// <summary>
		/// Added after every param row of a built-in type, even one whose height is 0, and after
		/// extension and action rows that have a nonzero height, so the total size ends with one
		/// trailing gap.
		/// </summary>
		public float itemSpacing = 5f;
		/// <summary>
		/// When true, ItemCreated gives each row a Respawnable that spawns a copy from the
		/// draggable prefab on drag and binds that copy to the row's controllable.
		/// </summary>
		public bool spawnCopyOnDrag;
		
		public ControllablesFilter controllablesFilter; //Optional: Let's you display a filtered list of controllables instead of the entire contents of the contents

		/// <summary>
		/// Cached row heights for the prefabs above, filled by SetPrefabHeights and read only by
		/// RecalculateIndexToPosition; they stay 0 until Awake has run.
		/// </summary>
		protected float intParamHeight;
		protected float intOverrideParamHeight;
		protected float floatParamHeight;
		protected float floatOverrideParamHeight;
		protected float floatAdjusterParamHeight;
		protected float angleParamHeight;
		protected float boolParamHeight;
		protected float boolOverrideParamHeight;
		protected float stringParamHeight;
		protected float stringOverrideParamHeight;
		protected float stringParamMultiLineHeight;
		protected float stringChooserParamHeight;
		protected float stringChooserOverrideParamHeight;
		protected float vector2ParamHeight;
		protected float vector3ParamHeight;
		protected float vector3ParamRelativeHeight;
		protected float vector4ParamHeight;
		protected float quaternionParamHeight;
		protected float colorParamHeight;
		protected float colorOverrideParamHeight;
		protected float filePathParamHeight;
		protected float textureParamHeight;
		protected float textureOverrideParamHeight;
		protected float actionHeight;
		/// <summary>
		/// After SetPrefabHeights each draggable height is its draggable prefab's height or, with
		/// that prefab unassigned, the matching normal height, which mirrors the prefab fallback in
		/// GetControllableDraggablePrefab.
		/// </summary>
		protected float draggableIntParamHeight;
		protected float draggableIntOverrideParamHeight;
		protected float draggableFloatParamHeight;
		protected float draggableFloatOverrideParamHeight;
		protected float draggableFloatAdjusterParamHeight;
		protected float draggableAngleParamHeight;
		protected float draggableBoolParamHeight;
		protected float draggableBoolOverrideParamHeight;
		protected float draggableStringParamHeight;
		protected float draggableStringOverrideParamHeight;
		protected float draggableStringParamMultiLineHeight;
		protected float draggableStringChooserParamHeight;
		protected float draggableStringChooserOverrideParamHeight;
		protected float draggableVector2ParamHeight;
		protected float draggableVector3ParamHeight;
		protected float draggableVector3RelativeParamHeight;
		protected float draggableVector4ParamHeight;
		protected float draggableQuaternionParamHeight;
		protected float draggableColorParamHeight;
		protected float draggableColorOverrideParamHeight;
		protected float draggableFilePathParamHeight;
		protected float draggableTextureParamHeight;
		protected float draggableTextureOverrideParamHeight;
		protected float draggableActionHeight;

		/// <summary>
		/// Only RebuildData writes this, setting it true when the filter or the set group reports
		/// an active param group. It selects both the heights used for layout and the prefabs
		/// handed to the view, so the two choices change together.
		/// </summary>
		protected bool _isActiveGroup = false;
		
		/// <summary>
		/// Serialized so sources can be assigned in the inspector, where several may be set at
		/// once; Awake wires every assigned one and RebuildData's priority decides which is shown.
		/// Assigning a non-null source through a property clears the other two.
		/// </summary>
		[SerializeField]
		protected ControllablesSetContainer _controllablesSetContainer;
		[SerializeField]
		protected ControllablesSet _controllablesSet;
		[SerializeField]
		protected ControllablesSetGroup _controllablesSetGroup;

		/// <summary>
		/// Subscribed in Awake. The filter decides what is visible, so any change in its result
		/// relays out every row.
		/// </summary>
		protected virtual void OnFilteredControllablesChanged(ControllablesFilter controllablesFilter)
		{
			RebuildData();
		}
		
		/// <summary>
		/// Heights are read once from the prefab rects, in Awake. An unassigned prefab leaves its
		/// height at 0, except that an unassigned draggable prefab takes the height of its normal
		/// prefab. A prefab resized later needs this method and RebuildData called again.
		/// </summary>
		protected virtual void SetPrefabHeights()
		{
			// Each row's slot in the layout is exactly this height plus itemSpacing, so a prefab
			// whose created instance has a different height will not fill its slot exactly.
			if (intParamPrefab != null) intParamHeight = intParamPrefab.rect.height;
			if (intOverrideParamPrefab != null) intOverrideParamHeight = intOverrideParamPrefab.rect.height;
			if (floatParamPrefab != null) floatParamHeight = floatParamPrefab.rect.height;
			if (floatOverrideParamPrefab != null) floatOverrideParamHeight = floatOverrideParamPrefab.rect.height;
			if (floatAdjusterParamPrefab != null) floatAdjusterParamHeight = floatAdjusterParamPrefab.rect.height;
			if (angleParamPrefab != null) angleParamHeight = angleParamPrefab.rect.height;
			if (boolParamPrefab != null) boolParamHeight = boolParamPrefab.rect.height;
			if (boolOverrideParamPrefab != null) boolOverrideParamHeight = boolOverrideParamPrefab.rect.height;
			if (stringParamPrefab != null) stringParamHeight = stringParamPrefab.rect.height;
			if (stringOverrideParamPrefab != null) stringOverrideParamHeight = stringOverrideParamPrefab.rect.height;
			if (stringParamMultiLinePrefab != null) stringParamMultiLineHeight = stringParamMultiLinePrefab.rect.height;
			if (stringChooserParamPrefab != null) stringChooserParamHeight = stringChooserParamPrefab.rect.height;
			if (stringChooserOverrideParamPrefab != null) stringChooserOverrideParamHeight = stringChooserOverrideParamPrefab.rect.height;
			if (vector2ParamPrefab != null) vector2ParamHeight = vector2ParamPrefab.rect.height;
			if (vector3ParamPrefab != null) vector3ParamHeight = vector3ParamPrefab.rect.height;
			if (vector3ParamRelativePrefab != null) vector3ParamRelativeHeight = vector3ParamRelativePrefab.rect.height;
			if (vector4ParamPrefab != null) vector4ParamHeight = vector4ParamPrefab.rect.height;
			if (quaternionParamPrefab != null) quaternionParamHeight = quaternionParamPrefab.rect.height;
			if (colorParamPrefab != null) colorParamHeight = colorParamPrefab.rect.height;
			if (colorOverrideParamPrefab != null) colorOverrideParamHeight = colorOverrideParamPrefab.rect.height;
			if (filePathParamPrefab != null) filePathParamHeight = filePathParamPrefab.rect.height;
			if (textureParamPrefab != null) textureParamHeight = textureParamPrefab.rect.height;
			if (textureOverrideParamPrefab != null) textureOverrideParamHeight = textureOverrideParamPrefab.rect.height;
			if (actionPrefab != null) actionHeight = actionPrefab.rect.height;
			// The draggable heights come after all normal heights because their else branches copy
			// a normal height, which must already be read.
			if (draggableIntParamPrefab != null) draggableIntParamHeight = draggableIntParamPrefab.rect.height; else draggableIntParamHeight = intParamHeight;
			if (draggableIntOverrideParamPrefab != null) draggableIntOverrideParamHeight = draggableIntOverrideParamPrefab.rect.height; else draggableIntOverrideParamHeight = intOverrideParamHeight;
			if (draggableFloatParamPrefab != null) draggableFloatParamHeight = draggableFloatParamPrefab.rect.height; else draggableFloatParamHeight = floatParamHeight;
			if (draggableFloatOverrideParamPrefab != null) draggableFloatOverrideParamHeight = draggableFloatOverrideParamPrefab.rect.height; else draggableFloatOverrideParamHeight = floatOverrideParamHeight;
			if (draggableFloatAdjusterParamPrefab != null) draggableFloatAdjusterParamHeight = draggableFloatAdjusterParamPrefab.rect.height; else draggableFloatAdjusterParamHeight = floatAdjusterParamHeight;
			if (draggableAngleParamPrefab != null) draggableAngleParamHeight = draggableAngleParamPrefab.rect.height; else draggableAngleParamHeight = angleParamHeight;
			if (draggableBoolParamPrefab != null) draggableBoolParamHeight = draggableBoolParamPrefab.rect.height; else draggableBoolParamHeight = boolParamHeight;
			if (draggableBoolOverrideParamPrefab != null) draggableBoolOverrideParamHeight = draggableBoolOverrideParamPrefab.rect.height; else draggableBoolOverrideParamHeight = boolOverrideParamHeight;
			if (draggableStringParamPrefab != null) draggableStringParamHeight = draggableStringParamPrefab.rect.height; else draggableStringParamHeight = stringParamHeight;
			if (draggableStringOverrideParamPrefab != null) draggableStringOverrideParamHeight = draggableStringOverrideParamPrefab.rect.height; else draggableStringOverrideParamHeight = stringOverrideParamHeight;
			if (draggableStringParamMultiLinePrefab != null) draggableStringParamMultiLineHeight = draggableStringParamMultiLinePrefab.rect.height; else draggableStringParamMultiLineHeight = stringParamMultiLineHeight;
			if (draggableStringChooserParamPrefab != null) draggableStringChooserParamHeight = draggableStringChooserParamPrefab.rect.height; else draggableStringChooserParamHeight = stringChooserParamHeight;
			if (draggableStringChooserOverrideParamPrefab != null) draggableStringChooserOverrideParamHeight = draggableStringChooserOverrideParamPrefab.rect.height; else draggableStringChooserOverrideParamHeight = stringChooserOverrideParamHeight;
			if (draggableVector2ParamPrefab != null) draggableVector2ParamHeight = draggableVector2ParamPrefab.rect.height; else draggableVector2ParamHeight = vector2ParamHeight;
			if (draggableVector3ParamPrefab != null) draggableVector3ParamHeight = draggableVector3ParamPrefab.rect.height; else draggableVector3ParamHeight = vector3ParamHeight;
			if (draggableVector3RelativeParamPrefab != null) draggableVector3RelativeParamHeight = draggableVector3RelativeParamPrefab.rect.height; else draggableVector3RelativeParamHeight = vector3ParamRelativeHeight;
			if (draggableVector4ParamPrefab != null) draggableVector4ParamHeight = draggableVector4ParamPrefab.rect.height; else draggableVector4ParamHeight = vector4ParamHeight;
			if (draggableQuaternionParamPrefab != null) draggableQuaternionParamHeight = draggableQuaternionParamPrefab.rect.height; else draggableQuaternionParamHeight = quaternionParamHeight;
			if (draggableColorParamPrefab != null) draggableColorParamHeight = draggableColorParamPrefab.rect.height; else draggableColorParamHeight = colorParamHeight;
			if (draggableColorOverrideParamPrefab != null) draggableColorOverrideParamHeight = draggableColorOverrideParamPrefab.rect.height; else draggableColorOverrideParamHeight = colorOverrideParamHeight;
			if (draggableFilePathParamPrefab != null) draggableFilePathParamHeight = draggableFilePathParamPrefab.rect.height; else draggableFilePathParamHeight = filePathParamHeight;
			if (draggableTextureParamPrefab != null) draggableTextureParamHeight = draggableTextureParamPrefab.rect.height; else draggableTextureParamHeight = textureParamHeight;
			if (draggableTextureOverrideParamPrefab != null) draggableTextureOverrideParamHeight = draggableTextureOverrideParamPrefab.rect.height; else draggableTextureOverrideParamHeight = textureOverrideParamHeight;
			if (draggableActionPrefab != null) draggableActionHeight = draggableActionPrefab.rect.height; else draggableActionHeight = actionHeight;
		}

		/// <summary>
		/// Hook for param value types the built-in switches do not handle. The default 0 gives such
		/// a row no space: it still gets an index position, but the next row starts at the same
		/// spot. Override it together with GetParamPrefabExtension and
		/// GetParamDraggablePrefabExtension so layout and prefabs agree.
		/// </summary>
		protected virtual float GetParamHeightExtension(Param param)
		{
			return 0f;
		}

		/// <summary>
		/// Draggable height while an active group is shown, otherwise the normal one. A subclass
		/// can size individual actions here; returning 0 gives the action no space.
		/// </summary>
		protected virtual float GetActionHeight(Action action)
		{
			if (_isActiveGroup) return draggableActionHeight;
			return actionHeight;
		}

		/// <summary>
		/// Walks the controllables once, recording each row's top edge in indexToPosition and
		/// summing _totalSize. Exactly one entry is added per controllable, so entry i lines up
		/// with index i of the source that GetItemPrefab and ItemCreated read. Example with
		/// topPadding 5, itemSpacing 5, an Int row of height 30 then a Bool row of height 20:
		/// positions are 5 and 40, and _totalSize is 5 + 35 + 25 = 65.
		/// </summary>
		protected virtual void RecalculateIndexToPosition(IEnumerable<Controllable> controllables)
		{
			_totalSize = topPadding;

			// Cleared first so a rebuild with fewer controllables leaves no stale positions
			// behind.
			indexToPosition.Clear();
			float currentPosition = topPadding;

			// Both loops are the same except for the heights: this one uses the draggable heights,
			// matching GetControllableDraggablePrefab, which GetItemPrefab uses for an active
			// group.
			if (_isActiveGroup)
			{
				foreach (Controllable controllable in controllables)
				{
					// Stays 0 for a controllable that is neither a Param nor an Action, so such an
					// entry takes no space.
					float paramSpacing = 0f;
					// Added before the spacing is known because the position is the row's top
					// edge; the continue in the default case still leaves this entry in place.
					indexToPosition.Add(currentPosition);

					if (controllable is Param param)
					{
						switch (param.ValueType)
						{
							case ParamValueType.Int:
								paramSpacing = draggableIntParamHeight + itemSpacing;
								break;
							case ParamValueType.IntOverride:
								paramSpacing = draggableIntOverrideParamHeight + itemSpacing;
								break;
							case ParamValueType.Float:
								paramSpacing = draggableFloatParamHeight + itemSpacing;
								break;
							case ParamValueType.FloatOverride:
								paramSpacing = draggableFloatOverrideParamHeight + itemSpacing;
								break;
							case ParamValueType.FloatAdjuster:
								paramSpacing = draggableFloatAdjusterParamHeight + itemSpacing;
								break;
							case ParamValueType.Angle:
								paramSpacing = draggableAngleParamHeight + itemSpacing;
								break;
							case ParamValueType.Bool:
								paramSpacing = draggableBoolParamHeight + itemSpacing;
								break;
							case ParamValueType.BoolOverride:
								paramSpacing = draggableBoolOverrideParamHeight + itemSpacing;
								break;
							// Must make the same multi-line choice as
							// GetControllableDraggablePrefab, or the slot height would not match
							// the row created in it.
							case ParamValueType.String:
								if (((ParamString)param).requestMultiLineUI == true) paramSpacing = draggableStringParamMultiLineHeight + itemSpacing;
								else paramSpacing = draggableStringParamHeight + itemSpacing;
								break;
							case ParamValueType.StringOverride:
								paramSpacing = draggableStringOverrideParamHeight + itemSpacing;
								break;
							case ParamValueType.StringChooser:
								paramSpacing = draggableStringChooserParamHeight + itemSpacing;
								break;
							case ParamValueType.StringChooserOverride:
								paramSpacing = draggableStringChooserOverrideParamHeight + itemSpacing;
								break;
							case ParamValueType.Vector2:
								paramSpacing = draggableVector2ParamHeight + itemSpacing;
								break;
							case ParamValueType.Vector3:
								paramSpacing = draggableVector3ParamHeight + itemSpacing;
								break;
							case ParamValueType.Vector3Relative:
								paramSpacing = draggableVector3RelativeParamHeight + itemSpacing;
								break;
							case ParamValueType.Vector4:
								paramSpacing = draggableVector4ParamHeight + itemSpacing;
								break;
							case ParamValueType.Quaternion:
								paramSpacing = draggableQuaternionParamHeight + itemSpacing;
								break;
							case ParamValueType.Color:
								paramSpacing = draggableColorParamHeight + itemSpacing;
								break;
							case ParamValueType.ColorOverride:
								paramSpacing = draggableColorOverrideParamHeight + itemSpacing;
								break;
							case ParamValueType.FilePath:
								paramSpacing = draggableFilePathParamHeight + itemSpacing;
								break;
							case ParamValueType.Texture:
								paramSpacing = draggableTextureParamHeight + itemSpacing;
								break;
							case ParamValueType.TextureOverride:
								paramSpacing = draggableTextureOverrideParamHeight + itemSpacing;
								break;
							// An extension height of 0 skips to the next controllable.
							// paramSpacing is still 0 at that point, so this adds nothing, the
							// same as a zero-height action.
							default:
								float extension = GetParamHeightExtension(param);
								if(extension == 0) continue;
								paramSpacing = extension + itemSpacing;
								break;
						}
					}
					else if (controllable is Action action)
					{
						// Unlike an extension param, an action of height 0 reaches the totals
						// below, but adds 0 to them.
						float actionHeight = GetActionHeight(action);
						if (actionHeight != 0f) paramSpacing = actionHeight + itemSpacing;
					}
					
					// _totalSize starts at topPadding and grows with currentPosition, so after the
					// loop both mark the bottom of the last slot, trailing itemSpacing included.
					_totalSize += paramSpacing;
					currentPosition += paramSpacing;
				}
			}
			else
			{
				// Same walk with the normal heights, used whenever the source is not an active
				// param group.
				foreach (Controllable controllable in controllables)
				{
					float paramSpacing = 0f;
					indexToPosition.Add(currentPosition);

					if (controllable is Param param)
					{
						switch (param.ValueType)
						{
							case ParamValueType.Int:
								paramSpacing = intParamHeight + itemSpacing;
								break;
							case ParamValueType.IntOverride:
								paramSpacing = intOverrideParamHeight + itemSpacing;
								break;
							case ParamValueType.Float:
								paramSpacing = floatParamHeight + itemSpacing;
								break;
							case ParamValueType.FloatOverride:
								paramSpacing = floatOverrideParamHeight + itemSpacing;
								break;
							case ParamValueType.FloatAdjuster:
								paramSpacing = floatAdjusterParamHeight + itemSpacing;
								break;
							case ParamValueType.Angle:
								paramSpacing = angleParamHeight + itemSpacing;
								break;
							case ParamValueType.Bool:
								paramSpacing = boolParamHeight + itemSpacing;
								break;
							case ParamValueType.BoolOverride:
								paramSpacing = boolOverrideParamHeight + itemSpacing;
								break;
							case ParamValueType.String:
								// Mirrors the multi-line choice in GetControllablePrefab so the
								// slot fits the normal string prefab created for it.
								if (((ParamString)param).requestMultiLineUI == true) paramSpacing = stringParamMultiLineHeight + itemSpacing;
								else paramSpacing = stringParamHeight + itemSpacing;
								break;
							case ParamValueType.StringOverride:
								paramSpacing = stringOverrideParamHeight + itemSpacing;
								break;
							case ParamValueType.StringChooser:
								paramSpacing = stringChooserParamHeight + itemSpacing;
								break;
							case ParamValueType.StringChooserOverride:
								paramSpacing = stringChooserOverrideParamHeight + itemSpacing;
								break;
							case ParamValueType.Vector2:
								paramSpacing = vector2ParamHeight + itemSpacing;
								break;
							case ParamValueType.Vector3:
								paramSpacing = vector3ParamHeight + itemSpacing;
								break;
							case ParamValueType.Vector3Relative:
								paramSpacing = vector3ParamRelativeHeight + itemSpacing;
								break;
							case ParamValueType.Vector4:
								paramSpacing = vector4ParamHeight + itemSpacing;
								break;
							case ParamValueType.Quaternion:
								paramSpacing = quaternionParamHeight + itemSpacing;
								break;
							case ParamValueType.Color:
								paramSpacing = colorParamHeight + itemSpacing;
								break;
							case ParamValueType.ColorOverride:
								paramSpacing = colorOverrideParamHeight + itemSpacing;
								break;
							case ParamValueType.FilePath:
								paramSpacing = filePathParamHeight + itemSpacing;
								break;
							case ParamValueType.Texture:
								paramSpacing = textureParamHeight + itemSpacing;
								break;
							case ParamValueType.TextureOverride:
								paramSpacing = textureOverrideParamHeight + itemSpacing;
								break;
							default:
								float extension = GetParamHeightExtension(param);
								if(extension == 0) continue;
								paramSpacing = extension + itemSpacing;
								break;
						}
					}
					else if (controllable is Action action)
					{
						float actionHeight = GetActionHeight(action);
						if (actionHeight != 0f) paramSpacing = actionHeight + itemSpacing;
					}

					_totalSize += paramSpacing;
					currentPosition += paramSpacing;
				}
			}
		}

		/// <summary>
		/// Picks the source in fixed priority: filter, then container, then set, then group. A
		/// filter therefore wins even when a source is also assigned; the setters and Awake pass
		/// that source on to the filter.
		/// </summary>
		protected virtual void RebuildData()
		{
			// Reset first so a previous active group does not leave the draggable layout in place
			// after the source changes.
			_isActiveGroup = false;
			IEnumerable<Controllable> finalControllablesList = null;
			if (controllablesFilter != null)
			{
				// For a filter, its own IsActiveParamGroup decides; a container or a set never
				// switches to draggable rows here.
				if (controllablesFilter.IsActiveParamGroup) _isActiveGroup = true;
				finalControllablesList = controllablesFilter.GetFilteredControllables();
			}
			else if (_controllablesSetContainer != null)
			{
				finalControllablesList = _controllablesSetContainer.GetControllables();
			}
			else if (_controllablesSet != null)
			{
				finalControllablesList = _controllablesSet.GetControllables();
			}
			else if (_controllablesSetGroup != null)
			{
				if (_controllablesSetGroup.IsActiveParamGroup) _isActiveGroup = true;
				finalControllablesList = _controllablesSetGroup.GetControllables();
			}

			// Without a source or a scroll view this returns without touching the view; the
			// property setters clear the view themselves when a source is removed.
			if (finalControllablesList != null && scrollView != null)
			{
				// The view is cleared first, and InvalidateData runs only after indexToPosition
				// and _totalSize hold the new layout.
				scrollView.Clear();
				RecalculateIndexToPosition(finalControllablesList);
				scrollView.InvalidateData();
			}
		}

		/// <summary>
		/// Normal prefab for custom value types; null by default, pairing with the zero default of
		/// GetParamHeightExtension.
		/// </summary>
		protected virtual RectTransform GetParamPrefabExtension(Param param)
		{
			return null;
		}

		/// <summary>
		/// Action prefab chosen by _isActiveGroup; overridable per action.
		/// </summary>
		protected virtual RectTransform GetActionPrefab(Action action)
		{
			if (_isActiveGroup) return draggableActionPrefab;
			return actionPrefab;
		}
		
		/// <summary>
		/// Maps a controllable to its normal row prefab by value type, sends actions to
		/// GetActionPrefab and gives null for anything else. Its choices must match the normal
		/// heights in RecalculateIndexToPosition.
		/// </summary>
		protected virtual RectTransform GetControllablePrefab(Controllable controllable)
		{
			if (controllable is Param param)
			{
				switch (param.ValueType)
				{
					case ParamValueType.Int: return intParamPrefab;
					case ParamValueType.IntOverride: return intOverrideParamPrefab;
					case ParamValueType.Float: return floatParamPrefab;
					case ParamValueType.FloatOverride: return floatOverrideParamPrefab;
					case ParamValueType.FloatAdjuster: return floatAdjusterParamPrefab;
					case ParamValueType.Angle: return angleParamPrefab;
					case ParamValueType.Bool: return boolParamPrefab;
					case ParamValueType.BoolOverride: return boolOverrideParamPrefab;
					case ParamValueType.String:
						if (((ParamString)param).requestMultiLineUI == true) return stringParamMultiLinePrefab;
						else return stringParamPrefab;
					case ParamValueType.StringOverride: return stringOverrideParamPrefab;
					case ParamValueType.StringChooser: return stringChooserParamPrefab;
					case ParamValueType.StringChooserOverride: return stringChooserOverrideParamPrefab;
					case ParamValueType.Vector2: return vector2ParamPrefab;
					case ParamValueType.Vector3: return vector3ParamPrefab;
					case ParamValueType.Vector3Relative: return vector3ParamRelativePrefab;
					case ParamValueType.Vector4: return vector4ParamPrefab;
					case ParamValueType.Quaternion: return quaternionParamPrefab;
					case ParamValueType.Color: return colorParamPrefab;
					case ParamValueType.ColorOverride: return colorOverrideParamPrefab;
					case ParamValueType.FilePath: return filePathParamPrefab;
					case ParamValueType.Texture: return textureParamPrefab;
					case ParamValueType.TextureOverride: return textureOverrideParamPrefab;
					default: return GetParamPrefabExtension(param);
				}
			}
			else if (controllable is Action action)
			{
				return GetActionPrefab(action);
			}

			return null;
		}

		protected virtual RectTransform GetParamDraggablePrefabExtension(Param param)
		{
			return null;
		}

		/// <summary>
		/// Falls back to actionPrefab so active-group rows and drag copies of actions still get a
		/// prefab when no draggable action prefab is assigned.
		/// </summary>
		protected virtual RectTransform GetActionDraggablePrefab(Action action)
		{
			if (draggableActionPrefab != null) return draggableActionPrefab;
			return actionPrefab;
		}
		
		/// <summary>
		/// Draggable counterpart of GetControllablePrefab: each built-in type returns its draggable
		/// prefab when assigned and its normal prefab otherwise. It serves both active-group rows
		/// through GetItemPrefab and the Respawnable copies set up in ItemCreated.
		/// </summary>
		protected virtual RectTransform GetControllableDraggablePrefab(Controllable controllable)
		{
			if (controllable is Param param)
			{
				switch (param.ValueType)
				{
					case ParamValueType.Int:
						if (draggableIntParamPrefab != null) return draggableIntParamPrefab;
						return intParamPrefab;
					case ParamValueType.IntOverride:
						if (draggableIntOverrideParamPrefab != null) return draggableIntOverrideParamPrefab;
						return intOverrideParamPrefab;
					case ParamValueType.Float:
						if (draggableFloatParamPrefab != null) return draggableFloatParamPrefab;
						return floatParamPrefab;
					case ParamValueType.FloatOverride:
						if (draggableFloatOverrideParamPrefab != null) return draggableFloatOverrideParamPrefab;
						return floatOverrideParamPrefab;
					case ParamValueType.FloatAdjuster:
						if (draggableFloatAdjusterParamPrefab != null) return draggableFloatAdjusterParamPrefab;
						return floatAdjusterParamPrefab;
					case ParamValueType.Angle:
						if (draggableAngleParamPrefab != null) return draggableAngleParamPrefab;
						return angleParamPrefab;
					case ParamValueType.Bool:
						if (draggableBoolParamPrefab != null) return draggableBoolParamPrefab;
						return boolParamPrefab;
					case ParamValueType.BoolOverride:
						if (draggableBoolOverrideParamPrefab != null) return draggableBoolOverrideParamPrefab;
						return boolOverrideParamPrefab;
					case ParamValueType.String:
						if (((ParamString)param).requestMultiLineUI == true)
						{
							if (draggableStringParamMultiLinePrefab != null) return draggableStringParamMultiLinePrefab;
							return stringParamMultiLinePrefab;
						}
						else
						{
							if (draggableStringParamPrefab != null) return draggableStringParamPrefab;
							return stringParamPrefab;
						}
					case ParamValueType.StringOverride:
						if (draggableStringOverrideParamPrefab != null) return draggableStringOverrideParamPrefab;
						return stringOverrideParamPrefab;
					case ParamValueType.StringChooser:
						if (draggableStringChooserParamPrefab != null) return draggableStringChooserParamPrefab;
						return stringChooserParamPrefab;
					case ParamValueType.StringChooserOverride:
						if (draggableStringChooserOverrideParamPrefab != null) return draggableStringChooserOverrideParamPrefab;
						return stringChooserOverrideParamPrefab;
					case ParamValueType.Vector2:
						if (draggableVector2ParamPrefab != null) return draggableVector2ParamPrefab;
						return vector2ParamPrefab;
					case ParamValueType.Vector3:
						if (draggableVector3ParamPrefab != null) return draggableVector3ParamPrefab;
						return vector3ParamPrefab;
					case ParamValueType.Vector3Relative:
						if (draggableVector3RelativeParamPrefab != null) return draggableVector3RelativeParamPrefab;
						return vector3ParamRelativePrefab;
					case ParamValueType.Vector4:
						if (draggableVector4ParamPrefab != null) return draggableVector4ParamPrefab;
						return vector4ParamPrefab;
					case ParamValueType.Quaternion:
						if (draggableQuaternionParamPrefab != null) return draggableQuaternionParamPrefab;
						return quaternionParamPrefab;
					case ParamValueType.Color:
						if (draggableColorParamPrefab != null) return draggableColorParamPrefab;
						return colorParamPrefab;
					case ParamValueType.ColorOverride:
						if (draggableColorOverrideParamPrefab != null) return draggableColorOverrideParamPrefab;
						return colorOverrideParamPrefab;
					case ParamValueType.FilePath:
						if (draggableFilePathParamPrefab != null) return draggableFilePathParamPrefab;
						return filePathParamPrefab;
					case ParamValueType.Texture:
						if (draggableTextureParamPrefab != null) return draggableTextureParamPrefab;
						return textureParamPrefab;
					case ParamValueType.TextureOverride:
						if (draggableTextureOverrideParamPrefab != null) return draggableTextureOverrideParamPrefab;
						return textureOverrideParamPrefab;
					// Custom value types get no automatic fallback to a normal prefab here; the
					// extension must return one itself.
					default: return GetParamDraggablePrefabExtension(param);
				}
			}
			else if (controllable is Action action)
			{
				return GetActionDraggablePrefab(action);
			}

			return null;
		}

		/// <summary>
		/// Looks up the index in the same source, in the same priority, that RebuildData laid out,
		/// so the index matches indexToPosition.
		/// </summary>
		public virtual void ScrollToControllable(Controllable controllable)
		{
			int index = -1;

			if (controllablesFilter != null)
			{
				index = controllablesFilter.IndexOfFilteredControllable(controllable);
			}
			else if (_controllablesSetContainer != null)
			{
				index = _controllablesSetContainer.IndexOf(controllable);
			}
			else if (_controllablesSet != null)
			{
				index = _controllablesSet.IndexOf(controllable);
			}
			else if (_controllablesSetGroup != null)
			{
				index = _controllablesSetGroup.IndexOf(controllable);
			}

			// An index of -1, for a controllable not found or no source set, leaves the scroll
			// position unchanged.
			if (index != -1)
			{
				scrollView.MakeItemVisible(index);
			}
		}

		/// <summary>
		/// The controllable is fetched from the source again rather than cached, so the index has
		/// to refer to the list the last RebuildData laid out. Null is returned when no source is
		/// set or the source gives back null.
		/// </summary>
		public override RectTransform GetItemPrefab(int index)
		{
			Controllable controllable = null;

			if (controllablesFilter != null)
			{
				controllable = controllablesFilter.GetFilteredControllable(index);
			}
			else if (_controllablesSetContainer != null)
			{
				controllable = _controllablesSetContainer.GetControllable(index);
			}
			else if (_controllablesSet != null)
			{
				controllable = _controllablesSet.GetControllable(index);
			}
			else if (_controllablesSetGroup != null)
			{
				controllable = _controllablesSetGroup.GetControllable(index);
			}

			if (controllable != null)
			{
				// This draggable-or-normal choice must match the one in
				// RecalculateIndexToPosition, which keys on the same flag.
				if (_isActiveGroup)
				{
					return GetControllableDraggablePrefab(controllable);
				}
				else return GetControllablePrefab(controllable);
			}

			return null;
		}

		/// <summary>
		/// Binds a newly created row to its controllable, repeating GetItemPrefab's source priority
		/// so the row gets the same controllable its prefab was chosen for.
		/// </summary>
		public override void ItemCreated(RectTransform item, int index)
		{
			Controllable controllable = null;

			if (controllablesFilter != null)
			{
				controllable = controllablesFilter.GetFilteredControllable(index);
			}
			else if (_controllablesSetContainer != null)
			{
				controllable = _controllablesSetContainer.GetControllable(index);
			}
			else if (_controllablesSet != null)
			{
				controllable = _controllablesSet.GetControllable(index);
			}
			else if (_controllablesSetGroup != null)
			{
				controllable = _controllablesSetGroup.GetControllable(index);
			}

			if (controllable != null)
			{
				ControllableUI controllableUI = item.GetComponent<ControllableUI>();

				if (controllableUI != null)
				{
					controllableUI.Controllable = controllable;
				}

				if (spawnCopyOnDrag)
				{
					// An existing Respawnable on the row is reused and one is added only when
					// absent.
					Respawnable respawnable = item.GetComponent<Respawnable>();

					if (respawnable == null)
					{
						respawnable = item.gameObject.AddComponent<Respawnable>();
					}
				
					// Set to the draggable prefab even when the row itself was created from the
					// normal one, so drag copies use the draggable layout.
					respawnable.prefab = GetControllableDraggablePrefab(controllable);
					respawnable.spawnCopyOnDrag = true;
				
					// The lambda captures this row's controllable, so each copy spawned while the
					// row is bound shows that controllable. A listener is added on every call,
					// which is why ItemWillBeDestroyed removes them all.
					respawnable.OnRespawnableCopyCreated.AddListener(copy =>
					{
						ControllableUI copyControllableUI = copy.GetComponent<ControllableUI>();

						if (copyControllableUI != null)
						{
							copyControllableUI.Controllable = controllable;
						}
					});
				}
			}
		}

		/// <summary>
		/// Undoes ItemCreated: with the ControllableUI unbound and the Respawnable's prefab and
		/// listeners cleared, an object passed to ItemCreated again starts with no stale
		/// controllable and only the one listener that call adds.
		/// </summary>
		public override void ItemWillBeDestroyed(RectTransform item, int index)
		{
			ControllableUI controllableUI = item.GetComponent<ControllableUI>();
				
			if (controllableUI != null)
			{
				controllableUI.Controllable = null;
			}
			
			Respawnable respawnable = item.GetComponent<Respawnable>();
			if (respawnable != null)
			{
				respawnable.prefab = null;
				respawnable.OnRespawnableCopyCreated.RemoveAllListeners();
			}
		}
		
		/// <summary>
		/// Registered only when no filter is set; with a filter, changes arrive through
		/// OnFilteredControllablesChanged instead.
		/// </summary>
		protected virtual void ControllablesChanged(ControllablesSetContainer controllablesSetContainer)
		{
			RebuildData();
		}

		/// <summary>
		/// Goes through the property so the disposed container's listeners are removed and the view
		/// is cleared.
		/// </summary>
		protected virtual void ControllablesSetContainerDisposed(ControllablesSetContainer container)
		{
			ControllablesSetContainer = null;
		}

		/// <summary>
		/// Register and deregister are called under the same condition, no filter set, so each
		/// subscription added here is removed by the setter or by OnDestroy.
		/// </summary>
		protected virtual void RegisterControllablesSetContainer()
		{
			_controllablesSetContainer.OnControllablesChanged.AddListener(ControllablesChanged);
			_controllablesSetContainer.OnDisposed.AddListener(ControllablesSetContainerDisposed);
		}

		protected virtual void DeregisterControllablesSetContainer()
		{
			_controllablesSetContainer.OnControllablesChanged.RemoveListener(ControllablesChanged);
			_controllablesSetContainer.OnDisposed.RemoveListener(ControllablesSetContainerDisposed);
		}
		
		public virtual ControllablesSetContainer ControllablesSetContainer
		{
			get { return _controllablesSetContainer; }
			set
			{
				// Only one of container, set or group is held at a time. Assigning a non-null one
				// clears the other two through their own setters.
				if (_controllablesSetContainer != value)
				{
					// Clearing the other two first runs their setters, which clear the view and
					// drop their own listeners before this container is installed.
					if (value != null)
					{
						ControllablesSet = null;
						ControllablesSetGroup = null;
					}

					// For the outgoing container the view is cleared and, when no filter is set,
					// its listeners are removed, matching where they were added.
					if (_controllablesSetContainer != null)
					{
						if(scrollView != null) scrollView.Clear();

						if (controllablesFilter == null)
						{
							DeregisterControllablesSetContainer();
						}
					}

					_controllablesSetContainer = value;

					// With a filter, the container is handed over without triggering the filter's
					// callback, and RebuildData is called directly instead. Assigning null hands
					// the filter null and skips the rebuild, leaving the view cleared.
					if (controllablesFilter != null)
					{
						controllablesFilter.ControllablesSetContainerToFilterNoCallback = _controllablesSetContainer;

						if (_controllablesSetContainer != null)
						{
							RebuildData();
						}
					}
					else
					{
						// Without a filter this component subscribes to the container itself and
						// rebuilds at once; assigning null leaves the view cleared.
						if (_controllablesSetContainer != null)
						{
							RegisterControllablesSetContainer();
							RebuildData();
						}
					}
				}
			}
		}
		
		protected virtual void ControllablesChanged(ControllablesSet controllablesSet)
		{
			RebuildData();
		}

		/// <summary>
		/// Goes through the property so the disposed set's listeners are removed and the view is
		/// cleared.
		/// </summary>
		protected virtual void ControllablesSetDisposed(ControllablesSet controllablesSet)
		{
			ControllablesSet = null;
		}

		protected virtual void RegisterControllablesSet()
		{
			_controllablesSet.OnControllablesChanged.AddListener(ControllablesChanged);
			_controllablesSet.OnDisposed.AddListener(ControllablesSetDisposed);
		}

		protected virtual void DeregisterControllablesSet()
		{
			_controllablesSet.OnControllablesChanged.RemoveListener(ControllablesChanged);
			_controllablesSet.OnDisposed.RemoveListener(ControllablesSetDisposed);
		}
		
		/// <summary>
		/// Same rules as ControllablesSetContainer, for a ControllablesSet: a non-null value clears
		/// the container and the group, the old set is cleared from the view and deregistered when
		/// no filter is set, and the new one is passed to the filter or registered, then rebuilt.
		/// </summary>
		public virtual ControllablesSet ControllablesSet
		{
			get { return _controllablesSet; }
			set
			{
				if (_controllablesSet != value)
				{
					if (value != null)
					{
						ControllablesSetContainer = null;
						ControllablesSetGroup = null;
					}
					
					if (_controllablesSet != null)
					{
						if(scrollView != null) scrollView.Clear();

						if (controllablesFilter == null)
						{
							DeregisterControllablesSet();
						}
					}

					_controllablesSet = value;

					if (controllablesFilter != null)
					{
						// The filter receives the set without a callback; RebuildData below then
						// reads the filter's filtered result.
						controllablesFilter.ControllablesSetToFilterNoCallback = _controllablesSet;

						if (_controllablesSet != null)
						{
							RebuildData();
						}
					}
					else
					{
						if (_controllablesSet != null)
						{
							RegisterControllablesSet();
							RebuildData();
						}
					}
				}
			}
		}
		
		protected virtual void ControllablesChanged(ControllablesSetGroup controllablesSetGroup)
		{
			RebuildData();
		}

		/// <summary>
		/// Goes through the property so the disposed group's listeners are removed and the view is
		/// cleared.
		/// </summary>
		protected virtual void ControllablesSetGroupDisposed(ControllablesSetGroup controllablesSetGroup)
		{
			ControllablesSetGroup = null;
		}

		protected virtual void RegisterControllablesSetGroup()
		{
			_controllablesSetGroup.OnControllablesChanged.AddListener(ControllablesChanged);
			_controllablesSetGroup.OnDisposed.AddListener(ControllablesSetGroupDisposed);
		}

		protected virtual void DeregisterControllablesSetGroup()
		{
			_controllablesSetGroup.OnControllablesChanged.RemoveListener(ControllablesChanged);
			_controllablesSetGroup.OnDisposed.RemoveListener(ControllablesSetGroupDisposed);
		}
		
		/// <summary>
		/// Same rules again for a ControllablesSetGroup. The group is the only direct source whose
		/// IsActiveParamGroup RebuildData checks, so assigning one can switch the view to draggable
		/// prefabs and heights.
		/// </summary>
		public virtual ControllablesSetGroup ControllablesSetGroup
		{
			get { return _controllablesSetGroup; }
			set
			{
				if (_controllablesSetGroup != value)
				{
					if (value != null)
					{
						ControllablesSetContainer = null;
						ControllablesSet = null;
					}
					
					if (_controllablesSetGroup != null)
					{
						if(scrollView != null) scrollView.Clear();

						if (controllablesFilter == null)
						{
							DeregisterControllablesSetGroup();
						}
					}

					_controllablesSetGroup = value;

					if (controllablesFilter != null)
					{
						// The filter receives the group without a callback; whether draggable rows
						// are used then depends on the filter's IsActiveParamGroup.
						controllablesFilter.ControllablesSetGroupToFilterNoCallback = _controllablesSetGroup;

						if (_controllablesSetGroup != null)
						{
							RebuildData();
						}
					}
					else
					{
						if (_controllablesSetGroup != null)
						{
							RegisterControllablesSetGroup();
							RebuildData();
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs its setup only while awakeCalled is false, so calling it more than once does not
		/// register listeners twice.
		/// </summary>
		public override void Awake()
		{
			if (!awakeCalled)
			{
				base.Awake();
				
				// Heights are read before any RebuildData below, because the layout depends on
				// them.
				SetPrefabHeights();
				
				// Registers this component as the view's controller before the first rebuild.
				if (scrollView != null) scrollView.Controller = this;

				if (controllablesFilter != null)
				{
					controllablesFilter.OnFilteredControllablesChanged.AddListener(OnFilteredControllablesChanged);
				}
				
				// Serialized sources bypass the property setters, so they are wired here by hand:
				// each assigned one is passed to the filter or registered directly, and a single
				// RebuildData then lays out whichever wins its priority.
				if (_controllablesSetContainer != null || _controllablesSet != null || _controllablesSetGroup != null)
				{
					if (_controllablesSetContainer != null)
					{
						if (controllablesFilter != null)
						{
							controllablesFilter.ControllablesSetContainerToFilterNoCallback = _controllablesSetContainer;
						}
						else
						{
							RegisterControllablesSetContainer();
						}
					}

					if (_controllablesSet != null)
					{
						if (controllablesFilter != null)
						{
							controllablesFilter.ControllablesSetToFilterNoCallback = _controllablesSet;
						}
						else
						{
							RegisterControllablesSet();
						}
					}

					if (_controllablesSetGroup != null)
					{
						if (controllablesFilter != null)
						{
							controllablesFilter.ControllablesSetGroupToFilterNoCallback = _controllablesSetGroup;
						}
						else
						{
							RegisterControllablesSetGroup();
						}
					}

					RebuildData();
				}
			}
		}

		/// <summary>
		/// Removes the filter subscription and detaches from the view, then sets each source to
		/// null through its setter so listeners registered without a filter are removed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			if (controllablesFilter != null)
			{
				controllablesFilter.OnFilteredControllablesChanged.RemoveListener(OnFilteredControllablesChanged);
			}
			
			if (scrollView != null) scrollView.Controller = null;
			
			ControllablesSetContainer = null;
			ControllablesSet = null;
			ControllablesSetGroup = null;
		}
	}
}
