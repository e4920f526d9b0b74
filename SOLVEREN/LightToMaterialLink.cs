/*
 * Copies a light's intensity, its color, or both multiplied together into named float or color
 * properties of the materials on this object's MeshRenderer, each scaled by its own multiplier.
 * Awake caches the renderer and the Light beside lightData. In play mode it also runs the base
 * Awake. InitControllables exposes an enable toggle and, for entries with createParam set, a
 * multiplier control whose changes are written back into that entry. LateUpdate writes to the
 * materials only when an entry's computed value differs from the one it wrote last.
 */
using UltimateCore;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using System;
using System.Collections.Generic;
using Controllable = UltimateCore.Controllable;

namespace SOLVEREN
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(MeshRenderer))]
	public class LightToMaterialLink : ControllablesSet
	{
		/// <summary>
		/// Color is read from this component and intensity from the Light on its GameObject; while
		/// it is null LateUpdate does nothing.
		/// </summary>
		public HDAdditionalLightData lightData;
		/// <summary>
		/// Found only in Awake, so a lightData assigned later leaves this null and no updates
		/// happen until Awake runs again.
		/// </summary>
		protected Light lightComponent;

		[Serializable]
		public class LinkProperty
		{
			public string name;
			public SOLVEREN.LightToMaterialLink.LightProperty lightProperty;
			/// <summary>
			/// Materials that lack a property of this name and of the needed type are skipped.
			/// </summary>
			public string materialProperty;
			public float multiplier;
			public bool createParam;

			/// <summary>
			/// Not serialized, so these start null after loading and the first LateUpdate always
			/// writes; only Intensity uses lastValue, the two color modes use lastColor.
			/// </summary>
			[NonSerialized]
			public float? lastValue;
			[NonSerialized]
			public Color? lastColor;
			[NonSerialized]
			public ParamFloat paramFloat;

			public void SetMultiplier(ParamFloat param)
			{
				multiplier = param.Value;
			}

			public void CreateParam(ControllablesSet set)
			{
				// The control starts at the current multiplier, and the listener copies each
				// change back into multiplier, which the next LateUpdate picks up.
				paramFloat = new ParamFloat(set, name, name, name, multiplier, 2);
				paramFloat.Max = 10f;
				paramFloat.OnValueChanged.AddListener(SetMultiplier);
			}
		}

		public LinkProperty[] linkProperties;

		protected MeshRenderer rendererComp;

		/// <summary>
		/// Disabling the component stops LateUpdate, so the materials keep the last values written.
		/// </summary>
		protected void SetEnabled(ParamBool param) {
			enabled = param.Value;
		}

		protected override List<Controllable> InitControllables() {
			var controllables = new List<Controllable>();

			ParamBool enabled = new ParamBool(this, "enabled", "Enabled", "Enabled", this.enabled);
			enabled.OnValueChanged.AddListener(SetEnabled);
			controllables.Add(enabled);

			foreach (LinkProperty i in linkProperties) {
				if (i.createParam) {
					i.CreateParam(this);
					controllables.Add(i.paramFloat);
				}
			}

			return controllables;
		}

		public enum LightProperty
		{
			Intensity,
			Color,
			ColorXIntensity
		}

		/// <summary>
		/// ExecuteInEditMode makes LateUpdate run in the editor as well; false limits updates to
		/// play mode.
		/// </summary>
		public bool updateInEditMode = true;

		public override void Awake()
		{
			rendererComp = GetComponent<MeshRenderer>();

			if (lightData != null) {
				lightComponent = lightData.GetComponent<Light>();
			}

			if (Application.isPlaying) {
				base.Awake();
			}
		}

		public void LateUpdate()
		{
			if (!(lightData == null || lightComponent == null || linkProperties == null || linkProperties.Length == 0 || (!Application.isPlaying && !updateInEditMode)))
			{
				// In play mode materials gives this renderer its own copies, so shared assets stay
				// untouched; in edit mode the shared material assets themselves are written.
				var materials = Application.isPlaying ? rendererComp.materials : rendererComp.sharedMaterials;

				foreach (var property in linkProperties) {
					switch (property.lightProperty) {
						case LightProperty.Intensity:
							{
								var value = lightComponent.intensity * property.multiplier;
								// Writes only on change. Example: intensity 3 with multiplier 2
								// writes 6.
								if (property.lastValue != value) {
									property.lastValue = value;
									foreach (var m in materials) {
										if (m.HasFloat(property.materialProperty)) {
											m.SetFloat(property.materialProperty, value);
										}
									}
								}
							}
						break;
						case LightProperty.Color:
							{
								// Example: color (1, 0.5, 0, 1) with multiplier 2 gives (2, 1, 0,
								// 2), whose alpha is then replaced by each material's current
								// alpha; lastColor keeps the unreplaced product, so that swap
								// never causes a rewrite.
								var value = lightData.color * property.multiplier;
								if (property.lastColor != value) {
									property.lastColor = value;
									foreach (var m in materials) {
										if (m.HasColor(property.materialProperty)) {
											var alpha = m.GetColor(property.materialProperty).a;
											value.a = alpha;
											m.SetColor(property.materialProperty, value);
										}
									}
								}
							}
						break;
						case LightProperty.ColorXIntensity:
							{
								// Example: white (1, 1, 1, 1), intensity 3 and multiplier 0.5 give
								// 1.5 in every channel before the material's own alpha is put
								// back.
								var value = lightData.color * lightComponent.intensity * property.multiplier;
								if (property.lastColor != value) {
									property.lastColor = value;
									foreach (var m in materials) {
										if (m.HasColor(property.materialProperty)) {
											var alpha = m.GetColor(property.materialProperty).a;
											value.a = alpha;
											m.SetColor(property.materialProperty, value);
										}
									}
								}
							}
						break;
					}
				}
			}
		}
	}
}
