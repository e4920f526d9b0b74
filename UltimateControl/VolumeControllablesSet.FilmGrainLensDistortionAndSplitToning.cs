/*
 * Builds control parameters for three HDRP post-processing volume components, Film Grain, Lens
 * Distortion and Split Toning, and links each one to the matching setting in a volume profile.
 * Each Create method looks up its component in the profile it is given. When the component is
 * present, it makes an active toggle, a reset action and one parameter per setting, wires
 * listeners that write values and override states straight into the profile's parameter objects,
 * and appends each parameter to controllables. The Sync methods look the component up again in
 * volume.profile and show or hide its settings to match the component's active flag; they run at
 * the end of creation and after every toggle that affects visibility. The SetAll methods,
 * including one for tone mapping, reset a group's setting parameters to their defaults when the
 * group's action fires.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Events;
using UltimateCore;
using System.Collections.Generic;

namespace UltimateControl
{
    public partial class VolumeControllablesSet : ControllablesSet
    {
        /// <summary>
        /// Listener for setAllFilmGrainParamsToDefault; the triggering action argument is ignored.
        /// Only type, intensity and response are reset, so the group's active toggle keeps its
        /// current state.
        /// </summary>
        protected virtual void SetAllFilmGrainParamsToDefault(Action action)
        {
            filmGrainTypeParam.SetValueToDefault();
            filmGrainIntensityParam.SetValueToDefault();
            filmGrainResponseParam.SetValueToDefault();
        }

        /// <summary>
        /// Looks the Film Grain component up in volume.profile each time rather than keeping a
        /// reference, and does nothing if that profile has none. The active toggle itself is never
        /// hidden, so the group can always be switched back on; the reset action and the three
        /// settings follow filmGrain.active, so turning it off hides all four.
        /// </summary>
        protected virtual void SyncFilmGrainVisibility()
        {
            UnityEngine.Rendering.HighDefinition.FilmGrain filmGrain;
            if (volume.profile.TryGet(out filmGrain))
            {
                setAllFilmGrainParamsToDefault.Visible = filmGrain.active;
                filmGrainTypeParam.Visible = filmGrain.active;
                filmGrainIntensityParam.Visible = filmGrain.active;
                filmGrainResponseParam.Visible = filmGrain.active;
            }
        }

        /// <summary>
        /// Does nothing when the profile has no Film Grain component, and then none of the film
        /// grain fields are assigned. The lambdas below capture filmGrain and its parameter
        /// objects, so later control changes write into this profile's component.
        /// </summary>
        protected virtual void CreateFilmGrainControllables(UnityEngine.Rendering.VolumeProfile volumeProfile)
        {
            UnityEngine.Rendering.HighDefinition.FilmGrain filmGrain;
            if (volumeProfile.TryGet(out filmGrain))
            {
                // Starts from the component's current active flag. A change first flips the
                // component and then reapplies visibility, so the sync sees the new flag.
                filmGrainActiveParam = new ParamBool(this, "filmGrainActive", "Volume", "Active", filmGrain.active, "Post Process/Film Grain");
                filmGrainActiveParam.OnValueChanged.AddListener((ParamBool param) => {
                    filmGrain.active = param.Value;
                    SyncFilmGrainVisibility();
                });
                controllables.Add(filmGrainActiveParam);

                // Triggering this action calls SetAllFilmGrainParamsToDefault, which depends on
                // the three setting fields assigned below.
                setAllFilmGrainParamsToDefault = new Action(this, "setAllFilmGrainParamsToDefault", "Volume", "Set All To Default", "Post Process/Film Grain");
                setAllFilmGrainParamsToDefault.OnTriggered.AddListener(SetAllFilmGrainParamsToDefault);
                controllables.Add(setAllFilmGrainParamsToDefault);

                // Keeps the profile's parameter object so that the listeners below write to it
                // directly.
                var typeParameter = filmGrain.type;
                List<string> typeOptions = new List<string>();
                // Options are the enum member names. The starting value is built with the same
                // ToString form, so it matches one of them, and the value listener can turn the
                // chosen string back into a FilmGrainLookup.
                foreach (UnityEngine.Rendering.HighDefinition.FilmGrainLookup option in System.Enum.GetValues(typeof(UnityEngine.Rendering.HighDefinition.FilmGrainLookup)))
                    typeOptions.Add(option.ToString());
                filmGrainTypeParam = new ParamStringChooserOverride(this, "filmGrainType", "Volume", "Type", typeParameter.value.ToString(), typeOptions, "Post Process/Film Grain");
                // The default and current override flags both start from the profile's
                // overrideState, and the listener copies later changes back, keeping the control
                // and the profile in step.
                filmGrainTypeParam.DefaultOverrideEnabled = typeParameter.overrideState;
                filmGrainTypeParam.OverrideEnabled = typeParameter.overrideState;
                filmGrainTypeParam.OnOverrideEnabledChanged.AddListener((Param param) => { typeParameter.overrideState = param.OverrideEnabled; });
                // Enum.Parse throws on a string that is not a member name, so the chosen value
                // must be one of typeOptions.
                filmGrainTypeParam.OnValueChanged.AddListener((ParamStringChooser param) => { typeParameter.value = (UnityEngine.Rendering.HighDefinition.FilmGrainLookup)System.Enum.Parse(typeof(UnityEngine.Rendering.HighDefinition.FilmGrainLookup), param.Value); });
                controllables.Add(filmGrainTypeParam);

                var intensityParameter = filmGrain.intensity;
                filmGrainIntensityParam = new ParamFloatOverride(this, "filmGrainIntensity", "Volume", "Intensity", intensityParameter.value, 2, "Post Process/Film Grain");
                filmGrainIntensityParam.DefaultOverrideEnabled = intensityParameter.overrideState;
                filmGrainIntensityParam.OverrideEnabled = intensityParameter.overrideState;
                filmGrainIntensityParam.OnOverrideEnabledChanged.AddListener((Param param) => { intensityParameter.overrideState = param.OverrideEnabled; });
                // Min and Max are copied from the profile parameter's own limits and Constrained
                // is switched on, so the control's range mirrors the range the volume parameter
                // declares.
                filmGrainIntensityParam.Min = intensityParameter.min;
                filmGrainIntensityParam.Max = intensityParameter.max;
                filmGrainIntensityParam.Constrained = true;
                // Each change is written to the profile at once; there is no separate apply step.
                filmGrainIntensityParam.OnValueChanged.AddListener((ParamFloat param) => { intensityParameter.value = param.Value; });
                controllables.Add(filmGrainIntensityParam);

                var responseParameter = filmGrain.response;
                filmGrainResponseParam = new ParamFloatOverride(this, "filmGrainResponse", "Volume", "Response", responseParameter.value, 2, "Post Process/Film Grain");
                filmGrainResponseParam.DefaultOverrideEnabled = responseParameter.overrideState;
                filmGrainResponseParam.OverrideEnabled = responseParameter.overrideState;
                filmGrainResponseParam.OnOverrideEnabledChanged.AddListener((Param param) => { responseParameter.overrideState = param.OverrideEnabled; });
                filmGrainResponseParam.Min = responseParameter.min;
                filmGrainResponseParam.Max = responseParameter.max;
                filmGrainResponseParam.Constrained = true;
                filmGrainResponseParam.OnValueChanged.AddListener((ParamFloat param) => { responseParameter.value = param.Value; });
                controllables.Add(filmGrainResponseParam);

                // Runs only after every field above is assigned, because the sync reads all of
                // them; it sets the starting visibility from the component's active flag.
                SyncFilmGrainVisibility();
            }
        }

        /// <summary>
        /// Resets all seven Lens Distortion settings, including the override-center flag and both
        /// center coordinates, but not the active toggle.
        /// </summary>
        protected virtual void SetAllLensDistortionParamsToDefault(Action action)
        {
            lensDistortionIntensityParam.SetValueToDefault();
            lensDistortionXMultiplierParam.SetValueToDefault();
            lensDistortionYMultiplierParam.SetValueToDefault();
            overrideLensDistortionCenterParam.SetValueToDefault();
            lensDistortionCenterXParam.SetValueToDefault();
            lensDistortionCenterYParam.SetValueToDefault();
            lensDistortionScaleParam.SetValueToDefault();
        }

        /// <summary>
        /// Uses the same scheme as Film Grain with one extra condition: Center X and Center Y show
        /// only when the component is active and center.overrideState is on. For example, when the
        /// component is active with override off, the override checkbox is visible but both
        /// coordinates are hidden.
        /// </summary>
        protected virtual void SyncLensDistortionVisibility()
        {
            UnityEngine.Rendering.HighDefinition.LensDistortion lensDistortion;
            if (volume.profile.TryGet(out lensDistortion))
            {
                setAllLensDistortionParamsToDefault.Visible = lensDistortion.active;
                lensDistortionIntensityParam.Visible = lensDistortion.active;
                lensDistortionXMultiplierParam.Visible = lensDistortion.active;
                lensDistortionYMultiplierParam.Visible = lensDistortion.active;
                overrideLensDistortionCenterParam.Visible = lensDistortion.active;
                lensDistortionCenterXParam.Visible = lensDistortion.active && lensDistortion.center.overrideState;
                lensDistortionCenterYParam.Visible = lensDistortion.active && lensDistortion.center.overrideState;
                lensDistortionScaleParam.Visible = lensDistortion.active;
            }
        }

        /// <summary>
        /// Creates nothing when the profile lacks a Lens Distortion component. Otherwise the
        /// captured component and parameter objects receive every later change.
        /// </summary>
        protected virtual void CreateLensDistortionControllables(UnityEngine.Rendering.VolumeProfile volumeProfile)
        {
            UnityEngine.Rendering.HighDefinition.LensDistortion lensDistortion;
            if (volumeProfile.TryGet(out lensDistortion))
            {
                // A change updates the component's active flag, then resyncs visibility for the
                // whole group.
                lensDistortionActiveParam = new ParamBool(this, "lensDistortionActive", "Volume", "Active", lensDistortion.active, "Post Process/Lens Distortion");
                lensDistortionActiveParam.OnValueChanged.AddListener((ParamBool param) => {
                    lensDistortion.active = param.Value;
                    SyncLensDistortionVisibility();
                });
                controllables.Add(lensDistortionActiveParam);

                setAllLensDistortionParamsToDefault = new Action(this, "setAllLensDistortionParamsToDefault", "Volume", "Set All To Default", "Post Process/Lens Distortion");
                setAllLensDistortionParamsToDefault.OnTriggered.AddListener(SetAllLensDistortionParamsToDefault);
                controllables.Add(setAllLensDistortionParamsToDefault);

                var intensityParameter = lensDistortion.intensity;
                lensDistortionIntensityParam = new ParamFloatOverride(this, "lensDistortionIntensity", "Volume", "Intensity", intensityParameter.value, 2, "Post Process/Lens Distortion");
                lensDistortionIntensityParam.DefaultOverrideEnabled = intensityParameter.overrideState;
                lensDistortionIntensityParam.OverrideEnabled = intensityParameter.overrideState;
                lensDistortionIntensityParam.OnOverrideEnabledChanged.AddListener((Param param) => { intensityParameter.overrideState = param.OverrideEnabled; });
                lensDistortionIntensityParam.Min = intensityParameter.min;
                lensDistortionIntensityParam.Max = intensityParameter.max;
                lensDistortionIntensityParam.Constrained = true;
                lensDistortionIntensityParam.OnValueChanged.AddListener((ParamFloat param) => { intensityParameter.value = param.Value; });
                controllables.Add(lensDistortionIntensityParam);

                // The X and Y multipliers follow the same override-float pattern as intensity,
                // each bounded by its own profile parameter's limits.
                var xMultiplierParameter = lensDistortion.xMultiplier;
                lensDistortionXMultiplierParam = new ParamFloatOverride(this, "lensDistortionXMultiplier", "Volume", "X Multiplier", xMultiplierParameter.value, 2, "Post Process/Lens Distortion");
                lensDistortionXMultiplierParam.DefaultOverrideEnabled = xMultiplierParameter.overrideState;
                lensDistortionXMultiplierParam.OverrideEnabled = xMultiplierParameter.overrideState;
                lensDistortionXMultiplierParam.OnOverrideEnabledChanged.AddListener((Param param) => { xMultiplierParameter.overrideState = param.OverrideEnabled; });
                lensDistortionXMultiplierParam.Min = xMultiplierParameter.min;
                lensDistortionXMultiplierParam.Max = xMultiplierParameter.max;
                lensDistortionXMultiplierParam.Constrained = true;
                lensDistortionXMultiplierParam.OnValueChanged.AddListener((ParamFloat param) => { xMultiplierParameter.value = param.Value; });
                controllables.Add(lensDistortionXMultiplierParam);

                var yMultiplierParameter = lensDistortion.yMultiplier;
                lensDistortionYMultiplierParam = new ParamFloatOverride(this, "lensDistortionYMultiplier", "Volume", "Y Multiplier", yMultiplierParameter.value, 2, "Post Process/Lens Distortion");
                lensDistortionYMultiplierParam.DefaultOverrideEnabled = yMultiplierParameter.overrideState;
                lensDistortionYMultiplierParam.OverrideEnabled = yMultiplierParameter.overrideState;
                lensDistortionYMultiplierParam.OnOverrideEnabledChanged.AddListener((Param param) => { yMultiplierParameter.overrideState = param.OverrideEnabled; });
                lensDistortionYMultiplierParam.Min = yMultiplierParameter.min;
                lensDistortionYMultiplierParam.Max = yMultiplierParameter.max;
                lensDistortionYMultiplierParam.Constrained = true;
                lensDistortionYMultiplierParam.OnValueChanged.AddListener((ParamFloat param) => { yMultiplierParameter.value = param.Value; });
                controllables.Add(lensDistortionYMultiplierParam);

                // The Vector2 center is exposed as a plain checkbox for its override state plus
                // two separate float controls, none of which is an override-type parameter.
                var centerParameter = lensDistortion.center;
                // Toggling this writes centerParameter.overrideState and then resyncs visibility,
                // which shows or hides the two coordinate controls.
                overrideLensDistortionCenterParam = new ParamBool(this, "overrideLensDistortionCenter", "Volume", "Override Center", centerParameter.overrideState, "Post Process/Lens Distortion");
                overrideLensDistortionCenterParam.OnValueChanged.AddListener((ParamBool param) => {
                    centerParameter.overrideState = param.Value;
                    SyncLensDistortionVisibility();
                });
                controllables.Add(overrideLensDistortionCenterParam);
                // Constrained is turned on, but unlike the override-type floats no Min or Max is
                // assigned here.
                lensDistortionCenterXParam = new ParamFloat(this, "lensDistortionCenterX", "Volume", "Center X", centerParameter.value.x, 2, "Post Process/Lens Distortion");
                lensDistortionCenterXParam.Constrained = true;
                // Rebuilds the whole Vector2 from the new X and the Y currently stored in the
                // profile. With center (0.5, 0.5), setting X to 0.2 gives the profile (0.2, 0.5).
                lensDistortionCenterXParam.OnValueChanged.AddListener((ParamFloat param) => { centerParameter.value = new Vector2(param.Value, centerParameter.value.y); });
                controllables.Add(lensDistortionCenterXParam);
                lensDistortionCenterYParam = new ParamFloat(this, "lensDistortionCenterY", "Volume", "Center Y", centerParameter.value.y, 2, "Post Process/Lens Distortion");
                lensDistortionCenterYParam.Constrained = true;
                // Mirrors the X listener: it keeps the stored X and replaces Y.
                lensDistortionCenterYParam.OnValueChanged.AddListener((ParamFloat param) => { centerParameter.value = new Vector2(centerParameter.value.x, param.Value); });
                controllables.Add(lensDistortionCenterYParam);

                var scaleParameter = lensDistortion.scale;
                lensDistortionScaleParam = new ParamFloatOverride(this, "lensDistortionScale", "Volume", "Scale", scaleParameter.value, 2, "Post Process/Lens Distortion");
                lensDistortionScaleParam.DefaultOverrideEnabled = scaleParameter.overrideState;
                lensDistortionScaleParam.OverrideEnabled = scaleParameter.overrideState;
                lensDistortionScaleParam.OnOverrideEnabledChanged.AddListener((Param param) => { scaleParameter.overrideState = param.OverrideEnabled; });
                lensDistortionScaleParam.Min = scaleParameter.min;
                lensDistortionScaleParam.Max = scaleParameter.max;
                lensDistortionScaleParam.Constrained = true;
                lensDistortionScaleParam.OnValueChanged.AddListener((ParamFloat param) => { scaleParameter.value = param.Value; });
                controllables.Add(lensDistortionScaleParam);

                // Runs last for the same reason as in the Film Grain group, since the sync reads
                // every lens distortion field.
                SyncLensDistortionVisibility();
            }
        }

        /// <summary>
        /// Resets shadows, highlights and balance; the active toggle is left as it is.
        /// </summary>
        protected virtual void SetAllSplitToningParamsToDefault(Action action)
        {
            splitToningShadowsColorParam.SetValueToDefault();
            splitToningHighlightsColorParam.SetValueToDefault();
            splitToningBalanceParam.SetValueToDefault();
        }

        /// <summary>
        /// Shows or hides the reset action and all three settings together, following
        /// splitToning.active.
        /// </summary>
        protected virtual void SyncSplitToningVisibility()
        {
            UnityEngine.Rendering.HighDefinition.SplitToning splitToning;
            if (volume.profile.TryGet(out splitToning))
            {
                setAllSplitToningParamsToDefault.Visible = splitToning.active;
                splitToningShadowsColorParam.Visible = splitToning.active;
                splitToningHighlightsColorParam.Visible = splitToning.active;
                splitToningBalanceParam.Visible = splitToning.active;
            }
        }

        /// <summary>
        /// Follows the same structure as the other groups. When the profile has no Split Toning
        /// component, nothing is created.
        /// </summary>
        protected virtual void CreateSplitToningControllables(UnityEngine.Rendering.VolumeProfile volumeProfile)
        {
            UnityEngine.Rendering.HighDefinition.SplitToning splitToning;
            if (volumeProfile.TryGet(out splitToning))
            {
                splitToningActiveParam = new ParamBool(this, "splitToningActive", "Volume", "Active", splitToning.active, "Post Process/Split Toning");
                splitToningActiveParam.OnValueChanged.AddListener((ParamBool param) => {
                    splitToning.active = param.Value;
                    SyncSplitToningVisibility();
                });
                controllables.Add(splitToningActiveParam);

                setAllSplitToningParamsToDefault = new Action(this, "setAllSplitToningParamsToDefault", "Volume", "Set All To Default", "Post Process/Split Toning");
                setAllSplitToningParamsToDefault.OnTriggered.AddListener(SetAllSplitToningParamsToDefault);
                controllables.Add(setAllSplitToningParamsToDefault);

                var shadowsColorParameter = splitToning.shadows;
                // Colors use ParamColorOverride with no Min, Max or Constrained set here, and the
                // value listener assigns the chosen Color straight to the profile parameter.
                splitToningShadowsColorParam = new ParamColorOverride(this, "splitToningShadowsColor", "Volume", "Shadows Color", shadowsColorParameter.value, "Post Process/Split Toning");
                splitToningShadowsColorParam.DefaultOverrideEnabled = shadowsColorParameter.overrideState;
                splitToningShadowsColorParam.OverrideEnabled = shadowsColorParameter.overrideState;
                splitToningShadowsColorParam.OnOverrideEnabledChanged.AddListener((Param param) => { shadowsColorParameter.overrideState = param.OverrideEnabled; });
                splitToningShadowsColorParam.OnValueChanged.AddListener((ParamColor param) => { shadowsColorParameter.value = param.Value; });
                controllables.Add(splitToningShadowsColorParam);

                var highlightsColorParameter = splitToning.highlights;
                splitToningHighlightsColorParam = new ParamColorOverride(this, "splitToningHighlightsColor", "Volume", "Highlights Color", highlightsColorParameter.value, "Post Process/Split Toning");
                splitToningHighlightsColorParam.DefaultOverrideEnabled = highlightsColorParameter.overrideState;
                splitToningHighlightsColorParam.OverrideEnabled = highlightsColorParameter.overrideState;
                splitToningHighlightsColorParam.OnOverrideEnabledChanged.AddListener((Param param) => { highlightsColorParameter.overrideState = param.OverrideEnabled; });
                splitToningHighlightsColorParam.OnValueChanged.AddListener((ParamColor param) => { highlightsColorParameter.value = param.Value; });
                controllables.Add(splitToningHighlightsColorParam);

                // Balance follows the override-float pattern and is bounded by balanceParameter's
                // min and max.
                var balanceParameter = splitToning.balance;
                splitToningBalanceParam = new ParamFloatOverride(this, "splitToningBalance", "Volume", "Balance", balanceParameter.value, 2, "Post Process/Split Toning");
                splitToningBalanceParam.DefaultOverrideEnabled = balanceParameter.overrideState;
                splitToningBalanceParam.OverrideEnabled = balanceParameter.overrideState;
                splitToningBalanceParam.OnOverrideEnabledChanged.AddListener((Param param) => { balanceParameter.overrideState = param.OverrideEnabled; });
                splitToningBalanceParam.Min = balanceParameter.min;
                splitToningBalanceParam.Max = balanceParameter.max;
                splitToningBalanceParam.Constrained = true;
                splitToningBalanceParam.OnValueChanged.AddListener((ParamFloat param) => { balanceParameter.value = param.Value; });
                controllables.Add(splitToningBalanceParam);

                // Sets the initial visibility once all split toning fields exist.
                SyncSplitToningVisibility();
            }
        }

        /// <summary>
        /// Listener that resets the eight tone mapping controllables to their defaults: mode, the
        /// full ACES flag, toe and shoulder strength and length, shoulder angle, and gamma.
        /// </summary>
        protected virtual void SetAllToneMappingParamsToDefault(Action action)
        {
            toneMappingModeParam.SetValueToDefault();
            useFullAcesParam.SetValueToDefault();
            toeStrengthParam.SetValueToDefault();
            toeLengthParam.SetValueToDefault();
            shoulderStrengthParam.SetValueToDefault();
            shoulderLengthParam.SetValueToDefault();
            shoulderAngleParam.SetValueToDefault();
            gammaParam.SetValueToDefault();
        }
    }
}
