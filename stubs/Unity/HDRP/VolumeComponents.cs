// Stand-in for the engine's high definition render pipeline volume components, not the engine:
// plain data holders with the fields and parameter types the program reads; nothing is rendered.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.HighDefinition
{
    #region Enums
    /// <summary>
    /// Only Fixed is declared. Unity's ExposureMode also has the automatic, curve mapping, physical
    /// camera and histogram modes.
    /// </summary>
    public enum ExposureMode { Fixed }
    public enum FogColorMode { ConstantColor, SkyColor }
    public enum FogDenoisingMode { None, Reprojection, Gaussian, Both }
    public enum SkyIntensityMode { Exposure, Lux, Multiplier }
    public enum SkyType { Gradient = 3 }
    public enum DepthOfFieldMode { Off, UsePhysicalCamera, Manual }
    public enum DepthOfFieldResolution { Quarter = 4, Half = 2, Full = 1 }
    public enum FilmGrainLookup { Thin1, Thin2, Medium1, Medium2, Medium3, Medium4, Medium5, Medium6, Large01, Large02, Custom }
    public enum TonemappingMode { None, Neutral, ACES, Custom, External }
    public enum VignetteMode { Procedural, Masked }
    #endregion

    #region Parameters
    public partial class ExposureModeParameter : VolumeParameter<ExposureMode>
    {
        public ExposureModeParameter(ExposureMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class FogColorParameter : VolumeParameter<FogColorMode>
    {
        public FogColorParameter(FogColorMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class FogDenoisingModeParameter : VolumeParameter<FogDenoisingMode>
    {
        public FogDenoisingModeParameter(FogDenoisingMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class SkyIntensityParameter : VolumeParameter<SkyIntensityMode>
    {
        public SkyIntensityParameter(SkyIntensityMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class DepthOfFieldModeParameter : VolumeParameter<DepthOfFieldMode>
    {
        public DepthOfFieldModeParameter(DepthOfFieldMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class DepthOfFieldResolutionParameter : VolumeParameter<DepthOfFieldResolution>
    {
        public DepthOfFieldResolutionParameter(DepthOfFieldResolution value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class FilmGrainLookupParameter : VolumeParameter<FilmGrainLookup>
    {
        public FilmGrainLookupParameter(FilmGrainLookup value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class TonemappingModeParameter : VolumeParameter<TonemappingMode>
    {
        public TonemappingModeParameter(TonemappingMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class VignetteModeParameter : VolumeParameter<VignetteMode>
    {
        public VignetteModeParameter(VignetteMode value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class CascadePartitionSplitParameter : VolumeParameter<float>
    {
        public CascadePartitionSplitParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public partial class CascadeEndBorderParameter : VolumeParameter<float>
    {
        public CascadeEndBorderParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>A quality level (Low, Medium, High) or Custom: levelAndOverride is (level, custom).</summary>
    public partial class ScalableSettingLevelParameter : VolumeParameter
    {
        public enum Level { Low, Medium, High }
        public (int, bool) levelAndOverride = ((int)Level.Medium, false);
    }
    #endregion

    #region Lighting and sky
    public partial class Exposure : VolumeComponent
    {
        public ExposureModeParameter mode = new ExposureModeParameter(ExposureMode.Fixed);
        public FloatParameter fixedExposure = new FloatParameter(0f);
        public FloatParameter compensation = new FloatParameter(0f);
    }

    public partial class Fog : VolumeComponent
    {
        public BoolParameter enabled = new BoolParameter(false);
        public MinFloatParameter meanFreePath = new MinFloatParameter(400f, 1f);
        public FloatParameter baseHeight = new FloatParameter(0f);
        public FloatParameter maximumHeight = new FloatParameter(50f);
        public MinFloatParameter maxFogDistance = new MinFloatParameter(5000f, 0f);
        public FogColorParameter colorMode = new FogColorParameter(FogColorMode.SkyColor);
        public ColorParameter color = new ColorParameter(new Color(0.5f, 0.5f, 0.5f, 1f));
        public ColorParameter tint = new ColorParameter(new Color(1f, 1f, 1f, 1f));
        public MinFloatParameter mipFogNear = new MinFloatParameter(0f, 0f);
        public MinFloatParameter mipFogFar = new MinFloatParameter(1000f, 0f);
        public ClampedFloatParameter mipFogMaxMip = new ClampedFloatParameter(0.5f, 0f, 1f);
        public BoolParameter enableVolumetricFog = new BoolParameter(false);
        public ColorParameter albedo = new ColorParameter(new Color(1f, 1f, 1f, 1f));
        public ClampedFloatParameter globalLightProbeDimmer = new ClampedFloatParameter(1f, 0f, 1f);
        public MinFloatParameter depthExtent = new MinFloatParameter(64f, 0.1f);
        public FogDenoisingModeParameter denoisingMode = new FogDenoisingModeParameter(FogDenoisingMode.Gaussian);
        public ClampedFloatParameter sliceDistributionUniformity = new ClampedFloatParameter(0.75f, 0f, 1f);
        public BoolParameter directionalLightsOnly = new BoolParameter(false);
        public ClampedFloatParameter anisotropy = new ClampedFloatParameter(0f, -1f, 1f);
    }

    public partial class IndirectLightingController : VolumeComponent
    {
        public MinFloatParameter indirectDiffuseLightingMultiplier = new MinFloatParameter(1f, 0f);
        public MinFloatParameter reflectionLightingMultiplier = new MinFloatParameter(1f, 0f);
        public MinFloatParameter reflectionProbeIntensityMultiplier = new MinFloatParameter(1f, 0f);
    }

    public partial class VisualEnvironment : VolumeComponent
    {
        /// <summary>The sky type as an int: 0 is none, else a SkyType value.</summary>
        public NoInterpIntParameter skyType = new NoInterpIntParameter(0);
    }

    public partial class GradientSky : VolumeComponent
    {
        public ColorParameter top = new ColorParameter(new Color(0f, 0f, 1f, 1f));
        public ColorParameter middle = new ColorParameter(new Color(0.3f, 0.7f, 1f, 1f));
        public ColorParameter bottom = new ColorParameter(new Color(1f, 1f, 1f, 1f));
        public MinFloatParameter gradientDiffusion = new MinFloatParameter(1f, 0f);
        public SkyIntensityParameter skyIntensityMode = new SkyIntensityParameter(SkyIntensityMode.Exposure);
        public FloatParameter exposure = new FloatParameter(0f);
        public MinFloatParameter multiplier = new MinFloatParameter(1f, 0f);
    }
    #endregion

    #region Shadowing
    public partial class ContactShadows : VolumeComponent
    {
        public BoolParameter enable = new BoolParameter(false);
        public ClampedFloatParameter length = new ClampedFloatParameter(0.15f, 0f, 1f);
        public ClampedFloatParameter distanceScaleFactor = new ClampedFloatParameter(0.5f, 0f, 1f);
        public MinFloatParameter minDistance = new MinFloatParameter(0f, 0f);
        public MinFloatParameter maxDistance = new MinFloatParameter(50f, 0f);
        public MinFloatParameter fadeInDistance = new MinFloatParameter(0f, 0f);
        public MinFloatParameter fadeDistance = new MinFloatParameter(5f, 0f);
        public ClampedFloatParameter opacity = new ClampedFloatParameter(1f, 0f, 1f);
        public ClampedFloatParameter rayBias = new ClampedFloatParameter(0.2f, 0f, 1f);
        public ClampedFloatParameter thicknessScale = new ClampedFloatParameter(0.15f, 0.02f, 1f);
    }

    public partial class MicroShadowing : VolumeComponent
    {
        public BoolParameter enable = new BoolParameter(false);
        public ClampedFloatParameter opacity = new ClampedFloatParameter(1f, 0f, 1f);
    }

    public partial class HDShadowSettings : VolumeComponent
    {
        public NoInterpMinFloatParameter maxShadowDistance = new NoInterpMinFloatParameter(500f, 0f);
        public ClampedFloatParameter directionalTransmissionMultiplier = new ClampedFloatParameter(1f, 0f, 1f);
        public NoInterpClampedIntParameter cascadeShadowSplitCount = new NoInterpClampedIntParameter(4, 1, 4);
        /// <summary>
        /// Here this is a plain float that holds whatever is set. Unity's split parameter also
        /// keeps each split between its neighbouring splits, so out-of-order splits set here stay
        /// out of order.
        /// </summary>
        public CascadePartitionSplitParameter cascadeShadowSplit0 = new CascadePartitionSplitParameter(0.05f);
        public CascadePartitionSplitParameter cascadeShadowSplit1 = new CascadePartitionSplitParameter(0.15f);
        public CascadePartitionSplitParameter cascadeShadowSplit2 = new CascadePartitionSplitParameter(0.3f);
        public CascadeEndBorderParameter cascadeShadowBorder0 = new CascadeEndBorderParameter(0f);
        public CascadeEndBorderParameter cascadeShadowBorder1 = new CascadeEndBorderParameter(0f);
        public CascadeEndBorderParameter cascadeShadowBorder2 = new CascadeEndBorderParameter(0f);
        public CascadeEndBorderParameter cascadeShadowBorder3 = new CascadeEndBorderParameter(0f);
    }
    #endregion

    #region Post processing
    public partial class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
        public ColorParameter tint = new ColorParameter(new Color(1f, 1f, 1f, 1f));
    }

    public partial class ChannelMixer : VolumeComponent
    {
        public ClampedFloatParameter redOutRedIn = new ClampedFloatParameter(100f, -200f, 200f);
        public ClampedFloatParameter redOutGreenIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter redOutBlueIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter greenOutRedIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter greenOutGreenIn = new ClampedFloatParameter(100f, -200f, 200f);
        public ClampedFloatParameter greenOutBlueIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter blueOutRedIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter blueOutGreenIn = new ClampedFloatParameter(0f, -200f, 200f);
        public ClampedFloatParameter blueOutBlueIn = new ClampedFloatParameter(100f, -200f, 200f);
    }

    public partial class ChromaticAberration : VolumeComponent
    {
        /// <summary>
        /// This fixed table is indexed by the quality level (0 Low, 1 Medium, 2 High). With the
        /// default Medium level and no Custom, maxSamples is 6. Unity reads this count for the
        /// level from the active pipeline asset's post-process quality settings, so the result
        /// there can differ.
        /// </summary>
        static readonly int[] presetMaxSamples = { 3, 6, 12 };

        public Texture2DParameter spectralLut = new Texture2DParameter(null);
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ScalableSettingLevelParameter quality = new ScalableSettingLevelParameter();
        ClampedIntParameter m_MaxSamples = new ClampedIntParameter(6, 3, 24);

        /// <summary>The own sample count when the quality is Custom, else the level's preset.</summary>
        public int maxSamples => quality.levelAndOverride.Item2 ? m_MaxSamples.value : presetMaxSamples[quality.levelAndOverride.Item1];
    }

    public partial class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ColorParameter colorFilter = new ColorParameter(new Color(1f, 1f, 1f, 1f));
        public ClampedFloatParameter hueShift = new ClampedFloatParameter(0f, -180f, 180f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }

    /// <summary>
    /// The per-quality settings live in private fields; the public getters answer them when the
    /// quality is Custom, else the chosen level's preset.
    /// </summary>
    public partial class DepthOfField : VolumeComponent
    {
        /// <summary>
        /// These tables fix each level's values. Unity reads a level's near and far sample counts,
        /// max blurs and resolution from the active pipeline asset. With the default Medium level
        /// and no Custom, nearSampleCount is 5, nearMaxBlur 4, farSampleCount 7, farMaxBlur 8 and
        /// resolution Half. A level outside 0 to 2 throws IndexOutOfRangeException on the getters
        /// below.
        /// </summary>
        static readonly int[] presetNearSampleCount = { 3, 5, 8 };
        static readonly float[] presetNearMaxBlur = { 2f, 4f, 7f };
        static readonly int[] presetFarSampleCount = { 4, 7, 14 };
        static readonly float[] presetFarMaxBlur = { 5f, 8f, 13f };
        static readonly DepthOfFieldResolution[] presetResolution = { DepthOfFieldResolution.Quarter, DepthOfFieldResolution.Half, DepthOfFieldResolution.Full };

        public DepthOfFieldModeParameter focusMode = new DepthOfFieldModeParameter(DepthOfFieldMode.Off);
        public MinFloatParameter nearFocusStart = new MinFloatParameter(0f, 0f);
        public MinFloatParameter nearFocusEnd = new MinFloatParameter(4f, 0f);
        public MinFloatParameter farFocusStart = new MinFloatParameter(10f, 0f);
        public MinFloatParameter farFocusEnd = new MinFloatParameter(20f, 0f);
        public ScalableSettingLevelParameter quality = new ScalableSettingLevelParameter();

        ClampedIntParameter m_NearSampleCount = new ClampedIntParameter(5, 3, 8);
        ClampedFloatParameter m_NearMaxBlur = new ClampedFloatParameter(4f, 0f, 8f);
        ClampedIntParameter m_FarSampleCount = new ClampedIntParameter(7, 3, 16);
        ClampedFloatParameter m_FarMaxBlur = new ClampedFloatParameter(8f, 0f, 16f);
        BoolParameter m_PhysicallyBased = new BoolParameter(false);
        DepthOfFieldResolutionParameter m_Resolution = new DepthOfFieldResolutionParameter(DepthOfFieldResolution.Half);
        BoolParameter m_HighQualityFiltering = new BoolParameter(true);
        BoolParameter m_LimitManualRangeNearBlur = new BoolParameter(false);

        bool custom => quality.levelAndOverride.Item2;
        int level => quality.levelAndOverride.Item1;

        public int nearSampleCount => custom ? m_NearSampleCount.value : presetNearSampleCount[level];
        public float nearMaxBlur => custom ? m_NearMaxBlur.value : presetNearMaxBlur[level];
        public int farSampleCount => custom ? m_FarSampleCount.value : presetFarSampleCount[level];
        public float farMaxBlur => custom ? m_FarMaxBlur.value : presetFarMaxBlur[level];
        /// <summary>
        /// When the quality is not Custom, this is a fixed false here. Unity reads the level's
        /// physically based setting from the pipeline asset.
        /// </summary>
        public bool physicallyBased => custom ? m_PhysicallyBased.value : false;
        public DepthOfFieldResolution resolution => custom ? m_Resolution.value : presetResolution[level];
        /// <summary>
        /// When the quality is not Custom, level 0 (Low) gives false and level 1 or 2 gives true.
        /// Unity reads this setting per level from the pipeline asset.
        /// </summary>
        public bool highQualityFiltering => custom ? m_HighQualityFiltering.value : level > 0;
        /// <summary>
        /// When the quality is not Custom, this is a fixed false here. Unity reads the level's
        /// value from the pipeline asset.
        /// </summary>
        public bool limitManualRangeNearBlur => custom ? m_LimitManualRangeNearBlur.value : false;
    }

    public partial class FilmGrain : VolumeComponent
    {
        public FilmGrainLookupParameter type = new FilmGrainLookupParameter(FilmGrainLookup.Thin1);
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter response = new ClampedFloatParameter(0.8f, 0f, 1f);
    }

    public partial class LensDistortion : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, -1f, 1f);
        public ClampedFloatParameter xMultiplier = new ClampedFloatParameter(1f, 0f, 1f);
        public ClampedFloatParameter yMultiplier = new ClampedFloatParameter(1f, 0f, 1f);
        public Vector2Parameter center = new Vector2Parameter(new Vector2(0.5f, 0.5f));
        public ClampedFloatParameter scale = new ClampedFloatParameter(1f, 0.01f, 5f);
    }

    public partial class SplitToning : VolumeComponent
    {
        public ColorParameter shadows = new ColorParameter(new Color(0.5f, 0.5f, 0.5f, 1f));
        public ColorParameter highlights = new ColorParameter(new Color(0.5f, 0.5f, 0.5f, 1f));
        public ClampedFloatParameter balance = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public partial class Tonemapping : VolumeComponent
    {
        public TonemappingModeParameter mode = new TonemappingModeParameter(TonemappingMode.None);
        public BoolParameter useFullACES = new BoolParameter(false);
        public ClampedFloatParameter toeStrength = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter toeLength = new ClampedFloatParameter(0.5f, 0f, 1f);
        public ClampedFloatParameter shoulderStrength = new ClampedFloatParameter(0f, 0f, 1f);
        public MinFloatParameter shoulderLength = new MinFloatParameter(0.5f, 0f);
        public ClampedFloatParameter shoulderAngle = new ClampedFloatParameter(0f, 0f, 1f);
        public MinFloatParameter gamma = new MinFloatParameter(1f, 0.001f);
    }

    public partial class Vignette : VolumeComponent
    {
        public VignetteModeParameter mode = new VignetteModeParameter(VignetteMode.Procedural);
        public ColorParameter color = new ColorParameter(new Color(0f, 0f, 0f, 1f));
        public Vector2Parameter center = new Vector2Parameter(new Vector2(0.5f, 0.5f));
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
        public ClampedFloatParameter roundness = new ClampedFloatParameter(1f, 0f, 1f);
        public BoolParameter rounded = new BoolParameter(false);
        public Texture2DParameter mask = new Texture2DParameter(null);
        public ClampedFloatParameter opacity = new ClampedFloatParameter(1f, 0f, 1f);
    }

    public partial class WhiteBalance : VolumeComponent
    {
        public ClampedFloatParameter temperature = new ClampedFloatParameter(0f, -100f, 100f);
        public ClampedFloatParameter tint = new ClampedFloatParameter(0f, -100f, 100f);
    }
    #endregion
}
