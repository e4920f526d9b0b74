/*
 * Builds the UI controllables for a volume profile's HDRP depth-of-field override and wires each
 * one back to the matching volume parameter, so user edits change the profile live. The method
 * runs only when the profile contains a DepthOfField component. It creates an active toggle, a
 * reset action, choosers for focus mode, quality and resolution, float and int sliders, and bool
 * toggles, then adds each one to the shared controllables list. Most parameters get two listeners,
 * one copying the override flag and one copying the value, and both write straight into the
 * profile's parameter objects. Mode, quality and visibility changes are routed through separate
 * sync and handler methods, which are called once at the end so the initial state matches the
 * profile.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UltimateCore;
using UltimateSkin;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace UltimateControl
{
    public partial class VolumeControllablesSet : ControllablesSet
    {
        /// <summary>
        /// Each local parameter variable below holds a reference to a VolumeParameter object inside
        /// the profile's DepthOfField component. Every lambda captures that reference, so later UI
        /// edits write into the live profile rather than into a copy made here.
        /// </summary>
        protected virtual void CreateDepthOfFieldControllables(VolumeProfile volumeProfile)
        {
            // If the profile has no DepthOfField override, nothing is created and none of the
            // depth-of-field fields on this class are assigned.
            if (volumeProfile.TryGet(out DepthOfField depthOfField))
            {
                depthOfFieldActiveParam = new ParamBool(this, "depthOfFieldActive", "Volume", "Active", depthOfField.active, "Post Process/Depth Of Field");
                // Toggling the component's active flag also re-runs the visibility sync, because
                // which depth-of-field controls are shown depends on whether the effect is on.
                depthOfFieldActiveParam.OnValueChanged.AddListener((param) =>
                {
                    depthOfField.active = param.Value;
                    SyncDepthOfFieldVisibility();
                });
                controllables.Add(depthOfFieldActiveParam);

                // The reset action only forwards its trigger to SetAllDepthOfFieldParamsToDefault.
                // It has no value of its own, and it is added to the list right after the active
                // toggle.
                setAllDepthOfFieldParamsToDefault = new UltimateCore.Action(this, "setAllDepthOfFieldParamsToDefault", "Volume", "Set All To Default", "Post Process/Depth Of Field");
                setAllDepthOfFieldParamsToDefault.OnTriggered.AddListener(SetAllDepthOfFieldParamsToDefault);
                controllables.Add(setAllDepthOfFieldParamsToDefault);

                DepthOfFieldModeParameter focusModeParameter = depthOfField.focusMode;
                // The chooser's options are the names of every DepthOfFieldMode member in enum
                // order, and the initial selection is the profile's current mode name, so the two
                // always come from the same enum.
                List<string> depthOfFieldFocusModeParamValues = new List<string>();
                foreach (DepthOfFieldMode value in Enum.GetValues(typeof(DepthOfFieldMode)))
                {
                    depthOfFieldFocusModeParamValues.Add(value.ToString());
                }
                depthOfFieldFocusModeParam = new ParamStringChooserOverride(this, "depthOfFieldFocusMode", "Volume", "Focus Mode", focusModeParameter.value.ToString(), depthOfFieldFocusModeParamValues, "Post Process/Depth Of Field");
                // The same profile override flag seeds both the default and the current override
                // state, so the default records the state the profile had when these controllables
                // were built.
                depthOfFieldFocusModeParam.DefaultOverrideEnabled = focusModeParameter.overrideState;
                depthOfFieldFocusModeParam.OverrideEnabled = focusModeParameter.overrideState;
                depthOfFieldFocusModeParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    focusModeParameter.overrideState = param.OverrideEnabled;
                });
                // Unlike the other parameters, a mode change is not written to focusModeParameter
                // here. The chooser's new string goes to OnDepthOfFieldModeChanged instead.
                depthOfFieldFocusModeParam.OnValueChanged.AddListener(OnDepthOfFieldModeChanged);
                controllables.Add(depthOfFieldFocusModeParam);

                // This is a read-only notice, not a setting. Its text is built once from the mode
                // at creation time, and it starts visible only when that mode is
                // UsePhysicalCamera.
                depthOfFieldFocusModeNotYetSupportedParam = new ParamString(this, "depthOfFieldFocusModeNotYetSupported", "Volume", "Not Yet Supported", "Focus Mode " + focusModeParameter.value.ToString() + " Not Yet Supported", "Post Process/Depth Of Field");
                depthOfFieldFocusModeNotYetSupportedParam.Visible = focusModeParameter.value == DepthOfFieldMode.UsePhysicalCamera;
                depthOfFieldFocusModeNotYetSupportedParam.requestMultiLineUI = true;
                // Because it is excluded from storing and restoring and is locked and never
                // interactable, the notice cannot be saved, reloaded or edited by the user.
                depthOfFieldFocusModeNotYetSupportedParam.isStorable = false;
                depthOfFieldFocusModeNotYetSupportedParam.isRestorable = false;
                depthOfFieldFocusModeNotYetSupportedParam.SetAlwaysLocked();
                depthOfFieldFocusModeNotYetSupportedParam.SetNeverInteractable();
                controllables.Add(depthOfFieldFocusModeNotYetSupportedParam);

                MinFloatParameter nearFocusStartParameter = depthOfField.nearFocusStart;
                // The focus distances are seeded from the parameter's current value. The integer
                // argument is 2 here and 1 for the max-blur sliders further down.
                depthOfFieldNearFocusStartParam = new ParamFloatOverride(this, "depthOfFieldNearFocusStart", "Volume", "Near Focus Start", nearFocusStartParameter.value, 2, "Post Process/Depth Of Field");
                depthOfFieldNearFocusStartParam.DefaultOverrideEnabled = nearFocusStartParameter.overrideState;
                depthOfFieldNearFocusStartParam.OverrideEnabled = nearFocusStartParameter.overrideState;
                depthOfFieldNearFocusStartParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    nearFocusStartParameter.overrideState = param.OverrideEnabled;
                });
                // The lower bound comes from the MinFloatParameter, which carries only a minimum.
                // The upper bound is therefore fixed in code: 5 for near start, 10 for near end,
                // 20 for far start and 100 for far end.
                depthOfFieldNearFocusStartParam.Min = nearFocusStartParameter.min;
                depthOfFieldNearFocusStartParam.Max = 5;
                depthOfFieldNearFocusStartParam.Constrained = true;
                // Each value change is assigned directly to the profile parameter. These four
                // focus distances are not checked against each other here, so start and end values
                // are written independently.
                depthOfFieldNearFocusStartParam.OnValueChanged.AddListener((param) =>
                {
                    nearFocusStartParameter.value = param.Value;
                });
                controllables.Add(depthOfFieldNearFocusStartParam);

                MinFloatParameter nearFocusEndParameter = depthOfField.nearFocusEnd;
                depthOfFieldNearFocusEndParam = new ParamFloatOverride(this, "depthOfFieldNearFocusEnd", "Volume", "Near Focus End", nearFocusEndParameter.value, 2, "Post Process/Depth Of Field");
                depthOfFieldNearFocusEndParam.DefaultOverrideEnabled = nearFocusEndParameter.overrideState;
                depthOfFieldNearFocusEndParam.OverrideEnabled = nearFocusEndParameter.overrideState;
                depthOfFieldNearFocusEndParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    nearFocusEndParameter.overrideState = param.OverrideEnabled;
                });
                depthOfFieldNearFocusEndParam.Min = nearFocusEndParameter.min;
                depthOfFieldNearFocusEndParam.Max = 10;
                depthOfFieldNearFocusEndParam.Constrained = true;
                depthOfFieldNearFocusEndParam.OnValueChanged.AddListener((param) =>
                {
                    nearFocusEndParameter.value = param.Value;
                });
                controllables.Add(depthOfFieldNearFocusEndParam);

                MinFloatParameter farFocusStartParameter = depthOfField.farFocusStart;
                depthOfFieldFarFocusStartParam = new ParamFloatOverride(this, "depthOfFieldFarFocusStart", "Volume", "Far Focus Start", farFocusStartParameter.value, 2, "Post Process/Depth Of Field");
                depthOfFieldFarFocusStartParam.DefaultOverrideEnabled = farFocusStartParameter.overrideState;
                depthOfFieldFarFocusStartParam.OverrideEnabled = farFocusStartParameter.overrideState;
                depthOfFieldFarFocusStartParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    farFocusStartParameter.overrideState = param.OverrideEnabled;
                });
                depthOfFieldFarFocusStartParam.Min = farFocusStartParameter.min;
                depthOfFieldFarFocusStartParam.Max = 20;
                depthOfFieldFarFocusStartParam.Constrained = true;
                depthOfFieldFarFocusStartParam.OnValueChanged.AddListener((param) =>
                {
                    farFocusStartParameter.value = param.Value;
                });
                controllables.Add(depthOfFieldFarFocusStartParam);

                MinFloatParameter farFocusEndParameter = depthOfField.farFocusEnd;
                depthOfFieldFarFocusEndParam = new ParamFloatOverride(this, "depthOfFieldFarFocusEnd", "Volume", "Far Focus End", farFocusEndParameter.value, 2, "Post Process/Depth Of Field");
                depthOfFieldFarFocusEndParam.DefaultOverrideEnabled = farFocusEndParameter.overrideState;
                depthOfFieldFarFocusEndParam.OverrideEnabled = farFocusEndParameter.overrideState;
                depthOfFieldFarFocusEndParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    farFocusEndParameter.overrideState = param.OverrideEnabled;
                });
                depthOfFieldFarFocusEndParam.Min = farFocusEndParameter.min;
                depthOfFieldFarFocusEndParam.Max = 100;
                depthOfFieldFarFocusEndParam.Constrained = true;
                depthOfFieldFarFocusEndParam.OnValueChanged.AddListener((param) =>
                {
                    farFocusEndParameter.value = param.Value;
                });
                controllables.Add(depthOfFieldFarFocusEndParam);

                ScalableSettingLevelParameter qualityParameter = depthOfField.quality;
                List<string> depthOfFieldQualityParamValues = new List<string>();
                // The quality options are every Level name in enum order followed by a final
                // "Custom" entry that is not part of the enum.
                foreach (ScalableSettingLevelParameter.Level value in Enum.GetValues(typeof(ScalableSettingLevelParameter.Level)))
                {
                    depthOfFieldQualityParamValues.Add(value.ToString());
                }
                depthOfFieldQualityParamValues.Add("Custom");
                (int, bool) qualityLevelAndOverride = qualityParameter.levelAndOverride;
                string qualityValue;
                if (qualityLevelAndOverride.Item2)
                {
                    qualityValue = "Custom";
                }
                else
                {
                    qualityValue = ((ScalableSettingLevelParameter.Level)qualityLevelAndOverride.Item1).ToString();
                }
                depthOfFieldQualityParam = new ParamStringChooserOverride(this, "depthOfFieldQuality", "Volume", "Quality", qualityValue, depthOfFieldQualityParamValues, "Post Process/Depth Of Field");
                depthOfFieldQualityParam.DefaultOverrideEnabled = qualityParameter.overrideState;
                depthOfFieldQualityParam.OverrideEnabled = qualityParameter.overrideState;
                depthOfFieldQualityParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    qualityParameter.overrideState = param.OverrideEnabled;
                });
                // Quality changes are not written into qualityParameter here. Every change,
                // including one to "Custom", is handled by SyncDepthOfFieldQuality.
                depthOfFieldQualityParam.OnValueChanged.AddListener((param) =>
                {
                    SyncDepthOfFieldQuality();
                });
                controllables.Add(depthOfFieldQualityParam);

                // The sample counts, max blurs and the remaining toggles are reached through
                // DepthOfField's non-public fields by reflection, because this code needs the
                // parameter objects themselves for override state, bounds and writes. If a named
                // field is not found, GetField returns null and the following GetValue call
                // throws, which ends controllable creation for the rest of the component.
                FieldInfo nearSampleCountFieldInfo = typeof(DepthOfField).GetField("m_NearSampleCount", BindingFlags.NonPublic | BindingFlags.Instance);
                ClampedIntParameter nearSampleCountParameter = (ClampedIntParameter)nearSampleCountFieldInfo.GetValue(depthOfField);
                // The initial slider value is read through the public nearSampleCount property,
                // while the override flag, bounds and later writes all use the reflected
                // ClampedIntParameter.
                depthOfFieldNearSampleCountParam = new ParamIntOverride(this, "depthOfFieldNearSampleCount", "Volume", "Near Sample Count", depthOfField.nearSampleCount, "Post Process/Depth Of Field");
                depthOfFieldNearSampleCountParam.DefaultOverrideEnabled = nearSampleCountParameter.overrideState;
                depthOfFieldNearSampleCountParam.OverrideEnabled = nearSampleCountParameter.overrideState;
                depthOfFieldNearSampleCountParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    nearSampleCountParameter.overrideState = param.OverrideEnabled;
                });
                // Unlike the focus distances, both bounds come from the clamped parameter itself,
                // so the slider range matches the range that parameter declares.
                depthOfFieldNearSampleCountParam.Min = nearSampleCountParameter.min;
                depthOfFieldNearSampleCountParam.Max = nearSampleCountParameter.max;
                depthOfFieldNearSampleCountParam.Constrained = true;
                depthOfFieldNearSampleCountParam.OnValueChanged.AddListener((param) =>
                {
                    nearSampleCountParameter.value = param.Value;
                });
                controllables.Add(depthOfFieldNearSampleCountParam);

                // The max-blur sliders follow the sample-count pattern, using a
                // ClampedFloatParameter whose min and max bound the slider. The initial value
                // again comes from the public property.
                FieldInfo nearMaxBlurFieldInfo = typeof(DepthOfField).GetField("m_NearMaxBlur", BindingFlags.NonPublic | BindingFlags.Instance);
                ClampedFloatParameter nearMaxBlurParameter = (ClampedFloatParameter)nearMaxBlurFieldInfo.GetValue(depthOfField);
                depthOfFieldNearMaxBlurParam = new ParamFloatOverride(this, "depthOfFieldNearMaxBlur", "Volume", "Near Max Blur", depthOfField.nearMaxBlur, 1, "Post Process/Depth Of Field");
                depthOfFieldNearMaxBlurParam.DefaultOverrideEnabled = nearMaxBlurParameter.overrideState;
                depthOfFieldNearMaxBlurParam.OverrideEnabled = nearMaxBlurParameter.overrideState;
                depthOfFieldNearMaxBlurParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    nearMaxBlurParameter.overrideState = param.OverrideEnabled;
                });
                depthOfFieldNearMaxBlurParam.Min = nearMaxBlurParameter.min;
                depthOfFieldNearMaxBlurParam.Max = nearMaxBlurParameter.max;
                depthOfFieldNearMaxBlurParam.Constrained = true;
                depthOfFieldNearMaxBlurParam.OnValueChanged.AddListener((param) =>
                {
                    nearMaxBlurParameter.value = param.Value;
                });
                controllables.Add(depthOfFieldNearMaxBlurParam);

                // This block mirrors the near sample count for the far field, with its own
                // reflected parameter, bounds and listeners.
                FieldInfo farSampleCountFieldInfo = typeof(DepthOfField).GetField("m_FarSampleCount", BindingFlags.NonPublic | BindingFlags.Instance);
                ClampedIntParameter farSampleCountParameter = (ClampedIntParameter)farSampleCountFieldInfo.GetValue(depthOfField);
                depthOfFieldFarSampleCountParam = new ParamIntOverride(this, "depthOfFieldFarSampleCount", "Volume", "Far Sample Count", depthOfField.farSampleCount, "Post Process/Depth Of Field");
                depthOfFieldFarSampleCountParam.DefaultOverrideEnabled = farSampleCountParameter.overrideState;
                depthOfFieldFarSampleCountParam.OverrideEnabled = farSampleCountParameter.overrideState;
                depthOfFieldFarSampleCountParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    farSampleCountParameter.overrideState = param.OverrideEnabled;
                });
                depthOfFieldFarSampleCountParam.Min = farSampleCountParameter.min;
                depthOfFieldFarSampleCountParam.Max = farSampleCountParameter.max;
                depthOfFieldFarSampleCountParam.Constrained = true;
                depthOfFieldFarSampleCountParam.OnValueChanged.AddListener((param) =>
                {
                    farSampleCountParameter.value = param.Value;
                });
                controllables.Add(depthOfFieldFarSampleCountParam);

                FieldInfo farMaxBlurFieldInfo = typeof(DepthOfField).GetField("m_FarMaxBlur", BindingFlags.NonPublic | BindingFlags.Instance);
                ClampedFloatParameter farMaxBlurParameter = (ClampedFloatParameter)farMaxBlurFieldInfo.GetValue(depthOfField);
                depthOfFieldFarMaxBlurParam = new ParamFloatOverride(this, "depthOfFieldFarMaxBlur", "Volume", "Far Max Blur", depthOfField.farMaxBlur, 1, "Post Process/Depth Of Field");
                depthOfFieldFarMaxBlurParam.DefaultOverrideEnabled = farMaxBlurParameter.overrideState;
                depthOfFieldFarMaxBlurParam.OverrideEnabled = farMaxBlurParameter.overrideState;
                depthOfFieldFarMaxBlurParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    farMaxBlurParameter.overrideState = param.OverrideEnabled;
                });
                depthOfFieldFarMaxBlurParam.Min = farMaxBlurParameter.min;
                depthOfFieldFarMaxBlurParam.Max = farMaxBlurParameter.max;
                depthOfFieldFarMaxBlurParam.Constrained = true;
                depthOfFieldFarMaxBlurParam.OnValueChanged.AddListener((param) =>
                {
                    farMaxBlurParameter.value = param.Value;
                });
                controllables.Add(depthOfFieldFarMaxBlurParam);

                // Physically Based is a plain bool toggle. Its initial value, override flag and
                // writes all go through the reflected BoolParameter, with no bounds to copy.
                FieldInfo physicallyBasedFieldInfo = typeof(DepthOfField).GetField("m_PhysicallyBased", BindingFlags.NonPublic | BindingFlags.Instance);
                BoolParameter physicallyBasedParameter = (BoolParameter)physicallyBasedFieldInfo.GetValue(depthOfField);
                depthOfFieldPhysicallyBasedParam = new ParamBoolOverride(this, "depthOfFieldPhysicallyBased", "Volume", "Physically Based", physicallyBasedParameter.value, "Post Process/Depth Of Field");
                depthOfFieldPhysicallyBasedParam.DefaultOverrideEnabled = physicallyBasedParameter.overrideState;
                depthOfFieldPhysicallyBasedParam.OverrideEnabled = physicallyBasedParameter.overrideState;
                depthOfFieldPhysicallyBasedParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    physicallyBasedParameter.overrideState = param.OverrideEnabled;
                });
                depthOfFieldPhysicallyBasedParam.OnValueChanged.AddListener((param) =>
                {
                    physicallyBasedParameter.value = param.Value;
                });
                controllables.Add(depthOfFieldPhysicallyBasedParam);

                FieldInfo resolutionFieldInfo = typeof(DepthOfField).GetField("m_Resolution", BindingFlags.NonPublic | BindingFlags.Instance);
                DepthOfFieldResolutionParameter resolutionParameter = (DepthOfFieldResolutionParameter)resolutionFieldInfo.GetValue(depthOfField);
                List<string> depthOfFieldResolutionParamValues = new List<string>();
                // As with focus mode, the resolution options are the DepthOfFieldResolution member
                // names, so each choice round-trips through Enum.Parse below.
                foreach (DepthOfFieldResolution value in Enum.GetValues(typeof(DepthOfFieldResolution)))
                {
                    depthOfFieldResolutionParamValues.Add(value.ToString());
                }
                depthOfFieldResolutionParam = new ParamStringChooserOverride(this, "depthOfFieldResolution", "Volume", "Resolution", resolutionParameter.value.ToString(), depthOfFieldResolutionParamValues, "Post Process/Depth Of Field");
                depthOfFieldResolutionParam.DefaultOverrideEnabled = resolutionParameter.overrideState;
                depthOfFieldResolutionParam.OverrideEnabled = resolutionParameter.overrideState;
                depthOfFieldResolutionParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    resolutionParameter.overrideState = param.OverrideEnabled;
                });
                depthOfFieldResolutionParam.OnValueChanged.AddListener((param) =>
                {
                    // Enum.Parse converts the chosen name back into the enum. The strings come
                    // from the same enum's ToString, so a value from this list always parses,
                    // while any other string would make Parse throw.
                    resolutionParameter.value = (DepthOfFieldResolution)Enum.Parse(typeof(DepthOfFieldResolution), param.Value);
                });
                controllables.Add(depthOfFieldResolutionParam);

                FieldInfo highQualityFilteringFieldInfo = typeof(DepthOfField).GetField("m_HighQualityFiltering", BindingFlags.NonPublic | BindingFlags.Instance);
                BoolParameter highQualityFilteringParameter = (BoolParameter)highQualityFilteringFieldInfo.GetValue(depthOfField);
                depthOfFieldHighQualityFilteringParam = new ParamBoolOverride(this, "depthOfFieldHighQualityFiltering", "Volume", "High Quality Filtering", highQualityFilteringParameter.value, "Post Process/Depth Of Field");
                depthOfFieldHighQualityFilteringParam.DefaultOverrideEnabled = highQualityFilteringParameter.overrideState;
                depthOfFieldHighQualityFilteringParam.OverrideEnabled = highQualityFilteringParameter.overrideState;
                depthOfFieldHighQualityFilteringParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    highQualityFilteringParameter.overrideState = param.OverrideEnabled;
                });
                depthOfFieldHighQualityFilteringParam.OnValueChanged.AddListener((param) =>
                {
                    highQualityFilteringParameter.value = param.Value;
                });
                controllables.Add(depthOfFieldHighQualityFilteringParam);

                // The reflected field is m_LimitManualRangeNearBlur, but it is exposed under the
                // id and label "Limit Near Blur".
                FieldInfo limitManualRangeFieldInfo = typeof(DepthOfField).GetField("m_LimitManualRangeNearBlur", BindingFlags.NonPublic | BindingFlags.Instance);
                BoolParameter limitNearBlurParameter = (BoolParameter)limitManualRangeFieldInfo.GetValue(depthOfField);
                depthOfFieldLimitNearBlurParam = new ParamBoolOverride(this, "depthOfFieldLimitNearBlur", "Volume", "Limit Near Blur", limitNearBlurParameter.value, "Post Process/Depth Of Field");
                depthOfFieldLimitNearBlurParam.DefaultOverrideEnabled = limitNearBlurParameter.overrideState;
                depthOfFieldLimitNearBlurParam.OverrideEnabled = limitNearBlurParameter.overrideState;
                depthOfFieldLimitNearBlurParam.OnOverrideEnabledChanged.AddListener((param) =>
                {
                    limitNearBlurParameter.overrideState = param.OverrideEnabled;
                });
                depthOfFieldLimitNearBlurParam.OnValueChanged.AddListener((param) =>
                {
                    limitNearBlurParameter.value = param.Value;
                });
                controllables.Add(depthOfFieldLimitNearBlurParam);

                // Both syncs run only after every depth-of-field field on this class has been
                // assigned. Visibility is synced first, then interactivity, so the initial UI
                // reflects the active flag, mode and quality read from the profile.
                SyncDepthOfFieldVisibility();
                SyncDepthOfFieldInteractivity();
            }
        }
    }
}
