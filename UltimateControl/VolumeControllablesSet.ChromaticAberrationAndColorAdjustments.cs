/*
 * Builds UI controllables that mirror HDRP volume overrides for chromatic aberration and color
 * adjustments, plus reset, visibility and interactivity helpers for depth of field. Each Create
 * method looks up its component in the given profile and wraps each volume parameter in a Param
 * object seeded with the current value and override state. It then adds listeners that write user
 * edits back into that component, and appends every control to the shared controllables list.
 * Toggling a component's Active control reruns its visibility sync, which shows or hides the rest
 * of that group. The Param fields must be assigned before any sync or reset method runs, since
 * those methods dereference them without null checks.
 */
using UltimateCore;
using UltimateUtilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Assertions;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.InputSystem;
using System.Runtime.CompilerServices;
using System;
using TMPro;
using Action = UltimateCore.Action;

namespace UltimateControl
{

    public partial class VolumeControllablesSet : ControllablesSet
    {

        #region Chromatic Aberration

        /// <summary>
        /// Creates the chromatic aberration group in a fixed order: Active toggle, reset action,
        /// spectral LUT, intensity, quality, then max samples. Visibility is synced last.
        /// </summary>
        protected virtual void CreateChromaticAberrationControllables(VolumeProfile volumeProfile)
        {
            // With no ChromaticAberration override in the profile nothing is created, and every
            // chromatic aberration field stays unassigned. The captured component is closed over
            // by the listeners below, so later edits land on this profile's instance.
            if (volumeProfile.TryGet(out ChromaticAberration chromaticAberration))
            {
                // Seeded from the component's active flag. Changing it writes the flag back and
                // re-evaluates visibility, so the other controls follow.
                chromaticAberrationActiveParam = new ParamBool(this, $"chromaticAberrationActive", $"Volume", "Active", chromaticAberration.active, $"Post Process/Chromatic Aberration");
                chromaticAberrationActiveParam.OnValueChanged.AddListener(param =>
                {
                    chromaticAberration.active = param.Value;
                    SyncChromaticAberrationVisibility();
                });
                controllables.Add(chromaticAberrationActiveParam);

                // Triggering this action calls SetAllChromaticAberrationParamsToDefault with the
                // action as its argument.
                setAllChromaticAberrationParamsToDefault = new Action(this, $"setAllChromaticAberrationParamsToDefault", $"Volume", "Set All To Default", $"Post Process/Chromatic Aberration");
                setAllChromaticAberrationParamsToDefault.OnTriggered.AddListener(SetAllChromaticAberrationParamsToDefault);
                controllables.Add(setAllChromaticAberrationParamsToDefault);

                Texture2DParameter spectralLutParameter = chromaticAberration.spectralLut;
                chromaticAberrationSpectralLutParam = new ParamTextureOverride(this, $"chromaticAberrationSpectralLut", $"Volume", "Spectral Lut", spectralLutParameter.value, $"Post Process/Chromatic Aberration");
                // The default override state is captured from the profile as loaded, so resetting
                // the override restores that state rather than a fixed one.
                chromaticAberrationSpectralLutParam.DefaultOverrideEnabled = spectralLutParameter.overrideState;
                chromaticAberrationSpectralLutParam.OverrideEnabled = spectralLutParameter.overrideState;
                // The listener is attached after OverrideEnabled is seeded, so the initial
                // assignment cannot push back into the profile.
                chromaticAberrationSpectralLutParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    spectralLutParameter.overrideState = param.OverrideEnabled;
                });
                controllables.Add(chromaticAberrationSpectralLutParam);

                ClampedFloatParameter intensityParameter = chromaticAberration.intensity;
                chromaticAberrationIntensityParam = new ParamFloatOverride(this, $"chromaticAberrationIntensity", $"Volume", "Intensity", intensityParameter.value, 2, $"Post Process/Chromatic Aberration");
                chromaticAberrationIntensityParam.DefaultOverrideEnabled = intensityParameter.overrideState;
                chromaticAberrationIntensityParam.OverrideEnabled = intensityParameter.overrideState;
                chromaticAberrationIntensityParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    intensityParameter.overrideState = param.OverrideEnabled;
                });
                // Bounds come from the ClampedFloatParameter itself, and Constrained keeps the
                // control inside them.
                chromaticAberrationIntensityParam.Min = intensityParameter.min;
                chromaticAberrationIntensityParam.Max = intensityParameter.max;
                chromaticAberrationIntensityParam.Constrained = true;
                // Writes through chromaticAberration.intensity, which is the same object held in
                // intensityParameter.
                chromaticAberrationIntensityParam.OnValueChanged.AddListener(param =>
                {
                    chromaticAberration.intensity.value = param.Value;
                });
                controllables.Add(chromaticAberrationIntensityParam);

                ScalableSettingLevelParameter qualityParameter = chromaticAberration.quality;
                // Options are every Level enum name in declaration order, followed by Custom, so
                // Custom is always the last entry.
                List<string> options = new List<string>();
                foreach (ScalableSettingLevelParameter.Level level in Enum.GetValues(typeof(ScalableSettingLevelParameter.Level)))
                {
                    options.Add(level.ToString());
                }
                options.Add("Custom");
                // levelAndOverride pairs a level index with a custom flag. For example, (1, false)
                // selects the name of Level value 1, while any pair whose flag is true selects
                // Custom whatever the index.
                int levelValueIndex = qualityParameter.levelAndOverride.Item1;
                bool custom = qualityParameter.levelAndOverride.Item2;
                string qualityOption = custom ? "Custom" : ((ScalableSettingLevelParameter.Level)levelValueIndex).ToString();
                chromaticAberrationQualityParam = new ParamStringChooserOverride(this, $"chromaticAberrationQuality", $"Volume", "Quality", qualityOption, options, $"Post Process/Chromatic Aberration");
                chromaticAberrationQualityParam.DefaultOverrideEnabled = qualityParameter.overrideState;
                chromaticAberrationQualityParam.OverrideEnabled = qualityParameter.overrideState;
                chromaticAberrationQualityParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    qualityParameter.overrideState = param.OverrideEnabled;
                });
                // Selection changes are not written into the profile here; they are handed to
                // SyncChromaticAberrationQuality.
                chromaticAberrationQualityParam.OnValueChanged.AddListener(param =>
                {
                    SyncChromaticAberrationQuality();
                });
                controllables.Add(chromaticAberrationQualityParam);

                // Reflection reaches the private m_MaxSamples field to get the underlying
                // ClampedIntParameter, whose override state, bounds and value the public int
                // maxSamples does not expose. If the lookup returns null, GetValue on the next
                // line throws, and the max samples control is never created.
                var maxSamplesField = typeof(ChromaticAberration).GetField("m_MaxSamples", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                ClampedIntParameter maxSamplesParameter = (ClampedIntParameter)maxSamplesField.GetValue(chromaticAberration);
                // The initial value is read from the public maxSamples, while edits are written to
                // the reflected parameter's value.
                chromaticAberrationMaxSamplesParam = new ParamIntOverride(this, $"chromaticAberrationMaxSamples", $"Volume", "Max Samples", chromaticAberration.maxSamples, $"Post Process/Chromatic Aberration");
                chromaticAberrationMaxSamplesParam.DefaultOverrideEnabled = maxSamplesParameter.overrideState;
                chromaticAberrationMaxSamplesParam.OverrideEnabled = maxSamplesParameter.overrideState;
                chromaticAberrationMaxSamplesParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    maxSamplesParameter.overrideState = param.OverrideEnabled;
                });
                chromaticAberrationMaxSamplesParam.Min = maxSamplesParameter.min;
                chromaticAberrationMaxSamplesParam.Max = maxSamplesParameter.max;
                chromaticAberrationMaxSamplesParam.Constrained = true;
                // Editable only when quality was Custom at creation, using the same flag read from
                // the quality pair above.
                chromaticAberrationMaxSamplesParam.Interactable = custom;
                chromaticAberrationMaxSamplesParam.OnValueChanged.AddListener(param =>
                {
                    maxSamplesParameter.value = param.Value;
                });
                controllables.Add(chromaticAberrationMaxSamplesParam);

                // Runs once every control in this group has been assigned, so the initial state is
                // applied to the finished set.
                SyncChromaticAberrationVisibility();
            }
        }

        #endregion

        #region Color Adjustments

        /// <summary>
        /// Resets only the five value controls. The Active toggle is left as it is, so a reset
        /// never switches the effect on or off.
        /// </summary>
        protected virtual void SetAllColorAdjustmentsParamsToDefault(Action action)
        {
            colorAdjustmentsPostExposureParam.SetValueToDefault();
            colorAdjustmentsContrastParam.SetValueToDefault();
            colorAdjustmentsColorFilterParam.SetValueToDefault();
            colorAdjustmentsHueShiftParam.SetValueToDefault();
            colorAdjustmentsSaturationParam.SetValueToDefault();
        }

        /// <summary>
        /// Shows the reset action and the five value controls only while the component is active.
        /// The Active toggle itself is never hidden, so the group can always be turned back on. The
        /// component is read from volume.profile, not from the profile given to
        /// CreateColorAdjustmentsControllables, so both must be the same profile for this to track
        /// the edited component. If volume.profile has no ColorAdjustments, nothing changes.
        /// </summary>
        protected virtual void SyncColorAdjustmentsVisibility()
        {
            if (volume.profile.TryGet(out ColorAdjustments colorAdjustments))
            {
                setAllColorAdjustmentsParamsToDefault.Visible = colorAdjustments.active;
                colorAdjustmentsPostExposureParam.Visible = colorAdjustments.active;
                colorAdjustmentsContrastParam.Visible = colorAdjustments.active;
                colorAdjustmentsColorFilterParam.Visible = colorAdjustments.active;
                colorAdjustmentsHueShiftParam.Visible = colorAdjustments.active;
                colorAdjustmentsSaturationParam.Visible = colorAdjustments.active;
            }
        }

        protected virtual void CreateColorAdjustmentsControllables(VolumeProfile volumeProfile)
        {
            // With no ColorAdjustments override nothing is created, and the reset and sync methods
            // above must not be called.
            if (volumeProfile.TryGet(out ColorAdjustments colorAdjustments))
            {
                // Seeded from the component's active flag. Changing it writes the flag back and
                // reruns SyncColorAdjustmentsVisibility.
                colorAdjustmentsActiveParam = new ParamBool(this, $"colorAdjustmentsActive", $"Volume", "Active", colorAdjustments.active, $"Post Process/Color Adjustments");
                colorAdjustmentsActiveParam.OnValueChanged.AddListener(param =>
                {
                    colorAdjustments.active = param.Value;
                    SyncColorAdjustmentsVisibility();
                });
                controllables.Add(colorAdjustmentsActiveParam);

                // Triggering this action resets the five value controls through
                // SetAllColorAdjustmentsParamsToDefault.
                setAllColorAdjustmentsParamsToDefault = new Action(this, $"setAllColorAdjustmentsParamsToDefault", $"Volume", "Set All To Default", $"Post Process/Color Adjustments");
                setAllColorAdjustmentsParamsToDefault.OnTriggered.AddListener(SetAllColorAdjustmentsParamsToDefault);
                controllables.Add(setAllColorAdjustmentsParamsToDefault);

                FloatParameter postExposureParameter = colorAdjustments.postExposure;
                colorAdjustmentsPostExposureParam = new ParamFloatOverride(this, $"colorAdjustmentsPostExposure", $"Volume", "Post Exposure", postExposureParameter.value, 1, $"Post Process/Color Adjustments");
                // Default and current override state both start from the profile, and the listener
                // is attached afterwards, so seeding does not write back.
                colorAdjustmentsPostExposureParam.DefaultOverrideEnabled = postExposureParameter.overrideState;
                colorAdjustmentsPostExposureParam.OverrideEnabled = postExposureParameter.overrideState;
                colorAdjustmentsPostExposureParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    postExposureParameter.overrideState = param.OverrideEnabled;
                });
                // FloatParameter carries no min or max, so the post exposure range is fixed at -5
                // to 5 here rather than read from the parameter.
                colorAdjustmentsPostExposureParam.Min = -5;
                colorAdjustmentsPostExposureParam.Max = 5;
                colorAdjustmentsPostExposureParam.Constrained = true;
                // Writes through colorAdjustments.postExposure, which is the same object held in
                // postExposureParameter.
                colorAdjustmentsPostExposureParam.OnValueChanged.AddListener(param =>
                {
                    colorAdjustments.postExposure.value = param.Value;
                });
                controllables.Add(colorAdjustmentsPostExposureParam);

                ClampedFloatParameter contrastParameter = colorAdjustments.contrast;
                colorAdjustmentsContrastParam = new ParamFloatOverride(this, $"colorAdjustmentsContrast", $"Volume", "Contrast", contrastParameter.value, 1, $"Post Process/Color Adjustments");
                colorAdjustmentsContrastParam.DefaultOverrideEnabled = contrastParameter.overrideState;
                colorAdjustmentsContrastParam.OverrideEnabled = contrastParameter.overrideState;
                colorAdjustmentsContrastParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    contrastParameter.overrideState = param.OverrideEnabled;
                });
                // Contrast, hue shift and saturation take their bounds from their
                // ClampedFloatParameter, so the controls follow whatever range the component
                // declares.
                colorAdjustmentsContrastParam.Min = contrastParameter.min;
                colorAdjustmentsContrastParam.Max = contrastParameter.max;
                colorAdjustmentsContrastParam.Constrained = true;
                colorAdjustmentsContrastParam.OnValueChanged.AddListener(param =>
                {
                    colorAdjustments.contrast.value = param.Value;
                });
                controllables.Add(colorAdjustmentsContrastParam);

                ColorParameter colorFilterParameter = colorAdjustments.colorFilter;
                colorAdjustmentsColorFilterParam = new ParamColorOverride(this, $"colorAdjustmentsColorFilter", $"Volume", "Color Filter", colorFilterParameter.value, $"Post Process/Color Adjustments");
                colorAdjustmentsColorFilterParam.DefaultOverrideEnabled = colorFilterParameter.overrideState;
                colorAdjustmentsColorFilterParam.OverrideEnabled = colorFilterParameter.overrideState;
                colorAdjustmentsColorFilterParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    colorFilterParameter.overrideState = param.OverrideEnabled;
                });
                // Colors have no range, so no Min, Max or Constrained is set for this control.
                colorAdjustmentsColorFilterParam.OnValueChanged.AddListener(param =>
                {
                    colorAdjustments.colorFilter.value = param.Value;
                });
                controllables.Add(colorAdjustmentsColorFilterParam);

                ClampedFloatParameter hueShiftParameter = colorAdjustments.hueShift;
                colorAdjustmentsHueShiftParam = new ParamFloatOverride(this, $"colorAdjustmentsHueShift", $"Volume", "Hue Shift", hueShiftParameter.value, 1, $"Post Process/Color Adjustments");
                colorAdjustmentsHueShiftParam.DefaultOverrideEnabled = hueShiftParameter.overrideState;
                colorAdjustmentsHueShiftParam.OverrideEnabled = hueShiftParameter.overrideState;
                colorAdjustmentsHueShiftParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    hueShiftParameter.overrideState = param.OverrideEnabled;
                });
                colorAdjustmentsHueShiftParam.Min = hueShiftParameter.min;
                colorAdjustmentsHueShiftParam.Max = hueShiftParameter.max;
                colorAdjustmentsHueShiftParam.Constrained = true;
                colorAdjustmentsHueShiftParam.OnValueChanged.AddListener(param =>
                {
                    colorAdjustments.hueShift.value = param.Value;
                });
                controllables.Add(colorAdjustmentsHueShiftParam);

                ClampedFloatParameter saturationParameter = colorAdjustments.saturation;
                colorAdjustmentsSaturationParam = new ParamFloatOverride(this, $"colorAdjustmentsSaturation", $"Volume", "Saturation", saturationParameter.value, 1, $"Post Process/Color Adjustments");
                colorAdjustmentsSaturationParam.DefaultOverrideEnabled = saturationParameter.overrideState;
                colorAdjustmentsSaturationParam.OverrideEnabled = saturationParameter.overrideState;
                colorAdjustmentsSaturationParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    saturationParameter.overrideState = param.OverrideEnabled;
                });
                colorAdjustmentsSaturationParam.Min = saturationParameter.min;
                colorAdjustmentsSaturationParam.Max = saturationParameter.max;
                colorAdjustmentsSaturationParam.Constrained = true;
                colorAdjustmentsSaturationParam.OnValueChanged.AddListener(param =>
                {
                    colorAdjustments.saturation.value = param.Value;
                });
                controllables.Add(colorAdjustmentsSaturationParam);

                // Runs after all six controls exist, so their initial visibility matches the
                // component's active flag.
                SyncColorAdjustmentsVisibility();
            }
        }

        #endregion

        #region Depth Of Field

        /// <summary>
        /// Resets fourteen controls: focus mode, the four focus distances, quality, then the eight
        /// quality-dependent controls. The Active toggle and the not-yet-supported notice are left
        /// untouched.
        /// </summary>
        protected virtual void SetAllDepthOfFieldParamsToDefault(Action action)
        {
            depthOfFieldFocusModeParam.SetValueToDefault();
            depthOfFieldNearFocusStartParam.SetValueToDefault();
            depthOfFieldNearFocusEndParam.SetValueToDefault();
            depthOfFieldFarFocusStartParam.SetValueToDefault();
            depthOfFieldFarFocusEndParam.SetValueToDefault();
            depthOfFieldQualityParam.SetValueToDefault();
            depthOfFieldNearSampleCountParam.SetValueToDefault();
            depthOfFieldNearMaxBlurParam.SetValueToDefault();
            depthOfFieldFarSampleCountParam.SetValueToDefault();
            depthOfFieldFarMaxBlurParam.SetValueToDefault();
            depthOfFieldPhysicallyBasedParam.SetValueToDefault();
            depthOfFieldResolutionParam.SetValueToDefault();
            depthOfFieldHighQualityFilteringParam.SetValueToDefault();
            depthOfFieldLimitNearBlurParam.SetValueToDefault();
        }

        /// <summary>
        /// Visibility depends on both the active flag and the focus mode. For example, active with
        /// Manual shows everything except the notice, and active with UsePhysicalCamera shows only
        /// the reset action, the mode chooser and the notice. Any other active mode shows just the
        /// reset action and the mode chooser, and inactive hides them all. If volume.profile has no
        /// DepthOfField, nothing changes.
        /// </summary>
        protected virtual void SyncDepthOfFieldVisibility()
        {
            if (volume.profile.TryGet(out DepthOfField depthOfField))
            {
                setAllDepthOfFieldParamsToDefault.Visible = depthOfField.active;
                depthOfFieldFocusModeParam.Visible = depthOfField.active;
                depthOfFieldFocusModeNotYetSupportedParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.UsePhysicalCamera && depthOfField.active;
                // Each distance and quality-related control repeats the same Manual-and-active
                // test, so a new control in this group needs the same condition.
                depthOfFieldNearFocusStartParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldNearFocusEndParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldFarFocusStartParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldFarFocusEndParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldQualityParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldNearSampleCountParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldNearMaxBlurParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldFarSampleCountParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldFarMaxBlurParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldPhysicallyBasedParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldResolutionParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldHighQualityFilteringParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
                depthOfFieldLimitNearBlurParam.Visible = depthOfField.focusMode.value == DepthOfFieldMode.Manual && depthOfField.active;
            }
        }

        /// <summary>
        /// Makes the eight controls after quality editable only when the quality pair's custom flag
        /// is set. Focus mode, distances and quality keep their current interactable state. Neither
        /// active nor focus mode is checked, so hidden controls still get their flag updated. If
        /// volume.profile lacks DepthOfField, nothing changes.
        /// </summary>
        protected virtual void SyncDepthOfFieldInteractivity()
        {
            if (volume.profile.TryGet(out DepthOfField depthOfField))
            {
                // Item2 of levelAndOverride is the custom flag. The level index in Item1 is not
                // needed to decide interactivity.
                bool custom = depthOfField.quality.levelAndOverride.Item2;

                depthOfFieldNearSampleCountParam.Interactable = custom;
                depthOfFieldNearMaxBlurParam.Interactable = custom;
                depthOfFieldFarSampleCountParam.Interactable = custom;
                depthOfFieldFarMaxBlurParam.Interactable = custom;
                depthOfFieldPhysicallyBasedParam.Interactable = custom;
                depthOfFieldResolutionParam.Interactable = custom;
                depthOfFieldHighQualityFilteringParam.Interactable = custom;
                depthOfFieldLimitNearBlurParam.Interactable = custom;
            }
        }

        #endregion

    }

}
