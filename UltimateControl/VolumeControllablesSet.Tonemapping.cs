/*
 * Exposes the tone mapping settings of an HDRP volume profile as controllables, and keeps the tone
 * mapping and vignette controls shown or hidden to match the component they edit.
 * CreateToneMappingControllables builds one controllable per Tonemapping setting, adds each to the
 * shared controllables list, and wires listeners that write changes straight back to that
 * component. Mode changes go through OnTonemappingModeChanged, which updates the component and
 * then calls SyncToneMappingVisibility. The vignette methods follow the same pattern: a mode
 * handler writes the mode and then re-syncs visibility. The sync methods read volume.profile,
 * while the creation listeners write to the component taken from the profile argument, so
 * visibility follows those writes only when both are the same profile.
 */
using System.Collections.Generic;
using UltimateCore;
using UltimateSkin;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace UltimateControl {

    public partial class VolumeControllablesSet : ControllablesSet {

        /// <summary>
        /// Sets visibility from the component's active flag and mode. For example, active with mode
        /// Custom shows the reset action, the mode chooser and the six curve controls, and hides
        /// Use Full ACES and the notice. Mode External shows only the reset action, the mode
        /// chooser and the notice. Inactive hides all of these, including the reset action, but
        /// toneMappingActiveParam is never touched here, so the Active toggle stays visible.
        /// Nothing changes if the profile has no Tonemapping component.
        /// </summary>
        protected virtual void SyncToneMappingVisibility() {
            if (volume.profile.TryGet(out Tonemapping tonemapping)) {
                setAllToneMappingParamsToDefault.Visible = tonemapping.active;
                toneMappingModeParam.Visible = tonemapping.active;
                // The notice appears only for External mode, the one mode that has no controls of
                // its own here.
                toneMappingModeNotYetSupportedParam.Visible = tonemapping.active && tonemapping.mode.value == TonemappingMode.External;
                useFullAcesParam.Visible = tonemapping.active && tonemapping.mode.value == TonemappingMode.ACES;
                toeStrengthParam.Visible = tonemapping.active && tonemapping.mode.value == TonemappingMode.Custom;
                toeLengthParam.Visible = tonemapping.active && tonemapping.mode.value == TonemappingMode.Custom;
                shoulderStrengthParam.Visible = tonemapping.active && tonemapping.mode.value == TonemappingMode.Custom;
                shoulderLengthParam.Visible = tonemapping.active && tonemapping.mode.value == TonemappingMode.Custom;
                shoulderAngleParam.Visible = tonemapping.active && tonemapping.mode.value == TonemappingMode.Custom;
                gammaParam.Visible = tonemapping.active && tonemapping.mode.value == TonemappingMode.Custom;
            }
        }

        /// <summary>
        /// The chooser's strings come from Enum.GetValues in CreateToneMappingControllables, so
        /// each option parses back to its enum member. Only mode.value is written; its
        /// overrideState is changed solely through the chooser's override listener.
        /// </summary>
        protected virtual void OnTonemappingModeChanged(ParamStringChooser param) {
            if (volume.profile.TryGet(out Tonemapping tonemapping)) {
                // Enum.Parse is case-sensitive and throws ArgumentException for a string that
                // names no TonemappingMode member.
                tonemapping.mode.value = (TonemappingMode)System.Enum.Parse(typeof(TonemappingMode), param.Value);
                // The notice text is rebuilt for every mode, even when it is hidden. For example,
                // choosing External gives "Tone Mapping Mode External Not Yet Supported".
                toneMappingModeNotYetSupportedParam.Value = "Tone Mapping Mode " + tonemapping.mode.value.ToString() + " Not Yet Supported";
                // Called last, so visibility reflects the mode that was just written.
                SyncToneMappingVisibility();
            }
        }

        /// <summary>
        /// Does nothing if the profile has no Tonemapping component. Each block below creates a
        /// controllable from the component's current value and override state, attaches listeners
        /// that copy changes back, and adds it to controllables. The Visible values set during
        /// creation depend only on mode; the SyncToneMappingVisibility call at the end also applies
        /// the active flag.
        /// </summary>
        protected virtual void CreateToneMappingControllables(VolumeProfile volumeProfile) {
            if (volumeProfile.TryGet(out Tonemapping toneMapping)) {

                // @/volume/toneMapping/toneMappingActive

                toneMappingActiveParam = new ParamBool(this, "toneMappingActive", "Volume", "Active", toneMapping.active, "Post Process/Tone Mapping");
                // Turning the component on or off changes which controls should show, so
                // visibility is re-synced after the write.
                toneMappingActiveParam.OnValueChanged.AddListener(delegate (ParamBool param) {
                    toneMapping.active = param.Value;
                    SyncToneMappingVisibility();
                });
                controllables.Add(toneMappingActiveParam);

                // @/volume/toneMapping/setAllToneMappingParamsToDefault

                setAllToneMappingParamsToDefault = new Action(this, "setAllToneMappingParamsToDefault", "Volume", "Set All To Default", "Post Process/Tone Mapping");
                // The handler named SetAllToneMappingParamsToDefault receives the triggering
                // Action, matching the shape of SetAllVignetteParamsToDefault below.
                setAllToneMappingParamsToDefault.OnTriggered.AddListener(SetAllToneMappingParamsToDefault);
                controllables.Add(setAllToneMappingParamsToDefault);

                // @/volume/toneMapping/toneMappingMode

                TonemappingModeParameter tonemappingModeParameter = toneMapping.mode;
                // Every TonemappingMode member becomes an option by its ToString name, which is
                // the same text OnTonemappingModeChanged parses.
                List<string> modes = new List<string>();
                foreach (TonemappingMode mode in System.Enum.GetValues(typeof(TonemappingMode))) {
                    modes.Add(mode.ToString());
                }
                toneMappingModeParam = new ParamStringChooserOverride(this, "toneMappingMode", "Volume", "Mode", tonemappingModeParameter.value.ToString(), modes, "Post Process/Tone Mapping");
                // The profile's current override state is both the default and the starting state,
                // so resetting to default restores the state the profile had when this ran.
                toneMappingModeParam.DefaultOverrideEnabled = tonemappingModeParameter.overrideState;
                toneMappingModeParam.OverrideEnabled = tonemappingModeParameter.overrideState;
                // Override listeners write only overrideState and value listeners write only
                // value, so switching the override off keeps the last value.
                toneMappingModeParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    tonemappingModeParameter.overrideState = param.OverrideEnabled;
                });
                toneMappingModeParam.OnValueChanged.AddListener(OnTonemappingModeChanged);
                controllables.Add(toneMappingModeParam);

                // @/volume/toneMapping/toneMappingModeNotYetSupported

                toneMappingModeNotYetSupportedParam = new ParamString(this, "toneMappingModeNotYetSupported", "Volume", "Not Yet Supported", "Tone Mapping Mode " + tonemappingModeParameter.value.ToString() + " Not Yet Supported", "Post Process/Tone Mapping");
                // The mode chooser's value listener rewrites this text, so it always names the
                // current mode.
                toneMappingModeNotYetSupportedParam.Visible = tonemappingModeParameter.value == TonemappingMode.External;
                toneMappingModeNotYetSupportedParam.requestMultiLineUI = true;
                // Display-only text: both storage flags are cleared, and it is locked and
                // non-interactable, so users read it but never edit it.
                toneMappingModeNotYetSupportedParam.isStorable = false;
                toneMappingModeNotYetSupportedParam.isRestorable = false;
                toneMappingModeNotYetSupportedParam.SetAlwaysLocked();
                toneMappingModeNotYetSupportedParam.SetNeverInteractable();
                controllables.Add(toneMappingModeNotYetSupportedParam);

                // @/volume/toneMapping/useFullAces

                var useFullAcesParameter = toneMapping.useFullACES;
                // Shown only in ACES mode, per SyncToneMappingVisibility.
                useFullAcesParam = new ParamBoolOverride(this, "useFullAces", "Volume", "Use Full ACES", useFullAcesParameter.value, "Post Process/Tone Mapping");
                useFullAcesParam.DefaultOverrideEnabled = useFullAcesParameter.overrideState;
                useFullAcesParam.OverrideEnabled = useFullAcesParameter.overrideState;
                useFullAcesParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    useFullAcesParameter.overrideState = param.OverrideEnabled;
                });
                useFullAcesParam.Visible = tonemappingModeParameter.value == TonemappingMode.ACES;
                useFullAcesParam.OnValueChanged.AddListener(delegate (ParamBool param) {
                    toneMapping.useFullACES.value = param.Value;
                });
                controllables.Add(useFullAcesParam);

                // @/volume/toneMapping/toeStrength

                var toeStrengthParameter = toneMapping.toeStrength;
                toeStrengthParam = new ParamFloatOverride(this, "toeStrength", "Volume", "Toe Strength", toeStrengthParameter.value, 2, "Post Process/Tone Mapping");
                toeStrengthParam.DefaultOverrideEnabled = toeStrengthParameter.overrideState;
                toeStrengthParam.OverrideEnabled = toeStrengthParameter.overrideState;
                toeStrengthParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    toeStrengthParameter.overrideState = param.OverrideEnabled;
                });
                // Bounds come from the HDRP clamped parameter, and Constrained keeps input within
                // them, so the UI cannot produce a value the parameter would clamp.
                toeStrengthParam.Min = toeStrengthParameter.min;
                toeStrengthParam.Max = toeStrengthParameter.max;
                toeStrengthParam.Constrained = true;
                toeStrengthParam.Visible = tonemappingModeParameter.value == TonemappingMode.Custom;
                toeStrengthParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    toneMapping.toeStrength.value = param.Value;
                });
                controllables.Add(toeStrengthParam);

                // @/volume/toneMapping/toeLength

                var toeLengthParameter = toneMapping.toeLength;
                toeLengthParam = new ParamFloatOverride(this, "toeLength", "Volume", "Toe Length", toeLengthParameter.value, 2, "Post Process/Tone Mapping");
                toeLengthParam.DefaultOverrideEnabled = toeLengthParameter.overrideState;
                toeLengthParam.OverrideEnabled = toeLengthParameter.overrideState;
                toeLengthParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    toeLengthParameter.overrideState = param.OverrideEnabled;
                });
                toeLengthParam.Min = toeLengthParameter.min;
                toeLengthParam.Max = toeLengthParameter.max;
                toeLengthParam.Constrained = true;
                toeLengthParam.Visible = tonemappingModeParameter.value == TonemappingMode.Custom;
                toeLengthParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    toneMapping.toeLength.value = param.Value;
                });
                controllables.Add(toeLengthParam);

                // @/volume/toneMapping/shoulderStrength

                ClampedFloatParameter shoulderStrengthParameter = toneMapping.shoulderStrength;
                shoulderStrengthParam = new ParamFloatOverride(this, "shoulderStrength", "Volume", "Shoulder Strength", shoulderStrengthParameter.value, 2, "Post Process/Tone Mapping");
                shoulderStrengthParam.DefaultOverrideEnabled = shoulderStrengthParameter.overrideState;
                shoulderStrengthParam.OverrideEnabled = shoulderStrengthParameter.overrideState;
                shoulderStrengthParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    shoulderStrengthParameter.overrideState = param.OverrideEnabled;
                });
                shoulderStrengthParam.Min = shoulderStrengthParameter.min;
                shoulderStrengthParam.Max = shoulderStrengthParameter.max;
                shoulderStrengthParam.Constrained = true;
                shoulderStrengthParam.Visible = tonemappingModeParameter.value == TonemappingMode.Custom;
                shoulderStrengthParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    toneMapping.shoulderStrength.value = param.Value;
                });
                controllables.Add(shoulderStrengthParam);

                // @/volume/toneMapping/shoulderLength

                MinFloatParameter shoulderLengthParameter = toneMapping.shoulderLength;
                shoulderLengthParam = new ParamFloatOverride(this, "shoulderLength", "Volume", "Shoulder Length", shoulderLengthParameter.value, 2, "Post Process/Tone Mapping");
                shoulderLengthParam.DefaultOverrideEnabled = shoulderLengthParameter.overrideState;
                shoulderLengthParam.OverrideEnabled = shoulderLengthParameter.overrideState;
                shoulderLengthParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    shoulderLengthParameter.overrideState = param.OverrideEnabled;
                });
                // MinFloatParameter has only a lower bound, so a fixed maximum of 5 is supplied
                // here to give the constrained control a finite range.
                shoulderLengthParam.Min = shoulderLengthParameter.min;
                shoulderLengthParam.Max = 5f;
                shoulderLengthParam.Constrained = true;
                shoulderLengthParam.Visible = tonemappingModeParameter.value == TonemappingMode.Custom;
                shoulderLengthParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    toneMapping.shoulderLength.value = param.Value;
                });
                controllables.Add(shoulderLengthParam);

                // @/volume/toneMapping/shoulderAngle

                ClampedFloatParameter shoulderAngleParameter = toneMapping.shoulderAngle;
                shoulderAngleParam = new ParamFloatOverride(this, "shoulderAngle", "Volume", "Shoulder Angle", shoulderAngleParameter.value, 2, "Post Process/Tone Mapping");
                shoulderAngleParam.DefaultOverrideEnabled = shoulderAngleParameter.overrideState;
                shoulderAngleParam.OverrideEnabled = shoulderAngleParameter.overrideState;
                shoulderAngleParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    shoulderAngleParameter.overrideState = param.OverrideEnabled;
                });
                shoulderAngleParam.Min = shoulderAngleParameter.min;
                shoulderAngleParam.Max = shoulderAngleParameter.max;
                shoulderAngleParam.Constrained = true;
                shoulderAngleParam.Visible = tonemappingModeParameter.value == TonemappingMode.Custom;
                shoulderAngleParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    toneMapping.shoulderAngle.value = param.Value;
                });
                controllables.Add(shoulderAngleParam);

                // @/volume/toneMapping/gamma

                MinFloatParameter gammaParameter = toneMapping.gamma;
                gammaParam = new ParamFloatOverride(this, "gamma", "Volume", "Gamma", gammaParameter.value, 2, "Post Process/Tone Mapping");
                gammaParam.DefaultOverrideEnabled = gammaParameter.overrideState;
                gammaParam.OverrideEnabled = gammaParameter.overrideState;
                gammaParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    gammaParameter.overrideState = param.OverrideEnabled;
                });
                // Same as shoulder length: the lower bound comes from the MinFloatParameter, and
                // the upper bound is fixed at 5.
                gammaParam.Min = gammaParameter.min;
                gammaParam.Max = 5f;
                gammaParam.Constrained = true;
                gammaParam.Visible = tonemappingModeParameter.value == TonemappingMode.Custom;
                gammaParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    toneMapping.gamma.value = param.Value;
                });
                controllables.Add(gammaParam);

                // End

                SyncToneMappingVisibility();

            }

        }

        /// <summary>
        /// Resets each vignette controllable listed here to its stored default value, one by one in
        /// the order shown.
        /// </summary>
        protected virtual void SetAllVignetteParamsToDefault(Action action) {
            vignetteModeParam.SetValueToDefault();
            vignetteColorParam.SetValueToDefault();
            overrideVignetteCenterParam.SetValueToDefault();
            vignetteCenterXParam.SetValueToDefault();
            vignetteCenterYParam.SetValueToDefault();
            vignetteIntensityParam.SetValueToDefault();
            vignetteSmoothnessParam.SetValueToDefault();
            vignetteRoundnessParam.SetValueToDefault();
            vignetteRoundedParam.SetValueToDefault();
            vignetteMaskParam.SetValueToDefault();
            vignetteOpacityParam.SetValueToDefault();
        }

        /// <summary>
        /// Mode decides which group shows, and active gates all of them. For example, active and
        /// Procedural with center.overrideState false shows the center override toggle but hides
        /// center X and Y. Masked shows only mask and opacity beside the reset action, mode and
        /// color. Color stays visible in every mode while the component is active.
        /// </summary>
        protected virtual void SyncVignetteVisibility() {
            if (volume.profile.TryGet(out Vignette vignette)) {
                setAllVignetteParamsToDefault.Visible = vignette.active;
                vignetteModeParam.Visible = vignette.active;
                vignetteColorParam.Visible = vignette.active;
                overrideVignetteCenterParam.Visible = vignette.mode.value == VignetteMode.Procedural && vignette.active;
                // Center X and Y also depend on the center parameter's overrideState, so they
                // appear only while the center is overridden.
                vignetteCenterXParam.Visible = vignette.mode.value == VignetteMode.Procedural && vignette.active && vignette.center.overrideState;
                vignetteCenterYParam.Visible = vignette.mode.value == VignetteMode.Procedural && vignette.active && vignette.center.overrideState;
                vignetteIntensityParam.Visible = vignette.mode.value == VignetteMode.Procedural && vignette.active;
                vignetteSmoothnessParam.Visible = vignette.mode.value == VignetteMode.Procedural && vignette.active;
                vignetteRoundnessParam.Visible = vignette.mode.value == VignetteMode.Procedural && vignette.active;
                vignetteRoundedParam.Visible = vignette.mode.value == VignetteMode.Procedural && vignette.active;
                vignetteMaskParam.Visible = vignette.mode.value == VignetteMode.Masked && vignette.active;
                vignetteOpacityParam.Visible = vignette.mode.value == VignetteMode.Masked && vignette.active;
            }
        }

        /// <summary>
        /// Mirrors OnTonemappingModeChanged: the chooser string is parsed back to the enum and
        /// written, then visibility is re-synced. Nothing happens if the profile has no Vignette
        /// component.
        /// </summary>
        protected virtual void OnVignetteModeChanged(ParamStringChooser param) {
            if (volume.profile.TryGet(out Vignette vignette)) {
                // Throws ArgumentException if the string names no VignetteMode member, since
                // Enum.Parse is case-sensitive.
                vignette.mode.value = (VignetteMode)System.Enum.Parse(typeof(VignetteMode), param.Value);
                SyncVignetteVisibility();
            }
        }

    }

}
