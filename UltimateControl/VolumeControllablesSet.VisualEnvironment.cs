/*
 * Builds controllables for the HDRP VisualEnvironment and GradientSky components of a
 * VolumeProfile and adds them to the shared controllables list. Each controllable takes its
 * starting value and override state from the matching volume parameter. Listeners then write user
 * changes back into the component. The gradient-sky block reads skyTypeParam and
 * intensityModeParam when it sets visibility, so the visual-environment block and the intensity
 * chooser must be built before the controls that depend on them. Separate helpers reset the
 * contact-shadows controllables and show or hide them according to the profile's ContactShadows
 * active flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.XR.Management;
using UltimateCore;
using Action = UltimateCore.Action;

namespace UltimateControl
{
    /// <summary>A collection of all controllables necessary to control the platform's volume parameters.</summary>
    public partial class VolumeControllablesSet : ControllablesSet
    {
        //------------------------------------------------------------------------------------------
        // Controllables related Functions
        //------------------------------------------------------------------------------------------

        protected virtual void CreateVisualEnvironmentControllables(VolumeProfile volumeProfile)
        {
            //---------------------------------------------
            // Visual Environment (Sky, Fog, etc.)
            //---------------------------------------------

            if (volumeProfile.TryGet(out VisualEnvironment visualEnvironment))
            {
                // Activation
                visualEnvironmentActiveParam = new ParamBool(this, "skyActive", "Volume", "Active", visualEnvironment.active, "Sky");
                // Writes the new flag straight into the profile component, then re-syncs
                // visibility so dependent controls appear or hide together with the sky.
                visualEnvironmentActiveParam.OnValueChanged.AddListener((param) =>
                {
                    visualEnvironment.active = param.Value;
                    SyncVisualEnvironmentVisibility();
                });
                controllables.Add(visualEnvironmentActiveParam);

                // Type
                NoInterpIntParameter skyTypeParameter = visualEnvironment.skyType;
                // The same label feeds both the type display and the "not yet supported" message.
                // Any skyType value without a case below keeps "None", which also means a missing
                // match still produces a readable label.
                string valueString = "None";
                switch (skyTypeParameter.value)
                {
                    case 0: valueString = "None"; break;
                    case 1: valueString = "HDRI"; break;
                    case 3: valueString = "Gradient"; break;
                    case 4: valueString = "Physically Based"; break;
                }
                // No OnValueChanged listener is attached, so this string never writes back to
                // skyType. Only the override state flows back, through the listener below.
                skyTypeParam = new ParamStringOverride(this, "skyType", "Volume", "Type", valueString, "Sky");
                // The default and the current override state both come from the profile, so a
                // later reset restores the override state the profile was loaded with.
                skyTypeParam.DefaultOverrideEnabled = skyTypeParameter.overrideState;
                skyTypeParam.OverrideEnabled = skyTypeParameter.overrideState;
                skyTypeParam.OnOverrideEnabledChanged.AddListener((param) => skyTypeParameter.overrideState = param.OverrideEnabled);

                // Locked, non-interactable and excluded from store/restore: the label always
                // reflects the profile's own sky type, and saved settings never overwrite it.
                skyTypeParam.SetNeverInteractable();
                skyTypeParam.SetAlwaysLocked();
                skyTypeParam.isStorable = false;
                skyTypeParam.isRestorable = false;
                controllables.Add(skyTypeParam);

                // For example, skyType 1 gives the label "HDRI" and the message "Type HDRI Not Yet
                // Supported".
                skyTypeNotYetSupportedParam = new ParamString(this, "skyTypeNotYetSupported", "Volume", "Not Yet Supported", "Type " + valueString + " Not Yet Supported", "Sky");
                // Shown for every value other than 0 and 3. For example, 1 and 4 show the message,
                // while "None" and "Gradient" hide it.
                skyTypeNotYetSupportedParam.Visible = skyTypeParameter.value != 3 && skyTypeParameter.value != 0; // neither gradient nor none
                skyTypeNotYetSupportedParam.requestMultiLineUI = true;
                skyTypeNotYetSupportedParam.isStorable = false;
                skyTypeNotYetSupportedParam.isRestorable = false;
                skyTypeNotYetSupportedParam.SetAlwaysLocked();
                skyTypeNotYetSupportedParam.SetNeverInteractable();
                controllables.Add(skyTypeNotYetSupportedParam);

                // A single sync after creation makes the initial visibility match the component's
                // active state before any user change.
                SyncVisualEnvironmentVisibility();
            }

            //---------------------------------------------
            // Gradient Sky
            //---------------------------------------------

            if (volumeProfile.TryGet(out GradientSky gradientSky)) // Gradient Sky
            {
                // Activation
                gradientSkyActiveParam = new ParamBool(this, "gradientSkyActive", "Volume", "Active", gradientSky.active, "Sky/Gradient");
                // When skyTypeParam is null, the gradient controls are shown unconditionally.
                // Otherwise they are shown only when the label is "Gradient", which comes from
                // skyType 3.
                gradientSkyActiveParam.Visible = skyTypeParam == null || skyTypeParam.Value == "Gradient";
                gradientSkyActiveParam.OnValueChanged.AddListener((param) => { gradientSky.active = param.Value; SyncGradientSkyVisibility(); });
                controllables.Add(gradientSkyActiveParam);

                // Set All To Default Button
                setAllSkyParamsToDefault = new Action(this, "setAllSkyParamsToDefault", "Volume", "Set All To Default", "Sky/Gradient");
                // The button calls SetAllSkyParamsToDefault, so each controllable's default must
                // already reflect the profile values captured at construction time.
                setAllSkyParamsToDefault.OnTriggered.AddListener(SetAllSkyParamsToDefault);
                controllables.Add(setAllSkyParamsToDefault);

                // Top Color
                ColorParameter topColorParameter = gradientSky.top;
                // The same pattern is used for each gradient parameter: the value and override
                // state are copied from the profile, one listener mirrors override toggles back to
                // the parameter, and another writes the value into gradientSky.
                topColorParam = new ParamColorOverride(this, "topColor", "Volume", "Top Color", topColorParameter.value, "Sky/Gradient");
                topColorParam.DefaultOverrideEnabled = topColorParameter.overrideState;
                topColorParam.OverrideEnabled = topColorParameter.overrideState;
                topColorParam.OnOverrideEnabledChanged.AddListener((param) => topColorParameter.overrideState = param.OverrideEnabled);
                topColorParam.Visible = skyTypeParam == null || skyTypeParam.Value == "Gradient";
                topColorParam.OnValueChanged.AddListener((param) => gradientSky.top.value = param.Value);
                controllables.Add(topColorParam);

                // Middle Color
                ColorParameter middleColorParameter = gradientSky.middle;
                middleColorParam = new ParamColorOverride(this, "middleColor", "Volume", "Middle Color", middleColorParameter.value, "Sky/Gradient");
                middleColorParam.DefaultOverrideEnabled = middleColorParameter.overrideState;
                middleColorParam.OverrideEnabled = middleColorParameter.overrideState;
                middleColorParam.OnOverrideEnabledChanged.AddListener((param) => middleColorParameter.overrideState = param.OverrideEnabled);
                middleColorParam.Visible = skyTypeParam == null || skyTypeParam.Value == "Gradient";
                middleColorParam.OnValueChanged.AddListener((param) => gradientSky.middle.value = param.Value);
                controllables.Add(middleColorParam);

                // Bottom Color
                ColorParameter bottomColorParameter = gradientSky.bottom;
                bottomColorParam = new ParamColorOverride(this, "bottomColor", "Volume", "Bottom Color", bottomColorParameter.value, "Sky/Gradient");
                bottomColorParam.DefaultOverrideEnabled = bottomColorParameter.overrideState;
                bottomColorParam.OverrideEnabled = bottomColorParameter.overrideState;
                bottomColorParam.OnOverrideEnabledChanged.AddListener((param) => bottomColorParameter.overrideState = param.OverrideEnabled);
                bottomColorParam.Visible = skyTypeParam == null || skyTypeParam.Value == "Gradient";
                bottomColorParam.OnValueChanged.AddListener((param) => gradientSky.bottom.value = param.Value);
                controllables.Add(bottomColorParam);

                // Diffusion
                MinFloatParameter diffusionParameter = gradientSky.gradientDiffusion;
                gradientDiffusionParam = new ParamFloatOverride(this, "gradientDiffusion", "Volume", "Diffusion", diffusionParameter.value, 2, "Sky/Gradient");
                gradientDiffusionParam.DefaultOverrideEnabled = diffusionParameter.overrideState;
                gradientDiffusionParam.OverrideEnabled = diffusionParameter.overrideState;
                gradientDiffusionParam.OnOverrideEnabledChanged.AddListener((param) => diffusionParameter.overrideState = param.OverrideEnabled);
                // The lower bound comes from the parameter's own minimum and the upper bound is
                // fixed at 10. Constrained keeps user input inside that range.
                gradientDiffusionParam.Min = diffusionParameter.min;
                gradientDiffusionParam.Max = 10.0f;
                gradientDiffusionParam.Constrained = true;
                gradientDiffusionParam.Visible = skyTypeParam == null || skyTypeParam.Value == "Gradient";
                gradientDiffusionParam.OnValueChanged.AddListener((param) => gradientSky.gradientDiffusion.value = param.Value);
                controllables.Add(gradientDiffusionParam);

                // Intensity Mode
                SkyIntensityParameter intensityModeParameter = gradientSky.skyIntensityMode;
                List<string> values = new List<string> { };
                // The chooser options are the enum names as strings, with Lux left out. The
                // comparisons with "Exposure" and "Multiplier" below therefore depend on the exact
                // enum member names.
                System.Array enumValues = Enum.GetValues(typeof(SkyIntensityMode));
                foreach(SkyIntensityMode enumValue in enumValues)
                    if (enumValue != SkyIntensityMode.Lux)
                        values.Add(enumValue.ToString());
                
                // The initial selection is the profile's current mode converted with ToString, so
                // it matches the option strings built above.
                intensityModeParam = new ParamStringChooserOverride(this, "intensityMode", "Volume", "Intensity Mode", intensityModeParameter.value.ToString(), values,  "Sky/Gradient");
                intensityModeParam.DefaultOverrideEnabled = intensityModeParameter.overrideState;
                intensityModeParam.OverrideEnabled = intensityModeParameter.overrideState;
                intensityModeParam.OnOverrideEnabledChanged.AddListener((param) => intensityModeParameter.overrideState = param.OverrideEnabled);
                intensityModeParam.Visible = skyTypeParam == null || skyTypeParam.Value == "Gradient";
                // Uses the named handler OnIntensityModeChanged instead of an inline lambda, so
                // applying the mode and any related visibility changes happen there.
                intensityModeParam.OnValueChanged.AddListener(OnIntensityModeChanged);
                controllables.Add(intensityModeParam);

                // Exposure Compensation
                FloatParameter gradientSkyExposureCompensationParameter = gradientSky.exposure;
                gradientSkyExposureCompensationParam = new ParamFloatOverride(this, "gradientSkyExposureCompensation", "Volume", "Exposure Compensation", gradientSkyExposureCompensationParameter.value, 1, "Sky/Gradient");
                gradientSkyExposureCompensationParam.DefaultOverrideEnabled = gradientSkyExposureCompensationParameter.overrideState;
                gradientSkyExposureCompensationParam.OverrideEnabled = gradientSkyExposureCompensationParameter.overrideState;
                gradientSkyExposureCompensationParam.OnOverrideEnabledChanged.AddListener((param) => gradientSkyExposureCompensationParameter.overrideState = param.OverrideEnabled);
                // A fixed symmetric range of -10 to 10 is applied regardless of the parameter's
                // own limits.
                gradientSkyExposureCompensationParam.Min = -10.0f;
                gradientSkyExposureCompensationParam.Max = 10.0f;
                gradientSkyExposureCompensationParam.Constrained = true;
                // Reads intensityModeParam, so this must come after the chooser is created. The
                // control is visible only when the gradient controls are visible and the mode is
                // "Exposure".
                gradientSkyExposureCompensationParam.Visible = (skyTypeParam == null || skyTypeParam.Value == "Gradient") && intensityModeParam.Value == "Exposure";
                gradientSkyExposureCompensationParam.OnValueChanged.AddListener((param) => gradientSky.exposure.value = param.Value);
                controllables.Add(gradientSkyExposureCompensationParam);

                // Multiplier
                MinFloatParameter gradientSkyMultiplierParameter = gradientSky.multiplier;
                // Built the same way as exposure compensation, but its lower bound comes from the
                // MinFloatParameter's min instead of a fixed value.
                gradientSkyMultiplierParam = new ParamFloatOverride(this, "gradientSkyMultiplier", "Volume", "Multiplier", gradientSkyMultiplierParameter.value, 1, "Sky/Gradient");
                gradientSkyMultiplierParam.DefaultOverrideEnabled = gradientSkyMultiplierParameter.overrideState;
                gradientSkyMultiplierParam.OverrideEnabled = gradientSkyMultiplierParameter.overrideState;
                gradientSkyMultiplierParam.OnOverrideEnabledChanged.AddListener((param) => gradientSkyMultiplierParameter.overrideState = param.OverrideEnabled);
                gradientSkyMultiplierParam.Min = gradientSkyMultiplierParameter.min;
                gradientSkyMultiplierParam.Max = 10.0f;
                gradientSkyMultiplierParam.Constrained = true;
                // Together with the exposure check above, this shows at most one of exposure
                // compensation and multiplier, chosen by the current intensity mode string.
                gradientSkyMultiplierParam.Visible = (skyTypeParam == null || skyTypeParam.Value == "Gradient") && intensityModeParam.Value == "Multiplier";
                gradientSkyMultiplierParam.OnValueChanged.AddListener((param) => gradientSky.multiplier.value = param.Value);
                controllables.Add(gradientSkyMultiplierParam);

                // Runs after every gradient controllable exists, so the sync method can touch each
                // of them without meeting an unassigned field.
                SyncGradientSkyVisibility();
            }
        }


        /// <summary>
        /// The Action parameter gives the method the signature needed for an OnTriggered listener.
        /// Each contact-shadows controllable returns to the default it was given when created.
        /// </summary>
        protected virtual void SetAllContactShadowsParamsToDefault(Action action)
        {
            // The enabled flag is reset together with the numeric parameters, so one trigger
            // restores the whole contact-shadows group.
            contactShadowsEnabledParam.SetValueToDefault();
            contactShadowsLengthParam.SetValueToDefault();
            contactShadowsDistanceScaleFactorParam.SetValueToDefault();
            contactShadowsMinDistanceParam.SetValueToDefault();
            contactShadowsMaxDistanceParam.SetValueToDefault();
            contactShadowsFadeInDistanceParam.SetValueToDefault();
            contactShadowsFadeOutDistanceParam.SetValueToDefault();
            contactShadowsOpacityParam.SetValueToDefault();
            contactShadowsBiasParam.SetValueToDefault();
            contactShadowsThicknessParam.SetValueToDefault();
        }


        /// <summary>
        /// Looks up ContactShadows in the live volume.profile on each call. If the profile holds no
        /// such component, visibility is left unchanged.
        /// </summary>
        protected virtual void SyncContactShadowsVisibility()
        {
            if (volume.profile.TryGet(out ContactShadows contactShadows))
            {
                // The reset button follows the same active flag as the parameters, so it is hidden
                // together with the controls it would reset.
                setAllContactShadowsParamsToDefault.Visible = contactShadows.active;
                contactShadowsEnabledParam.Visible = contactShadows.active;
                contactShadowsLengthParam.Visible = contactShadows.active;
                contactShadowsDistanceScaleFactorParam.Visible = contactShadows.active;
                contactShadowsMinDistanceParam.Visible = contactShadows.active;
                contactShadowsMaxDistanceParam.Visible = contactShadows.active;
                contactShadowsFadeInDistanceParam.Visible = contactShadows.active;
                contactShadowsFadeOutDistanceParam.Visible = contactShadows.active;
                contactShadowsOpacityParam.Visible = contactShadows.active;
                contactShadowsBiasParam.Visible = contactShadows.active;
                contactShadowsThicknessParam.Visible = contactShadows.active;
            }
        }
    }
}
