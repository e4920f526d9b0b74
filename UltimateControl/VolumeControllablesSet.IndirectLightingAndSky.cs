/*
 * Exposes the indirect lighting controller, visual environment and gradient sky settings of an
 * HDRP volume profile as controllables in this set. CreateIndirectLightingControllerControllables
 * finds the controller in the given profile and builds an active toggle, a reset action and three
 * float overrides. It wires each one's events back to the profile component and adds it to the
 * shared controllables list. The Sync methods look the components up again in volume.profile and
 * show or hide the controllables according to each component's active flag and, for the sky, its
 * chosen mode. The reset and mode handlers use the param fields without null checks, so those
 * fields must be assigned before these handlers run.
 */
using UnityEngine;
using UnityEngine.Events;
using UltimateCore;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace UltimateControl
{
    public partial class VolumeControllablesSet : ControllablesSet
    {
        /// <summary>
        /// Resets only the three multiplier params. The active toggle is left as it is, so
        /// resetting does not switch the controller on or off.
        /// </summary>
        protected virtual void SetAllIndirectLightingControllerParamsToDefault(Action action)
        {
            indirectDiffuseLightingMultiplierParam.SetValueToDefault();
            reflectionLightingMultiplierParam.SetValueToDefault();
            reflectionProbeIntensityMultiplierParam.SetValueToDefault();
        }   
        /// <summary>
        /// If the profile has no IndirectLightingController, nothing changes. The active toggle is
        /// left out of this list so that it stays visible and the controller can be switched back
        /// on.
        /// </summary>
        protected virtual void SyncIndirectLightingControllerVisibility()
        {
            if (volume.profile.TryGet(out IndirectLightingController indirectLightingController))
            {
                setAllIndirectLightingControllerParamsToDefault.Visible = indirectLightingController.active;
                indirectDiffuseLightingMultiplierParam.Visible = indirectLightingController.active;
                reflectionLightingMultiplierParam.Visible = indirectLightingController.active;
                reflectionProbeIntensityMultiplierParam.Visible = indirectLightingController.active;
            }
        }
        protected virtual void CreateIndirectLightingControllerControllables(VolumeProfile volumeProfile)
        {
            if (volumeProfile.TryGet(out IndirectLightingController indirectLightingController))
            {
                // The toggle starts from the component's current active flag. Its listener writes
                // the new value back and then resyncs, which hides or shows the reset action and
                // multipliers together.
                indirectLightingControllerActiveParam = new ParamBool(this, "indirectLightingControllerActive", "Volume", "Active", indirectLightingController.active, "Indirect Lighting Controller");
                indirectLightingControllerActiveParam.OnValueChanged.AddListener((ParamBool param) => 
                { 
                    indirectLightingController.active = param.Value; 
                    SyncIndirectLightingControllerVisibility();
                });
                controllables.Add(indirectLightingControllerActiveParam);
                
                setAllIndirectLightingControllerParamsToDefault = new Action(this, "setAllIndirectLightingControllerParamsToDefault", "Volume", "Set All To Default", "Indirect Lighting Controller");
                setAllIndirectLightingControllerParamsToDefault.OnTriggered.AddListener(SetAllIndirectLightingControllerParamsToDefault);
                controllables.Add(setAllIndirectLightingControllerParamsToDefault);
                
                // The parameter is held in a local so the override listener below can write
                // overrideState straight onto it.
                MinFloatParameter indirectDiffuseLightingMultiplierParameter = indirectLightingController.indirectDiffuseLightingMultiplier;
                indirectDiffuseLightingMultiplierParam = new ParamFloatOverride(this, "indirectDiffuseLightingMultiplier", "Volume", "Diffuse Lighting Multiplier", indirectDiffuseLightingMultiplierParameter.value, 1, "Indirect Lighting Controller");
                // Both the default and the current override flag are seeded from the profile's
                // overrideState as it is when the controllables are built.
                indirectDiffuseLightingMultiplierParam.DefaultOverrideEnabled = indirectDiffuseLightingMultiplierParameter.overrideState;
                indirectDiffuseLightingMultiplierParam.OverrideEnabled = indirectDiffuseLightingMultiplierParameter.overrideState;
                indirectDiffuseLightingMultiplierParam.OnOverrideEnabledChanged.AddListener((Param param) => { indirectDiffuseLightingMultiplierParameter.overrideState = param.OverrideEnabled; });
                // The range runs from the profile parameter's own minimum up to a fixed 10, with
                // Constrained turned on.
                indirectDiffuseLightingMultiplierParam.Min = indirectDiffuseLightingMultiplierParameter.min;
                indirectDiffuseLightingMultiplierParam.Max = 10;
                indirectDiffuseLightingMultiplierParam.Constrained = true;
                // The value listener writes through the controller's field, so each edit changes
                // the live profile component.
                indirectDiffuseLightingMultiplierParam.OnValueChanged.AddListener((ParamFloat param) => { indirectLightingController.indirectDiffuseLightingMultiplier.value = param.Value; });
                controllables.Add(indirectDiffuseLightingMultiplierParam);

                MinFloatParameter reflectionLightingMultiplierParameter = indirectLightingController.reflectionLightingMultiplier;
                reflectionLightingMultiplierParam = new ParamFloatOverride(this, "reflectionLightingMultiplier", "Volume", "Reflection Lighting Multiplier", reflectionLightingMultiplierParameter.value, 1, "Indirect Lighting Controller");
                reflectionLightingMultiplierParam.DefaultOverrideEnabled = reflectionLightingMultiplierParameter.overrideState;
                reflectionLightingMultiplierParam.OverrideEnabled = reflectionLightingMultiplierParameter.overrideState;
                reflectionLightingMultiplierParam.OnOverrideEnabledChanged.AddListener((Param param) => { reflectionLightingMultiplierParameter.overrideState = param.OverrideEnabled; });
                reflectionLightingMultiplierParam.Min = indirectDiffuseLightingMultiplierParameter.min;
                reflectionLightingMultiplierParam.Max = 10;
                reflectionLightingMultiplierParam.Constrained = true;
                reflectionLightingMultiplierParam.OnValueChanged.AddListener((ParamFloat param) => { indirectLightingController.reflectionLightingMultiplier.value = param.Value; });
                controllables.Add(reflectionLightingMultiplierParam);

                MinFloatParameter reflectionProbeIntensityMultiplierParameter = indirectLightingController.reflectionProbeIntensityMultiplier;
                reflectionProbeIntensityMultiplierParam = new ParamFloatOverride(this, "reflectionProbeIntensityMultiplier", "Volume", "Reflection Probe Intensity Multiplier", reflectionProbeIntensityMultiplierParameter.value, 1, "Indirect Lighting Controller");
                reflectionProbeIntensityMultiplierParam.DefaultOverrideEnabled = reflectionProbeIntensityMultiplierParameter.overrideState;
                reflectionProbeIntensityMultiplierParam.OverrideEnabled = reflectionProbeIntensityMultiplierParameter.overrideState;
                reflectionProbeIntensityMultiplierParam.OnOverrideEnabledChanged.AddListener((Param param) => { reflectionProbeIntensityMultiplierParameter.overrideState = param.OverrideEnabled; });
                reflectionProbeIntensityMultiplierParam.Min = indirectDiffuseLightingMultiplierParameter.min;
                reflectionProbeIntensityMultiplierParam.Max = 10;
                reflectionProbeIntensityMultiplierParam.Constrained = true;
                reflectionProbeIntensityMultiplierParam.OnValueChanged.AddListener((ParamFloat param) => { indirectLightingController.reflectionProbeIntensityMultiplier.value = param.Value; });
                controllables.Add(reflectionProbeIntensityMultiplierParam);

                // Runs only after all four params above are assigned, because it sets Visible on
                // each of them. Calling it earlier would dereference unassigned fields.
                SyncIndirectLightingControllerVisibility();
            }
        }


        protected virtual void SyncVisualEnvironmentVisibility()
        {
            // The skyType param follows the environment's active flag alone.
            if (volume.profile.TryGet(out VisualEnvironment visualEnvironment))
            {
                skyTypeParam.Visible = visualEnvironment.active;
                // The not-yet-supported notice appears only when the environment is active and its
                // sky type is neither Gradient nor zero. For example, a Gradient sky hides the
                // notice, because only gradient sky controls are built here.
                skyTypeNotYetSupportedParam.Visible = visualEnvironment.active && (visualEnvironment.skyType.value != (int)SkyType.Gradient) && (visualEnvironment.skyType.value != 0);
            }
        }
        protected virtual void SyncGradientSkyVisibility()
        {
            // All gradient controls follow the sky's active flag. The two intensity params also
            // depend on the chooser's current string, so at most one of them is shown at a time.
            if (volume.profile.TryGet(out GradientSky gradientSky))
            {
                setAllSkyParamsToDefault.Visible = gradientSky.active;
                topColorParam.Visible = gradientSky.active;
                middleColorParam.Visible = gradientSky.active;
                bottomColorParam.Visible = gradientSky.active;
                gradientDiffusionParam.Visible = gradientSky.active;
                intensityModeParam.Visible = gradientSky.active;
                gradientSkyExposureCompensationParam.Visible = gradientSky.active && (intensityModeParam.Value == "Exposure");
                gradientSkyMultiplierParam.Visible = gradientSky.active && (intensityModeParam.Value == "Multiplier");
            }
        }
        /// <summary>
        /// Resets intensityModeParam along with the others, so the mode and both intensity values
        /// return to their defaults together.
        /// </summary>
        protected virtual void SetAllSkyParamsToDefault(Action action)
        {
            topColorParam.SetValueToDefault();
            middleColorParam.SetValueToDefault();
            bottomColorParam.SetValueToDefault();
            gradientDiffusionParam.SetValueToDefault();
            intensityModeParam.SetValueToDefault();
            gradientSkyExposureCompensationParam.SetValueToDefault();
            gradientSkyMultiplierParam.SetValueToDefault();
        }
        protected virtual void OnIntensityModeChanged(ParamStringChooser param)
        {
            if (volume.profile.TryGet(out GradientSky gradientSky))
            {
                // The chooser string is parsed by name into SkyIntensityMode, and Enum.Parse
                // throws if the string matches no member name. The sync afterwards swaps which of
                // the exposure and multiplier params is visible.
                gradientSky.skyIntensityMode.value = (SkyIntensityMode)System.Enum.Parse(typeof(SkyIntensityMode), param.Value);
                SyncGradientSkyVisibility();
            }
        }
   }
}
