/*
 * Loads blend shape data banks into a figure's skinned mesh renderers at play time, pairing each
 * bank with the renderer at the same index in the FigureLODControl's list. Assigning
 * FigureLODControl, as PostAttach does with the receiver's component, unloads from the old control
 * and loads for the new one. Each load tags banks with addon metadata, applies the setOnLoad
 * values and records the bank and renderer pairs so UnloadBlendShapeBanks can remove exactly
 * those. Outside play mode nothing is loaded; OnEnable only maps banks already present on the
 * renderers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UltimateControl;
using UltimateSkin;

namespace SOLVEREN
{
	[ExecuteInEditMode]
	public class FigureBlendShapeBanks : Attachment
	{
		[Serializable]
		public class BlendShapeSet
		{
			public string name;

			public float value = 1f;
		}

		[SerializeField]
		protected FigureLODControl _figureLODControl;

		public UltimateBlendShapeDataBank[] ultimateBlendShapeDataBanks;

		[Tooltip("List of blend shapes and their values to set when blend shape banks are loaded")]
		public BlendShapeSet[] setOnLoad;

		/// <summary>
		/// When false, runtime loading and unloading happen only through the FigureLODControl
		/// setter, not on enable and disable.
		/// </summary>
		public bool runtimeLoadUnloadOnEnableDisable;

		/// <summary>
		/// Edit-mode map from each listed bank found on a renderer to that renderer, rebuilt on
		/// every OnEnable outside play mode.
		/// </summary>
		protected Dictionary<UltimateBlendShapeDataBank, UltimateSkinnedMeshRenderer> editorLoadedBlendShapeDataBanks;

		/// <summary>
		/// Pairs actually loaded at runtime; unloading walks only this map, so banks loaded by
		/// other code are left alone.
		/// </summary>
		protected Dictionary<UltimateBlendShapeDataBank, UltimateSkinnedMeshRenderer> runtimeLoadedBlendShapeDataBanks;

		public override string Category => "Blend Shapes";

		public FigureLODControl FigureLODControl
		{
			get
			{
				return _figureLODControl;
			}
			set
			{
				if (_figureLODControl != value)
				{
					if(_figureLODControl != null)
					{
						UnloadBlendShapeBanks();
					}

					_figureLODControl = value;
					if (_figureLODControl != null)
					{
						LoadBlendShapeBanks();
					}
				}
			}
		}

		protected FigureLODControl FigureLODControlToUse
		{
			get
			{
				if (_figureLODControl != null)
				{
					return _figureLODControl;
				}

				return null;
			}
		}

		/// <summary>
		/// Valid only with a control and a bank array of matching length: for example 3 renderers
		/// and 2 banks logs an error and returns false, while a missing control or array returns
		/// false without logging.
		/// </summary>
		protected bool CheckValidity()
		{
			if(FigureLODControlToUse != null && ultimateBlendShapeDataBanks != null)
			{
				if(FigureLODControlToUse.GetUltimateSkinnedMeshRenderers().Count != ultimateBlendShapeDataBanks.Length)
				{
					Debug.LogError("FigureBlendShapeBanks: invalid configuration. FigureLOD lod configurations mesh renderer count does not match blend shape data bank count");
					return false;
				}
				return true;
			}

			return false;
		}

		protected void InitEditorLoadedBlendShapeDataBanks()
		{
			if(!Application.isPlaying)
			{
				editorLoadedBlendShapeDataBanks = new Dictionary<UltimateBlendShapeDataBank, UltimateSkinnedMeshRenderer>();
				if(FigureLODControlToUse != null && ultimateBlendShapeDataBanks != null && ultimateBlendShapeDataBanks.Length > 0)
				{
					List<UltimateSkinnedMeshRenderer> ultimateSkinnedMeshRenderers = FigureLODControlToUse.GetUltimateSkinnedMeshRenderers();
					foreach(UltimateSkinnedMeshRenderer ultimateSkinnedMeshRenderer in ultimateSkinnedMeshRenderers)
					{
						foreach(UltimateBlendShapeDataBank ultimateBlendShapeDataBank in ultimateSkinnedMeshRenderer.blendShapeDataBanks)
						{
							if(ultimateBlendShapeDataBank != null && ultimateBlendShapeDataBanks.Contains(ultimateBlendShapeDataBank))
							{
								editorLoadedBlendShapeDataBanks.Add(ultimateBlendShapeDataBank, ultimateSkinnedMeshRenderer);
							}
						}
					}
				}
			}
		}
		
		public void LoadBlendShapeBanks()
		{
			if (FigureLODControlToUse != null && ultimateBlendShapeDataBanks != null)
			{
				List<UltimateSkinnedMeshRenderer> ultimateSkinnedMeshRenderers = FigureLODControlToUse.GetUltimateSkinnedMeshRenderers();
				// Index i pairs ultimateBlendShapeDataBanks[i] with
				// ultimateSkinnedMeshRenderers[i]; a null bank entry leaves that renderer
				// untouched.
				if (Application.isPlaying)
				{
					if(runtimeLoadedBlendShapeDataBanks == null)
					{
						runtimeLoadedBlendShapeDataBanks = new Dictionary<UltimateBlendShapeDataBank, UltimateSkinnedMeshRenderer>();
					}		
					else if(runtimeLoadedBlendShapeDataBanks.Count > 0)
					{
						// Unloading what an earlier call loaded keeps reloads from stacking banks
						// on the renderers.
						UnloadBlendShapeBanks();
					}		
					for(var i = 0; i < ultimateBlendShapeDataBanks.Length; i++)
					{
						UltimateBlendShapeDataBank ultimateBlendShapeDataBank = ultimateBlendShapeDataBanks[i];
						if(ultimateBlendShapeDataBank != null)
						{
							if(!string.IsNullOrEmpty(addonCreator))
							{
								ultimateBlendShapeDataBank.creator = addonCreator;
								// Example: creator "A", displayName "Pack", addonName "pack" and
								// version "2" give addonGroup "A/Pack 2" and addon "A/pack/2".
								if(!string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(addonVersion))
								{
									ultimateBlendShapeDataBank.RegisterMetaData("addonGroup", addonCreator + "/" + displayName + " " + addonVersion);
									ultimateBlendShapeDataBank.RegisterMetaData("addon", addonCreator + "/" + addonName + "/" + addonVersion);
								}	
							}
							ultimateSkinnedMeshRenderers[i].LoadRuntimeBlendShapeDataBank(ultimateBlendShapeDataBank);
							// Every setOnLoad entry is applied by name to this renderer right
							// after its bank loads.
							if(setOnLoad != null && setOnLoad.Length > 0)
							{
								foreach(BlendShapeSet blendShapeSet in setOnLoad)
								{
									ultimateSkinnedMeshRenderers[i].SetBlendShapeValueByName(blendShapeSet.name, blendShapeSet.value);
								}
							}
							runtimeLoadedBlendShapeDataBanks.Add(ultimateBlendShapeDataBanks[i], ultimateSkinnedMeshRenderers[i]);
						}
					}
				}
			}
		}

		public void UnloadBlendShapeBanks()
		{
			if(Application.isPlaying && runtimeLoadedBlendShapeDataBanks != null)
			{
				foreach(KeyValuePair<UltimateBlendShapeDataBank, UltimateSkinnedMeshRenderer> kv in runtimeLoadedBlendShapeDataBanks)
				{
					UltimateBlendShapeDataBank ultimateBlendShapeDataBank = kv.Key;
					UltimateSkinnedMeshRenderer ultimateSkinnedMeshRenderer = kv.Value;
					// A renderer destroyed since loading compares equal to null in Unity and is
					// skipped; the map is cleared either way.
					if(ultimateSkinnedMeshRenderer != null)
					{
						ultimateSkinnedMeshRenderer.UnloadRuntimeBlendShapeDataBank(ultimateBlendShapeDataBank);
					}
				}
				runtimeLoadedBlendShapeDataBanks.Clear();
			}
		}
		
		protected override void PostAttach()
		{
			FigureLODControl = receiver.GetComponent<FigureLODControl>();
			
			base.PostAttach();
		}
		
		protected override void PostDetach()
		{
			FigureLODControl = null;
			
			base.PostDetach();
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			InitEditorLoadedBlendShapeDataBanks();
			// Outside play mode LoadBlendShapeBanks loads nothing, so in the editor only the map
			// built above takes effect.
			if(!Application.isPlaying || runtimeLoadUnloadOnEnableDisable)
			{
				LoadBlendShapeBanks();
			}
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			if(!Application.isPlaying || runtimeLoadUnloadOnEnableDisable)
			{
				UnloadBlendShapeBanks();
			}
		}
	}
}
