/*
 * Mirrors a HDRP Volume's profile components as named controllables grouped by component: params,
 * read-only notices and "Set All To Default" actions. Each Create method runs only if the profile
 * contains the component. It seeds every control from the component's current value and
 * overrideState, adds it to the inherited controllables list, and registers listeners that write
 * edits straight back into the component's parameters. Each Sync method then shows or hides a
 * component's controls from its active flag and its mode settings, so only controls that apply to
 * the current mode stay visible.
 */
using UltimateCore;
using UltimateUtilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.XR.Management;

namespace UltimateControl
{
    public partial class VolumeControllablesSet : ControllablesSet
    {
        /// <summary>
        /// The Sync methods read the profile through this field, not through the profile passed to
        /// the Create methods, so both must refer to the same profile for sync to see the
        /// components the controls were built from.
        /// </summary>
        public Volume volume;
        
        // Exposure
        protected ParamBool exposureActiveParam;
        /// <summary>
        /// This Action is the controllable button type with an OnTriggered event and a constructor
        /// taking this set, an id, a group, a label and a subgroup; it is not a delegate.
        /// </summary>
        protected Action setAllExposureParamsToDefault;
        /// <summary>
        /// Shows the current exposure mode as text only; it is made non-interactive, locked and
        /// excluded from storing and restoring.
        /// </summary>
        protected ParamStringOverride exposureModeParam;
        /// <summary>
        /// Notice shown in place of the fixed-exposure controls whenever the mode is anything other
        /// than Fixed.
        /// </summary>
        protected ParamString exposureModeNotYetSupportedParam;
        /// <summary>
        /// Constrained to the range -5 to 15 when created.
        /// </summary>
        protected ParamFloatOverride fixedExposureParam;
        /// <summary>
        /// Constrained to the range -10 to 10, and shown under the same Fixed-mode condition as the
        /// fixed exposure value.
        /// </summary>
        protected ParamFloatOverride exposureCompensationParam;
        
        // Fog
        protected ParamBool fogActiveParam;
        /// <summary>
        /// Its reset also resets the fog active toggle, unlike the exposure reset.
        /// </summary>
        protected Action setAllFogParamsToDefault;
        protected ParamBoolOverride fogEnabledParam;
        protected ParamFloatOverride fogAttenuationDistanceParam;
        protected ParamFloatOverride fogBaseHeightParam;
        protected ParamFloatOverride fogMaximumHeightParam;
        protected ParamFloatOverride fogMaximumDistanceParam;
        protected ParamStringChooserOverride fogColorModeParam;
        /// <summary>
        /// Visible only while the fog color mode is ConstantColor.
        /// </summary>
        protected ParamColorOverride fogColorParam;
        /// <summary>
        /// Visible only while the fog color mode is SkyColor, together with the three mip fog
        /// params below.
        /// </summary>
        protected ParamColorOverride fogTintParam;
        protected ParamFloatOverride mipFogNearParam;
        protected ParamFloatOverride mipFogFarParam;
        protected ParamFloatOverride mipFogMaxMipParam;
        /// <summary>
        /// Gates visibility of the seven volumetric fog params that follow, in addition to the fog
        /// active flag.
        /// </summary>
        protected ParamBoolOverride volumetricFogParam;
        protected ParamColorOverride volumetricFogAlbedoParam;
        protected ParamFloatOverride volumetricFogGIDimmerParam;
        protected ParamFloatOverride volumetricFogDistanceParam;
        protected ParamStringChooserOverride volumetricFogDenoisingModeParam;
        protected ParamFloatOverride volumetricFogSliceDistributionUniformityParam;
        protected ParamBoolOverride volumetricFogDirectionalLightsOnlyParam;
        protected ParamFloatOverride volumetricFogAnisotropyParam;
        
        // Indirect Lighting Controller
        protected ParamBool indirectLightingControllerActiveParam;
        protected Action setAllIndirectLightingControllerParamsToDefault;
        protected ParamFloatOverride indirectDiffuseLightingMultiplierParam;
        protected ParamFloatOverride reflectionLightingMultiplierParam;
        protected ParamFloatOverride reflectionProbeIntensityMultiplierParam;
        
        // Visual Environment
        protected ParamBool visualEnvironmentActiveParam;
        protected ParamStringOverride skyTypeParam;
        protected ParamString skyTypeNotYetSupportedParam;
        
        // Gradient Sky
        protected ParamBool gradientSkyActiveParam;
        protected Action setAllSkyParamsToDefault;
        protected ParamColorOverride topColorParam;
        protected ParamColorOverride middleColorParam;
        protected ParamColorOverride bottomColorParam;
        protected ParamFloatOverride gradientDiffusionParam;
        protected ParamStringChooserOverride intensityModeParam;
        protected ParamFloatOverride gradientSkyExposureCompensationParam;
        protected ParamFloatOverride gradientSkyMultiplierParam;
        
        // Contact Shadows
        protected ParamBool contactShadowsActiveParam;
        protected Action setAllContactShadowsParamsToDefault;
        protected ParamBoolOverride contactShadowsEnabledParam;
        protected ParamFloatOverride contactShadowsLengthParam;
        protected ParamFloatOverride contactShadowsDistanceScaleFactorParam;
        protected ParamFloatOverride contactShadowsMinDistanceParam;
        protected ParamFloatOverride contactShadowsMaxDistanceParam;
        protected ParamFloatOverride contactShadowsFadeInDistanceParam;
        protected ParamFloatOverride contactShadowsFadeOutDistanceParam;
        protected ParamFloatOverride contactShadowsOpacityParam;
        protected ParamFloatOverride contactShadowsBiasParam;
        protected ParamFloatOverride contactShadowsThicknessParam;

        // MicroShadows
        protected ParamBool microShadowsActiveParam;
        protected Action setAllMicroShadowsParamsToDefault;
        protected ParamBoolOverride microShadowsEnabledParam;
        protected ParamFloatOverride microShadowsOpacityParam;

        // Directional Shadows
        protected ParamBool directionalShadowsActiveParam;
        protected Action setAllDirectionalShadowsParamsToDefault;
        protected ParamFloatOverride directionalShadowsMaxDistanceParam;
        protected ParamFloatOverride directionalShadowsTransmissionMultiplierParam;
        protected ParamIntOverride directionalShadowsCascadeCountParam;
        protected ParamFloatOverride directionalShadowsCascadeSplit1Param;
        protected ParamFloatOverride directionalShadowsCascadeSplit2Param;
        protected ParamFloatOverride directionalShadowsCascadeSplit3Param;
        protected ParamFloatOverride directionalShadowsCascadeBorder1Param;
        protected ParamFloatOverride directionalShadowsCascadeBorder2Param;
        protected ParamFloatOverride directionalShadowsCascadeBorder3Param;
        protected ParamFloatOverride directionalShadowsCascadeBorder4Param;
        
        // Bloom
        protected ParamBool bloomActiveParam;
        protected Action setAllBloomParamsToDefault;
        protected ParamFloatOverride bloomThresholdParam;
        protected ParamFloatOverride bloomIntensityParam;
        protected ParamFloatOverride bloomScatterParam;
        protected ParamColorOverride bloomTintParam;
        
        // Channel Mixer
        protected ParamBool channelMixerActiveParam;
        protected Action setAllChannelMixerParamsToDefault;
        protected ParamFloatOverride redOutRedInParam;
        protected ParamFloatOverride redOutGreenInParam;
        protected ParamFloatOverride redOutBlueInParam;
        protected ParamFloatOverride greenOutRedInParam;
        protected ParamFloatOverride greenOutGreenInParam;
        protected ParamFloatOverride greenOutBlueInParam;
        protected ParamFloatOverride blueOutRedInParam;
        protected ParamFloatOverride blueOutGreenInParam;
        protected ParamFloatOverride blueOutBlueInParam;
        
        // Chromatic Aberration
        protected ParamBool chromaticAberrationActiveParam;
        protected Action setAllChromaticAberrationParamsToDefault;
        protected ParamTextureOverride chromaticAberrationSpectralLutParam;
        protected ParamFloatOverride chromaticAberrationIntensityParam;
        protected ParamStringChooserOverride chromaticAberrationQualityParam;
        protected ParamIntOverride chromaticAberrationMaxSamplesParam;
        
        // Color Adjustments
        protected ParamBool colorAdjustmentsActiveParam;
        protected Action setAllColorAdjustmentsParamsToDefault;
        protected ParamFloatOverride colorAdjustmentsPostExposureParam;
        protected ParamFloatOverride colorAdjustmentsContrastParam;
        protected ParamColorOverride colorAdjustmentsColorFilterParam;
        protected ParamFloatOverride colorAdjustmentsHueShiftParam;
        protected ParamFloatOverride colorAdjustmentsSaturationParam;
        
        // Depth Of Field
        protected ParamBool depthOfFieldActiveParam;
        protected Action setAllDepthOfFieldParamsToDefault;
        protected ParamStringChooserOverride depthOfFieldFocusModeParam;
        protected ParamString depthOfFieldFocusModeNotYetSupportedParam;
        protected ParamFloatOverride depthOfFieldNearFocusStartParam;
        protected ParamFloatOverride depthOfFieldNearFocusEndParam;
        protected ParamFloatOverride depthOfFieldFarFocusStartParam;
        protected ParamFloatOverride depthOfFieldFarFocusEndParam;
        protected ParamStringChooserOverride depthOfFieldQualityParam;
        protected ParamIntOverride depthOfFieldNearSampleCountParam;
        protected ParamFloatOverride depthOfFieldNearMaxBlurParam;
        protected ParamIntOverride depthOfFieldFarSampleCountParam;
        protected ParamFloatOverride depthOfFieldFarMaxBlurParam;
        protected ParamBoolOverride depthOfFieldPhysicallyBasedParam;
        protected ParamStringChooserOverride depthOfFieldResolutionParam;
        protected ParamBoolOverride depthOfFieldHighQualityFilteringParam;
        protected ParamBoolOverride depthOfFieldLimitNearBlurParam;
        
        // Film Grain
        protected ParamBool filmGrainActiveParam;
        protected Action setAllFilmGrainParamsToDefault;
        protected ParamStringChooserOverride filmGrainTypeParam;
        protected ParamFloatOverride filmGrainIntensityParam;
        protected ParamFloatOverride filmGrainResponseParam;
        
        // Lens Distortion
        protected ParamBool lensDistortionActiveParam;
        protected Action setAllLensDistortionParamsToDefault;
        protected ParamFloatOverride lensDistortionIntensityParam;
        protected ParamFloatOverride lensDistortionXMultiplierParam;
        protected ParamFloatOverride lensDistortionYMultiplierParam;
        /// <summary>
        /// This toggle and the two center coordinates are plain params without a per-value override
        /// switch, unlike the other lens distortion params.
        /// </summary>
        protected ParamBool overrideLensDistortionCenterParam;
        protected ParamFloat lensDistortionCenterXParam;
        protected ParamFloat lensDistortionCenterYParam;
        protected ParamFloatOverride lensDistortionScaleParam;
        
        // Split Toning
        protected ParamBool splitToningActiveParam;
        protected Action setAllSplitToningParamsToDefault;
        protected ParamColorOverride splitToningShadowsColorParam;
        protected ParamColorOverride splitToningHighlightsColorParam;
        protected ParamFloatOverride splitToningBalanceParam;
        
        // Tonemapping
        protected ParamBool toneMappingActiveParam;
        protected Action setAllToneMappingParamsToDefault;
        protected ParamStringChooserOverride toneMappingModeParam;
        protected ParamString toneMappingModeNotYetSupportedParam;
        protected ParamBoolOverride useFullAcesParam;
        protected ParamFloatOverride toeStrengthParam;
        protected ParamFloatOverride toeLengthParam;
        protected ParamFloatOverride shoulderStrengthParam;
        protected ParamFloatOverride shoulderLengthParam;
        protected ParamFloatOverride shoulderAngleParam;
        protected ParamFloatOverride gammaParam;
        
        // Vignette
        protected ParamBool vignetteActiveParam;
        protected Action setAllVignetteParamsToDefault;
        /// <summary>
        /// A plain chooser with no override switch, unlike the other vignette params; the vignette
        /// center params below also have none.
        /// </summary>
        protected ParamStringChooser vignetteModeParam;
        protected ParamColorOverride vignetteColorParam;
        protected ParamBool overrideVignetteCenterParam;
        protected ParamFloat vignetteCenterXParam;
        protected ParamFloat vignetteCenterYParam;
        protected ParamFloatOverride vignetteIntensityParam;
        protected ParamFloatOverride vignetteSmoothnessParam;
        protected ParamFloatOverride vignetteRoundnessParam;
        protected ParamBoolOverride vignetteRoundedParam;
        protected ParamTextureOverride vignetteMaskParam;
        protected ParamFloatOverride vignetteOpacityParam;
        
        // White Balance
        protected ParamBool whiteBalanceActiveParam;
        protected Action setAllWhiteBalanceParamsToDefault;
        protected ParamFloatOverride whiteBalanceTempParam;
        protected ParamFloatOverride whiteBalanceTintParam;

        #region Exposure
        /// <summary>
        /// Runs as the OnTriggered listener of the exposure reset action; the action argument is
        /// not used. It resets mode, fixed exposure and compensation, but leaves
        /// exposureActiveParam, so the component's active state is kept.
        /// </summary>
        protected virtual void SetAllExposureParamsToDefault(Action action)
        {
            exposureModeParam.SetValueToDefault();
            fixedExposureParam.SetValueToDefault();
            exposureCompensationParam.SetValueToDefault();
        }
        
        /// <summary>
        /// Precondition: CreateExposureControllables must already have built the fields, otherwise
        /// a profile that contains Exposure would make these assignments dereference null fields.
        /// If the profile has no Exposure component, nothing changes.
        /// </summary>
        protected virtual void SyncExposureVisibility()
        {
            if (volume.profile.TryGet(out Exposure exposureComponent))
            {
                // Example: active and mode Fixed shows the reset action, mode, fixed exposure and
                // compensation, and hides the notice. Active and mode Automatic shows the action,
                // mode and notice only. Inactive hides all five.
                ExposureModeParameter exposureModeParameter = exposureComponent.mode;
                
                // exposureActiveParam is never hidden here, so the component can always be
                // switched back on.
                setAllExposureParamsToDefault.Visible = exposureComponent.active;
                exposureModeParam.Visible = exposureComponent.active;
                exposureModeNotYetSupportedParam.Visible = exposureModeParameter.value != ExposureMode.Fixed && exposureComponent.active;
                fixedExposureParam.Visible = exposureModeParameter.value == ExposureMode.Fixed && exposureComponent.active;
                exposureCompensationParam.Visible = exposureModeParameter.value == ExposureMode.Fixed && exposureComponent.active;
            }
        }

        /// <summary>
        /// If the profile lacks an Exposure component, no exposure fields are assigned and no
        /// controls are added.
        /// </summary>
        protected virtual void CreateExposureControllables(VolumeProfile volumeProfile)
        {
            if (volumeProfile.TryGet(out Exposure exposureComponent))
            {
                // Seeded from the component's current active flag. The listener writes the new
                // value back and resyncs at once, so dependent controls appear or disappear as
                // soon as the toggle changes.
                exposureActiveParam = new ParamBool(this, "exposureActive", "Volume", "Active", exposureComponent.active, "Exposure");
                exposureActiveParam.OnValueChanged.AddListener(param =>
                {
                    exposureComponent.active = param.Value;
                    SyncExposureVisibility();
                });
                controllables.Add(exposureActiveParam);
                
                setAllExposureParamsToDefault = new Action(this, "setAllExposureParamsToDefault", "Volume", "Set All To Default", "Exposure");
                // Binds the virtual method group, so an override in a subclass is the one that
                // runs on trigger.
                setAllExposureParamsToDefault.OnTriggered.AddListener(SetAllExposureParamsToDefault);
                controllables.Add(setAllExposureParamsToDefault);

                // The override listener closes over this parameter object, so toggling the
                // override edits that same parameter's overrideState in the profile.
                ExposureModeParameter exposureModeParameter = exposureComponent.mode;
                // The mode text is captured once, so both the mode display and the notice keep the
                // mode that was current at creation; for mode Automatic the notice reads "Exposure
                // Mode Automatic Not Yet Supported".
                string exposureModeText = exposureModeParameter.value.ToString();
                exposureModeParam = new ParamStringOverride(this, "exposureMode", "Volume", "Mode", exposureModeText, "Exposure");
                // Seeding both the default and the current override state from the profile makes
                // the profile's initial override choice the default.
                exposureModeParam.DefaultOverrideEnabled = exposureModeParameter.overrideState;
                exposureModeParam.OverrideEnabled = exposureModeParameter.overrideState;
                // Only the override flag is wired back for the mode; the param has no value
                // listener, so the exposure mode itself cannot be changed through it.
                exposureModeParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    exposureModeParameter.overrideState = param.OverrideEnabled;
                });
                exposureModeParam.SetNeverInteractable();
                exposureModeParam.SetAlwaysLocked();
                // Excluded from storing and restoring because it is a read-only view of the
                // profile.
                exposureModeParam.isStorable = false;
                exposureModeParam.isRestorable = false;
                controllables.Add(exposureModeParam);

                exposureModeNotYetSupportedParam = new ParamString(this, "exposureModeNotYetSupported", "Volume", "Not Yet Supported", "Exposure Mode " + exposureModeText + " Not Yet Supported", "Exposure");
                // Multi-line UI is requested because the notice is a full sentence rather than a
                // short value.
                exposureModeNotYetSupportedParam.requestMultiLineUI = true;
                exposureModeNotYetSupportedParam.isStorable = false;
                exposureModeNotYetSupportedParam.isRestorable = false;
                exposureModeNotYetSupportedParam.SetAlwaysLocked();
                exposureModeNotYetSupportedParam.SetNeverInteractable();
                controllables.Add(exposureModeNotYetSupportedParam);
                
                FloatParameter exposureParameter = exposureComponent.fixedExposure;
                fixedExposureParam = new ParamFloatOverride(this, "fixedExposure", "Volume", "Fixed Exposure", exposureParameter.value, 2, "Exposure");
                // The same default-plus-current override seeding as the mode param, so each
                // exposure control starts in the override state the profile already had.
                fixedExposureParam.DefaultOverrideEnabled = exposureParameter.overrideState;
                fixedExposureParam.OverrideEnabled = exposureParameter.overrideState;
                fixedExposureParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    exposureParameter.overrideState = param.OverrideEnabled;
                });
                fixedExposureParam.Min = -5f;
                fixedExposureParam.Max = 15f;
                // Constrained means edits are held within Min and Max, here -5 to 15.
                fixedExposureParam.Constrained = true;
                fixedExposureParam.OnValueChanged.AddListener(param =>
                {
                    // Writes each new value into the component's fixedExposure, so the volume
                    // picks up the change directly with no separate apply step.
                    exposureComponent.fixedExposure.value = param.Value;
                });
                controllables.Add(fixedExposureParam);
                
                FloatParameter compensationParameter = exposureComponent.compensation;
                exposureCompensationParam = new ParamFloatOverride(this, "exposureCompensation", "Volume", "Compensation", compensationParameter.value, 2, "Exposure");
                exposureCompensationParam.DefaultOverrideEnabled = compensationParameter.overrideState;
                exposureCompensationParam.OverrideEnabled = compensationParameter.overrideState;
                // Toggling the override switch changes only the profile parameter's overrideState;
                // the stored compensation value is left as it is.
                exposureCompensationParam.OnOverrideEnabledChanged.AddListener(param =>
                {
                    compensationParameter.overrideState = param.OverrideEnabled;
                });
                exposureCompensationParam.Min = -10f;
                exposureCompensationParam.Max = 10f;
                // Held within -10 to 10; for example, an edit of 12 would be kept to the maximum
                // of 10.
                exposureCompensationParam.Constrained = true;
                exposureCompensationParam.OnValueChanged.AddListener(param =>
                {
                    // Writes into the component's compensation value, the same parameter object
                    // whose overrideState the listener above edits.
                    exposureComponent.compensation.value = param.Value;
                });
                controllables.Add(exposureCompensationParam);
                
                // Must come after every exposure field is assigned, because the sync dereferences
                // all of them; it sets the initial visibility from the component's current active
                // flag and mode.
                SyncExposureVisibility();
            }
        }
        #endregion
        
        #region Fog
        /// <summary>
        /// Resets the fog active toggle together with every fog value and mode param, so a single
        /// trigger restores both enablement and settings to their defaults.
        /// </summary>
        protected virtual void SetAllFogParamsToDefault(Action action)
        {
            fogActiveParam.SetValueToDefault();
            fogEnabledParam.SetValueToDefault();
            fogAttenuationDistanceParam.SetValueToDefault();
            fogBaseHeightParam.SetValueToDefault();
            fogMaximumHeightParam.SetValueToDefault();
            fogMaximumDistanceParam.SetValueToDefault();
            fogColorModeParam.SetValueToDefault();
            fogColorParam.SetValueToDefault();
            fogTintParam.SetValueToDefault();
            mipFogNearParam.SetValueToDefault();
            mipFogFarParam.SetValueToDefault();
            mipFogMaxMipParam.SetValueToDefault();
            volumetricFogParam.SetValueToDefault();
            volumetricFogAlbedoParam.SetValueToDefault();
            volumetricFogGIDimmerParam.SetValueToDefault();
            volumetricFogDistanceParam.SetValueToDefault();
            volumetricFogDenoisingModeParam.SetValueToDefault();
            volumetricFogSliceDistributionUniformityParam.SetValueToDefault();
            volumetricFogDirectionalLightsOnlyParam.SetValueToDefault();
            volumetricFogAnisotropyParam.SetValueToDefault();
        }

        /// <summary>
        /// Reads volume.profile, so as with exposure, the fog fields must already exist before this
        /// runs with a profile that contains Fog. If the profile has no Fog component, nothing
        /// changes.
        /// </summary>
        protected virtual void SyncFogVisibility()
        {
            if (volume.profile.TryGet(out Fog fogComponent))
            {
                // The reset action and the general fog params depend only on the active flag;
                // fogActiveParam itself is never hidden here.
                setAllFogParamsToDefault.Visible = fogComponent.active;
                fogEnabledParam.Visible = fogComponent.active;
                fogAttenuationDistanceParam.Visible = fogComponent.active;
                fogBaseHeightParam.Visible = fogComponent.active;
                fogMaximumHeightParam.Visible = fogComponent.active;
                fogMaximumDistanceParam.Visible = fogComponent.active;
                fogColorModeParam.Visible = fogComponent.active;
                // Color mode choices are exclusive: ConstantColor shows only fogColor, while
                // SkyColor shows tint plus mip near, far and max mip. Example: active with
                // SkyColor hides fogColor and shows the other four.
                fogColorParam.Visible = fogComponent.colorMode.value == FogColorMode.ConstantColor && fogComponent.active;
                fogTintParam.Visible = fogComponent.colorMode.value == FogColorMode.SkyColor && fogComponent.active;
                mipFogNearParam.Visible = fogComponent.colorMode.value == FogColorMode.SkyColor && fogComponent.active;
                mipFogFarParam.Visible = fogComponent.colorMode.value == FogColorMode.SkyColor && fogComponent.active;
                mipFogMaxMipParam.Visible = fogComponent.colorMode.value == FogColorMode.SkyColor && fogComponent.active;
                // The volumetric toggle stays visible while fog is active, so volumetric fog can
                // be turned on even when its detail params are hidden.
                volumetricFogParam.Visible = fogComponent.active;
                // Example: active with volumetric fog off hides albedo, GI dimmer, distance,
                // denoising mode, slice uniformity, directional-lights-only and anisotropy.
                // Turning it on shows all seven.
                volumetricFogAlbedoParam.Visible = fogComponent.enableVolumetricFog.value && fogComponent.active;
                volumetricFogGIDimmerParam.Visible = fogComponent.enableVolumetricFog.value && fogComponent.active;
                volumetricFogDistanceParam.Visible = fogComponent.enableVolumetricFog.value && fogComponent.active;
                volumetricFogDenoisingModeParam.Visible = fogComponent.enableVolumetricFog.value && fogComponent.active;
                volumetricFogSliceDistributionUniformityParam.Visible = fogComponent.enableVolumetricFog.value && fogComponent.active;
                volumetricFogDirectionalLightsOnlyParam.Visible = fogComponent.enableVolumetricFog.value && fogComponent.active;
                volumetricFogAnisotropyParam.Visible = fogComponent.enableVolumetricFog.value && fogComponent.active;
            }
        }
        #endregion
    }
}
