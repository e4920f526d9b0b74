/*
 * Exposes the Channel Mixer override of an HDRP volume profile as a group of runtime
 * controllables, and keeps chromatic aberration quality and visibility in step with that
 * component. CreateChannelMixerControllables looks the component up once and builds an active
 * flag, a reset action and nine clamped float params. It wires listeners that write each param
 * change straight back to the matching volume parameter. Visibility of the Channel Mixer controls
 * follows the component's active flag, re-read from volume.profile whenever that flag changes. The
 * sync and reset methods dereference the param fields, so they rely on the create step having run
 * and found the component.
 */
using UltimateCore;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace UltimateControl
{
    public partial class VolumeControllablesSet : ControllablesSet
    {
        ////////////
        // METHOD //
        ////////////

        // PARAM SETTER
        
        protected virtual void SetAllChannelMixerParamsToDefault(Action action)
        {
            // Resets the nine mixer weights when the reset action fires through OnTriggered. The
            // action argument is not used, and channelMixerActiveParam is left as it is, so a
            // reset does not switch the effect on or off.
            redOutRedInParam.SetValueToDefault();
            redOutGreenInParam.SetValueToDefault();
            redOutBlueInParam.SetValueToDefault();
            greenOutRedInParam.SetValueToDefault();
            greenOutGreenInParam.SetValueToDefault();
            greenOutBlueInParam.SetValueToDefault();
            blueOutRedInParam.SetValueToDefault();
            blueOutGreenInParam.SetValueToDefault();
            blueOutBlueInParam.SetValueToDefault();
        }

        /// <summary>
        /// Shows or hides the reset action and all nine weights together, according to
        /// channelMixer.active. The active toggle itself is not touched here.
        /// </summary>
        protected virtual void SyncChannelMixerVisibility()
        {
            ChannelMixer channelMixer;
            // Reads from volume.profile, not from a profile passed in. When that profile holds no
            // ChannelMixer, every visibility stays as it was.
            if (volume.profile.TryGet(out channelMixer))
            {
                setAllChannelMixerParamsToDefault.Visible = channelMixer.active;
                
                redOutRedInParam.Visible = channelMixer.active;
                redOutGreenInParam.Visible = channelMixer.active;
                redOutBlueInParam.Visible = channelMixer.active;
                greenOutRedInParam.Visible = channelMixer.active;
                greenOutGreenInParam.Visible = channelMixer.active;
                greenOutBlueInParam.Visible = channelMixer.active;
                blueOutRedInParam.Visible = channelMixer.active;
                blueOutGreenInParam.Visible = channelMixer.active;
                blueOutBlueInParam.Visible = channelMixer.active;
            }
        }

        protected virtual void CreateChannelMixerControllables(VolumeProfile volumeProfile)
        {
            ChannelMixer channelMixer;
            // Nothing is created when the profile has no ChannelMixer, so the Channel Mixer fields
            // keep whatever they held before.
            if (volumeProfile.TryGet(out channelMixer))
            {
                // Channel Mixer - Active
                this.channelMixerActiveParam = new ParamBool(this, "channelMixerActive", "Volume", "Active", channelMixer.active, menuNames: "Post Process/Channel Mixer");
                // The lambda captures this channelMixer instance, so each toggle writes to the
                // component found here. Re-syncing visibility afterwards makes the weights appear
                // or vanish as soon as the effect is turned on or off.
                this.channelMixerActiveParam.OnValueChanged.AddListener(param =>
                {
                    channelMixer.active = param.Value;
                    SyncChannelMixerVisibility();
                });
                this.controllables.Add(this.channelMixerActiveParam);
                
                // Channel Mixer - Set All Params To Default
                this.setAllChannelMixerParamsToDefault = new Action(this, "setAllChannelMixersToDefault", "Volume", "Set All To Default", menuNames: "Post Process/Channel Mixer");
                // The method group is registered directly, so the handler receives the Action that
                // was triggered.
                this.setAllChannelMixerParamsToDefault.OnTriggered.AddListener(SetAllChannelMixerParamsToDefault);
                this.controllables.Add(this.setAllChannelMixerParamsToDefault);

                // Channel Mixer - Red Out Red In
                ClampedFloatParameter redOutRedIn = channelMixer.redOutRedIn;
                // Each weight param starts from the volume parameter's current value. The same
                // pattern repeats below for every output/input pair, differing only in the
                // ClampedFloatParameter it binds.
                this.redOutRedInParam = new ParamFloatOverride(this, "redOutRedIn", "Volume", "Red Out Red In", redOutRedIn.value, 1, "Post Process/Channel Mixer");
                // Both the default and the current override flag are copied from overrideState, so
                // the param opens in the volume's override state and its default matches that
                // state.
                this.redOutRedInParam.DefaultOverrideEnabled = redOutRedIn.overrideState;
                this.redOutRedInParam.OverrideEnabled = redOutRedIn.overrideState;
                // Writes the override toggle back to the volume parameter, which decides whether
                // this weight's value takes part in the volume blend.
                this.redOutRedInParam.OnOverrideEnabledChanged.AddListener(param => redOutRedIn.overrideState = param.OverrideEnabled);
                // Copies the volume parameter's own range, and Constrained is switched on only
                // after both bounds are set.
                this.redOutRedInParam.Min = redOutRedIn.min;
                this.redOutRedInParam.Max = redOutRedIn.max;
                this.redOutRedInParam.Constrained = true;
                // Value changes go straight into redOutRedIn.value. The captured local is the
                // component's own parameter object, so no profile lookup happens per change.
                this.redOutRedInParam.OnValueChanged.AddListener(param => redOutRedIn.value = param.Value);
                this.controllables.Add(this.redOutRedInParam);

                // Channel Mixer - Red Out Green In
                ClampedFloatParameter redOutGreenIn = channelMixer.redOutGreenIn;
                this.redOutGreenInParam = new ParamFloatOverride(this, "redOutGreenIn", "Volume", "Red Out Green In", redOutGreenIn.value, 1, "Post Process/Channel Mixer");
                this.redOutGreenInParam.DefaultOverrideEnabled = redOutGreenIn.overrideState;
                this.redOutGreenInParam.OverrideEnabled = redOutGreenIn.overrideState;
                this.redOutGreenInParam.OnOverrideEnabledChanged.AddListener(param => redOutGreenIn.overrideState = param.OverrideEnabled);
                this.redOutGreenInParam.Min = redOutGreenIn.min;
                this.redOutGreenInParam.Max = redOutGreenIn.max;
                this.redOutGreenInParam.Constrained = true;
                this.redOutGreenInParam.OnValueChanged.AddListener(param => redOutGreenIn.value = param.Value);
                this.controllables.Add(this.redOutGreenInParam);

                // Channel Mixer - Red Out Blue In
                ClampedFloatParameter redOutBlueIn = channelMixer.redOutBlueIn;
                this.redOutBlueInParam = new ParamFloatOverride(this, "redOutBlueIn", "Volume", "Red Out Blue In", redOutBlueIn.value, 1, "Post Process/Channel Mixer");
                this.redOutBlueInParam.DefaultOverrideEnabled = redOutBlueIn.overrideState;
                this.redOutBlueInParam.OverrideEnabled = redOutBlueIn.overrideState;
                this.redOutBlueInParam.OnOverrideEnabledChanged.AddListener(param => redOutBlueIn.overrideState = param.OverrideEnabled);
                this.redOutBlueInParam.Min = redOutBlueIn.min;
                this.redOutBlueInParam.Max = redOutBlueIn.max;
                this.redOutBlueInParam.Constrained = true;
                this.redOutBlueInParam.OnValueChanged.AddListener(param => redOutBlueIn.value = param.Value);
                this.controllables.Add(this.redOutBlueInParam);
                
                // Channel Mixer - Green Out Red In
                ClampedFloatParameter greenOutRedIn = channelMixer.greenOutRedIn;
                // The green output row uses the same pattern; its three weights take red, green
                // and blue input in turn.
                this.greenOutRedInParam = new ParamFloatOverride(this, "greenOutRedIn", "Volume", "Green Out Red In", greenOutRedIn.value, 1, "Post Process/Channel Mixer");
                this.greenOutRedInParam.DefaultOverrideEnabled = greenOutRedIn.overrideState;
                this.greenOutRedInParam.OverrideEnabled = greenOutRedIn.overrideState;
                this.greenOutRedInParam.OnOverrideEnabledChanged.AddListener(param => greenOutRedIn.overrideState = param.OverrideEnabled);
                this.greenOutRedInParam.Min = greenOutRedIn.min;
                this.greenOutRedInParam.Max = greenOutRedIn.max;
                this.greenOutRedInParam.Constrained = true;
                this.greenOutRedInParam.OnValueChanged.AddListener(param => greenOutRedIn.value = param.Value);
                this.controllables.Add(this.greenOutRedInParam);

                // Channel Mixer - Green Out Green In
                ClampedFloatParameter greenOutGreenIn = channelMixer.greenOutGreenIn;
                this.greenOutGreenInParam = new ParamFloatOverride(this, "greenOutGreenIn", "Volume", "Green Out Green In", greenOutGreenIn.value, 1, "Post Process/Channel Mixer");
                this.greenOutGreenInParam.DefaultOverrideEnabled = greenOutGreenIn.overrideState;
                this.greenOutGreenInParam.OverrideEnabled = greenOutGreenIn.overrideState;
                this.greenOutGreenInParam.OnOverrideEnabledChanged.AddListener(param => greenOutGreenIn.overrideState = param.OverrideEnabled);
                this.greenOutGreenInParam.Min = greenOutGreenIn.min;
                this.greenOutGreenInParam.Max = greenOutGreenIn.max;
                this.greenOutGreenInParam.Constrained = true;
                this.greenOutGreenInParam.OnValueChanged.AddListener(param => greenOutGreenIn.value = param.Value);
                this.controllables.Add(this.greenOutGreenInParam);

                // Channel Mixer - Green Out Blue In
                ClampedFloatParameter greenOutBlueIn = channelMixer.greenOutBlueIn;
                this.greenOutBlueInParam = new ParamFloatOverride(this, "greenOutBlueIn", "Volume", "Green Out Blue In", greenOutBlueIn.value, 1, "Post Process/Channel Mixer");
                this.greenOutBlueInParam.DefaultOverrideEnabled = greenOutBlueIn.overrideState;
                this.greenOutBlueInParam.OverrideEnabled = greenOutBlueIn.overrideState;
                this.greenOutBlueInParam.OnOverrideEnabledChanged.AddListener(param => greenOutBlueIn.overrideState = param.OverrideEnabled);
                this.greenOutBlueInParam.Min = greenOutBlueIn.min;
                this.greenOutBlueInParam.Max = greenOutBlueIn.max;
                this.greenOutBlueInParam.Constrained = true;
                this.greenOutBlueInParam.OnValueChanged.AddListener(param => greenOutBlueIn.value = param.Value);
                this.controllables.Add(this.greenOutBlueInParam);

                // Channel Mixer - Blue Out Red In
                ClampedFloatParameter blueOutRedIn = channelMixer.blueOutRedIn;
                this.blueOutRedInParam = new ParamFloatOverride(this, "blueOutRedIn", "Volume", "Blue Out Red In", blueOutRedIn.value, 1, "Post Process/Channel Mixer");
                this.blueOutRedInParam.DefaultOverrideEnabled = blueOutRedIn.overrideState;
                this.blueOutRedInParam.OverrideEnabled = blueOutRedIn.overrideState;
                this.blueOutRedInParam.OnOverrideEnabledChanged.AddListener(param => blueOutRedIn.overrideState = param.OverrideEnabled);
                this.blueOutRedInParam.Min = blueOutRedIn.min;
                this.blueOutRedInParam.Max = blueOutRedIn.max;
                this.blueOutRedInParam.Constrained = true;
                this.blueOutRedInParam.OnValueChanged.AddListener(param => blueOutRedIn.value = param.Value);
                this.controllables.Add(this.blueOutRedInParam);

                // Channel Mixer - Blue Out Green In
                ClampedFloatParameter blueOutGreenIn = channelMixer.blueOutGreenIn;
                this.blueOutGreenInParam = new ParamFloatOverride(this, "blueOutGreenIn", "Volume", "Blue Out Green In", blueOutGreenIn.value, 1, "Post Process/Channel Mixer");
                this.blueOutGreenInParam.DefaultOverrideEnabled = blueOutGreenIn.overrideState;
                this.blueOutGreenInParam.OverrideEnabled = blueOutGreenIn.overrideState;
                this.blueOutGreenInParam.OnOverrideEnabledChanged.AddListener(param => blueOutGreenIn.overrideState = param.OverrideEnabled);
                this.blueOutGreenInParam.Min = blueOutGreenIn.min;
                this.blueOutGreenInParam.Max = blueOutGreenIn.max;
                this.blueOutGreenInParam.Constrained = true;
                this.blueOutGreenInParam.OnValueChanged.AddListener(param => blueOutGreenIn.value = param.Value);
                this.controllables.Add(this.blueOutGreenInParam);

                // Channel Mixer - Blue Out Blue In
                ClampedFloatParameter blueOutBlueIn = channelMixer.blueOutBlueIn;
                this.blueOutBlueInParam = new ParamFloatOverride(this, "blueOutBlueIn", "Volume", "Blue Out Blue In", blueOutBlueIn.value, 1, "Post Process/Channel Mixer");
                this.blueOutBlueInParam.DefaultOverrideEnabled = blueOutBlueIn.overrideState;
                this.blueOutBlueInParam.OverrideEnabled = blueOutBlueIn.overrideState;
                this.blueOutBlueInParam.OnOverrideEnabledChanged.AddListener(param => blueOutBlueIn.overrideState = param.OverrideEnabled);
                this.blueOutBlueInParam.Min = blueOutBlueIn.min;
                this.blueOutBlueInParam.Max = blueOutBlueIn.max;
                this.blueOutBlueInParam.Constrained = true;
                this.blueOutBlueInParam.OnValueChanged.AddListener(param => blueOutBlueIn.value = param.Value);
                this.controllables.Add(this.blueOutBlueInParam);

                // Runs only after all nine weights and the reset action exist, because the sync
                // writes Visible on each of them. If the effect is inactive at creation, they all
                // start hidden.
                SyncChannelMixerVisibility();
            }
        }
        
        // CHROMATIC ABERRATION
        
        protected virtual void SetAllChromaticAberrationParamsToDefault(Action action)
        {
            // Restores the four chromatic aberration params, including quality. This method does
            // not itself re-run SyncChromaticAberrationQuality.
            chromaticAberrationSpectralLutParam.SetValueToDefault();
            chromaticAberrationIntensityParam.SetValueToDefault();
            chromaticAberrationQualityParam.SetValueToDefault();
            chromaticAberrationMaxSamplesParam.SetValueToDefault();
        }

        /// <summary>
        /// Maps the quality param's string onto HDRP's scalable-setting level. "Custom" means the
        /// component uses its own values; any other string must name a
        /// ScalableSettingLevelParameter.Level member.
        /// </summary>
        protected virtual void SyncChromaticAberrationQuality()
        {
            ChromaticAberration chromaticAberration;
            if (volume.profile.TryGet(out chromaticAberration))
            {
                // This is an ordinal, case-sensitive comparison, so "custom" in lower case falls
                // through to the Enum.Parse branch.
                if (chromaticAberrationQualityParam.Value == "Custom")
                {
                    // Level 0 with override true makes the component use its own custom settings
                    // instead of a quality level, which is why max samples is unlocked for
                    // editing.
                    chromaticAberration.quality.levelAndOverride = (0, true);
                    chromaticAberrationMaxSamplesParam.Interactable = true;
                }
                else
                {
                    // Enum.Parse is case-sensitive here and throws ArgumentException for a string
                    // that names no Level member. For example, "Medium" parses to Level.Medium.
                    ScalableSettingLevelParameter.Level qualityLevel = (ScalableSettingLevelParameter.Level)System.Enum.Parse(typeof(ScalableSettingLevelParameter.Level), chromaticAberrationQualityParam.Value);
                    // Passing false as the second element selects the quality level instead of the
                    // custom values. The int cast stores the enum's underlying number.
                    chromaticAberration.quality.levelAndOverride = ((int)qualityLevel, false);
                    // Copies the component's maxSamples into the param before locking it, so the
                    // non-interactable field shows the component's value rather than an earlier
                    // edit.
                    chromaticAberrationMaxSamplesParam.Value = chromaticAberration.maxSamples;
                    chromaticAberrationMaxSamplesParam.Interactable = false;
                }
            }
        }

        /// <summary>
        /// Uses the same rule as the Channel Mixer: the reset action and all four params follow
        /// chromaticAberration.active, and nothing changes when volume.profile lacks the component.
        /// </summary>
        protected virtual void SyncChromaticAberrationVisibility()
        {
            ChromaticAberration chromaticAberration;
            if (volume.profile.TryGet(out chromaticAberration))
            {
                setAllChromaticAberrationParamsToDefault.Visible = chromaticAberration.active;
                chromaticAberrationSpectralLutParam.Visible = chromaticAberration.active;
                chromaticAberrationIntensityParam.Visible = chromaticAberration.active;
                chromaticAberrationQualityParam.Visible = chromaticAberration.active;
                chromaticAberrationMaxSamplesParam.Visible = chromaticAberration.active;
            }
        }
    }
}
