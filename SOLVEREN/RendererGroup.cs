/*
 * Keeps, for each named material slot of a group of renderers, a stack of materials layered over
 * the renderer's original material, and writes the combined result back to the renderers.
 * InitMaterials reads slot names and original materials from the first slot map, clones one
 * working material per slot and seeds each slot's stack with its original. PushMaterialsSet,
 * RemoveMaterialsSet, NotifyMaterialsChanged and ClearMaterialsStack edit those stacks and record
 * touched slots in changedSlotNames. SyncMaterials then rebuilds only those slots, applies the
 * result through every slot map and reports sets that no longer affect any slot. Initialization
 * must come before any push, and OnEnable and OnDisable pair setup with teardown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SOLVEREN
{
	/// <summary>
	/// Because of ExecuteInEditMode, OnEnable and OnDisable also run outside play mode, which is
	/// why CleanupMaterials has to pick DestroyImmediate there.
	/// </summary>
	[ExecuteInEditMode]
	public abstract class RendererGroup : MonoBehaviour
	{
		/// <summary>
		/// Ties one slot name to the renderer material indices it drives; one name may cover
		/// several indices.
		/// </summary>
		[System.Serializable]
		public class MaterialSlotMap
		{
			public string name;
			public int[] slots;
		}

		/// <summary>
		/// Adapter around one renderer: subclasses supply original materials and per-index set and
		/// restore, while this base maps slot names to indices and batches the final apply through
		/// FinishSetMaterials.
		/// </summary>
		[System.Serializable]
		public abstract class RendererAndMaterialSlotMap
		{
			public MaterialSlotMap[] materialSlotMaps;

			/// <summary>
			/// Built lazily from materialSlotMaps on first lookup and never rebuilt, so later edits
			/// to that array are not seen.
			/// </summary>
			protected Dictionary<string, MaterialSlotMap> materialSlotMapDict;
			/// <summary>
			/// Set when any set or restore since the last FinishSetMaterials reported a change, so
			/// FinishSetMaterialsAfterSet runs once per batch rather than once per slot.
			/// </summary>
			protected bool didSetMaterials;

			public abstract string RendererName { get; }
			public abstract Material[] GetOriginalMaterials();
			protected abstract bool SetMaterial(int slot, Material material);
			protected abstract bool RestoreOriginalMaterial(int slot);
			protected abstract void FinishSetMaterialsAfterSet();

			public virtual MaterialSlotMap GetMaterialSlotMap(string name)
			{
				// Dictionary.Add throws on a duplicate key, so every entry in materialSlotMaps
				// needs a distinct name.
				if (materialSlotMapDict == null)
				{
					materialSlotMapDict = new Dictionary<string, MaterialSlotMap>();
					foreach (MaterialSlotMap msm in materialSlotMaps)
					{
						materialSlotMapDict.Add(msm.name, msm);
					}
				}
				MaterialSlotMap slotMap;
				// TryGetValue leaves slotMap null for an unknown name, which both callers below
				// treat as nothing to change.
				materialSlotMapDict.TryGetValue(name, out slotMap);
				return slotMap;
			}

			public virtual bool SetMaterial(string name, Material material)
			{
				MaterialSlotMap slotMap = GetMaterialSlotMap(name);
				bool didSet = false;
				if (slotMap != null)
				{
					foreach (int slot in slotMap.slots)
					{
						// The result is true if at least one index reported a change; e.g. indices
						// {0,2} where only index 2 changes still return true.
						if (SetMaterial(slot, material)) didSet = true;
					}
				}
				// OR-ed rather than assigned so a later call that changes nothing cannot cancel a
				// finish still pending from an earlier call.
				didSetMaterials |= didSet;
				return didSet;
			}

			public virtual bool RestoreOriginalMaterial(string name)
			{
				MaterialSlotMap slotMap = GetMaterialSlotMap(name);
				bool didSet = false;
				if (slotMap != null)
				{
					foreach (int slot in slotMap.slots)
					{
						if (RestoreOriginalMaterial(slot)) didSet = true;
					}
				}
				didSetMaterials |= didSet;
				return didSet;
			}

			public virtual void FinishSetMaterials()
			{
				if (didSetMaterials)
				{
					FinishSetMaterialsAfterSet();
					// Clearing the flag means a second FinishSetMaterials with no set or restore
					// in between does nothing.
					didSetMaterials = false;
				}
			}
		}

		/// <summary>
		/// Names one property an overlay writes and the type used to read and write it;
		/// SyncMaterials copies Color, Float, Range, Vector and Texture types.
		/// </summary>
		[System.Serializable]
		public class OverlayProperty
		{
			public string name;
			public ShaderPropertyType type;
		}

		/// <summary>
		/// One material of a set: mapToNames lists the slots it joins, an overlay contributes only
		/// its overlayProperties on top of the slot's top non-overlay, and providesShader lets the
		/// entry supply the shader of the combined material.
		/// </summary>
		[System.Serializable]
		public class OverlayMaterial
		{
			public string[] mapToNames;
			[HideInInspector]
			public Material material;
			public bool isOverlay;
			public bool providesShader;
			public List<OverlayProperty> overlayProperties;
		}

		[System.Serializable]
		public class MaterialsSet
		{
			public delegate void OnNotUsedDelegate(MaterialsSet materialsSet);

			public string name;
			public OverlayMaterial[] materials;
 			/// <summary>
 			/// Invoked by SyncUnusedStackMaterials when none of this set's entries feeds a slot,
 			/// for example when a later non-overlay hides it.
 			/// </summary>
 			public OnNotUsedDelegate onNotUsed;
		}
		
		/// <summary>
		/// One entry in a slot's stack, copied from an OverlayMaterial at push time; materialSet is
		/// null and isOriginal true only for the base entry InitMaterials creates.
		/// </summary>
		public class StackMaterial
		{
			public MaterialsSet materialSet;
			public Material material;
			public bool isOriginal;
			public bool isOverlay;
			public bool providesShader;
			public List<OverlayProperty> overlayProperties;
		}

		/// <summary>
		/// Slot names in the order found in the first slot map; the same names key the dictionaries
		/// below.
		/// </summary>
		protected List<string> materialSlotNames;
		protected LinkedList<MaterialsSet> materialsStack;
		/// <summary>
		/// Per slot, the base original first, then pushed entries in push order, with overlays
		/// moved to the end by SortSlotStack.
		/// </summary>
		protected Dictionary<string, LinkedList<StackMaterial>> overlayMaterialsBySlotName;
		/// <summary>
		/// Per slot, the cloned working material that receives the combined result; this component
		/// creates and destroys these clones.
		/// </summary>
		protected Dictionary<string, Material> stackMaterials;
		/// <summary>
		/// Per slot, which overlay entry last wrote each property name; a later overlay replaces an
		/// earlier one.
		/// </summary>
		protected Dictionary<string, Dictionary<string, StackMaterial>> slotAndPropertyToUsedStackMaterial;
		/// <summary>
		/// Per slot, the top non-overlay entry and, when different, the shader-source entry used in
		/// the last sync.
		/// </summary>
		protected Dictionary<string, List<StackMaterial>> slotToUsedStackMaterials;

		public abstract bool IsValid();

		public virtual RendererAndMaterialSlotMap[] RendererAndMaterialSlotMaps
		{
			get
			{
				// With this base value InitMaterials registers no slots, so every push maps to
				// nothing.
				return null;
			}
		}

		public IEnumerable<string> MaterialSlotNames
		{
			get
			{
				return materialSlotNames;
			}
		}

		public LinkedList<MaterialsSet> MaterialsStack
		{
			get
			{
				return materialsStack;
			}
		}

		public Material GetStackMaterial(string slotName)
		{
			// Stays null before init, after cleanup, and for an unknown slot name.
			Material material = null;
			if(stackMaterials!=null)
				stackMaterials.TryGetValue(slotName, out material);
			return material;
		}

		protected virtual void InitMaterials()
		{
			// Cleaning first destroys clones from an earlier init, so re-enabling does not leave
			// them behind.
			CleanupMaterials();
			materialsStack = new LinkedList<MaterialsSet>();
			materialSlotNames = new List<string>();
			stackMaterials = new Dictionary<string, Material>();
			overlayMaterialsBySlotName = new Dictionary<string, LinkedList<StackMaterial>>();
			slotAndPropertyToUsedStackMaterial = new Dictionary<string, Dictionary<string, StackMaterial>>();
			slotToUsedStackMaterials = new Dictionary<string, List<StackMaterial>>();
			// Only the first slot map defines slot names and originals; the other maps only
			// receive results by slot name in SyncMaterials.
			if (RendererAndMaterialSlotMaps != null && RendererAndMaterialSlotMaps.Length > 0)
			{
				RendererAndMaterialSlotMap rematSlotMap = RendererAndMaterialSlotMaps[0];
				if (rematSlotMap != null)
				{
					Material[] rematOriginalMaterials = rematSlotMap.GetOriginalMaterials();
					if (rematOriginalMaterials == null || rematOriginalMaterials.Length == 0)
					{
						Debug.LogError("No original materials!");
						// Returning here skips onInit even though WasInit already reports true,
						// because materialsStack was created above.
						return;
					}
					else
					{
						foreach (MaterialSlotMap msm in rematSlotMap.materialSlotMaps)
						{
							if (msm != null)
							{
								if (msm.slots != null && msm.slots.Length > 0)
								{
									StackMaterial baseStackMaterial = new StackMaterial();
									// When a name covers several indices, only the first index
									// supplies the slot's original; e.g. slots {3,5} take original
									// material 3.
									int origSlot = msm.slots[0];
									baseStackMaterial.material = rematOriginalMaterials[origSlot];
									baseStackMaterial.isOriginal = true;
									baseStackMaterial.providesShader = true;
									Material clonedMaterial = null;
									if (rematOriginalMaterials[origSlot] != null)
									{
										// SyncMaterials rewrites this clone, so syncing never
										// modifies the original material itself.
										clonedMaterial = new Material(rematOriginalMaterials[origSlot]);
										clonedMaterial.name = rematOriginalMaterials[origSlot].name + " Stack";
									}
									else
									{
										Debug.LogError("No original material for slot " + origSlot);
									}
									// A null clone is still stored when the original is missing,
									// which keeps the slot registered.
									stackMaterials.Add(msm.name, clonedMaterial);
									materialSlotNames.Add(msm.name);
									LinkedList<StackMaterial> stack = new LinkedList<StackMaterial>();
									stack.AddLast(baseStackMaterial);
									overlayMaterialsBySlotName.Add(msm.name, stack);
									slotAndPropertyToUsedStackMaterial.Add(msm.name, new Dictionary<string, StackMaterial>());
									slotToUsedStackMaterials.Add(msm.name, new List<StackMaterial>());
								}
							}
						}
					}
				}
			}
			if (onInit != null)
			{
				onInit.Invoke();
				// Listeners are removed after firing, so each registration runs once, on the next
				// init that reaches this point.
				onInit.RemoveAllListeners();
			}
		}

		public bool WasInit
		{
			get
			{
				return materialsStack != null;
			}
		}

		[System.NonSerialized]
		public UnityEngine.Events.UnityEvent onInit = new UnityEngine.Events.UnityEvent();

		protected virtual void CleanupMaterials()
		{
			// Clearing the stack first syncs affected slots back to their originals while the
			// clones still exist.
			ClearMaterialsStack();
			materialsStack = null;
			if (stackMaterials != null)
			{
				foreach (Material mat in stackMaterials.Values)
				{
					if (mat != null)
					{
						// Destroy cannot be used outside play mode, hence DestroyImmediate in the
						// editor.
						if (Application.isPlaying)
						{
							Destroy(mat);
						}
						else
						{
							DestroyImmediate(mat);
						}
					}
				}
				stackMaterials = null;
			}
		}

		/// <summary>
		/// Moves every overlay to the end while keeping the relative order of both groups; endNode
		/// marks the first overlay moved, and reaching it means only moved overlays remain. E.g.
		/// [B,O1,N,O2] becomes [B,N,O2,O1], then [B,N,O1,O2], and the loop stops on O1.
		/// </summary>
		protected virtual void SortSlotStack(LinkedList<StackMaterial> slotStackMaterials)
		{
			// Now sort so all overlays are at the end
			LinkedListNode<StackMaterial> nodeIsOverlay = slotStackMaterials.First;
			LinkedListNode<StackMaterial> endNode = null;
			while (nodeIsOverlay != null && nodeIsOverlay != endNode)
			{
				LinkedListNode<StackMaterial> curNode = nodeIsOverlay;
				nodeIsOverlay = nodeIsOverlay.Next;
				if (curNode.Value.isOverlay)
				{
					if (endNode == null) endNode = curNode;
					slotStackMaterials.Remove(curNode);
					slotStackMaterials.AddLast(curNode);
				}
			}
		}

		/// <summary>
		/// Slot names waiting for SyncMaterials; duplicates only repeat the same rebuild.
		/// </summary>
		protected List<string> changedSlotNames = new List<string>();

		/// <summary>
		/// Copies only properties the dest shader shows in the inspector and that source also has
		/// with the same type; every other value in dest is kept.
		/// </summary>
		public static void CopyExposedMaterialProperties(Material source, Material dest)
		{
			Shader shader = dest.shader;
			int count = shader.GetPropertyCount();
			for (int i = 0; i < count; i++)
			{
				ShaderPropertyFlags propType = dest.shader.GetPropertyFlags(i);
				if (propType.HasFlag(ShaderPropertyFlags.HideInInspector)
					|| propType.HasFlag(ShaderPropertyFlags.PerRendererData))
				{
					continue;
				}
				string propName = shader.GetPropertyName(i);
				switch (shader.GetPropertyType(i))
				{
					case ShaderPropertyType.Color:
						if (source.HasColor(propName))
						{
							dest.SetColor(propName, source.GetColor(propName));
						}
						break;
					case ShaderPropertyType.Range:
					case ShaderPropertyType.Float:
						if (source.HasFloat(propName))
						{
							dest.SetFloat(propName, source.GetFloat(propName));
						}
						break;
					case ShaderPropertyType.Vector:
						if (source.HasVector(propName))
						{
							dest.SetVector(propName, source.GetVector(propName));
						}
						break;
					case ShaderPropertyType.Texture:
						if (source.HasTexture(propName))
						{
							dest.SetTexture(propName, source.GetTexture(propName));
						}
						break;
					case ShaderPropertyType.Int:
						if (source.HasInt(propName))
						{
							dest.SetInt(propName, source.GetInt(propName));
						}
						break;
				}
			}
		}

		/// <summary>
		/// Sets every inspector-visible property to the shader's declared default, except textures,
		/// which become null.
		/// </summary>
		public static void ResetExposedMaterialPropertiesToShaderDefaults(Material material)
		{
			Shader shader = material.shader;
			int count = shader.GetPropertyCount();
			for (int i = 0; i < count; i++)
			{
				ShaderPropertyFlags propType = shader.GetPropertyFlags(i);
				if (propType.HasFlag(ShaderPropertyFlags.HideInInspector)
					|| propType.HasFlag(ShaderPropertyFlags.PerRendererData))
				{
					continue;
				}
				string propName = shader.GetPropertyName(i);
				var t = shader.GetPropertyType(i);
				switch (t)
				{
					case ShaderPropertyType.Color:
						Color cv = shader.GetPropertyDefaultVectorValue(i);
						material.SetColor(propName, cv);
						break;
					case ShaderPropertyType.Vector:
						Vector4 vv = shader.GetPropertyDefaultVectorValue(i);
						material.SetVector(propName, vv);
						break;
					case ShaderPropertyType.Range:
					case ShaderPropertyType.Float:
						float fv = shader.GetPropertyDefaultFloatValue(i);
						material.SetFloat(propName, fv);
						break;
					case ShaderPropertyType.Texture:
						material.SetTexture(propName, null);
						break;
					case ShaderPropertyType.Int:
						int iv = shader.GetPropertyDefaultIntValue(i);
						material.SetInt(propName, iv);
						break;
				}
			}
		}

		/// <summary>
		/// Rebuilds each changed slot by sorting its stack, finding the top non-overlay and the
		/// shader source, building the clone from them plus overlay properties, and applying it
		/// through every slot map, then finishes the maps and reports unused sets.
		/// </summary>
		protected virtual void SyncMaterials()
		{
			if (changedSlotNames.Count == 0) return;

			foreach (string slotName in changedSlotNames)
			{
				slotToUsedStackMaterials[slotName].Clear();
				slotAndPropertyToUsedStackMaterial[slotName].Clear();
				SortSlotStack(overlayMaterialsBySlotName[slotName]);
				LinkedList<StackMaterial> slotStackMaterials;
				if (overlayMaterialsBySlotName.TryGetValue(slotName, out slotStackMaterials))
				{
					// E.g. [Original, A (non-overlay, no shader), O (overlay, no shader)]: O sets
					// anyOverlays, A becomes nonOverlayNode and Original becomes shaderSource, so
					// the clone takes Original's shader, is reset to defaults, then gets A's
					// exposed values and O's properties.
					LinkedListNode<StackMaterial> node = slotStackMaterials.Last;
					bool anyOverlays = false;
					StackMaterial shaderSource = null;
					LinkedListNode<StackMaterial> nonOverlayNode = null;
					// The first overlay from the top that provides a shader wins; otherwise the
					// walk goes past the top non-overlay to the nearest non-overlay that provides
					// one, and the base original provides one, so the walk ends there at the
					// latest.
					while (node != null)
					{
						if (node.Value.isOverlay)
						{
							anyOverlays = true;
							if (shaderSource == null && node.Value.providesShader) shaderSource = node.Value;
							node = node.Previous;
						}
						else
						{
							if (nonOverlayNode == null) nonOverlayNode = node;
							if (shaderSource != null) break;
							if (node.Value.providesShader)
							{
								shaderSource = node.Value;
								break;
							}
							node = node.Previous;
						}
					}
					// Both entries are recorded so SyncUnusedStackMaterials counts their sets as
					// in use.
					slotToUsedStackMaterials[slotName].Add(nonOverlayNode.Value);
					if (shaderSource != nonOverlayNode.Value) slotToUsedStackMaterials[slotName].Add(shaderSource);
					if (anyOverlays)
					{
						Material mat;
						if (stackMaterials.TryGetValue(slotName, out mat))
						{
							Material nonOverlayMaterial = nonOverlayNode.Value.material;
							// When one entry supplies both shader and values, a full property copy
							// is enough.
							if (nonOverlayNode.Value == shaderSource)
							{
								mat.shader = nonOverlayMaterial.shader;
								mat.CopyPropertiesFromMaterial(nonOverlayMaterial);
							}
							else
							{
								mat.shader = shaderSource.material.shader;
								mat.CopyPropertiesFromMaterial(shaderSource.material);
								// Resetting first stops values from the shader source showing
								// through wherever the non-overlay material lacks a property.
								ResetExposedMaterialPropertiesToShaderDefaults(mat);
								CopyExposedMaterialProperties(nonOverlayMaterial, mat);
							}
							// After sorting, overlays follow the non-overlay; walking forward lets
							// later pushes override earlier ones per property.
							node = nonOverlayNode.Next;
							while (node != null)
							{
								StackMaterial stuffMat = node.Value;
								if (stuffMat.isOverlay)
								{
									foreach (var prop in stuffMat.overlayProperties)
									{
										// Properties the combined shader lacks are skipped and not
										// recorded as used.
										if (mat.HasProperty(prop.name))
										{
											slotAndPropertyToUsedStackMaterial[slotName][prop.name] = stuffMat;
											switch (prop.type)
											{
												case ShaderPropertyType.Color:
													mat.SetColor(prop.name, stuffMat.material.GetColor(prop.name));
													break;
												case ShaderPropertyType.Range:
												case ShaderPropertyType.Float:
													mat.SetFloat(prop.name, stuffMat.material.GetFloat(prop.name));
													break;
												case ShaderPropertyType.Vector:
													mat.SetVector(prop.name, stuffMat.material.GetVector(prop.name));
													break;
												case ShaderPropertyType.Texture:
													mat.SetTexture(prop.name, stuffMat.material.GetTexture(prop.name));
													break;
											}
										}
									}
								}
								node = node.Next;
							}
							// Every slot map gets the same clone for this slot name; a map without
							// that name changes nothing.
							for (int i = 0; i < RendererAndMaterialSlotMaps.Length; i++)
							{
								RendererAndMaterialSlotMaps[i].SetMaterial(slotName, mat);
							}
						}
					}
					else
					{
						// Without overlays the clone still mirrors shaderSource plus the base
						// entry's exposed values, but renderers get their original back when the
						// base entry is the original.
						StackMaterial baseMaterial = nonOverlayNode.Value;
						Material beforeBaseMaterial;
						if (stackMaterials.TryGetValue(slotName, out beforeBaseMaterial))
						{
							beforeBaseMaterial.shader = shaderSource.material.shader;
							beforeBaseMaterial.CopyPropertiesFromMaterial(shaderSource.material);
							CopyExposedMaterialProperties(baseMaterial.material, beforeBaseMaterial);
						}
						for (int i = 0; i < RendererAndMaterialSlotMaps.Length; i++)
						{
							if (baseMaterial.isOriginal)
							{
								RendererAndMaterialSlotMaps[i].RestoreOriginalMaterial(slotName);
							}
							else if (beforeBaseMaterial != null)
							{
								RendererAndMaterialSlotMaps[i].SetMaterial(slotName, beforeBaseMaterial);
							}
						}
					}
				}
			}
			// One finish per map after all slots, so each map's FinishSetMaterialsAfterSet runs at
			// most once per sync.
			for (int i = 0; i < RendererAndMaterialSlotMaps.Length; i++)
			{
				RendererAndMaterialSlotMaps[i].FinishSetMaterials();
			}

			SyncUnusedStackMaterials();

			// Cleared only after every slot is rebuilt; a following sync with nothing changed
			// returns at once.
			changedSlotNames.Clear();
		}

		protected HashSet<MaterialsSet> usedMaterialsSets = new HashSet<MaterialsSet>();
		protected HashSet<MaterialsSet> unusedMaterialsSets = new HashSet<MaterialsSet>();

		/// <summary>
		/// Scans every slot, not only changed ones, so a set counts as used if any slot still uses
		/// it.
		/// </summary>
		protected virtual void SyncUnusedStackMaterials()
		{
			usedMaterialsSets.Clear();
			unusedMaterialsSets.Clear();

			// first scan for used materials sets
			foreach (string slotName in overlayMaterialsBySlotName.Keys)
			{
				List<StackMaterial> usedMaterials = slotToUsedStackMaterials[slotName];
				if (usedMaterials != null)
				{
					foreach (StackMaterial sm in usedMaterials)
					{
						if (sm.materialSet != null)
						{
							usedMaterialsSets.Add(sm.materialSet);
						}
					}
				}
				Dictionary<string, StackMaterial> usedOverlayMaterials = slotAndPropertyToUsedStackMaterial[slotName];
				if (usedOverlayMaterials != null)
				{
					foreach (StackMaterial sm in usedOverlayMaterials.Values)
					{
						if (sm.materialSet != null)
						{
							usedMaterialsSets.Add(sm.materialSet);
						}
					}
				}
			}

			// Determine the unused materials sets
			List<MaterialsSet> notUsedNow = new List<MaterialsSet>();
			foreach (MaterialsSet ms in materialsStack)
			{
				if (!usedMaterialsSets.Contains(ms))
				{
					unusedMaterialsSets.Add(ms);
					notUsedNow.Add(ms);
				}
			}

			// Alert any listeners for the materials sets no longer in use
			foreach (MaterialsSet ms in notUsedNow)
			{
				if(ms.onNotUsed!=null)
					ms.onNotUsed(ms);
			}
		}

		/// <summary>
		/// Adds one entry per usable material and known slot name; null entries, those without
		/// names or material, and unknown slot names are skipped. If nothing maps, no slot changes
		/// and SyncMaterials returns without reporting the set as unused.
		/// </summary>
		public virtual void PushMaterialsSet(MaterialsSet materialsSet)
		{
			if (materialsStack == null)
			{
				Debug.LogError("Pushing materials set before initialization");
				return;
			}
			materialsStack.AddLast(materialsSet);
			foreach (OverlayMaterial mat in materialsSet.materials)
			{
				if (mat != null && mat.mapToNames != null && mat.material != null)
				{
					foreach (string toName in mat.mapToNames)
					{
						LinkedList<StackMaterial> slotStackMaterials;
						if (overlayMaterialsBySlotName.TryGetValue(toName, out slotStackMaterials))
						{
							StackMaterial stackMat = new StackMaterial();
							stackMat.materialSet = materialsSet;
							stackMat.material = mat.material;
							stackMat.isOverlay = mat.isOverlay;
							stackMat.providesShader = mat.providesShader;
							stackMat.overlayProperties = mat.overlayProperties;
							slotStackMaterials.AddLast(stackMat);
							changedSlotNames.Add(toName);
						}
					}
				}
			}
			SyncMaterials();
		}

		/// <summary>
		/// Marks the slots a set maps to as changed and resyncs; material, isOverlay and
		/// providesShader were copied at push, so replacing them on the set is not seen, while
		/// edits to the materials themselves are.
		/// </summary>
		public virtual void NotifyMaterialsChanged(MaterialsSet materialsSet)
		{
			foreach (OverlayMaterial mat in materialsSet.materials)
			{
				if (mat != null && mat.mapToNames != null && mat.material != null)
				{
					foreach (string toName in mat.mapToNames)
					{
						LinkedList<StackMaterial> slotStackMaterials;
						if (overlayMaterialsBySlotName.TryGetValue(toName, out slotStackMaterials))
						{
							changedSlotNames.Add(toName);
						}
					}
				}
			}
			SyncMaterials();
		}

		/// <summary>
		/// Returns false without syncing when the set is not on the stack.
		/// </summary>
		public virtual bool RemoveMaterialsSet(MaterialsSet materialsSet)
		{
			if (materialsStack == null) return false;
			bool removed = materialsStack.Remove(materialsSet);
			if (removed)
			{
				foreach (OverlayMaterial mat in materialsSet.materials)
				{
					foreach (string toName in mat.mapToNames)
					{
						LinkedList<StackMaterial> slotStackMaterials;
						if (overlayMaterialsBySlotName.TryGetValue(toName, out slotStackMaterials))
						{
							LinkedListNode<StackMaterial> node = slotStackMaterials.First;
							while (node != null)
							{
								LinkedListNode<StackMaterial> nextNode = node.Next;
								if (node.Value.materialSet == materialsSet)
								{
									slotStackMaterials.Remove(node);
									changedSlotNames.Add(toName);
									// Stopping at the first match removes exactly one entry per
									// name and material, mirroring the one entry per pair that
									// PushMaterialsSet adds.
									break;
								}
								node = nextNode;
							}
						}
					}
				}
				SyncMaterials();
			}
			return removed;
		}

		/// <summary>
		/// Removes every set's entries from the slot stacks, syncs, and only then empties
		/// materialsStack; when any slot changed, the sync still sees the sets in materialsStack
		/// and reports each through onNotUsed.
		/// </summary>
		public virtual void ClearMaterialsStack()
		{
			if (materialsStack != null)
			{
				foreach (MaterialsSet materialSet in materialsStack)
				{
					foreach (OverlayMaterial mat in materialSet.materials)
					{
						foreach (string toName in mat.mapToNames)
						{
							LinkedList<StackMaterial> slotStackMaterials;
							if (overlayMaterialsBySlotName.TryGetValue(toName, out slotStackMaterials))
							{
								LinkedListNode<StackMaterial> node = slotStackMaterials.First;
								while (node != null)
								{
									LinkedListNode<StackMaterial> nextNode = node.Next;
									if (node.Value.materialSet == materialSet)
									{
										slotStackMaterials.Remove(node);
										changedSlotNames.Add(toName);
										break;
									}
									node = nextNode;
								}
							}
						}
					}
				}
				SyncMaterials();
				materialsStack.Clear();
			}
		}

		protected virtual void OnEnable()
		{
			// Re-enabling rebuilds slots and clones from the current originals.
			InitMaterials();
		}

		protected virtual void OnDisable()
		{
			// Tearing down on disable restores originals and destroys the clones this component
			// created.
			CleanupMaterials();
		}
	}
}
