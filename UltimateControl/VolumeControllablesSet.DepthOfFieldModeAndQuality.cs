/*
 * Pushes depth-of-field focus mode and quality choices from string-valued params into the volume
 * profile's DepthOfField override, then refreshes which params are shown or editable. Both methods
 * do nothing when the profile holds no DepthOfField component.
 */
using UltimateCore;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace UltimateControl
{
    public partial class VolumeControllablesSet : ControllablesSet
    {
        protected virtual void OnDepthOfFieldModeChanged(ParamStringChooser param)
        {
            if (volume.profile.TryGet<DepthOfField>(out var depthOfField))
            {
                // Enum.Parse throws if the chooser's string is not exactly a DepthOfFieldMode
                // member name.
                depthOfField.focusMode.value = (DepthOfFieldMode)System.Enum.Parse(typeof(DepthOfFieldMode), param.Value);

                if (depthOfField.focusMode.value == DepthOfFieldMode.UsePhysicalCamera)
                {
                    // Physical-camera mode is still applied; only a notice text param is filled,
                    // e.g. "Focus Mode UsePhysicalCamera Not Yet Supported".
                    depthOfFieldFocusModeNotYetSupportedParam.Value = "Focus Mode " + depthOfField.focusMode.value.ToString() + " Not Yet Supported";
                }

                SyncDepthOfFieldVisibility();
            }
        }

        protected virtual void SyncDepthOfFieldQuality()
        {
            if (volume.profile.TryGet<DepthOfField>(out var depthOfField))
            {
                if (depthOfFieldQualityParam.Value == "Custom")
                {
                    // Custom keeps level 0 but sets the override flag, so the component's own
                    // values are used instead of a preset.
                    depthOfField.quality.levelAndOverride = (0, true);
                }
                else
                {
                    ScalableSettingLevelParameter.Level qualityLevel = (ScalableSettingLevelParameter.Level)System.Enum.Parse(typeof(ScalableSettingLevelParameter.Level), depthOfFieldQualityParam.Value);
                    // This is set before the reads below, so the getters report values for the
                    // chosen level and the params stay in step with the preset.
                    depthOfField.quality.levelAndOverride = ((int)qualityLevel, false);
                    depthOfFieldNearSampleCountParam.Value = depthOfField.nearSampleCount;
                    depthOfFieldNearMaxBlurParam.Value = depthOfField.nearMaxBlur;
                    depthOfFieldFarSampleCountParam.Value = depthOfField.farSampleCount;
                    depthOfFieldFarMaxBlurParam.Value = depthOfField.farMaxBlur;
                    depthOfFieldPhysicallyBasedParam.Value = depthOfField.physicallyBased;
                    depthOfFieldResolutionParam.Value = depthOfField.resolution.ToString();
                    depthOfFieldHighQualityFilteringParam.Value = depthOfField.highQualityFiltering;
                    depthOfFieldLimitNearBlurParam.Value = depthOfField.limitManualRangeNearBlur;
                }

                // Runs for both branches, after any params are refreshed.
                SyncDepthOfFieldInteractivity();
            }
        }
    }
}
