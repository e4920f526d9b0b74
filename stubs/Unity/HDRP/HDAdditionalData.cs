// Stand-in for the engine's high definition render pipeline camera and light data, not the engine:
// plain data holders; nothing is rendered or upscaled.
namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>The camera's pipeline settings: dynamic resolution and the upscalers' quality levels.</summary>
    public partial class HDAdditionalCameraData : MonoBehaviour
    {
        public bool allowDynamicResolution;
        public uint deepLearningSuperSamplingQuality;
        public uint fidelityFX2SuperResolutionQuality;
    }

    /// <summary>An int setting taken from a quality level, or its own value when useOverride is on.</summary>
    public partial class IntScalableSettingValue
    {
        public bool useOverride;
        public int level;
        public int @override;
    }

    /// <summary>A bool setting taken from a quality level, or its own value when useOverride is on.</summary>
    public partial class BoolScalableSettingValue
    {
        public bool useOverride;
        public int level;
        public bool @override;
    }

    /// <summary>The light's pipeline settings beside its Light component.</summary>
    public partial class HDAdditionalLightData : MonoBehaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
        public float shapeRadius = 0.025f, shapeWidth = 0.5f, shapeHeight = 0.5f, innerSpotPercent, aspectRatio = 1f, angularDiameter = 0.5f;
        public float fadeDistance = 10000f, volumetricDimmer = 1f, volumetricShadowDimmer = 1f, volumetricFadeDistance = 10000f;
        public float shadowNearPlane = 0.1f, areaLightShadowCone = 120f, slopeBias = 0.5f, normalBias = 0.75f, shadowDimmer = 1f, shadowFadeDistance = 10000f, minFilterSize = 0.1f;
        public float dirLightPCSSMaxPenumbraSize = 0.56f, dirLightPCSSMaxSamplingDistance = 0.5f, dirLightPCSSMinFilterSizeTexels = 1.5f;
        public float dirLightPCSSMinFilterMaxAngularDiameter = 10f, dirLightPCSSBlockerSearchAngularDiameter = 12f, dirLightPCSSBlockerSamplingClumpExponent = 2f, softnessScale = 1f;
        public bool affectDiffuse = true, affectSpecular = true, applyRangeAttenuation = true, displayAreaLightEmissiveMesh, affectsVolumetric = true, penumbraTint;
        public Color shadowTint = new Color(0f, 0f, 0f, 1f);
        public int blockerSampleCount = 24, filterSampleCount = 16, dirLightPCSSBlockerSampleCount = 24, dirLightPCSSFilterSampleCount = 16;
        public IntScalableSettingValue shadowResolution = new IntScalableSettingValue { level = 1, @override = 512 };
        public BoolScalableSettingValue useContactShadow = new BoolScalableSettingValue();
    }
}
