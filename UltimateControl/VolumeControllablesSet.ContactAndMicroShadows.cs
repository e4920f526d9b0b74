/*
 * Builds runtime controls that mirror the HDRP Contact Shadows and Micro Shadows overrides of a
 * volume profile, and decides which Directional Shadows controls are shown. Each creator looks up
 * its component in the profile and makes an Active toggle, a Set All To Default action and one
 * override-aware control per volume parameter, all seeded from the profile's current values and
 * override flags and appended to the shared controllables list. Listeners on each control write
 * changes straight back into the component, so the profile is edited live. The visibility sync
 * methods read the component's active flag and need the section's controls to exist already, so
 * the creators call them last.
 */
using UltimateCore;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace UltimateControl
{
    public partial class VolumeControllablesSet : ControllablesSet
    {
        #region Contact Shadows

        /// <summary>
        /// When the profile has no ContactShadows component, nothing is created and every contact
        /// shadow field stays unassigned. Otherwise the controls are added in the order Active,
        /// reset action, Enabled, Length, Distance Scale Factor, Min Distance, Max Distance, Fade
        /// In Distance, Fade Out Distance, Opacity, Bias, Thickness.
        /// </summary>
        protected virtual void CreateContactShadowsControllables(VolumeProfile volumeProfile) {
            // TryGet hands back the component held by the profile itself, so every lambda below
            // captures that live instance and edits the profile rather than a copy.
            if (volumeProfile.TryGet(out ContactShadows contactShadows)) {
                contactShadowsActiveParam = new ParamBool(this, "contactShadowsActive", "Volume", "Active", contactShadows.active,
                    "Shadowing/Contact Shadows");
                // Toggling Active flips the whole component on or off in the profile, then re-runs
                // the visibility sync so the dependent controls follow the new state.
                contactShadowsActiveParam.OnValueChanged.AddListener(delegate (ParamBool param) {
                    contactShadows.active = param.Value;
                    SyncContactShadowsVisibility();
                });
                controllables.Add(contactShadowsActiveParam);
                
                // The reset action is registered here but its handler is only wired to the trigger
                // event; nothing is reset at creation time.
                setAllContactShadowsParamsToDefault = new Action(this, "setAllContactShadowsParamsToDefault", "Volume", "Set All To Default",
                    "Shadowing/Contact Shadows");
                setAllContactShadowsParamsToDefault.OnTriggered.AddListener(SetAllContactShadowsParamsToDefault);
                controllables.Add(setAllContactShadowsParamsToDefault);
                
                // The BoolParameter is held in a local so the override listener can write back to
                // that same parameter object after this method returns.
                BoolParameter contactShadowsEnabledParameter = contactShadows.enable;
                contactShadowsEnabledParam = new ParamBoolOverride(this, "contactShadowsEnabled", "Volume", "Enabled", contactShadowsEnabledParameter.value,
                    "Shadowing/Contact Shadows");
                // The profile's override flag is stored both as the default and as the current
                // state, so the control starts out matching the profile's override checkbox. HDRP
                // only blends a parameter's value from this volume while its overrideState is
                // true.
                contactShadowsEnabledParam.DefaultOverrideEnabled = contactShadowsEnabledParameter.overrideState;
                contactShadowsEnabledParam.OverrideEnabled = contactShadowsEnabledParameter.overrideState;
                // Turning the override on or off in the control is pushed to the parameter's
                // overrideState, which is separate from its value and is set by its own event.
                contactShadowsEnabledParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    contactShadowsEnabledParameter.overrideState = param.OverrideEnabled;
                });
                // Value changes go to the parameter's value only; they do not switch the override
                // on, so a changed value has no effect while the override is off.
                contactShadowsEnabledParam.OnValueChanged.AddListener(delegate (ParamBool param) {
                    contactShadows.enable.value = param.Value;
                });
                controllables.Add(contactShadowsEnabledParam);
                
                // Same pattern as Enabled, with a float control. For ClampedFloatParameter the
                // control's limits are copied from the parameter's own min and max below.
                ClampedFloatParameter contactShadowsLengthParameter = contactShadows.length;
                contactShadowsLengthParam = new ParamFloatOverride(this, "contactShadowsLength", "Volume", "Length", contactShadowsLengthParameter.value,
                    2,
                    "Shadowing/Contact Shadows");
                contactShadowsLengthParam.DefaultOverrideEnabled = contactShadowsLengthParameter.overrideState;
                contactShadowsLengthParam.OverrideEnabled = contactShadowsLengthParameter.overrideState;
                contactShadowsLengthParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    contactShadowsLengthParameter.overrideState = param.OverrideEnabled;
                });
                // Reading min and max from the ClampedFloatParameter keeps the control's range the
                // same as the range HDRP enforces on the parameter.
                contactShadowsLengthParam.Min = contactShadowsLengthParameter.min;
                contactShadowsLengthParam.Max = contactShadowsLengthParameter.max;
                // Constrained is set after Min and Max, so the bounds are already in place when
                // the control starts using them.
                contactShadowsLengthParam.Constrained = true;
                contactShadowsLengthParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    contactShadows.length.value = param.Value;
                });
                controllables.Add(contactShadowsLengthParam);
                
                ClampedFloatParameter contactShadowsDistanceScaleFactorParameter = contactShadows.distanceScaleFactor;
                contactShadowsDistanceScaleFactorParam = new ParamFloatOverride(this, "contactShadowsDistanceScaleFactor", "Volume", "Distance Scale Factor", contactShadowsDistanceScaleFactorParameter.value,
                    2,
                    "Shadowing/Contact Shadows");
                contactShadowsDistanceScaleFactorParam.DefaultOverrideEnabled = contactShadowsDistanceScaleFactorParameter.overrideState;
                contactShadowsDistanceScaleFactorParam.OverrideEnabled = contactShadowsDistanceScaleFactorParameter.overrideState;
                contactShadowsDistanceScaleFactorParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    contactShadowsDistanceScaleFactorParameter.overrideState = param.OverrideEnabled;
                });
                contactShadowsDistanceScaleFactorParam.Min = contactShadowsDistanceScaleFactorParameter.min;
                contactShadowsDistanceScaleFactorParam.Max = contactShadowsDistanceScaleFactorParameter.max;
                contactShadowsDistanceScaleFactorParam.Constrained = true;
                contactShadowsDistanceScaleFactorParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    contactShadows.distanceScaleFactor.value = param.Value;
                });
                controllables.Add(contactShadowsDistanceScaleFactorParam);
                
                // MinFloatParameter only carries a lower bound, so the control takes its minimum
                // from the parameter and gets a fixed upper limit.
                MinFloatParameter contactShadowsMinDistanceParameter = contactShadows.minDistance;
                contactShadowsMinDistanceParam = new ParamFloatOverride(this, "contactShadowsMinDistance", "Volume", "Min Distance", contactShadowsMinDistanceParameter.value,
                    2,
                    "Shadowing/Contact Shadows");
                contactShadowsMinDistanceParam.DefaultOverrideEnabled = contactShadowsMinDistanceParameter.overrideState;
                contactShadowsMinDistanceParam.OverrideEnabled = contactShadowsMinDistanceParameter.overrideState;
                contactShadowsMinDistanceParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    contactShadowsMinDistanceParameter.overrideState = param.OverrideEnabled;
                });
                contactShadowsMinDistanceParam.Min = contactShadowsMinDistanceParameter.min;
                // Fixed upper limit of 5 for Min Distance, since the parameter offers no max to
                // copy.
                contactShadowsMinDistanceParam.Max = 5f;
                contactShadowsMinDistanceParam.Constrained = true;
                contactShadowsMinDistanceParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    contactShadows.minDistance.value = param.Value;
                });
                controllables.Add(contactShadowsMinDistanceParam);

                MinFloatParameter contactShadowsMaxDistanceParameter = contactShadows.maxDistance;
                contactShadowsMaxDistanceParam = new ParamFloatOverride(this, "contactShadowsMaxDistance", "Volume", "Max Distance", contactShadowsMaxDistanceParameter.value,
                    2,
                    "Shadowing/Contact Shadows");
                contactShadowsMaxDistanceParam.DefaultOverrideEnabled = contactShadowsMaxDistanceParameter.overrideState;
                contactShadowsMaxDistanceParam.OverrideEnabled = contactShadowsMaxDistanceParameter.overrideState;
                contactShadowsMaxDistanceParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    contactShadowsMaxDistanceParameter.overrideState = param.OverrideEnabled;
                });
                contactShadowsMaxDistanceParam.Min = contactShadowsMaxDistanceParameter.min;
                // Fixed upper limit of 100 for Max Distance, taken from the code and not from the
                // parameter.
                contactShadowsMaxDistanceParam.Max = 100f;
                contactShadowsMaxDistanceParam.Constrained = true;
                contactShadowsMaxDistanceParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    contactShadows.maxDistance.value = param.Value;
                });
                controllables.Add(contactShadowsMaxDistanceParam);

                MinFloatParameter contactShadowsFadeInDistanceParameter = contactShadows.fadeInDistance;
                contactShadowsFadeInDistanceParam = new ParamFloatOverride(this, "contactShadowsFadeInDistance", "Volume", "Fade In Distance", contactShadowsFadeInDistanceParameter.value,
                    2,
                    "Shadowing/Contact Shadows");
                contactShadowsFadeInDistanceParam.DefaultOverrideEnabled = contactShadowsFadeInDistanceParameter.overrideState;
                contactShadowsFadeInDistanceParam.OverrideEnabled = contactShadowsFadeInDistanceParameter.overrideState;
                contactShadowsFadeInDistanceParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    contactShadowsFadeInDistanceParameter.overrideState = param.OverrideEnabled;
                });
                contactShadowsFadeInDistanceParam.Min = contactShadowsFadeInDistanceParameter.min;
                // Fixed upper limit of 10 for Fade In Distance.
                contactShadowsFadeInDistanceParam.Max = 10f;
                contactShadowsFadeInDistanceParam.Constrained = true;
                contactShadowsFadeInDistanceParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    contactShadows.fadeInDistance.value = param.Value;
                });
                controllables.Add(contactShadowsFadeInDistanceParam);
                
                // The control is named Fade Out Distance but is bound to the component's
                // fadeDistance parameter, both when reading the initial value and when writing
                // changes back.
                MinFloatParameter contactShadowsFadeOutDistanceParameter = contactShadows.fadeDistance;
                contactShadowsFadeOutDistanceParam = new ParamFloatOverride(this, "contactShadowsFadeOutDistance", "Volume", "Fade Out Distance", contactShadowsFadeOutDistanceParameter.value,
                    2,
                    "Shadowing/Contact Shadows");
                contactShadowsFadeOutDistanceParam.DefaultOverrideEnabled = contactShadowsFadeOutDistanceParameter.overrideState;
                contactShadowsFadeOutDistanceParam.OverrideEnabled = contactShadowsFadeOutDistanceParameter.overrideState;
                contactShadowsFadeOutDistanceParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    contactShadowsFadeOutDistanceParameter.overrideState = param.OverrideEnabled;
                });
                contactShadowsFadeOutDistanceParam.Min = contactShadowsFadeOutDistanceParameter.min;
                // Fixed upper limit of 100 for Fade Out Distance.
                contactShadowsFadeOutDistanceParam.Max = 100f;
                contactShadowsFadeOutDistanceParam.Constrained = true;
                contactShadowsFadeOutDistanceParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    contactShadows.fadeDistance.value = param.Value;
                });
                controllables.Add(contactShadowsFadeOutDistanceParam);
                
                ClampedFloatParameter contactShadowsOpacityParameter = contactShadows.opacity;
                contactShadowsOpacityParam = new ParamFloatOverride(this, "contactShadowsOpacity", "Volume", "Opacity", contactShadowsOpacityParameter.value,
                    2,
                    "Shadowing/Contact Shadows");
                contactShadowsOpacityParam.DefaultOverrideEnabled = contactShadowsOpacityParameter.overrideState;
                contactShadowsOpacityParam.OverrideEnabled = contactShadowsOpacityParameter.overrideState;
                contactShadowsOpacityParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    contactShadowsOpacityParameter.overrideState = param.OverrideEnabled;
                });
                contactShadowsOpacityParam.Min = contactShadowsOpacityParameter.min;
                contactShadowsOpacityParam.Max = contactShadowsOpacityParameter.max;
                contactShadowsOpacityParam.Constrained = true;
                contactShadowsOpacityParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    contactShadows.opacity.value = param.Value;
                });
                controllables.Add(contactShadowsOpacityParam);

                // The Bias control reads and writes the component's rayBias parameter.
                ClampedFloatParameter contactShadowsBiasParameter = contactShadows.rayBias;
                contactShadowsBiasParam = new ParamFloatOverride(this, "contactShadowsBias", "Volume", "Bias", contactShadowsBiasParameter.value,
                    2,
                    "Shadowing/Contact Shadows");
                contactShadowsBiasParam.DefaultOverrideEnabled = contactShadowsBiasParameter.overrideState;
                contactShadowsBiasParam.OverrideEnabled = contactShadowsBiasParameter.overrideState;
                contactShadowsBiasParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    contactShadowsBiasParameter.overrideState = param.OverrideEnabled;
                });
                contactShadowsBiasParam.Min = contactShadowsBiasParameter.min;
                contactShadowsBiasParam.Max = contactShadowsBiasParameter.max;
                contactShadowsBiasParam.Constrained = true;
                contactShadowsBiasParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    contactShadows.rayBias.value = param.Value;
                });
                controllables.Add(contactShadowsBiasParam);
                
                // The Thickness control reads and writes the component's thicknessScale parameter.
                ClampedFloatParameter contactShadowsThicknessParameter = contactShadows.thicknessScale;
                contactShadowsThicknessParam = new ParamFloatOverride(this, "contactShadowsThickness", "Volume", "Thickness", contactShadowsThicknessParameter.value,
                    2,
                    "Shadowing/Contact Shadows");
                contactShadowsThicknessParam.DefaultOverrideEnabled = contactShadowsThicknessParameter.overrideState;
                contactShadowsThicknessParam.OverrideEnabled = contactShadowsThicknessParameter.overrideState;
                contactShadowsThicknessParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    contactShadowsThicknessParameter.overrideState = param.OverrideEnabled;
                });
                contactShadowsThicknessParam.Min = contactShadowsThicknessParameter.min;
                contactShadowsThicknessParam.Max = contactShadowsThicknessParameter.max;
                contactShadowsThicknessParam.Constrained = true;
                contactShadowsThicknessParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    contactShadows.thicknessScale.value = param.Value;
                });
                controllables.Add(contactShadowsThicknessParam);
                
                // Runs only after every contact shadow control has been assigned, so the sync can
                // show or hide all of them from the component's current active flag.
                SyncContactShadowsVisibility();
            }
        }
        
        #endregion

        #region Micro Shadows

        /// <summary>
        /// Resets the two value controls of the Micro Shadows section. The Active toggle is left as
        /// it is, so a reset never switches the component on or off.
        /// </summary>
        protected virtual void SetAllMicroShadowsParamsToDefault(Action action) {
            microShadowsEnabledParam.SetValueToDefault();
            microShadowsOpacityParam.SetValueToDefault();
        }

        /// <summary>
        /// Looks the component up again through volume.profile instead of taking it as an argument.
        /// If that profile has no MicroShadowing component, no control's visibility changes.
        /// </summary>
        protected virtual void SyncMicroShadowsVisibility() {
            if (volume.profile.TryGet(out MicroShadowing microShadows)) {
                // The reset action and both value controls follow the component's active flag. The
                // Active toggle is not hidden here, so the section can always be switched back on.
                setAllMicroShadowsParamsToDefault.Visible = microShadows.active;
                microShadowsEnabledParam.Visible = microShadows.active;
                microShadowsOpacityParam.Visible = microShadows.active;
            }
        }
        
        /// <summary>
        /// Same structure as the contact shadow creator, with just the Enabled and Opacity
        /// parameters. When the profile has no MicroShadowing component, nothing is created.
        /// </summary>
        protected virtual void CreateMicroShadowsControllables(VolumeProfile volumeProfile) {
            if (volumeProfile.TryGet(out MicroShadowing microShadows)) {
                microShadowsActiveParam = new ParamBool(this, "microShadowsActive", "Volume", "Active", microShadows.active,
                    "Shadowing/Micro Shadows");
                // Writes the new active state to the component before syncing, because the sync
                // reads microShadows.active to decide visibility.
                microShadowsActiveParam.OnValueChanged.AddListener(delegate (ParamBool param) {
                    microShadows.active = param.Value;
                    SyncMicroShadowsVisibility();
                });
                controllables.Add(microShadowsActiveParam);

                // Created before the value controls, but it is only triggered later. By then
                // microShadowsEnabledParam and microShadowsOpacityParam, which its handler resets,
                // have been assigned.
                setAllMicroShadowsParamsToDefault = new Action(this, "setAllMicroShadowsParamsToDefault", "Volume", "Set All To Default",
                    "Shadowing/Micro Shadows");
                setAllMicroShadowsParamsToDefault.OnTriggered.AddListener(SetAllMicroShadowsParamsToDefault);
                controllables.Add(setAllMicroShadowsParamsToDefault);
                
                // Enabled follows the override pattern used for contact shadows: override state
                // and value are kept in step with the profile through separate listeners.
                BoolParameter microShadowsEnabledParameter = microShadows.enable;
                microShadowsEnabledParam = new ParamBoolOverride(this, "microShadowsEnabled", "Volume", "Enabled", microShadowsEnabledParameter.value,
                    "Shadowing/Micro Shadows");
                microShadowsEnabledParam.DefaultOverrideEnabled = microShadowsEnabledParameter.overrideState;
                microShadowsEnabledParam.OverrideEnabled = microShadowsEnabledParameter.overrideState;
                microShadowsEnabledParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    microShadowsEnabledParameter.overrideState = param.OverrideEnabled;
                });
                microShadowsEnabledParam.OnValueChanged.AddListener(delegate (ParamBool param) {
                    microShadows.enable.value = param.Value;
                });
                controllables.Add(microShadowsEnabledParam);
                
                // Opacity takes its range from the ClampedFloatParameter's own min and max, so the
                // control matches the limits HDRP applies.
                ClampedFloatParameter microShadowsOpacityParameter = microShadows.opacity;
                microShadowsOpacityParam = new ParamFloatOverride(this, "microShadowsOpacity", "Volume", "Opacity", microShadowsOpacityParameter.value,
                    2,
                    "Shadowing/Micro Shadows");
                microShadowsOpacityParam.DefaultOverrideEnabled = microShadowsOpacityParameter.overrideState;
                microShadowsOpacityParam.OverrideEnabled = microShadowsOpacityParameter.overrideState;
                microShadowsOpacityParam.OnOverrideEnabledChanged.AddListener(delegate (Param param) {
                    microShadowsOpacityParameter.overrideState = param.OverrideEnabled;
                });
                // Bounds are copied before Constrained is turned on, as in the contact shadow
                // controls.
                microShadowsOpacityParam.Min = microShadowsOpacityParameter.min;
                microShadowsOpacityParam.Max = microShadowsOpacityParameter.max;
                microShadowsOpacityParam.Constrained = true;
                microShadowsOpacityParam.OnValueChanged.AddListener(delegate (ParamFloat param) {
                    microShadows.opacity.value = param.Value;
                });
                controllables.Add(microShadowsOpacityParam);
                
                // Must come last, because SyncMicroShadowsVisibility dereferences
                // setAllMicroShadowsParamsToDefault, microShadowsEnabledParam and
                // microShadowsOpacityParam and would fail on any that were still unassigned.
                SyncMicroShadowsVisibility();
            }
        }
        
        #endregion

        #region Directional Shadows

        /// <summary>
        /// Resets all ten directional shadow controls, including the cascade count. It does not
        /// call SyncDirectionalShadowsVisibility itself, so split and border visibility is not
        /// recomputed here from the restored count.
        /// </summary>
        protected virtual void SetAllDirectionalShadowsParamsToDefault(Action action) {
            directionalShadowsMaxDistanceParam.SetValueToDefault();
            directionalShadowsTransmissionMultiplierParam.SetValueToDefault();
            directionalShadowsCascadeCountParam.SetValueToDefault();
            directionalShadowsCascadeSplit1Param.SetValueToDefault();
            directionalShadowsCascadeSplit2Param.SetValueToDefault();
            directionalShadowsCascadeSplit3Param.SetValueToDefault();
            directionalShadowsCascadeBorder1Param.SetValueToDefault();
            directionalShadowsCascadeBorder2Param.SetValueToDefault();
            directionalShadowsCascadeBorder3Param.SetValueToDefault();
            directionalShadowsCascadeBorder4Param.SetValueToDefault();
        }

        /// <summary>
        /// Does nothing when volume.profile has no HDShadowSettings component. Otherwise the first
        /// four controls follow only the component's active flag, and the split and border controls
        /// also depend on the cascade count.
        /// </summary>
        protected virtual void SyncDirectionalShadowsVisibility() {
            if (volume.profile.TryGet(out HDShadowSettings directionalShadows)) {
                setAllDirectionalShadowsParamsToDefault.Visible = directionalShadows.active;
                directionalShadowsMaxDistanceParam.Visible = directionalShadows.active;
                directionalShadowsTransmissionMultiplierParam.Visible = directionalShadows.active;
                directionalShadowsCascadeCountParam.Visible = directionalShadows.active;
                // Split N is shown only when the count is greater than N. For example, with a
                // count of 2 only Split 1 is visible, and with a count of 4 all three splits are
                // visible.
                directionalShadowsCascadeSplit1Param.Visible = directionalShadows.active && directionalShadowsCascadeCountParam.Value > 1;
                directionalShadowsCascadeSplit2Param.Visible = directionalShadows.active && directionalShadowsCascadeCountParam.Value > 2;
                directionalShadowsCascadeSplit3Param.Visible = directionalShadows.active && directionalShadowsCascadeCountParam.Value > 3;
                // Border 1 is shown whenever the component is active, so there is always one
                // border, even with a single cascade.
                directionalShadowsCascadeBorder1Param.Visible = directionalShadows.active;
                // Border N+1 uses the same test as split N. For example, with a count of 2 Borders
                // 1 and 2 are visible while Borders 3 and 4 are hidden, giving one border per
                // cascade.
                directionalShadowsCascadeBorder2Param.Visible = directionalShadows.active && directionalShadowsCascadeCountParam.Value > 1;
                directionalShadowsCascadeBorder3Param.Visible = directionalShadows.active && directionalShadowsCascadeCountParam.Value > 2;
                directionalShadowsCascadeBorder4Param.Visible = directionalShadows.active && directionalShadowsCascadeCountParam.Value > 3;
            }
        }
        
        #endregion
    }
}
