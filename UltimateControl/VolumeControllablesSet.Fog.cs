/*
 * Builds the fog category of volume controllables from a profile's HDRP Fog component: when TryGet
 * finds one, a control is created for each fog setting, seeded from the component and wired back
 * to it. If the profile has no Fog component, nothing is created, and the fog fields and
 * controllables are left as they were. Each override control copies the parameter's current value
 * and override flag, and its two listeners write user edits back to that same parameter, so the
 * control and the profile stay in step. Every control is appended to the inherited controllables
 * list in creation order. SyncFogVisibility runs after the active, color mode and volumetric
 * edits, and once more after all fog fields exist.
 */
namespace UltimateControl
{
    // External
    using global::System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Rendering;
    using UnityEngine.Rendering.HighDefinition;

    // Inherited
    using UltimateCore;

    // Publicly
    public partial class VolumeControllablesSet : ControllablesSet
    {
        #region Fog Category

        /// <summary>
        /// Creates fog volume controllables.
        /// </summary>
        /// <param name="volumeProfile">The volume profile.</param>
        protected virtual void CreateFogControllables(VolumeProfile volumeProfile)
        {
            // Attempts to fetch the fog component from the volume profile
            if (volumeProfile.TryGet(out Fog fog))
            {
                // Creates the fog active control
                fogActiveParam = new ParamBool(this, "fogActive", "Volume", "Active", fog.active, "Fog");
                // This control is a plain ParamBool with no override flag, because it drives the
                // component's own active switch rather than a volume parameter. It is seeded from
                // fog.active.
                fogActiveParam.OnValueChanged.AddListener(delegate (ParamBool param)
                {
                    // Writing fog.active turns the whole Fog component on or off in the profile.
                    // The lambda captures fog, so this control stays bound to the component that
                    // TryGet found for this profile.
                    fog.active = param.Value;
                    // SyncFogVisibility runs after the new flag is stored, so it sees the updated
                    // state. The color mode and volumetric listeners use the same write-then-sync
                    // order.
                    SyncFogVisibility();
                });
                // Controls are appended in creation order, so moving these blocks changes their
                // position in controllables.
                controllables.Add(fogActiveParam);

                // Creates the set fog parameters to default action
                setAllFogParamsToDefault = new UltimateCore.Action(this, "setAllFogParamsToDefault", "Volume", "Set All To Default", "Fog");
                // The action carries no value. Triggering it only calls SetAllFogParamsToDefault.
                setAllFogParamsToDefault.OnTriggered.AddListener(SetAllFogParamsToDefault);
                // The action is registered right after the active toggle and before any
                // per-parameter control.
                controllables.Add(setAllFogParamsToDefault);

                // Retrievies the fog state parameter
                BoolParameter fogStateParameter = fog.enabled;

                // Creates the fog enabled control
                fogEnabledParam = new ParamBoolOverride(this, "fogEnabled", "Volume", "Enabled", fogStateParameter.value, "Fog");
                // DefaultOverrideEnabled takes a snapshot of the profile's override flag at
                // creation time, and OverrideEnabled holds the live flag. Both start equal, and
                // this pair is repeated for every override control below.
                fogEnabledParam.DefaultOverrideEnabled = fogStateParameter.overrideState;
                fogEnabledParam.OverrideEnabled = fogStateParameter.overrideState;
                // Toggling the override writes only overrideState and leaves the parameter's value
                // as it is.
                fogEnabledParam.OnOverrideEnabledChanged.AddListener(delegate (Param param)
                {
                    // fogStateParameter was read from fog.enabled, and the value listener below
                    // writes fog.enabled directly, so both listeners target the same volume
                    // parameter.
                    fogStateParameter.overrideState = param.OverrideEnabled;
                });
                // The value is written whether or not the override is enabled, so an edit made
                // while the override is off is still stored in the parameter.
                fogEnabledParam.OnValueChanged.AddListener(delegate (ParamBool param) { fog.enabled.value = param.Value; });
                controllables.Add(fogEnabledParam);

                // Retrieves the fog attenuation distance parameter
                MinFloatParameter fogAttenuationDistanceParameter = fog.meanFreePath;

                // Creates the fog attenuation distance override paramm
                fogAttenuationDistanceParam = new ParamFloatOverride(this, "fogAttenuationDistance", "Volume", "Attenuation Distance", fogAttenuationDistanceParameter.value, 1, "Fog");
                // The override pattern is the same as for fogEnabledParam. The float blocks below
                // add Min, Max and Constrained on top of it.
                fogAttenuationDistanceParam.DefaultOverrideEnabled = fogAttenuationDistanceParameter.overrideState;
                fogAttenuationDistanceParam.OverrideEnabled = fogAttenuationDistanceParameter.overrideState;
                // Each override listener writes through the local captured above, which holds the
                // parameter read from the fog component.
                fogAttenuationDistanceParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { fogAttenuationDistanceParameter.overrideState = param.OverrideEnabled; });
                // MinFloatParameter supplies only a lower bound, so Min is read from it while Max
                // is fixed at 1000 here. If the parameter's min were 1, for example, the control
                // would span 1 to 1000.
                fogAttenuationDistanceParam.Min = fogAttenuationDistanceParameter.min;
                fogAttenuationDistanceParam.Max = 1000f;
                // Constrained is switched on only after both bounds have been assigned.
                fogAttenuationDistanceParam.Constrained = true;
                // The key and label say attenuation distance, but the value goes to
                // fog.meanFreePath.
                fogAttenuationDistanceParam.OnValueChanged.AddListener(delegate (ParamFloat param) { fog.meanFreePath.value = param.Value; });
                controllables.Add(fogAttenuationDistanceParam);

                // Retrieves the fog base height parameter
                FloatParameter fogBaseHeightParameter = fog.baseHeight;

                // Creates the fog base height override param
                fogBaseHeightParam = new ParamFloatOverride(this, "fogBaseHeight", "Volume", "Base Height", fogBaseHeightParameter.value, 1, "Fog");
                // The fifth constructor argument is 1 for the distance and height controls and 2
                // for the clamped controls further down.
                fogBaseHeightParam.DefaultOverrideEnabled = fogBaseHeightParameter.overrideState;
                fogBaseHeightParam.OverrideEnabled = fogBaseHeightParameter.overrideState;
                fogBaseHeightParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { fogBaseHeightParameter.overrideState = param.OverrideEnabled; });
                // FloatParameter carries no bounds of its own, so both limits are fixed here at
                // -100 to 100. Maximum height uses the same range below.
                fogBaseHeightParam.Min = -100f;
                fogBaseHeightParam.Max = 100f;
                fogBaseHeightParam.Constrained = true;
                // param.Value is written unchanged. The range set above lives on the control, not
                // on the fog parameter.
                fogBaseHeightParam.OnValueChanged.AddListener(delegate (ParamFloat param) { fog.baseHeight.value = param.Value; });
                controllables.Add(fogBaseHeightParam);

                // Retrieves the fog maximum height parameter
                FloatParameter fogMaximumHeightParameter = fog.maximumHeight;

                // Creates the fog maximum height override param
                fogMaximumHeightParam = new ParamFloatOverride(this, "fogMaximumHeight", "Volume", "Maximum Height", fogMaximumHeightParameter.value, 1, "Fog");
                // Maximum height repeats the base height setup with its own field and parameter.
                fogMaximumHeightParam.DefaultOverrideEnabled = fogMaximumHeightParameter.overrideState;
                fogMaximumHeightParam.OverrideEnabled = fogMaximumHeightParameter.overrideState;
                fogMaximumHeightParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { fogMaximumHeightParameter.overrideState = param.OverrideEnabled; });
                // Base and maximum height are written independently, and nothing here keeps
                // maximum height above base height.
                fogMaximumHeightParam.Min = -100f;
                fogMaximumHeightParam.Max = 100f;
                fogMaximumHeightParam.Constrained = true;
                // The value goes straight to fog.maximumHeight.
                fogMaximumHeightParam.OnValueChanged.AddListener(delegate (ParamFloat param) { fog.maximumHeight.value = param.Value; });
                controllables.Add(fogMaximumHeightParam);

                // Retrieves the fog maximum distance parameter
                MinFloatParameter fogMaximumDistanceParameter = fog.maxFogDistance;

                // Creates the fog maximum distance override param
                fogMaximumDistanceParam = new ParamFloatOverride(this, "fogMaximumDistance", "Volume", "Maximum Distance", fogMaximumDistanceParameter.value, 1, "Fog");
                fogMaximumDistanceParam.DefaultOverrideEnabled = fogMaximumDistanceParameter.overrideState;
                fogMaximumDistanceParam.OverrideEnabled = fogMaximumDistanceParameter.overrideState;
                fogMaximumDistanceParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { fogMaximumDistanceParameter.overrideState = param.OverrideEnabled; });
                // The lower bound comes from the parameter, and the upper bound is fixed at 5000,
                // five times the attenuation distance cap.
                fogMaximumDistanceParam.Min = fogMaximumDistanceParameter.min;
                fogMaximumDistanceParam.Max = 5000f;
                fogMaximumDistanceParam.Constrained = true;
                // The key and label say maximum distance, and the value goes to
                // fog.maxFogDistance.
                fogMaximumDistanceParam.OnValueChanged.AddListener(delegate (ParamFloat param) { fog.maxFogDistance.value = param.Value; });
                controllables.Add(fogMaximumDistanceParam);

                // Retrieves the fog color mode parameter
                FogColorParameter fogColorModeParameter = fog.colorMode;

                // Retrieves the fog color modes
                List<string> fogColorModes = new List<string>();
                // Enum.GetValues returns every FogColorMode member ordered by underlying value, so
                // the chooser lists the names in that order.
                foreach (FogColorMode fogColorMode in global::System.Enum.GetValues(typeof(FogColorMode)))
                    fogColorModes.Add(fogColorMode.ToString());

                // Creates the fog color mode override param
                fogColorModeParam = new ParamStringChooserOverride(this, "fogColorMode", "Volume", "Color Mode", fogColorModeParameter.value.ToString(), fogColorModes, "Fog");
                // The initial chooser value is the current mode's ToString. It matches one of the
                // listed names, because the list is built with the same ToString.
                fogColorModeParam.DefaultOverrideEnabled = fogColorModeParameter.overrideState;
                fogColorModeParam.OverrideEnabled = fogColorModeParameter.overrideState;
                fogColorModeParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { fogColorModeParameter.overrideState = param.OverrideEnabled; });
                // Enum.Parse turns the chosen name back into FogColorMode and throws for a string
                // that is not a member name, so only entries from fogColorModes should reach this
                // listener. SyncFogVisibility then runs with the new mode already stored.
                fogColorModeParam.OnValueChanged.AddListener(delegate (ParamStringChooser param) { fog.colorMode.value = (FogColorMode)global::System.Enum.Parse(typeof(FogColorMode), param.Value); SyncFogVisibility();  });
                controllables.Add(fogColorModeParam);

                // Retrieves the fog color parameter
                ColorParameter fogColorParameter = fog.color;

                // Creates the fog color override param
                fogColorParam = new ParamColorOverride(this, "fogColor", "Volume", "Color", fogColorParameter.value, "Fog");
                // Color controls have no Min, Max or Constrained. ParamColorOverride is only
                // seeded with the current color and override flag.
                fogColorParam.DefaultOverrideEnabled = fogColorParameter.overrideState;
                fogColorParam.OverrideEnabled = fogColorParameter.overrideState;
                fogColorParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { fogColorParameter.overrideState = param.OverrideEnabled; });
                // The color is written to fog.color as given, with no clamping or conversion here.
                fogColorParam.OnValueChanged.AddListener(delegate (ParamColor param) { fog.color.value = param.Value; });
                controllables.Add(fogColorParam);

                // Retrieves the fog tint parameter
                ColorParameter fogTintParameter = fog.tint;

                // Creates the fog tint override param
                fogTintParam = new ParamColorOverride(this, "fogTint", "Volume", "Tint", fogTintParameter.value, "Fog");
                // Tint follows the same color pattern, with its own field and parameter.
                fogTintParam.DefaultOverrideEnabled = fogTintParameter.overrideState;
                fogTintParam.OverrideEnabled = fogTintParameter.overrideState;
                fogTintParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { fogTintParameter.overrideState = param.OverrideEnabled; });
                // The value goes straight to fog.tint.
                fogTintParam.OnValueChanged.AddListener(delegate (ParamColor param) { fog.tint.value = param.Value; });
                controllables.Add(fogTintParam);

                // Retrieves the fog mip near parameter
                MinFloatParameter mipFogNearParameter = fog.mipFogNear;

                // Creates the fog mip near override param
                mipFogNearParam = new ParamFloatOverride(this, "mipFogNear", "Volume", "Mip Near", mipFogNearParameter.value, 1, "Fog");
                mipFogNearParam.DefaultOverrideEnabled = mipFogNearParameter.overrideState;
                mipFogNearParam.OverrideEnabled = mipFogNearParameter.overrideState;
                mipFogNearParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { mipFogNearParameter.overrideState = param.OverrideEnabled; });
                // Mip near and mip far take their lower bounds from their parameters, with fixed
                // caps of 1000 and 2000. They are written independently, so near is not checked
                // against far.
                mipFogNearParam.Min = mipFogNearParameter.min;
                mipFogNearParam.Max = 1000f;
                mipFogNearParam.Constrained = true;
                // The value goes straight to fog.mipFogNear.
                mipFogNearParam.OnValueChanged.AddListener(delegate (ParamFloat param) { fog.mipFogNear.value = param.Value; });
                controllables.Add(mipFogNearParam);

                // Retrieves the fog mip far parameter
                MinFloatParameter mipFogFarParameter = fog.mipFogFar;

                // Creates the fog mip far override param
                mipFogFarParam = new ParamFloatOverride(this, "mipFogFar", "Volume", "Mip Far", mipFogFarParameter.value, 1, "Fog");
                mipFogFarParam.DefaultOverrideEnabled = mipFogFarParameter.overrideState;
                mipFogFarParam.OverrideEnabled = mipFogFarParameter.overrideState;
                mipFogFarParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { mipFogFarParameter.overrideState = param.OverrideEnabled; });
                // Mip far takes its lower bound from mipFogFarParameter.min.
                mipFogFarParam.Min = mipFogFarParameter.min;
                mipFogFarParam.Max = 2000f;
                mipFogFarParam.Constrained = true;
                // The value goes straight to fog.mipFogFar.
                mipFogFarParam.OnValueChanged.AddListener(delegate (ParamFloat param) { fog.mipFogFar.value = param.Value; });
                controllables.Add(mipFogFarParam);

                // Retrieves the fog mip max mip parameter
                ClampedFloatParameter mipFogMaxMipParameter = fog.mipFogMaxMip;

                // Creates the fog mip max mip override param
                mipFogMaxMipParam = new ParamFloatOverride(this, "mipFogMaxMip", "Volume", "Mip Max Mip", mipFogMaxMipParameter.value, 2, "Fog");
                // ClampedFloatParameter has both bounds, so the lines below read Min and Max from
                // the parameter and the control's range matches the parameter's own range.
                mipFogMaxMipParam.DefaultOverrideEnabled = mipFogMaxMipParameter.overrideState;
                mipFogMaxMipParam.OverrideEnabled = mipFogMaxMipParameter.overrideState;
                mipFogMaxMipParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { mipFogMaxMipParameter.overrideState = param.OverrideEnabled; });
                mipFogMaxMipParam.Min = mipFogMaxMipParameter.min;
                mipFogMaxMipParam.Max = mipFogMaxMipParameter.max;
                mipFogMaxMipParam.Constrained = true;
                // The value goes straight to fog.mipFogMaxMip.
                mipFogMaxMipParam.OnValueChanged.AddListener(delegate (ParamFloat param) { fog.mipFogMaxMip.value = param.Value; });
                controllables.Add(mipFogMaxMipParam);

                // Retrieves the volumetric fog parameter
                BoolParameter volumetricFogParameter = fog.enableVolumetricFog;

                // Creates the volumetric fog override param
                volumetricFogParam = new ParamBoolOverride(this, "volumetricFog", "Volume", "Enable Volumetric", volumetricFogParameter.value, "Fog");
                // Enable Volumetric is one of the three listeners that call SyncFogVisibility,
                // together with the active toggle and color mode.
                volumetricFogParam.DefaultOverrideEnabled = volumetricFogParameter.overrideState;
                volumetricFogParam.OverrideEnabled = volumetricFogParameter.overrideState;
                volumetricFogParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { volumetricFogParameter.overrideState = param.OverrideEnabled; });
                // The new flag is stored in fog.enableVolumetricFog before SyncFogVisibility runs.
                volumetricFogParam.OnValueChanged.AddListener(delegate (ParamBool param) { fog.enableVolumetricFog.value = param.Value; SyncFogVisibility(); });
                controllables.Add(volumetricFogParam);

                // Retrieves the volumetric fog albedo parameter
                ColorParameter volumetricFogAlbedoParameter = fog.albedo;

                // Creates the volumetric fog albedo override param
                volumetricFogAlbedoParam = new ParamColorOverride(this, "volumetricFogAlbedo", "Volume", "Volumetric Albedo", volumetricFogAlbedoParameter.value, "Fog");
                // Albedo is another color control with no range, seeded from fog.albedo.
                volumetricFogAlbedoParam.DefaultOverrideEnabled = volumetricFogAlbedoParameter.overrideState;
                volumetricFogAlbedoParam.OverrideEnabled = volumetricFogAlbedoParameter.overrideState;
                volumetricFogAlbedoParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { volumetricFogAlbedoParameter.overrideState = param.OverrideEnabled; });
                // The value goes straight to fog.albedo.
                volumetricFogAlbedoParam.OnValueChanged.AddListener(delegate (ParamColor param) { fog.albedo.value = param.Value; });
                controllables.Add(volumetricFogAlbedoParam);

                // Retrieves the volumetric fog GI dimmer parameter
                ClampedFloatParameter volumetricFogGIDimmerParameter = fog.globalLightProbeDimmer;

                // Creates the volumetric fog GI dimmer override param
                volumetricFogGIDimmerParam = new ParamFloatOverride(this, "volumetricFogGIDimmer", "Volume", "Volumetric GI Dimmer", volumetricFogGIDimmerParameter.value, 2, "Fog");
                // The key and label say GI dimmer, but the control drives
                // fog.globalLightProbeDimmer.
                volumetricFogGIDimmerParam.DefaultOverrideEnabled = volumetricFogGIDimmerParameter.overrideState;
                volumetricFogGIDimmerParam.OverrideEnabled = volumetricFogGIDimmerParameter.overrideState;
                volumetricFogGIDimmerParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { volumetricFogGIDimmerParameter.overrideState = param.OverrideEnabled; });
                // Both bounds come from the clamped dimmer parameter.
                volumetricFogGIDimmerParam.Min = volumetricFogGIDimmerParameter.min;
                volumetricFogGIDimmerParam.Max = volumetricFogGIDimmerParameter.max;
                volumetricFogGIDimmerParam.Constrained = true;
                volumetricFogGIDimmerParam.OnValueChanged.AddListener(delegate (ParamFloat param) { fog.globalLightProbeDimmer.value = param.Value; });
                controllables.Add(volumetricFogGIDimmerParam);

                // Retrieves the volumetric fog distance parameter
                MinFloatParameter volumetricFogDistanceParameter = fog.depthExtent;

                // Creates the volumetric fog distance override param
                volumetricFogDistanceParam = new ParamFloatOverride(this, "volumetricFogDistance", "Volume", "Volumetric Distance", volumetricFogDistanceParameter.value, 1, "Fog");
                // Volumetric distance uses the float pattern and writes fog.depthExtent.
                volumetricFogDistanceParam.DefaultOverrideEnabled = volumetricFogDistanceParameter.overrideState;
                volumetricFogDistanceParam.OverrideEnabled = volumetricFogDistanceParameter.overrideState;
                volumetricFogDistanceParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { volumetricFogDistanceParameter.overrideState = param.OverrideEnabled; });
                volumetricFogDistanceParam.Min = volumetricFogDistanceParameter.min;
                // The upper bound is fixed at 100, and the lower bound comes from depthExtent's
                // min.
                volumetricFogDistanceParam.Max = 100f;
                volumetricFogDistanceParam.Constrained = true;
                volumetricFogDistanceParam.OnValueChanged.AddListener(delegate (ParamFloat param) { fog.depthExtent.value = param.Value; });
                controllables.Add(volumetricFogDistanceParam);

                // Retrieves the volumetric fog denoising mode parameter
                FogDenoisingModeParameter volumetricFogDenoisingModeParameter = fog.denoisingMode;

                // Retrieves the fog denoising modes
                List<string> fogDenoisingModes = new List<string>();
                // This list is built the same way as the color mode list, ordered by
                // FogDenoisingMode's underlying values.
                foreach (FogDenoisingMode fogDenoisingMode in global::System.Enum.GetValues(typeof(FogDenoisingMode)))
                    fogDenoisingModes.Add(fogDenoisingMode.ToString());

                // Creates the fog volumetric denoising mode override param
                volumetricFogDenoisingModeParam = new ParamStringChooserOverride(this, "volumetricFogDenoisingMode", "Volume", "Volumetric Denoising Mode", volumetricFogDenoisingModeParameter.value.ToString(), fogDenoisingModes, "Fog");
                // The initial choice is the current denoising mode's ToString, which matches a
                // name in fogDenoisingModes.
                volumetricFogDenoisingModeParam.DefaultOverrideEnabled = volumetricFogDenoisingModeParameter.overrideState;
                volumetricFogDenoisingModeParam.OverrideEnabled = volumetricFogDenoisingModeParameter.overrideState;
                volumetricFogDenoisingModeParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { volumetricFogDenoisingModeParameter.overrideState = param.OverrideEnabled; });
                // Unlike color mode, a denoising change does not call SyncFogVisibility.
                // Enum.Parse throws for any name outside fogDenoisingModes.
                volumetricFogDenoisingModeParam.OnValueChanged.AddListener(delegate (ParamStringChooser param) { fog.denoisingMode.value = (FogDenoisingMode)global::System.Enum.Parse(typeof(FogDenoisingMode), param.Value); });
                controllables.Add(volumetricFogDenoisingModeParam);

                // Retrieves the volumetric fog slice distribution uniformity parameter
                ClampedFloatParameter volumetricFogSliceDistributionUniformityParameter = fog.sliceDistributionUniformity;

                // Creates the volumetric fog slice distribution uniformity override param
                volumetricFogSliceDistributionUniformityParam = new ParamFloatOverride(this, "volumetricFogSliceDistributionUniformity", "Volume", "Volumetric Slice Distribution Uniformity", volumetricFogSliceDistributionUniformityParameter.value, 2, "Fog");
                // Both bounds come from the clamped slice distribution uniformity parameter, and
                // the control uses the same fifth argument of 2 as the other clamped controls.
                volumetricFogSliceDistributionUniformityParam.DefaultOverrideEnabled = volumetricFogSliceDistributionUniformityParameter.overrideState;
                volumetricFogSliceDistributionUniformityParam.OverrideEnabled = volumetricFogSliceDistributionUniformityParameter.overrideState;
                volumetricFogSliceDistributionUniformityParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { volumetricFogSliceDistributionUniformityParameter.overrideState = param.OverrideEnabled; });
                volumetricFogSliceDistributionUniformityParam.Min = volumetricFogSliceDistributionUniformityParameter.min;
                volumetricFogSliceDistributionUniformityParam.Max = volumetricFogSliceDistributionUniformityParameter.max;
                volumetricFogSliceDistributionUniformityParam.Constrained = true;
                // The value goes straight to fog.sliceDistributionUniformity.
                volumetricFogSliceDistributionUniformityParam.OnValueChanged.AddListener(delegate (ParamFloat param) { fog.sliceDistributionUniformity.value = param.Value; });
                controllables.Add(volumetricFogSliceDistributionUniformityParam);

                // Retrieves the volumetric fog directional lights only parameter
                BoolParameter volumetricFogDirectionalLightsOnlyParameter = fog.directionalLightsOnly;

                // Creates the volumetric fog directional lights only override param
                volumetricFogDirectionalLightsOnlyParam = new ParamBoolOverride(this, "volumetricFogDirectionalLightsOnly", "Volume", "Volumetric Directional Lights Only", volumetricFogDirectionalLightsOnlyParameter.value, "Fog");
                // This is a boolean override without range settings, seeded from
                // fog.directionalLightsOnly.
                volumetricFogDirectionalLightsOnlyParam.DefaultOverrideEnabled = volumetricFogDirectionalLightsOnlyParameter.overrideState;
                volumetricFogDirectionalLightsOnlyParam.OverrideEnabled = volumetricFogDirectionalLightsOnlyParameter.overrideState;
                volumetricFogDirectionalLightsOnlyParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { volumetricFogDirectionalLightsOnlyParameter.overrideState = param.OverrideEnabled; });
                // The flag is written with no visibility sync.
                volumetricFogDirectionalLightsOnlyParam.OnValueChanged.AddListener(delegate (ParamBool param) { fog.directionalLightsOnly.value = param.Value; });
                controllables.Add(volumetricFogDirectionalLightsOnlyParam);

                // Retrieves the volumetric fog anisotropy parameter
                ClampedFloatParameter volumetricFogAnisotropyParameter = fog.anisotropy;

                // Creates the volumetric fog anisotropy override param
                volumetricFogAnisotropyParam = new ParamFloatOverride(this, "volumetricFogAnisotropy", "Volume", "Volumetric Anisotropy", volumetricFogAnisotropyParameter.value, 2, "Fog");
                // Anisotropy takes both bounds from its clamped parameter, like mip max mip and
                // the GI dimmer.
                volumetricFogAnisotropyParam.DefaultOverrideEnabled = volumetricFogAnisotropyParameter.overrideState;
                volumetricFogAnisotropyParam.OverrideEnabled = volumetricFogAnisotropyParameter.overrideState;
                volumetricFogAnisotropyParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) { volumetricFogAnisotropyParameter.overrideState = param.OverrideEnabled; });
                volumetricFogAnisotropyParam.Min = volumetricFogAnisotropyParameter.min;
                volumetricFogAnisotropyParam.Max = volumetricFogAnisotropyParameter.max;
                volumetricFogAnisotropyParam.Constrained = true;
                // The value goes straight to fog.anisotropy.
                volumetricFogAnisotropyParam.OnValueChanged.AddListener(delegate (ParamFloat param) { fog.anisotropy.value = param.Value; });
                controllables.Add(volumetricFogAnisotropyParam);
                // This call runs once, after every fog field has been assigned, so the first
                // visibility pass sees all controls. It sits inside the TryGet branch, so a
                // profile without Fog gets no call here.
                SyncFogVisibility();
            }
        }

        #endregion
    }
}
