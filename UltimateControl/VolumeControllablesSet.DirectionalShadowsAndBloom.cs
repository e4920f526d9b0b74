/*
 * Builds the runtime controllables that expose a volume profile's HD directional shadow settings
 * and its Bloom override, and keeps each control bound to the profile. Each Create method looks up
 * its component with TryGet and, only if it is found, creates one control per setting, seeds its
 * value and override flag from the profile, and registers listeners that write edits straight back
 * into the profile's parameters. Every control is appended to the shared controllables list in
 * creation order. Changing a component's active flag, and for shadows the cascade count, calls the
 * matching sync method after the write. Each Create method ends with one sync call so the initial
 * state applies before any edit.
 */
using UltimateCore;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace UltimateControl
{
	public partial class VolumeControllablesSet : UltimateCore.ControllablesSet
	{
		#region Protected Functions
		#region Directional Shadows

		/// <summary>
		/// Does nothing when the profile has no HDShadowSettings, so none of the directional-shadow
		/// fields is assigned by this call. Otherwise it creates, in order, the active toggle, the
		/// reset action, max distance, transmission multiplier, cascade count, three cascade splits
		/// and four cascade borders.
		/// </summary>
		protected virtual void CreateDirectionalShadowsControllables( VolumeProfile volumeProfile )
		{
			if ( volumeProfile.TryGet<HDShadowSettings>( out var hdShadowSettings ) )
			{
				// The toggle starts from the component's own active flag, so the control reflects
				// the profile as loaded.
				directionalShadowsActiveParam = new ParamBool( this, "directionalShadowsActive",
					"Volume", "Active", hdShadowSettings.active, "Shadowing/Directional Shadows",
					Controllable.LevelOption.Advanced );
				// The profile is written before SyncDirectionalShadowsVisibility runs, so the sync
				// sees the new active state; swapping the two lines would make it act on the old
				// one.
				directionalShadowsActiveParam.OnValueChanged.AddListener( ( param ) =>
				{
					hdShadowSettings.active = param.Value;
					SyncDirectionalShadowsVisibility();
				} );
				controllables.Add( directionalShadowsActiveParam );

				setAllDirectionalShadowsParamsToDefault = new Action( this,
					"setAllDirectionalShadowsParamsToDefault", "Volume", "Set All To Default",
					"Shadowing/Directional Shadows", Controllable.LevelOption.Advanced );
				// The action only forwards its trigger to SetAllDirectionalShadowsParamsToDefault;
				// this method does no resetting itself.
				setAllDirectionalShadowsParamsToDefault.OnTriggered.AddListener( SetAllDirectionalShadowsParamsToDefault );
				controllables.Add( setAllDirectionalShadowsParamsToDefault );

				// The VolumeParameter is held in a local so the override listener below writes to
				// the instance the profile owns. The value listener reaches the same object
				// through hdShadowSettings.
				var directionalShadowsMaxDistanceParameter = hdShadowSettings.maxShadowDistance;
				directionalShadowsMaxDistanceParam = new ParamFloatOverride( this, "directionalShadowsMaxDistance",
					"Volume", "Max Distance", directionalShadowsMaxDistanceParameter.value, 2,
					"Shadowing/Directional Shadows", Controllable.LevelOption.Advanced );
				// The default and current override flags are both seeded from the profile, so
				// returning to the default restores the override state the profile was loaded
				// with, not a fixed on or off.
				directionalShadowsMaxDistanceParam.DefaultOverrideEnabled = directionalShadowsMaxDistanceParameter.overrideState;
				directionalShadowsMaxDistanceParam.OverrideEnabled = directionalShadowsMaxDistanceParameter.overrideState;
				directionalShadowsMaxDistanceParam.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					directionalShadowsMaxDistanceParameter.overrideState = param.OverrideEnabled;
				} );
				// The lower bound comes from the HDRP parameter's min, while the upper bound of
				// 1000 is set on the control itself rather than read from the parameter.
				directionalShadowsMaxDistanceParam.Min = directionalShadowsMaxDistanceParameter.min;
				directionalShadowsMaxDistanceParam.Max = 1000.0f;
				directionalShadowsMaxDistanceParam.Constrained = true;
				directionalShadowsMaxDistanceParam.OnValueChanged.AddListener( ( param ) =>
				{
					hdShadowSettings.maxShadowDistance.value = param.Value;
				} );
				controllables.Add( directionalShadowsMaxDistanceParam );

				// Uses the same binding pattern as max distance, but both bounds come from the
				// parameter's own min and max.
				var p = hdShadowSettings.directionalTransmissionMultiplier;
				directionalShadowsTransmissionMultiplierParam = new ParamFloatOverride( this,
					"directionalShadowsTransmissionMultiplier", "Volume", "Transmission Multiplier",
					p.value, 2, "Shadowing/Directional Shadows", Controllable.LevelOption.Advanced );
				directionalShadowsTransmissionMultiplierParam.DefaultOverrideEnabled = p.overrideState;
				directionalShadowsTransmissionMultiplierParam.OverrideEnabled = p.overrideState;
				directionalShadowsTransmissionMultiplierParam.OnOverrideEnabledChanged.AddListener( ( param ) => p.overrideState = param.OverrideEnabled );
				directionalShadowsTransmissionMultiplierParam.Min = p.min;
				directionalShadowsTransmissionMultiplierParam.Max = p.max;
				directionalShadowsTransmissionMultiplierParam.Constrained = true;
				directionalShadowsTransmissionMultiplierParam.OnValueChanged.AddListener( ( param ) =>
				{
					hdShadowSettings.directionalTransmissionMultiplier.value = param.Value;
				} );
				controllables.Add( directionalShadowsTransmissionMultiplierParam );

				// Cascade count is an integer control whose Min and Max are both copied from the
				// HDRP parameter.
				var directionalShadowsCascadeCountParameter = hdShadowSettings.cascadeShadowSplitCount;
				directionalShadowsCascadeCountParam = new ParamIntOverride( this,
					"directionalShadowsCascadeCount", "Volume", "Cascade Count", directionalShadowsCascadeCountParameter.value,
					"Shadowing/Directional Shadows", Controllable.LevelOption.Advanced );
				directionalShadowsCascadeCountParam.DefaultOverrideEnabled = directionalShadowsCascadeCountParameter.overrideState;
				directionalShadowsCascadeCountParam.OverrideEnabled = directionalShadowsCascadeCountParameter.overrideState;
				directionalShadowsCascadeCountParam.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					directionalShadowsCascadeCountParameter.overrideState = param.OverrideEnabled;
				} );
				directionalShadowsCascadeCountParam.Min = directionalShadowsCascadeCountParameter.min;
				directionalShadowsCascadeCountParam.Max = directionalShadowsCascadeCountParameter.max;
				// As with the active toggle, the count is written before the sync call. For
				// example, when the user drops from 4 cascades to 2, the sync already reads 2 from
				// cascadeShadowSplitCount.
				directionalShadowsCascadeCountParam.OnValueChanged.AddListener( ( param ) =>
				{
					hdShadowSettings.cascadeShadowSplitCount.value = param.Value;
					SyncDirectionalShadowsVisibility();
				} );
				controllables.Add( directionalShadowsCascadeCountParam );

				// Labels are one-based while the HDRP fields are zero-based: Cascade Split 1 edits
				// cascadeShadowSplit0, Split 2 edits cascadeShadowSplit1 and Split 3 edits
				// cascadeShadowSplit2. Keep this offset when adding or renaming cascades.
				var directionalShadowsCascadeSplit1Parameter = hdShadowSettings.cascadeShadowSplit0;
				directionalShadowsCascadeSplit1Param = new ParamFloatOverride( this, "directionalShadowsCascadeSplit1",
					"Volume", "Cascade Split 1", directionalShadowsCascadeSplit1Parameter.value, 2,
					"Shadowing/Directional Shadows", Controllable.LevelOption.Advanced );
				directionalShadowsCascadeSplit1Param.DefaultOverrideEnabled = directionalShadowsCascadeSplit1Parameter.overrideState;
				directionalShadowsCascadeSplit1Param.OverrideEnabled = directionalShadowsCascadeSplit1Parameter.overrideState;
				directionalShadowsCascadeSplit1Param.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					directionalShadowsCascadeSplit1Parameter.overrideState = param.OverrideEnabled;
				} );
				// Unlike max distance and transmission, no Min or Max is assigned to the split and
				// border controls in this method; only Constrained is set.
				directionalShadowsCascadeSplit1Param.Constrained = true;
				directionalShadowsCascadeSplit1Param.OnValueChanged.AddListener( ( param ) =>
				{
					hdShadowSettings.cascadeShadowSplit0.value = param.Value;
				} );
				controllables.Add( directionalShadowsCascadeSplit1Param );

				var directionalShadowsCascadeSplit2Parameter = hdShadowSettings.cascadeShadowSplit1;
				directionalShadowsCascadeSplit2Param = new ParamFloatOverride(this,"directionalShadowsCascadeSplit2",
					"Volume", "Cascade Split 2",directionalShadowsCascadeSplit2Parameter.value, 2,
					"Shadowing/Directional Shadows", Controllable.LevelOption.Advanced );
				directionalShadowsCascadeSplit2Param.DefaultOverrideEnabled = directionalShadowsCascadeSplit2Parameter.overrideState;
				directionalShadowsCascadeSplit2Param.OverrideEnabled = directionalShadowsCascadeSplit2Parameter.overrideState;
				directionalShadowsCascadeSplit2Param.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					directionalShadowsCascadeSplit2Parameter.overrideState = param.OverrideEnabled;
				} );
				directionalShadowsCascadeSplit2Param.Constrained = true;
				directionalShadowsCascadeSplit2Param.OnValueChanged.AddListener( ( param ) =>
				{
					hdShadowSettings.cascadeShadowSplit1.value = param.Value;
				} );
				controllables.Add(directionalShadowsCascadeSplit2Param );

				var directionalShadowsCascadeSplit3Parameter = hdShadowSettings.cascadeShadowSplit2;
				directionalShadowsCascadeSplit3Param = new ParamFloatOverride(this,"directionalShadowsCascadeSplit3",
					"Volume","Cascade Split 3",directionalShadowsCascadeSplit3Parameter.value, 2,
					"Shadowing/Directional Shadows", Controllable.LevelOption.Advanced );
				directionalShadowsCascadeSplit3Param.DefaultOverrideEnabled = directionalShadowsCascadeSplit3Parameter.overrideState;
				directionalShadowsCascadeSplit3Param.OverrideEnabled = directionalShadowsCascadeSplit3Parameter.overrideState;
				directionalShadowsCascadeSplit3Param.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					directionalShadowsCascadeSplit3Parameter.overrideState = param.OverrideEnabled;
				} );
				directionalShadowsCascadeSplit3Param.Constrained = true;
				directionalShadowsCascadeSplit3Param.OnValueChanged.AddListener( ( param ) =>
				{
					hdShadowSettings.cascadeShadowSplit2.value = param.Value;
				} );
				controllables.Add(directionalShadowsCascadeSplit3Param );

				// The four borders follow the same one-based labelling: Cascade Border 1 to 4 edit
				// cascadeShadowBorder0 to cascadeShadowBorder3.
				var directionalShadowsCascadeBorder1Parameter = hdShadowSettings.cascadeShadowBorder0;
				directionalShadowsCascadeBorder1Param = new ParamFloatOverride( this,
				"directionalShadowsCascadeBorder1","Volume","Cascade Border 1",directionalShadowsCascadeBorder1Parameter.value, 2,
				"Shadowing/Directional Shadows", Controllable.LevelOption.Advanced );
				directionalShadowsCascadeBorder1Param.DefaultOverrideEnabled = directionalShadowsCascadeBorder1Parameter.overrideState;
				directionalShadowsCascadeBorder1Param.OverrideEnabled = directionalShadowsCascadeBorder1Parameter.overrideState;
				directionalShadowsCascadeBorder1Param.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					directionalShadowsCascadeBorder1Parameter.overrideState = param.OverrideEnabled;
				} );
				directionalShadowsCascadeBorder1Param.Constrained = true;
				directionalShadowsCascadeBorder1Param.OnValueChanged.AddListener( ( param ) =>
				{
					hdShadowSettings.cascadeShadowBorder0.value = param.Value;
				} );
				controllables.Add(directionalShadowsCascadeBorder1Param );

				var directionalShadowsCascadeBorder2Parameter = hdShadowSettings.cascadeShadowBorder1;
				directionalShadowsCascadeBorder2Param = new ParamFloatOverride(this,
					"directionalShadowsCascadeBorder2","Volume","Cascade Border 2",
					directionalShadowsCascadeBorder2Parameter.value, 2,
					"Shadowing/Directional Shadows", Controllable.LevelOption.Advanced );
				directionalShadowsCascadeBorder2Param.DefaultOverrideEnabled = directionalShadowsCascadeBorder2Parameter.overrideState;
				directionalShadowsCascadeBorder2Param.OverrideEnabled = directionalShadowsCascadeBorder2Parameter.overrideState;
				directionalShadowsCascadeBorder2Param.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					directionalShadowsCascadeBorder2Parameter.overrideState = param.OverrideEnabled;
				} );
				directionalShadowsCascadeBorder2Param.Constrained = true;
				directionalShadowsCascadeBorder2Param.OnValueChanged.AddListener( ( param ) =>
				{
					hdShadowSettings.cascadeShadowBorder1.value = param.Value;
				} );
				controllables.Add(directionalShadowsCascadeBorder2Param );

				var directionalShadowsCascadeBorder3Parameter = hdShadowSettings.cascadeShadowBorder2;
				directionalShadowsCascadeBorder3Param = new ParamFloatOverride( this,
				"directionalShadowsCascadeBorder3","Volume","Cascade Border 3",directionalShadowsCascadeBorder3Parameter.value, 2,
				"Shadowing/Directional Shadows", Controllable.LevelOption.Advanced );
				directionalShadowsCascadeBorder3Param.DefaultOverrideEnabled = directionalShadowsCascadeBorder3Parameter.overrideState;
				directionalShadowsCascadeBorder3Param.OverrideEnabled = directionalShadowsCascadeBorder3Parameter.overrideState;
				directionalShadowsCascadeBorder3Param.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					directionalShadowsCascadeBorder3Parameter.overrideState = param.OverrideEnabled;
				} );
				directionalShadowsCascadeBorder3Param.Constrained = true;
				directionalShadowsCascadeBorder3Param.OnValueChanged.AddListener( ( param ) =>
				{
					hdShadowSettings.cascadeShadowBorder2.value = param.Value;
				} );
				controllables.Add(directionalShadowsCascadeBorder3Param);

				var directionalShadowsCascadeBorder4Parameter = hdShadowSettings.cascadeShadowBorder3;
				directionalShadowsCascadeBorder4Param = new ParamFloatOverride(this,"directionalShadowsCascadeBorder4",
					"Volume","Cascade Border 4",directionalShadowsCascadeBorder4Parameter.value, 2,
					"Shadowing/Directional Shadows", Controllable.LevelOption.Advanced);
				directionalShadowsCascadeBorder4Param.DefaultOverrideEnabled = directionalShadowsCascadeBorder4Parameter.overrideState;
				directionalShadowsCascadeBorder4Param.OverrideEnabled = directionalShadowsCascadeBorder4Parameter.overrideState;
				directionalShadowsCascadeBorder4Param.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					directionalShadowsCascadeBorder4Parameter.overrideState = param.OverrideEnabled;
				} );
				directionalShadowsCascadeBorder4Param.Constrained = true;
				directionalShadowsCascadeBorder4Param.OnValueChanged.AddListener( ( param ) =>
				{
					hdShadowSettings.cascadeShadowBorder3.value = param.Value;
				} );
				controllables.Add(directionalShadowsCascadeBorder4Param );

				// Runs once, after every directional-shadow field has been assigned, so the
				// initial active flag and cascade count take effect without waiting for a first
				// edit.
				SyncDirectionalShadowsVisibility();
			}
		}
		#endregion
		
		#region Bloom
		/// <summary>
		/// Resets only the four setting controls through SetValueToDefault. bloomActiveParam is not
		/// touched, so bloom stays on or off as it was.
		/// </summary>
		protected virtual void SetAllBloomParamsToDefault( Action action )
		{
			bloomThresholdParam.SetValueToDefault();
			bloomIntensityParam.SetValueToDefault();
			bloomScatterParam.SetValueToDefault();
			bloomTintParam.SetValueToDefault();
		}

		/// <summary>
		/// Reads Bloom from volume.profile rather than from a profile argument, and shows the reset
		/// action and the four setting controls only while bloom is active. If that profile has no
		/// Bloom, visibility is left unchanged. All five fields must already be assigned. That
		/// holds in this file because it is called at the end of CreateBloomControllables and from
		/// the active listener.
		/// </summary>
		protected virtual void SyncBloomVisibility()
		{
			if ( volume.profile.TryGet<Bloom>( out var bloom ) )
			{
				setAllBloomParamsToDefault.Visible = bloom.active;
				bloomThresholdParam.Visible = bloom.active;
				bloomIntensityParam.Visible = bloom.active;
				bloomScatterParam.Visible = bloom.active;
				bloomTintParam.Visible = bloom.active;
			}
		}

		/// <summary>
		/// Skips everything when the profile has no Bloom override. Otherwise it creates the active
		/// toggle, the reset action and four bound controls, adding them to controllables in that
		/// order.
		/// </summary>
		protected virtual void CreateBloomControllables( VolumeProfile volumeProfile )
		{
			if ( volumeProfile.TryGet<Bloom>( out var bloom ) )
			{
				bloomActiveParam = new ParamBool( this, "bloomActive", "Volume", "Active", bloom.active,
					"Post Process/Bloom", Controllable.LevelOption.Advanced );
				// Writing bloom.active before the sync matters because SyncBloomVisibility reads
				// bloom.active. When volume.profile is the profile passed in, turning the toggle
				// off hides the reset action, threshold, intensity, scatter and tint in the same
				// change.
				bloomActiveParam.OnValueChanged.AddListener( ( param ) =>
				{
					bloom.active = param.Value;
					SyncBloomVisibility();
				} );
				controllables.Add( bloomActiveParam );

				setAllBloomParamsToDefault = new Action( this, "setAllBloomParamsToDefault", "Volume",
					"Set All To Default",
					"Post Process/Bloom", Controllable.LevelOption.Advanced );
				setAllBloomParamsToDefault.OnTriggered.AddListener( SetAllBloomParamsToDefault );
				controllables.Add( setAllBloomParamsToDefault );

				var thresholdParameter = bloom.threshold;
				bloomThresholdParam = new ParamFloatOverride( this, "bloomThreshold", "Volume", "Threshold",
					thresholdParameter.value, 2, "Post Process/Bloom", Controllable.LevelOption.Advanced );
				// Both flags are seeded from the profile's overrideState. The listener below is
				// the only place in this file that writes the flag back to the profile.
				bloomThresholdParam.DefaultOverrideEnabled = thresholdParameter.overrideState;
				bloomThresholdParam.OverrideEnabled = thresholdParameter.overrideState;
				bloomThresholdParam.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					thresholdParameter.overrideState = param.OverrideEnabled;
				} ); 
				// Threshold takes its floor from the parameter's min but gets a fixed ceiling of
				// 10 on the control. Intensity and scatter below take both bounds from their
				// parameters.
				bloomThresholdParam.Min = thresholdParameter.min;
				bloomThresholdParam.Max = 10.0f;
				bloomThresholdParam.Constrained = true;
				bloomThresholdParam.OnValueChanged.AddListener( ( param ) =>
				{
					bloom.threshold.value = param.Value;
				} );
				controllables.Add( bloomThresholdParam );

				// This control and scatter repeat the threshold pattern. The local holds the
				// profile's own parameter object, so toggling the override on the control flips
				// overrideState in the profile directly.
				var intensityParameter = bloom.intensity;
				bloomIntensityParam = new ParamFloatOverride( this, "bloomIntensity", "Volume", "Intensity",
					intensityParameter.value, 2, "Post Process/Bloom", Controllable.LevelOption.Advanced );
				bloomIntensityParam.DefaultOverrideEnabled = intensityParameter.overrideState;
				bloomIntensityParam.OverrideEnabled = intensityParameter.overrideState;
				bloomIntensityParam.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					intensityParameter.overrideState = param.OverrideEnabled;
				} );
				bloomIntensityParam.Min = intensityParameter.min;
				bloomIntensityParam.Max = intensityParameter.max;
				bloomIntensityParam.Constrained = true;
				bloomIntensityParam.OnValueChanged.AddListener( ( param ) =>
				{
					bloom.intensity.value = param.Value;
				} );
				controllables.Add( bloomIntensityParam );

				var scatterParameter = bloom.scatter;	
				bloomScatterParam = new ParamFloatOverride( this, "bloomScatter", "Volume", "Scatter",
					scatterParameter.value, 2, "Post Process/Bloom", Controllable.LevelOption.Advanced );
				bloomScatterParam.DefaultOverrideEnabled = scatterParameter.overrideState;
				bloomScatterParam.OverrideEnabled = scatterParameter.overrideState;
				bloomScatterParam.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					scatterParameter.overrideState = param.OverrideEnabled;
				} );
				bloomScatterParam.Min = scatterParameter.min;
				bloomScatterParam.Max = scatterParameter.max;
				bloomScatterParam.Constrained = true;
				bloomScatterParam.OnValueChanged.AddListener( ( param ) =>
				{
					bloom.scatter.value = param.Value;
				} );
				controllables.Add( bloomScatterParam );

				// Tint is a color control, so no Min, Max or Constrained is set; only its value
				// and override state are bound.
				var tintParameter = bloom.tint;
				bloomTintParam = new ParamColorOverride( this, "bloomTint", "Volume", "Tint", 
					tintParameter.value, "Post Process/Bloom", Controllable.LevelOption.Advanced );
				bloomTintParam.DefaultOverrideEnabled = tintParameter.overrideState;
				bloomTintParam.OverrideEnabled = tintParameter.overrideState;
				bloomTintParam.OnOverrideEnabledChanged.AddListener( ( param ) =>
				{
					tintParameter.overrideState = param.OverrideEnabled;
				} );
				// Each colour change is written straight into bloom.tint.value, so the profile
				// follows the control with no extra apply step.
				bloomTintParam.OnValueChanged.AddListener( ( param ) =>
				{
					bloom.tint.value = param.Value;
				} );
				controllables.Add( bloomTintParam );

				// Applies the initial active state once the reset action and all four setting
				// controls exist. Calling it earlier in this method would reach fields this call
				// has not yet assigned.
				SyncBloomVisibility();
			}

		}
		#endregion
		#endregion


	}
}
