/*
 * Builds the runtime controllables that expose an HDRP Volume: its mode, weight and priority, then
 * one group per post-process override found in its profile, with the Vignette and White Balance
 * groups built here. Each Create method looks up its override with TryGet and does nothing if the
 * profile lacks it. Otherwise it creates Param objects seeded from the override's current values
 * and override states, and subscribes listeners that write user changes straight back into the
 * captured volume parameters. Every builder appends to the shared controllables list, which
 * InitControllables fills in a fixed order and returns. Awake resolves the Volume from the same
 * GameObject before the base initialisation runs.
 */
using System;
using System.Collections.Generic;
using UltimateCore;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

using Type = System.Type;
using Object = UnityEngine.Object;
using Action = UltimateCore.Action;

namespace UltimateControl
{
    public partial class VolumeControllablesSet : ControllablesSet
    {       
        #region Fields
        /// <summary>
        /// Shared accumulator for every Create method in this class; entries appear in the order
        /// they are added, and InitControllables returns this same list instance.
        /// </summary>
        private List<Controllable> controllables = new List<Controllable>();
        #endregion

        #region Methods
        /// <summary>
        /// Exposes the profile's Vignette override. The lambdas capture the vignette component and
        /// its parameter objects, so later edits act on that profile instance even if
        /// volume.profile is swapped afterwards.
        /// </summary>
        protected virtual void CreateVignetteControllables(VolumeProfile volumeProfile)
        {
            if (volumeProfile.TryGet(out Vignette vignette))
            {
                // A plain ParamBool rather than an override type, because it drives the
                // component's active flag, not a parameter's overrideState.
                vignetteActiveParam = new ParamBool(this, "vignetteActive", "Volume", "Active", vignette.active, 
                    "Post Process/Vignette");
                vignetteActiveParam.OnValueChanged.AddListener((ParamBool param) =>
                {
                    // Writes the flag first so that SyncVignetteVisibility, which runs next, sees
                    // the new active state.
                    vignette.active = param.Value;
                    SyncVignetteVisibility();
                });
                controllables.Add(vignetteActiveParam);

                // Button-like action; its trigger is routed to SetAllVignetteParamsToDefault.
                setAllVignetteParamsToDefault = new Action(this, "setAllVignetteParamsToDefault", "Volume",
                   "Set All To Default", "Post Process/Vignette");
                setAllVignetteParamsToDefault.OnTriggered.AddListener(SetAllVignetteParamsToDefault);
                controllables.Add(setAllVignetteParamsToDefault);

                // Keep a reference to the mode parameter so the override listener below can write
                // its overrideState.
                VignetteModeParameter modeParameter = vignette.mode;

                // Choices are the VignetteMode enum names in declaration order, so the chooser's
                // initial value, which comes from modeParameter.value.ToString(), always matches
                // one of the options.
                List<string> values = new List<string>();
                foreach (VignetteMode value in Enum.GetValues(typeof(VignetteMode)))
                {
                    values.Add(value.ToString());
                }

                vignetteModeParam = new ParamStringChooser(this, "vignetteMode", "Volume", "Mode",
                modeParameter.value.ToString(), values, "Post Process/Vignette");
                // Both the default and the current override flag start from the profile, so
                // resetting to default restores the state the profile had at creation time.
                vignetteModeParam.DefaultOverrideEnabled = modeParameter.overrideState;
                vignetteModeParam.OverrideEnabled = modeParameter.overrideState;
                vignetteModeParam.OnOverrideEnabledChanged.AddListener((Param param) =>
                {
                    modeParameter.overrideState = param.OverrideEnabled;
                });
                // Mode changes go through OnVignetteModeChanged rather than an inline lambda,
                // because the string choice has to be turned back into a VignetteMode value.
                vignetteModeParam.OnValueChanged.AddListener(OnVignetteModeChanged);
                controllables.Add(vignetteModeParam);

                // Same mirroring pattern as the mode: the value and override state are seeded from
                // the profile, and each listener writes one of them back.
                ColorParameter colorParameter = vignette.color;
                vignetteColorParam = new ParamColorOverride(this, "vignetteColor", "Volume",
                    "Color", colorParameter.value, "Post Process/Vignette");
                vignetteColorParam.DefaultOverrideEnabled = colorParameter.overrideState;
                vignetteColorParam.OverrideEnabled = colorParameter.overrideState;
                vignetteColorParam.OnOverrideEnabledChanged.AddListener((Param param) =>
                {
                    colorParameter.overrideState = param.OverrideEnabled;
                });
                vignetteColorParam.OnValueChanged.AddListener((ParamColor param) =>
                {
                    colorParameter.value = param.Value;
                });
                controllables.Add(vignetteColorParam);

                Vector2Parameter centerParameter = vignette.center;
                // Center has no override-typed Param; instead this separate ParamBool owns
                // centerParameter.overrideState for both axis sliders. It also re-syncs
                // visibility, like the active toggle.
                overrideVignetteCenterParam = new ParamBool(this, "overrideVignetteCenter", "Volume",
                    "Override Center", centerParameter.overrideState, "Post Process/Vignette");
                overrideVignetteCenterParam.OnValueChanged.AddListener((ParamBool param) =>
                {
                    centerParameter.overrideState = param.Value;
                    SyncVignetteVisibility();
                });
                controllables.Add(overrideVignetteCenterParam);

                // The X and Y sliders are constrained to -0.5 to 1.5, a range wider than the 0 to
                // 1 screen span, so the centre can sit partly off screen.
                vignetteCenterXParam = new ParamFloat(this, "vignetteCenterX", "Volume", "Center X",
                    centerParameter.value.x,2, "Post Process/Vignette");
                vignetteCenterXParam.Min = -0.5f;
                vignetteCenterXParam.Max = 1.5f;
                vignetteCenterXParam.Constrained = true;
                vignetteCenterXParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    // The parameter's value is a Vector2 struct, so one axis cannot be assigned in
                    // place. A new vector is built that keeps the current Y; for example, (0.5,
                    // 0.5) with X set to 1.2 becomes (1.2, 0.5).
                    centerParameter.value = new Vector2(param.Value, centerParameter.value.y);
                });
                controllables.Add(vignetteCenterXParam);

                vignetteCenterYParam = new ParamFloat(this, "vignetteCenterY", "Volume", "Center Y",
                    centerParameter.value.y, 2, "Post Process/Vignette");
                vignetteCenterYParam.Min = -0.5f;
                vignetteCenterYParam.Max = 1.5f;
                vignetteCenterYParam.Constrained = true;
                vignetteCenterYParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    // Mirror of the X listener: it keeps the current X and replaces only Y.
                    centerParameter.value = new Vector2(centerParameter.value.x, param.Value);
                });
                controllables.Add(vignetteCenterYParam);                

                // For ClampedFloatParameter, Min and Max are copied from the parameter's own clamp
                // bounds and Constrained is set, so the Param uses the same range the volume
                // enforces.
                ClampedFloatParameter intensityParameter = vignette.intensity;
                vignetteIntensityParam = new ParamFloatOverride(this, "vignetteIntensity", "Volume",
                    "Intensity", intensityParameter.value, 2, "Post Process/Vignette");
                vignetteIntensityParam.DefaultOverrideEnabled = intensityParameter.overrideState;
                vignetteIntensityParam.OverrideEnabled = intensityParameter.overrideState;
                vignetteIntensityParam.OnOverrideEnabledChanged.AddListener((Param param) =>
                {
                    intensityParameter.overrideState = param.OverrideEnabled;
                });
                vignetteIntensityParam.Min = intensityParameter.min;
                vignetteIntensityParam.Max = intensityParameter.max;
                vignetteIntensityParam.Constrained = true;
                vignetteIntensityParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    intensityParameter.value = param.Value;
                });
                controllables.Add(vignetteIntensityParam);

                // Smoothness follows the same clamped-float pattern as intensity: value, override
                // state and bounds all come from the profile parameter.
                ClampedFloatParameter smoothnessParameter = vignette.smoothness;
                vignetteSmoothnessParam = new ParamFloatOverride(this, "vignetteSmoothness", "Volume",
                    "Smoothness", smoothnessParameter.value, 2, "Post Process/Vignette");
                vignetteSmoothnessParam.DefaultOverrideEnabled = smoothnessParameter.overrideState;
                vignetteSmoothnessParam.OverrideEnabled = smoothnessParameter.overrideState;
                vignetteSmoothnessParam.OnOverrideEnabledChanged.AddListener((Param param) =>
                {
                    smoothnessParameter.overrideState = param.OverrideEnabled;
                });
                vignetteSmoothnessParam.Min = smoothnessParameter.min;
                vignetteSmoothnessParam.Max = smoothnessParameter.max;
                vignetteSmoothnessParam.Constrained = true;
                vignetteSmoothnessParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    smoothnessParameter.value = param.Value;
                });
                controllables.Add(vignetteSmoothnessParam);

                // Roundness uses the same clamped-float wiring as intensity and smoothness.
                ClampedFloatParameter roundnessParameter = vignette.roundness;
                vignetteRoundnessParam = new ParamFloatOverride(this, "vignetteRoundness", "Volume",
                    "Roundness", roundnessParameter.value, 2, "Post Process/Vignette");
                vignetteRoundnessParam.DefaultOverrideEnabled = roundnessParameter.overrideState;
                vignetteRoundnessParam.OverrideEnabled = roundnessParameter.overrideState;
                vignetteRoundnessParam.OnOverrideEnabledChanged.AddListener((Param param) =>
                {
                    roundnessParameter.overrideState = param.OverrideEnabled;
                });
                vignetteRoundnessParam.Min = roundnessParameter.min;
                vignetteRoundnessParam.Max = roundnessParameter.max;
                vignetteRoundnessParam.Constrained = true;
                vignetteRoundnessParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    roundnessParameter.value = param.Value;
                });
                controllables.Add(vignetteRoundnessParam);

                // Rounded is a BoolParameter, so it gets a ParamBoolOverride that carries both the
                // boolean value and the override flag.
                BoolParameter roundedParameter = vignette.rounded;
                vignetteRoundedParam = new ParamBoolOverride(this, "vignetteRounded", "Volume",
                    "Rounded", roundedParameter.value, "Post Process/Vignette");
                vignetteRoundedParam.DefaultOverrideEnabled = roundedParameter.overrideState;
                vignetteRoundedParam.OverrideEnabled = roundedParameter.overrideState;
                vignetteRoundedParam.OnOverrideEnabledChanged.AddListener((Param param) =>
                {
                    roundedParameter.overrideState = param.OverrideEnabled;
                });
                vignetteRoundedParam.OnValueChanged.AddListener((ParamBool param) =>
                {
                    roundedParameter.value = param.Value;
                });
                controllables.Add(vignetteRoundedParam);

                // The texture Param is seeded from the current mask and mirrors the mask's
                // override state.
                Texture2DParameter maskParameter = vignette.mask;
                vignetteMaskParam = new ParamTextureOverride(this, "vignetteMask", "Volume",
                    "Mask", maskParameter.value, "Post Process/Vignette");
                vignetteMaskParam.DefaultOverrideEnabled = maskParameter.overrideState;
                vignetteMaskParam.OverrideEnabled = maskParameter.overrideState;
                vignetteMaskParam.OnOverrideEnabledChanged.AddListener((Param param) =>
                {
                    maskParameter.overrideState = param.OverrideEnabled;
                });
                controllables.Add(vignetteMaskParam);

                // Opacity follows the same clamped-float pattern as intensity.
                ClampedFloatParameter opacityParameter = vignette.opacity;
                vignetteOpacityParam = new ParamFloatOverride(this, "vignetteOpacity", "Volume",
                    "Opacity", opacityParameter.value, 2, "Post Process/Vignette");
                vignetteOpacityParam.DefaultOverrideEnabled = opacityParameter.overrideState;
                vignetteOpacityParam.OverrideEnabled = opacityParameter.overrideState;
                vignetteOpacityParam.OnOverrideEnabledChanged.AddListener((Param param) =>
                {
                    opacityParameter.overrideState = param.OverrideEnabled;
                });
                vignetteOpacityParam.Min = opacityParameter.min;
                vignetteOpacityParam.Max = opacityParameter.max;
                vignetteOpacityParam.Constrained = true;
                vignetteOpacityParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    opacityParameter.value = param.Value;
                });
                controllables.Add(vignetteOpacityParam);

                // Runs only after every vignette Param above exists, so the first visibility pass
                // matches the component's initial active state.
                SyncVignetteVisibility();
            }
        }

        /// <summary>
        /// Resets temperature and tint to the defaults their Params were built with; it does not
        /// touch their override flags.
        /// </summary>
        protected virtual void SetAllWhiteBalanceParamsToDefault(Action action)
        {
            whiteBalanceTempParam.SetValueToDefault();
            whiteBalanceTintParam.SetValueToDefault();
        }

        /// <summary>
        /// Re-reads the override from volume.profile rather than from a captured reference. If that
        /// profile has no WhiteBalance, the method does nothing and visibility stays as it was.
        /// </summary>
        protected virtual void SyncWhiteBalanceVisibility()
        {
            if (volume.profile.TryGet(out WhiteBalance whiteBalance))
            {
                // The reset action and both sliders are visible only while the override is active;
                // the active toggle itself is never hidden here.
                setAllWhiteBalanceParamsToDefault.Visible = whiteBalance.active;
                whiteBalanceTempParam.Visible = whiteBalance.active;
                whiteBalanceTintParam.Visible = whiteBalance.active;
            }
        }

        /// <summary>
        /// Exposes the profile's White Balance override with the same structure as the vignette
        /// group: an active toggle, a reset action, then one override-aware Param per parameter.
        /// </summary>
        protected virtual void CreateWhiteBalanceControllables(VolumeProfile volumeProfile)
        {
            if (volumeProfile.TryGet(out WhiteBalance whiteBalance))
            {
                whiteBalanceActiveParam = new ParamBool(this, "whiteBalanceActive", "Volume", "Active",
                    whiteBalance.active, "Post Process/White Balance");
                whiteBalanceActiveParam.OnValueChanged.AddListener((ParamBool param) =>
                {
                    // Sets active before the sync, because SyncWhiteBalanceVisibility reads
                    // whiteBalance.active to decide what to show.
                    whiteBalance.active = param.Value;
                    SyncWhiteBalanceVisibility();
                });                    
                controllables.Add(whiteBalanceActiveParam);

                setAllWhiteBalanceParamsToDefault = new Action(this, "setAllWhiteBalanceParamsToDefault", "Volume",
                    "Set All To Default", "Post Process/White Balance");
                setAllWhiteBalanceParamsToDefault.OnTriggered.AddListener(SetAllWhiteBalanceParamsToDefault);
                controllables.Add(setAllWhiteBalanceParamsToDefault);

                // Temperature bounds come from the ClampedFloatParameter itself, so the slider
                // range always matches the range the volume accepts.
                ClampedFloatParameter tempParameter = whiteBalance.temperature;
                whiteBalanceTempParam = new ParamFloatOverride(this, "whiteBalanceTemp", "Volume",
                    "Temperature", tempParameter.value, 2, "Post Process/White Balance");
                whiteBalanceTempParam.DefaultOverrideEnabled = tempParameter.overrideState;
                whiteBalanceTempParam.OverrideEnabled = tempParameter.overrideState;                
                whiteBalanceTempParam.OnOverrideEnabledChanged.AddListener((Param param) =>
                {
                    tempParameter.overrideState = param.OverrideEnabled;
                });
                whiteBalanceTempParam.Min = tempParameter.min;
                whiteBalanceTempParam.Max = tempParameter.max;
                whiteBalanceTempParam.Constrained = true;
                whiteBalanceTempParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    tempParameter.value = param.Value;
                });
                controllables.Add(whiteBalanceTempParam);

                // Tint is wired exactly like temperature: seeded value, mirrored override state,
                // clamped bounds, and a value listener that writes back.
                ClampedFloatParameter tintParameter = whiteBalance.tint;
                whiteBalanceTintParam = new ParamFloatOverride(this, "whiteBalanceTint", "Volume",
                    "Tint", tintParameter.value, 2, "Post Process/White Balance");
                whiteBalanceTintParam.DefaultOverrideEnabled = tintParameter.overrideState;
                whiteBalanceTintParam.OverrideEnabled = tintParameter.overrideState;                
                whiteBalanceTintParam.OnOverrideEnabledChanged.AddListener((Param param) =>
                {
                    tintParameter.overrideState = param.OverrideEnabled;
                });
                whiteBalanceTintParam.Min = tintParameter.min;
                whiteBalanceTintParam.Max = tintParameter.max;
                whiteBalanceTintParam.Constrained = true;
                whiteBalanceTintParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    tintParameter.value = param.Value;
                });
                controllables.Add(whiteBalanceTintParam);

                // Sync the visibility a first time
                SyncWhiteBalanceVisibility();
            }
        }

        /// <summary>
        /// Returns true for every instance of this set.
        /// </summary>
        protected override bool ShouldCreateActiveParamsGroup => true;

        /// <summary>
        /// Gives the set a default id of "Visuals Volume" when Unity resets the component, keeping
        /// any id that is already set.
        /// </summary>
        protected virtual void Reset()
        {
            if (string.IsNullOrEmpty(_id))
            {
                _id = "Visuals Volume";
            }
        }

        /// <summary>
        /// Builds the whole list. With no volume, it returns the list without adding any volume
        /// entries. With a volume but no profile, only the mode, weight and priority entries are
        /// added.
        /// </summary>
        protected override List<Controllable> InitControllables()
        {      
            if (volume != null)
            {
                // Display-only snapshot of whether the volume is global or local, taken once at
                // build time. It is excluded from store and restore, kept locked and never
                // interactable, so it has no change listener.
                ParamString volumeModeParam = new ParamString(this, "volumeMode", "Volume", "Volume Mode",
                    volume.isGlobal ? "Global" : "Local");
                volumeModeParam.isStorable = false;
                volumeModeParam.isRestorable = false;
                volumeModeParam.SetAlwaysLocked();
                volumeModeParam.SetNeverInteractable();
                controllables.Add(volumeModeParam);

                // Weight is constrained to 0 to 1, and the listener writes each change straight to
                // volume.weight.
                ParamFloat volumeWeightParam = new ParamFloat(this, "volumeWeight", "Volume", "Volume Weight",
                    volume.weight);
                volumeWeightParam.Min = 0;
                volumeWeightParam.Max = 1;
                volumeWeightParam.Constrained = true;
                volumeWeightParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    volume.weight = param.Value;
                });
                controllables.Add(volumeWeightParam);

                // Priority gets a range of -10 to 10; its listener writes changes back to
                // volume.priority.
                ParamFloat volumePriorityParam = new ParamFloat(this, "volumePriority", "Volume",
                    "Volume Priority", volume.priority);
                volumePriorityParam.Min = -10;
                volumePriorityParam.Max = 10;
                volumePriorityParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    volume.priority = param.Value;
                });
                controllables.Add(volumePriorityParam);

                // The profile is read once here and passed to every builder, so all groups bind to
                // the same profile instance.
                VolumeProfile profile = volume.profile;
                if (profile != null)
                {
                    CreateExposureControllables(profile);
                    CreateFogControllables(profile);
                    CreateIndirectLightingControllerControllables(profile);
                    CreateVisualEnvironmentControllables(profile);
                    CreateContactShadowsControllables(profile);
                    CreateDirectionalShadowsControllables(profile);
                    CreateMicroShadowsControllables(profile);
                    CreateBloomControllables(profile);
                    CreateChannelMixerControllables(profile);
                    CreateChromaticAberrationControllables(profile);
                    CreateColorAdjustmentsControllables(profile);
                    CreateDepthOfFieldControllables(profile);
                    CreateFilmGrainControllables(profile);                    
                    CreateLensDistortionControllables(profile);                    
                    CreateSplitToningControllables(profile);
                    CreateToneMappingControllables(profile);
                    CreateVignetteControllables(profile);
                    CreateWhiteBalanceControllables(profile);
                }
            }

            // The returned list is the shared field, not a copy.
            return controllables;
        }

        /// <summary>
        /// The awakeCalled guard stops a repeated Awake from running the setup again.
        /// </summary>
        public override void Awake()
        {
            if (!awakeCalled)
            {
                // Falls back to a Volume on the same GameObject, and does so before base.Awake
                // runs. If none is found, volume stays null and InitControllables adds nothing.
                if (volume == null)
                    volume = GetComponent<Volume>();

                base.Awake();
            }
        }
        #endregion
    }
}
