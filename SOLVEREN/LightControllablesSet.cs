/*
 * Exposes an HDRP light's settings as remotely controllable parameters. InitControllables reads
 * each current value from the Light and its HDAdditionalLightData, wraps it in a ParamBool,
 * ParamFloat, ParamInt, ParamColor or ParamStringChooser, hooks a change handler to it, and
 * returns them all in one list. Each handler writes its parameter's new value straight back into
 * the Light or HDAdditionalLightData. The handlers for light type, shadow resolution mode and
 * contact shadow mode also call SyncParamsVisibility, which shows only the parameters that apply
 * to the current type and override flags. Awake fills in the two component fields; if either is
 * still null, InitControllables returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UltimateCore;

namespace SOLVEREN {
    /// <summary>
    /// Subclass of ControllablesSet that supplies its parameter list through InitControllables.
    /// Every parameter field below is created there and stays null until that call gets past its
    /// component checks.
    /// </summary>
    public class LightControllablesSet : ControllablesSet {
        /// <summary>
        /// Reused across calls to InitControllables and cleared at the start of each one, so
        /// calling it again rebuilds the list instead of appending duplicates. The list returned on
        /// success is this same instance.
        /// </summary>
        protected List<Controllable> controllablesList = new List<Controllable>();

        /// <summary>
        /// Sets Visible on each type-dependent parameter from lightComponent.type and the two
        /// override flags. Parameters not mentioned here, such as intensity, color and range, are
        /// never changed by this method. Example: for a Directional light, angular diameter and all
        /// eight directional PCSS parameters show, while fade distance, shadow near plane and the
        /// blocker and filter sample counts hide. It reads every field it touches, so each must
        /// already be assigned.
        /// </summary>
        protected void SyncParamsVisibility() {
            // Radius applies to Point, Spot and Pyramid. Box and the area types use width and
            // height instead.
            shapeRadiusParam.Visible = lightComponent.type == LightType.Point || lightComponent.type == LightType.Spot || lightComponent.type == LightType.Pyramid;
            // Width covers Rectangle, Tube and Box, while height on the next line leaves out Tube,
            // so a Tube light shows width only.
            shapeWidthParam.Visible = lightComponent.type == LightType.Rectangle || lightComponent.type == LightType.Tube || lightComponent.type == LightType.Box;
            shapeHeightParam.Visible = lightComponent.type == LightType.Rectangle || lightComponent.type == LightType.Box;
            // Spot angle is shared by cone and pyramid spots. The inner percentage applies only to
            // the cone, and aspect ratio only to the pyramid.
            spotAngleParam.Visible = lightComponent.type == LightType.Spot || lightComponent.type == LightType.Pyramid;
            innerSpotPercentParam.Visible = lightComponent.type == LightType.Spot;
            aspectRatioParam.Visible = lightComponent.type == LightType.Pyramid;
            // Angular diameter is the one shape setting shown for Directional lights.
            angularDiameterParam.Visible = lightComponent.type == LightType.Directional;
            // directional lights don't have a range
            fadeDistanceParam.Visible = lightComponent.type != LightType.Directional;
            // Only the two area types offer the emissive mesh toggle.
            displayEmissiveMeshParam.Visible = lightComponent.type == LightType.Rectangle || lightComponent.type == LightType.Tube;

            // All of the volumetric parameters hide for Rectangle lights and show for every other
            // type.
            affectsVolumetricsParam.Visible = lightComponent.type != LightType.Rectangle;
            volumetricMultiplierParam.Visible = lightComponent.type != LightType.Rectangle;
            volumetricFadeDistanceParam.Visible = lightComponent.type != LightType.Rectangle;
            // Copies the visibility computed for the multiplier just above, so this line must stay
            // after that one.
            volumetricShadowDimmerParam.Visible = volumetricMultiplierParam.Visible;

            // Tube lights hide every shadow parameter in this block, starting with the on/off
            // switch.
            shadowsEnabledParam.Visible = lightComponent.type != LightType.Tube;

            shadowResolutionParam.Visible = lightComponent.type != LightType.Tube;
            // The custom resolution chooser shows only when the resolution mode is Custom, that
            // is, when useOverride is true. ShadowResolutionChanged sets that flag and then calls
            // this method, which is how the chooser appears or disappears.
            customShadowResolutionParam.Visible = lightComponent.type != LightType.Tube 
                && lightData.shadowResolution.useOverride;

            // Near plane hides for Tube and Directional. The area shadow cone on the next line
            // shows only for Rectangle.
            shadowNearPlaneParam.Visible = lightComponent.type != LightType.Tube && lightComponent.type != LightType.Directional;
            areaLightShadowConeParam.Visible = lightComponent.type == LightType.Rectangle;
            shadowSlopeScaleDepthBiasParam.Visible = lightComponent.type != LightType.Tube;
            shadowNormalBiasParam.Visible = lightComponent.type != LightType.Tube;
            shadowDimmerParam.Visible = lightComponent.type != LightType.Tube;
            shadowTintParam.Visible = lightComponent.type != LightType.Tube;
            penumbraTintParam.Visible = lightComponent.type != LightType.Tube;
            shadowFadeDistanceParam.Visible = lightComponent.type != LightType.Tube;

            // Blocker count, filter count and min blur share one rule. The next two lines reuse
            // this result, so they must follow it.
            blockerSampleCountParam.Visible = lightComponent.type != LightType.Tube && lightComponent.type != LightType.Directional;
            filterSampleCountParam.Visible = blockerSampleCountParam.Visible;
            minBlurIntensityParam.Visible = blockerSampleCountParam.Visible;

            // The directional PCSS settings are the counterpart of the blocker and filter block
            // above and are shown only for Directional lights.
            directionalMaxPenumbraSizeParam.Visible = lightComponent.type == LightType.Directional;
            directionalMaxSamplingDistanceParam.Visible = lightComponent.type == LightType.Directional;
            directionalMinFilterParam.Visible = lightComponent.type == LightType.Directional;
            directionalMinFilterMaxAngularDiameterParam.Visible = lightComponent.type == LightType.Directional;
            directionalBlockerSearchAngularDiameterParam.Visible = lightComponent.type == LightType.Directional;
            directionalBlockerSamplingClumpExponentParam.Visible = lightComponent.type == LightType.Directional;
            directionalBlockerSampleCountParam.Visible = lightComponent.type == LightType.Directional;
            directionalFilterSampleCountParam.Visible = lightComponent.type == LightType.Directional;

            // Softness scale and the contact shadow level follow the same Tube rule as the other
            // shadow settings.
            softnessScaleParam.Visible = lightComponent.type != LightType.Tube;

            contactShadowsLevelParam.Visible = lightComponent.type != LightType.Tube;
            // Same pattern as the custom shadow resolution: the boolean shows only for non-Tube
            // lights whose contact shadow mode is Custom.
            customContactShadowsParam.Visible = lightComponent.type != LightType.Tube 
                && lightData.useContactShadow.useOverride;

            // Two inversions restore the original value, so the user's Display Emissive Mesh
            // setting is unchanged. The two lines must stay together, or the setting would end up
            // flipped.
            lightData.displayAreaLightEmissiveMesh = !lightData.displayAreaLightEmissiveMesh; // trigger refresh
            lightData.displayAreaLightEmissiveMesh = !lightData.displayAreaLightEmissiveMesh;
        }

        /// <summary>
        /// Enables or disables the Light component itself; intensity and the other settings are
        /// left untouched.
        /// </summary>
        protected void LightOnChanged(ParamBool param) {
            lightComponent.enabled = param.Value;
        }

        /// <summary>
        /// Maps the chosen label back to a LightType through lightTypeLookup. An unknown label is
        /// logged and ignored, which leaves the type and the visibility untouched.
        /// </summary>
        protected void LightTypeChanged(ParamStringChooser param) {
            if (!lightTypeLookup.TryGetValue(param.Value, out var lightType)) {
                Debug.LogError($"Invalid light type: {param.Value}");
                return;
            }

            // The type must be set before syncing, because SyncParamsVisibility reads it from
            // lightComponent.
            lightComponent.type = lightType;
            SyncParamsVisibility();
        }

        /// <summary>
        /// The shape handlers write into HDAdditionalLightData. SpotAngleChanged below writes into
        /// the Light component instead.
        /// </summary>
        protected void ShapeRadiusChanged(ParamFloat param) {
            lightData.shapeRadius = param.Value;
        }

        protected void ShapeWidthChanged(ParamFloat param) {
            lightData.shapeWidth = param.Value;
        }

        protected void ShapeHeightChanged(ParamFloat param) {
            lightData.shapeHeight = param.Value;
        }

        /// <summary>
        /// The spot angle lives on the Light, matching where InitControllables reads it from.
        /// </summary>
        protected void SpotAngleChanged(ParamFloat param) {
            lightComponent.spotAngle = param.Value;
        }

        /// <summary>
        /// Inner spot percent, aspect ratio and angular diameter are stored on
        /// HDAdditionalLightData.
        /// </summary>
        protected void InnerSpotPercentChanged(ParamFloat param) {
            lightData.innerSpotPercent = param.Value;
        }

        protected void AspectRatioChanged(ParamFloat param) {
            lightData.aspectRatio = param.Value;
        }

        protected void AngularDiameterChanged(ParamFloat param) {
            lightData.angularDiameter = param.Value;
        }

        /// <summary>
        /// Intensity, use-color-temperature, color temperature and range are written to the Light
        /// component, while color goes to HDAdditionalLightData.color.
        /// </summary>
        protected void LightIntensityChanged(ParamFloat param) {
            lightComponent.intensity = param.Value;
        }

        protected void LightColorChanged(ParamColor param) {
            lightData.color = param.Value;
        }

        protected void UseColorTemperatureChanged(ParamBool param) {
            lightComponent.useColorTemperature = param.Value;
        }

        protected void LightColorTemperatureChanged(ParamFloat param) {
            lightComponent.colorTemperature = param.Value;
        }

        protected void LightRangeChanged(ParamFloat param) {
            lightComponent.range = param.Value;
        }

        protected void AffectDiffuseChanged(ParamBool param) {
            lightData.affectDiffuse = param.Value;
        }

        protected void AffectSpecularChanged(ParamBool param) {
            lightData.affectSpecular = param.Value;
        }

        /// <summary>
        /// The Range Attenuation parameter maps to applyRangeAttenuation.
        /// </summary>
        protected void RangeAttenuationChanged(ParamBool param) {
            lightData.applyRangeAttenuation = param.Value;
        }

        protected void FadeDistanceChanged(ParamFloat param) {
            lightData.fadeDistance = param.Value;
        }

        protected void DisplayEmissiveMeshChanged(ParamBool param) {
            lightData.displayAreaLightEmissiveMesh = param.Value;
        }

        /// <summary>
        /// Volumetric settings go to HDAdditionalLightData. Note the field names: the multiplier
        /// feeds volumetricDimmer.
        /// </summary>
        protected void AffectsVolumetricsChanged(ParamBool param) {
            lightData.affectsVolumetric = param.Value;
        }

        protected void VolumetricMultiplierChanged(ParamFloat param) {
            lightData.volumetricDimmer = param.Value;
        }

        protected void VolumetricShadowDimmerChanged(ParamFloat param) {
            lightData.volumetricShadowDimmer = param.Value;
        }

        protected void VolumetricFadeDistanceChanged(ParamFloat param) {
            lightData.volumetricFadeDistance = param.Value;
        }

        /// <summary>
        /// Any true value becomes Soft shadows. A light whose shadows were Hard reads as enabled in
        /// InitControllables, and it switches to Soft the next time this switch is turned on.
        /// </summary>
        protected void ShadowsEnabledChanged(ParamBool param) {
            lightComponent.shadows = param.Value ? LightShadows.Soft : LightShadows.None;
        }

        /// <summary>
        /// Custom only raises useOverride and keeps the previous level. The four presets clear the
        /// flag and set level 0 to 3 (Low=0, Medium=1, High=2, Ultra=3). An unlisted label matches
        /// no case and changes nothing, but visibility is still refreshed so the custom chooser
        /// follows useOverride.
        /// </summary>
        protected void ShadowResolutionChanged(ParamStringChooser param) {
            switch (param.Value) {
                case "Custom":
                    lightData.shadowResolution.useOverride = true;
                    break;
                case "Low":
                    lightData.shadowResolution.useOverride = false;
                    lightData.shadowResolution.level = 0;
                    break;
                case "Medium":
                    lightData.shadowResolution.useOverride = false;
                    lightData.shadowResolution.level = 1;
                    break;
                case "High":
                    lightData.shadowResolution.useOverride = false;
                    lightData.shadowResolution.level = 2;
                    break;
                case "Ultra":
                    lightData.shadowResolution.useOverride = false;
                    lightData.shadowResolution.level = 3;
                    break;
            }
            SyncParamsVisibility();
        }

        /// <summary>
        /// Parses the chosen label, turning "2048" into 2048, and stores it as the override
        /// resolution. A label that isn't an integer is logged, and the previous override is kept.
        /// </summary>
        protected void CustomShadowResolutionChanged(ParamStringChooser param) {
            if (int.TryParse(param.Value, out int shadowResolution)) {
                lightData.shadowResolution.@override = shadowResolution;
            }
            else {
                Debug.LogError($"Invalid custom shadow resolution: {param.Value}");
            }
        }

        /// <summary>
        /// The shadow handlers from here on each copy one value into the matching
        /// HDAdditionalLightData field without checking the light type.
        /// </summary>
        protected void ShadowNearPlaneChanged(ParamFloat param) {
            lightData.shadowNearPlane = param.Value;
        }

        protected void AreaLightShadowConeChanged(ParamFloat param) {
            lightData.areaLightShadowCone = param.Value;
        }

        /// <summary>
        /// Slope-scale depth bias maps to slopeBias, and normal bias maps to normalBias.
        /// </summary>
        protected void ShadowSlopeScaleDepthBiasChanged(ParamFloat param) {
            lightData.slopeBias = param.Value;
        }

        protected void ShadowNormalBiasChanged(ParamFloat param) {
            lightData.normalBias = param.Value;
        }

        protected void ShadowDimmerChanged(ParamFloat param) {
            lightData.shadowDimmer = param.Value;
        }

        protected void ShadowTintChanged(ParamColor param) {
            lightData.shadowTint = param.Value;
        }

        protected void PenumbraTintChanged(ParamBool param) {
            // Penumbra tint is a boolean here, unlike shadow tint, which is a color.
            lightData.penumbraTint = param.Value;
        }

        protected void ShadowFadeDistanceChanged(ParamFloat param) {
            lightData.shadowFadeDistance = param.Value;
        }

        /// <summary>
        /// The sample counts arrive as ints from ParamInt and are stored unchanged.
        /// </summary>
        protected void BlockerSampleCountChanged(ParamInt param) {
            lightData.blockerSampleCount = param.Value;
        }

        protected void FilterSampleCountChanged(ParamInt param) {
            lightData.filterSampleCount = param.Value;
        }

        /// <summary>
        /// Min blur intensity is stored as minFilterSize.
        /// </summary>
        protected void MinBlurIntensityChanged(ParamFloat param) {
            lightData.minFilterSize = param.Value;
        }

        /// <summary>
        /// Each directional handler writes one dirLightPCSS field. These parameters are visible
        /// only for Directional lights, but the handlers themselves don't check the type.
        /// </summary>
        protected void DirectionalMaxPenumbraSizeChanged(ParamFloat param) {
            lightData.dirLightPCSSMaxPenumbraSize = param.Value;
        }

        protected void DirectionalMaxSamplingDistanceChanged(ParamFloat param) {
            lightData.dirLightPCSSMaxSamplingDistance = param.Value;
        }

        protected void DirectionalMinFilterChanged(ParamFloat param) {
            lightData.dirLightPCSSMinFilterSizeTexels = param.Value;
        }

        protected void DirectionalMinFilterMaxAngularDiameterChanged(ParamFloat param) {
            lightData.dirLightPCSSMinFilterMaxAngularDiameter = param.Value;
        }

        protected void DirectionalBlockerSearchAngularDiameterChanged(ParamFloat param) {
            lightData.dirLightPCSSBlockerSearchAngularDiameter = param.Value;
        }

        protected void DirectionalBlockerSamplingClumpExponentChanged(ParamFloat param) {
            lightData.dirLightPCSSBlockerSamplingClumpExponent = param.Value;
        }

        protected void DirectionalBlockerSampleCountChanged(ParamInt param) {
            lightData.dirLightPCSSBlockerSampleCount = param.Value;
        }

        protected void DirectionalFilterSampleCountChanged(ParamInt param) {
            lightData.dirLightPCSSFilterSampleCount = param.Value;
        }

        /// <summary>
        /// Softness scale is written directly to softnessScale.
        /// </summary>
        protected void SoftnessScaleChanged(ParamFloat param) {
            lightData.softnessScale = param.Value;
        }

        /// <summary>
        /// Same scheme as ShadowResolutionChanged, with three presets: Low=0, Medium=1, High=2.
        /// Custom sets useOverride and leaves the level alone, after which the custom boolean
        /// chooses the contact shadow value.
        /// </summary>
        protected void ContactShadowsLevelChanged(ParamStringChooser param) {
            switch (param.Value) {
                case "Custom":
                    lightData.useContactShadow.useOverride = true;
                    break;
                case "Low":
                    lightData.useContactShadow.useOverride = false;
                    lightData.useContactShadow.level = 0;
                    break;
                case "Medium":
                    lightData.useContactShadow.useOverride = false;
                    lightData.useContactShadow.level = 1;
                    break;
                case "High":
                    lightData.useContactShadow.useOverride = false;
                    lightData.useContactShadow.level = 2;
                    break;
            }
            SyncParamsVisibility();
        }

        /// <summary>
        /// Writes the boolean override that the Custom contact shadow mode exposes.
        /// </summary>
        protected void CustomContactShadowsChanged(ParamBool param) {
            lightData.useContactShadow.@override = param.Value;
        }

        /// <summary>
        /// Public so it can be assigned in the inspector. Awake looks it up on the same GameObject
        /// only if it is still null.
        /// </summary>
        public HDAdditionalLightData lightData;
        
        /// <summary>
        /// Set in Awake from the GameObject that lightData is on. It is left null if lightData is
        /// null.
        /// </summary>
        protected Light lightComponent;

        /// <summary>
        /// The on/off switch, created first in InitControllables so it heads the list.
        /// </summary>
        protected ParamBool onParam;
        /// <summary>
        /// Maps chooser labels to Unity light types. InitControllables searches it by value to find
        /// the label for the current type, and LightTypeChanged looks up by key. A light type
        /// missing from this table cannot be displayed.
        /// </summary>
        protected static readonly Dictionary<string, LightType> lightTypeLookup = new Dictionary<string, LightType>
        {
            {"Point", LightType.Point},
            {"Spot Cone", LightType.Spot},
            {"Spot Pyramid", LightType.Pyramid},
            {"Spot Box", LightType.Box},
            {"Directional", LightType.Directional},
            {"Area Rectangle", LightType.Rectangle},
            {"Area Tube", LightType.Tube}
        };
        /// <summary>
        /// All parameter fields are created in InitControllables and read by SyncParamsVisibility
        /// to toggle Visible.
        /// </summary>
        protected ParamStringChooser lightTypeParam;
        protected ParamFloat shapeRadiusParam;
        protected ParamFloat shapeWidthParam;
        protected ParamFloat shapeHeightParam;
        protected ParamFloat spotAngleParam;
        protected ParamFloat innerSpotPercentParam;
        protected ParamFloat aspectRatioParam;
        protected ParamFloat angularDiameterParam;
        protected ParamFloat intensityParam;
        protected ParamColor colorParam;
        protected ParamBool useColorTemperatureParam;
        protected ParamFloat colorTemperatureParam;
        protected ParamFloat rangeParam;
        protected ParamBool affectDiffuseParam;
        protected ParamBool affectSpecularParam;
        protected ParamBool rangeAttenuationParam;
        protected ParamFloat fadeDistanceParam;
        protected ParamBool displayEmissiveMeshParam;
        protected ParamBool affectsVolumetricsParam;
        protected ParamFloat volumetricMultiplierParam;
        protected ParamFloat volumetricShadowDimmerParam;
        protected ParamFloat volumetricFadeDistanceParam;
        protected ParamBool shadowsEnabledParam;
        protected ParamStringChooser shadowResolutionParam;
        protected ParamStringChooser customShadowResolutionParam;
        protected ParamFloat shadowNearPlaneParam;
        protected ParamFloat areaLightShadowConeParam;
        protected ParamFloat shadowSlopeScaleDepthBiasParam;
        protected ParamFloat shadowNormalBiasParam;
        protected ParamFloat shadowDimmerParam;
        protected ParamColor shadowTintParam;
        protected ParamBool penumbraTintParam;
        protected ParamFloat shadowFadeDistanceParam;
        protected ParamInt blockerSampleCountParam;
        protected ParamInt filterSampleCountParam;
        protected ParamFloat minBlurIntensityParam;
        protected ParamFloat directionalMaxPenumbraSizeParam;
        protected ParamFloat directionalMaxSamplingDistanceParam;
        protected ParamFloat directionalMinFilterParam;
        protected ParamFloat directionalMinFilterMaxAngularDiameterParam;
        protected ParamFloat directionalBlockerSearchAngularDiameterParam;
        protected ParamFloat directionalBlockerSamplingClumpExponentParam;
        protected ParamInt directionalBlockerSampleCountParam;
        protected ParamInt directionalFilterSampleCountParam;
        protected ParamFloat softnessScaleParam;
        protected ParamStringChooser contactShadowsLevelParam;
        protected ParamBool customContactShadowsParam;

        /// <summary>
        /// Builds one parameter per setting, initializes each from the live Light or
        /// HDAdditionalLightData value, wires it to its handler, and returns them in display order.
        /// It returns the cleared, empty list if either component is missing, and null if the
        /// light's type has no label in lightTypeLookup.
        /// </summary>
        protected override List<Controllable> InitControllables() {
            controllablesList.Clear();

            // Nothing is created on this path, so the parameter fields keep their previous values
            // and visibility is not synced.
            if (lightData == null || lightComponent == null)
                return controllablesList;

            // The initial value mirrors whether the Light component is currently enabled.
            onParam = new ParamBool(this, "on", "LightOn", "On", lightComponent.enabled);
            onParam.OnValueChanged.AddListener(LightOnChanged);
            controllablesList.Add(onParam);

            // The labels are sorted alphabetically for the chooser, so the order is Area
            // Rectangle, Area Tube, Directional, Point, Spot Box, Spot Cone, Spot Pyramid.
            var lightTypeList = new List<string>(lightTypeLookup.Keys);
            lightTypeList.Sort();
            string lightTypeString = null;
            // Reverse lookup by value: for example, a light of type Spot finds "Spot Cone".
            foreach (var item in lightTypeList) {
                if (lightTypeLookup[item] == lightComponent.type) {
                    lightTypeString = item;
                    break;
                }
            }
            // At this point onParam is already in controllablesList, but the method returns null
            // instead of the list.
            if (lightTypeString == null) {
                Debug.LogError($"Light type: {lightComponent.type} not supported.");
                return null;
            }
            // The chooser is given the full sorted label list, and the label found above is its
            // current value.
            lightTypeParam = new ParamStringChooser(this, "type", "LightType", "Type", lightTypeString, lightTypeList);
            lightTypeParam.OnValueChanged.AddListener(LightTypeChanged);
            controllablesList.Add(lightTypeParam);

            shapeRadiusParam = new ParamFloat(this, "shapeRadius", "ShapeRadius", "Shape Radius", lightData.shapeRadius, 2);
            shapeRadiusParam.Max = 5f;
            shapeRadiusParam.OnValueChanged.AddListener(ShapeRadiusChanged);
            controllablesList.Add(shapeRadiusParam);

            shapeWidthParam = new ParamFloat(this, "shapeWidth", "ShapeWidth", "Shape Width", lightData.shapeWidth, 2);
            shapeWidthParam.Max = 5f;
            shapeWidthParam.OnValueChanged.AddListener(ShapeWidthChanged);
            controllablesList.Add(shapeWidthParam);

            shapeHeightParam = new ParamFloat(this, "shapeHeight", "ShapeHeight", "Shape Height", lightData.shapeHeight, 2);
            shapeHeightParam.Max = 5f;
            shapeHeightParam.OnValueChanged.AddListener(ShapeHeightChanged);
            controllablesList.Add(shapeHeightParam);

            // Spot angle is bounded from 1 to 179 with Constrained set. It starts from
            // Light.spotAngle, which is in degrees.
            spotAngleParam = new ParamFloat(this, "spotAngle", "SpotAngle", "Spot Angle", lightComponent.spotAngle, 1);
            spotAngleParam.Min = 1f;
            spotAngleParam.Max = 179f;
            spotAngleParam.Constrained = true;
            spotAngleParam.OnValueChanged.AddListener(SpotAngleChanged);
            controllablesList.Add(spotAngleParam);

            innerSpotPercentParam = new ParamFloat(this, "innerSpotPercent", "InnerSpotPercent", "Inner Spot Percent", lightData.innerSpotPercent, 1);
            innerSpotPercentParam.Max = 100f;
            innerSpotPercentParam.Constrained = true;
            innerSpotPercentParam.OnValueChanged.AddListener(InnerSpotPercentChanged);
            controllablesList.Add(innerSpotPercentParam);

            aspectRatioParam = new ParamFloat(this, "aspectRatio", "AspectRatio", "Aspect Ratio", lightData.aspectRatio, 2);
            aspectRatioParam.Min = 0.05f;
            aspectRatioParam.Max = 20f;
            aspectRatioParam.OnValueChanged.AddListener(AspectRatioChanged);
            controllablesList.Add(aspectRatioParam);

            angularDiameterParam = new ParamFloat(this, "angularDiameter", "AngularDiameter", "Angular Diameter", lightData.angularDiameter, 2);
            angularDiameterParam.Min = 0f;
            angularDiameterParam.Max = 10f;
            angularDiameterParam.OnValueChanged.AddListener(AngularDiameterChanged);
            controllablesList.Add(angularDiameterParam);

            // Intensity starts from the Light component and color from HDAdditionalLightData,
            // matching where their handlers write.
            intensityParam = new ParamFloat(this, "intensity", "LightIntensity", "Intensity", lightComponent.intensity, 0);
            intensityParam.Max = 1000f;
            intensityParam.OnValueChanged.AddListener(LightIntensityChanged);
            controllablesList.Add(intensityParam);

            colorParam = new ParamColor(this, "color", "LightColor", "Color", lightData.color);
            colorParam.OnValueChanged.AddListener(LightColorChanged);
            controllablesList.Add(colorParam);

            useColorTemperatureParam = new ParamBool(this, "useColorTemperature", "UseColorTemperature", "Use Color Temperature", lightComponent.useColorTemperature);
            useColorTemperatureParam.OnValueChanged.AddListener(UseColorTemperatureChanged);
            controllablesList.Add(useColorTemperatureParam);

            // The bounds of 1500 to 20000 are in kelvin, the unit of Light.colorTemperature.
            colorTemperatureParam = new ParamFloat(this, "colorTemperature", "ColorTemperature", "Color Temperature", lightComponent.colorTemperature, 0);
            colorTemperatureParam.Min = 1500f;
            colorTemperatureParam.Max = 20000f;
            colorTemperatureParam.OnValueChanged.AddListener(LightColorTemperatureChanged);
            controllablesList.Add(colorTemperatureParam);

            // From here on, many constructors take an empty string and a LevelOption, which groups
            // the parameter as Advanced or Expert. Parameters built without these arguments get
            // whatever the constructor uses when they are omitted.
            rangeParam = new ParamFloat(this, "range", "LightRange", "Range", lightComponent.range, 0, "", Controllable.LevelOption.Advanced);
            rangeParam.Max = 100f;
            rangeParam.OnValueChanged.AddListener(LightRangeChanged);
            controllablesList.Add(rangeParam);

            affectDiffuseParam = new ParamBool(this, "affectDiffuse", "AffectDiffuse", "Affect Diffuse", lightData.affectDiffuse, "", Controllable.LevelOption.Expert);
            affectDiffuseParam.OnValueChanged.AddListener(AffectDiffuseChanged);
            controllablesList.Add(affectDiffuseParam);

            affectSpecularParam = new ParamBool(this, "affectSpecular", "AffectSpecular", "Affect Specular", lightData.affectSpecular, "", Controllable.LevelOption.Expert);
            affectSpecularParam.OnValueChanged.AddListener(AffectSpecularChanged);
            controllablesList.Add(affectSpecularParam);

            rangeAttenuationParam = new ParamBool(this, "rangeAttenuation", "RangeAttenuation", "Range Attenuation", lightData.applyRangeAttenuation, "", Controllable.LevelOption.Expert);
            rangeAttenuationParam.OnValueChanged.AddListener(RangeAttenuationChanged);
            controllablesList.Add(rangeAttenuationParam);

            fadeDistanceParam = new ParamFloat(this, "fadeDistance", "FadeDistance", "Fade Distance", lightData.fadeDistance, 0, "", Controllable.LevelOption.Expert);
            fadeDistanceParam.Max = 10000f;
            fadeDistanceParam.OnValueChanged.AddListener(FadeDistanceChanged);
            controllablesList.Add(fadeDistanceParam);

            // The emissive mesh toggle reads the same flag that SyncParamsVisibility inverts
            // twice, so its initial value is the real setting.
            displayEmissiveMeshParam = new ParamBool(this, "displayEmissiveMesh", "DisplayEmissiveMesh", "Display Emissive Mesh", lightData.displayAreaLightEmissiveMesh);
            displayEmissiveMeshParam.OnValueChanged.AddListener(DisplayEmissiveMeshChanged);
            controllablesList.Add(displayEmissiveMeshParam);

            affectsVolumetricsParam = new ParamBool(this, "affectsVolumetrics", "AffectsVolumetrics", "Affects Volumetrics", lightData.affectsVolumetric);
            affectsVolumetricsParam.OnValueChanged.AddListener(AffectsVolumetricsChanged);
            controllablesList.Add(affectsVolumetricsParam);

            // The multiplier is bounded from 0 to 16, and the shadow dimmer below from 0 to 1.
            volumetricMultiplierParam = new ParamFloat(this, "volumetricMultiplier", "VolumetricMultiplier", "Volumetric Multiplier", lightData.volumetricDimmer, 2, "", Controllable.LevelOption.Advanced);
            volumetricMultiplierParam.Min = 0f;
            volumetricMultiplierParam.Max = 16f;
            volumetricMultiplierParam.OnValueChanged.AddListener(VolumetricMultiplierChanged);
            controllablesList.Add(volumetricMultiplierParam);

            volumetricShadowDimmerParam = new ParamFloat(this, "volumetricShadowDimmer", "VolumetricShadowDimmer", "Volumetric Shadow Dimmer", lightData.volumetricShadowDimmer, 2, "", Controllable.LevelOption.Advanced);
            volumetricShadowDimmerParam.Min = 0f;
            volumetricShadowDimmerParam.Max = 1f;
            volumetricShadowDimmerParam.OnValueChanged.AddListener(VolumetricShadowDimmerChanged);
            controllablesList.Add(volumetricShadowDimmerParam);

            volumetricFadeDistanceParam = new ParamFloat(this, "volumetricFadeDistance", "VolumetricFadeDistance", "Volumetric Fade Distance", lightData.volumetricFadeDistance, 0, "", Controllable.LevelOption.Expert);
            volumetricFadeDistanceParam.Max = 10000f;
            volumetricFadeDistanceParam.OnValueChanged.AddListener(VolumetricFadeDistanceChanged);
            controllablesList.Add(volumetricFadeDistanceParam);

            // Enabled reads true for both Soft and Hard shadows.
            shadowsEnabledParam = new ParamBool(this, "shadowsEnabled", "ShadowsEnabled", "Shadows Enabled", lightComponent.shadows != LightShadows.None);
            shadowsEnabledParam.OnValueChanged.AddListener(ShadowsEnabledChanged);
            controllablesList.Add(shadowsEnabledParam);

            // The label order Custom, Low, Medium, High, Ultra matches the cases in
            // ShadowResolutionChanged.
            var shadowResolutionList = new List<string>();
            shadowResolutionList.Add("Custom");
            shadowResolutionList.Add("Low");
            shadowResolutionList.Add("Medium");
            shadowResolutionList.Add("High");
            shadowResolutionList.Add("Ultra");
            string currentShadowResolution;
            // With the override active, Custom is shown no matter what the stored level is.
            if (lightData.shadowResolution.useOverride) {
                currentShadowResolution = "Custom";
            }
            else {
                // Levels outside 0 to 3 are displayed as Medium, but lightData's level is not
                // rewritten. It changes only when the user picks a preset.
                switch (lightData.shadowResolution.level) {
                    case 0:
                        currentShadowResolution = "Low";
                        break;
                    case 1:
                        currentShadowResolution = "Medium";
                        break;
                    case 2:
                        currentShadowResolution = "High";
                        break;
                    case 3:
                        currentShadowResolution = "Ultra";
                        break;
                    default:
                        currentShadowResolution = "Medium";
                        break;
                }
            }
            shadowResolutionParam = new ParamStringChooser(this, "shadowResolution", "ShadowResolution", "Shadow Resolution", currentShadowResolution, shadowResolutionList);
            shadowResolutionParam.OnValueChanged.AddListener(ShadowResolutionChanged);
            controllablesList.Add(shadowResolutionParam);

            var customShadowResolutionList = new List<string>();
            customShadowResolutionList.Add("128");
            customShadowResolutionList.Add("256");
            customShadowResolutionList.Add("512");
            customShadowResolutionList.Add("1024");
            customShadowResolutionList.Add("2048");
            customShadowResolutionList.Add("4096");
            // The override is shown as its decimal text, so 2048 becomes "2048".
            string currentCustomShadowResolution = $"{lightData.shadowResolution.@override}";
            // A value not in the list, such as 300, is replaced by 1024 in both the chooser and
            // lightData. Building the parameters can therefore modify the light even when
            // useOverride is false.
            if (!customShadowResolutionList.Contains(currentCustomShadowResolution)) {
                currentCustomShadowResolution = "1024";
                lightData.shadowResolution.@override = 1024;
            }
            customShadowResolutionParam = new ParamStringChooser(this, "customShadowResolution", "CustomShadowResolution", "Custom Shadow Resolution", currentCustomShadowResolution, customShadowResolutionList);
            customShadowResolutionParam.OnValueChanged.AddListener(CustomShadowResolutionChanged);
            controllablesList.Add(customShadowResolutionParam);

            shadowNearPlaneParam = new ParamFloat(this, "shadowNearPlane", "ShadowNearPlane", "Shadow Near Plane", lightData.shadowNearPlane, 2, "", Controllable.LevelOption.Advanced);
            shadowNearPlaneParam.Min = 0f;
            shadowNearPlaneParam.Max = 10f;
            shadowNearPlaneParam.Constrained = true;
            shadowNearPlaneParam.OnValueChanged.AddListener(ShadowNearPlaneChanged);
            controllablesList.Add(shadowNearPlaneParam);

            // The shadow cone is bounded from 10 to 179, with Constrained set.
            areaLightShadowConeParam = new ParamFloat(this, "areaLightShadowCone", "AreaLightShadowCone", "Shadow Cone", lightData.areaLightShadowCone, 2, "", Controllable.LevelOption.Advanced);
            areaLightShadowConeParam.Min = 10f;
            areaLightShadowConeParam.Max = 179f;
            areaLightShadowConeParam.Constrained = true;
            areaLightShadowConeParam.OnValueChanged.AddListener(AreaLightShadowConeChanged);
            controllablesList.Add(areaLightShadowConeParam);

            shadowSlopeScaleDepthBiasParam = new ParamFloat(this, "shadowSlopeScaleDepthBias", "ShadowSlopeScaleDepthBias", "Shadow Slope Scale Depth Bias", lightData.slopeBias, 2, "", Controllable.LevelOption.Expert);
            shadowSlopeScaleDepthBiasParam.Constrained = true;
            shadowSlopeScaleDepthBiasParam.OnValueChanged.AddListener(ShadowSlopeScaleDepthBiasChanged);
            controllablesList.Add(shadowSlopeScaleDepthBiasParam);

            shadowNormalBiasParam = new ParamFloat(this, "shadowNormalBias", "ShadowNormalBias", "Shadow Normal Bias", lightData.normalBias, 2, "", Controllable.LevelOption.Expert);
            shadowNormalBiasParam.Max = 5f;
            shadowNormalBiasParam.Constrained = true;
            shadowNormalBiasParam.OnValueChanged.AddListener(ShadowNormalBiasChanged);
            controllablesList.Add(shadowNormalBiasParam);

            // Shadow dimmer is capped at 1, as are min blur intensity and the volumetric shadow
            // dimmer.
            shadowDimmerParam = new ParamFloat(this, "shadowDimmer", "ShadowDimmer", "Shadow Dimmer", lightData.shadowDimmer, 2, "", Controllable.LevelOption.Advanced);
            shadowDimmerParam.Max = 1f;
            shadowDimmerParam.Constrained = true;
            shadowDimmerParam.OnValueChanged.AddListener(ShadowDimmerChanged);
            controllablesList.Add(shadowDimmerParam);

            shadowTintParam = new ParamColor(this, "shadowTint", "ShadowTint", "Shadow Tint", lightData.shadowTint, "", Controllable.LevelOption.Advanced);
            shadowTintParam.OnValueChanged.AddListener(ShadowTintChanged);
            controllablesList.Add(shadowTintParam);

            penumbraTintParam = new ParamBool(this, "penumbraTint", "PenumbraTint", "Shadow Penumbra Tint", lightData.penumbraTint, "", Controllable.LevelOption.Advanced);
            penumbraTintParam.OnValueChanged.AddListener(PenumbraTintChanged);
            controllablesList.Add(penumbraTintParam);

            shadowFadeDistanceParam = new ParamFloat(this, "shadowFadeDistance", "ShadowFadeDistance", "Shadow Fade Distance", lightData.shadowFadeDistance, 0, "", Controllable.LevelOption.Expert);
            shadowFadeDistanceParam.Max = 10000f;
            shadowFadeDistanceParam.OnValueChanged.AddListener(ShadowFadeDistanceChanged);
            controllablesList.Add(shadowFadeDistanceParam);

            // All four sample-count parameters are ParamInt values bounded from 1 to 64 with
            // Constrained set.
            blockerSampleCountParam = new ParamInt(this, "blockerSampleCount", "BlockerSampleCount", "Blocker Sample Count", lightData.blockerSampleCount, "", Controllable.LevelOption.Expert);
            blockerSampleCountParam.Min = 1;
            blockerSampleCountParam.Max = 64;
            blockerSampleCountParam.Constrained = true;
            blockerSampleCountParam.OnValueChanged.AddListener(BlockerSampleCountChanged);
            controllablesList.Add(blockerSampleCountParam);

            filterSampleCountParam = new ParamInt(this, "filterSampleCount", "FilterSampleCount", "Shadow Filter Sample Count", lightData.filterSampleCount, "", Controllable.LevelOption.Expert);
            filterSampleCountParam.Min = 1;
            filterSampleCountParam.Max = 64;
            filterSampleCountParam.Constrained = true;
            filterSampleCountParam.OnValueChanged.AddListener(FilterSampleCountChanged);
            controllablesList.Add(filterSampleCountParam);

            // Min blur intensity, Directional Min Filter Size and softness scale are built without
            // a LevelOption, unlike their neighbours.
            minBlurIntensityParam = new ParamFloat(this, "minBlurIntensity", "MinBlurIntensity", "Shadow Min Blur Intensity", lightData.minFilterSize, 2);
            minBlurIntensityParam.Max = 1f;
            minBlurIntensityParam.Constrained = true;
            minBlurIntensityParam.OnValueChanged.AddListener(MinBlurIntensityChanged);
            controllablesList.Add(minBlurIntensityParam);

            // Max penumbra size and max sampling distance share the range 0 to 2.
            directionalMaxPenumbraSizeParam = new ParamFloat(this, "directionalMaxPenumbraSize", "DirectionalMaxPenumbraSize", "Directional Max Penumbra Size", lightData.dirLightPCSSMaxPenumbraSize, 2, "", Controllable.LevelOption.Expert);
            directionalMaxPenumbraSizeParam.Min = 0f;
            directionalMaxPenumbraSizeParam.Max = 2f;
            directionalMaxPenumbraSizeParam.OnValueChanged.AddListener(DirectionalMaxPenumbraSizeChanged);
            controllablesList.Add(directionalMaxPenumbraSizeParam);

            directionalMaxSamplingDistanceParam = new ParamFloat(this, "directionalMaxSamplingDistance", "DirectionalMaxSamplingDistance", "Directional Max Sampling Distance", lightData.dirLightPCSSMaxSamplingDistance, 2, "", Controllable.LevelOption.Expert);
            directionalMaxSamplingDistanceParam.Min = 0f;
            directionalMaxSamplingDistanceParam.Max = 2f;
            directionalMaxSamplingDistanceParam.OnValueChanged.AddListener(DirectionalMaxSamplingDistanceChanged);
            controllablesList.Add(directionalMaxSamplingDistanceParam);

            directionalMinFilterParam = new ParamFloat(this, "directionalMinFilter", "DirectionalMinFilter", "Directional Min Filter Size", lightData.dirLightPCSSMinFilterSizeTexels, 2);
            directionalMinFilterParam.Min = 0f;
            directionalMinFilterParam.Max = 10f;
            directionalMinFilterParam.OnValueChanged.AddListener(DirectionalMinFilterChanged);
            controllablesList.Add(directionalMinFilterParam);

            // The two directional angular-diameter settings share the range 0 to 20.
            directionalMinFilterMaxAngularDiameterParam = new ParamFloat(this, "directionalMinFilterMaxAngularDiameter", "DirectionalMinFilterMaxAngularDiameter", "Directional Min Filter Max Angular Diameter", lightData.dirLightPCSSMinFilterMaxAngularDiameter, 2, "", Controllable.LevelOption.Expert);
            directionalMinFilterMaxAngularDiameterParam.Min = 0f;
            directionalMinFilterMaxAngularDiameterParam.Max = 20f;
            directionalMinFilterMaxAngularDiameterParam.OnValueChanged.AddListener(DirectionalMinFilterMaxAngularDiameterChanged);
            controllablesList.Add(directionalMinFilterMaxAngularDiameterParam);

            directionalBlockerSearchAngularDiameterParam = new ParamFloat(this, "directionalBlockerSearchAngularDiameter", "DirectionalBlockerSearchAngularDiameter", "Directional Blocker Search Angular Diameter", lightData.dirLightPCSSBlockerSearchAngularDiameter, 2, "", Controllable.LevelOption.Expert);
            directionalBlockerSearchAngularDiameterParam.Min = 0f;
            directionalBlockerSearchAngularDiameterParam.Max = 20f;
            directionalBlockerSearchAngularDiameterParam.OnValueChanged.AddListener(DirectionalBlockerSearchAngularDiameterChanged);
            controllablesList.Add(directionalBlockerSearchAngularDiameterParam);

            // Clump exponent is bounded from 0 to 6 and is the only directional float with
            // Constrained set.
            directionalBlockerSamplingClumpExponentParam = new ParamFloat(this, "directionalBlockerSamplingClumpExponent", "DirectionalBlockerSamplingClumpExponent", "Directional Blocker Sampling Clump Exponent", lightData.dirLightPCSSBlockerSamplingClumpExponent, 2, "", Controllable.LevelOption.Expert);
            directionalBlockerSamplingClumpExponentParam.Min = 0f;
            directionalBlockerSamplingClumpExponentParam.Max = 6f;
            directionalBlockerSamplingClumpExponentParam.Constrained = true;
            directionalBlockerSamplingClumpExponentParam.OnValueChanged.AddListener(DirectionalBlockerSamplingClumpExponentChanged);
            controllablesList.Add(directionalBlockerSamplingClumpExponentParam);

            directionalBlockerSampleCountParam = new ParamInt(this, "directionalBlockerSampleCount", "DirectionalBlockerSampleCount", "Directional Blocker Sample Count", lightData.dirLightPCSSBlockerSampleCount, "", Controllable.LevelOption.Expert);
            directionalBlockerSampleCountParam.Min = 1;
            directionalBlockerSampleCountParam.Max = 64;
            directionalBlockerSampleCountParam.Constrained = true;
            directionalBlockerSampleCountParam.OnValueChanged.AddListener(DirectionalBlockerSampleCountChanged);
            controllablesList.Add(directionalBlockerSampleCountParam);

            directionalFilterSampleCountParam = new ParamInt(this, "directionalFilterSampleCount", "DirectionalFilterSampleCount", "Directional Filter Sample Count", lightData.dirLightPCSSFilterSampleCount, "", Controllable.LevelOption.Expert);
            directionalFilterSampleCountParam.Min = 1;
            directionalFilterSampleCountParam.Max = 64;
            directionalFilterSampleCountParam.Constrained = true;
            directionalFilterSampleCountParam.OnValueChanged.AddListener(DirectionalFilterSampleCountChanged);
            controllablesList.Add(directionalFilterSampleCountParam);

            softnessScaleParam = new ParamFloat(this, "softnessScale", "SoftnessScale", "Shadow Softness Scale", lightData.softnessScale, 2);
            softnessScaleParam.Max = 10f;
            softnessScaleParam.OnValueChanged.AddListener(SoftnessScaleChanged);
            controllablesList.Add(softnessScaleParam);

            // Contact shadows have no Ultra entry. Levels 0 to 2 map to Low, Medium and High;
            // anything else shows Medium without rewriting lightData.
            var contactShadowsLevelList = new List<string>();
            contactShadowsLevelList.Add("Custom");
            contactShadowsLevelList.Add("Low");
            contactShadowsLevelList.Add("Medium");
            contactShadowsLevelList.Add("High");
            string currentContactShadowsLevel;
            if (lightData.useContactShadow.useOverride) {
                currentContactShadowsLevel = "Custom";
            }
            else {
                switch (lightData.useContactShadow.level) {
                    case 0:
                        currentContactShadowsLevel = "Low";
                        break;
                    case 1:
                        currentContactShadowsLevel = "Medium";
                        break;
                    case 2:
                        currentContactShadowsLevel = "High";
                        break;
                    default:
                        currentContactShadowsLevel = "Medium";
                        break;
                }
            }
            // The contact shadow chooser and the custom boolean below are both grouped as
            // Advanced.
            contactShadowsLevelParam = new ParamStringChooser(this, "contactShadowsLevel", "ContactShadowsLevel", "Contact Shadows Level", currentContactShadowsLevel, contactShadowsLevelList, "", Controllable.LevelOption.Advanced);
            contactShadowsLevelParam.OnValueChanged.AddListener(ContactShadowsLevelChanged);
            controllablesList.Add(contactShadowsLevelParam);

            // Starts from the stored override boolean and is shown only while the level is Custom,
            // through SyncParamsVisibility.
            customContactShadowsParam = new ParamBool(this, "customContactShadows", "CustomContactShadows", "Custom Contact Shadows", lightData.useContactShadow.@override, "", Controllable.LevelOption.Advanced);
            customContactShadowsParam.OnValueChanged.AddListener(CustomContactShadowsChanged);
            controllablesList.Add(customContactShadowsParam);

            // This must run after every parameter field is assigned, because SyncParamsVisibility
            // reads all of them. Calling it earlier would dereference fields that are still null.
            SyncParamsVisibility();

            // On success the list holds every parameter created above, in the order they were
            // added.
            return controllablesList;
        }

        // Unity Callbacks

        protected virtual void Reset() {
            // Set defaults if fields are empty

            if (string.IsNullOrEmpty(_id)) {
                // Only _id gets a default here, and only when it is null or empty. Unity calls
                // Reset when the component is added or reset in the editor.
                _id = "Light";
            }
        }

        /// <summary>
        /// The lookups run once, guarded by awakeCalled. base.Awake is also called only inside that
        /// guard, so once awakeCalled is true, later calls do nothing here.
        /// </summary>
        public override void Awake() {
            // If plugin is being deserialized it will arrive
            // without calling Init, so we have to do some
            // of our setup here.
            if (!awakeCalled) {
                if (lightData == null) {
                    // An inspector-assigned lightData is kept; otherwise the component on this
                    // GameObject is used, and it may still be null.
                    lightData = GetComponent<HDAdditionalLightData>();
                }
                    
                if (lightData != null) {
                    // The Light is taken from lightData's GameObject, which may differ from this
                    // one when lightData was assigned from elsewhere.
                    lightComponent = lightData.GetComponent<Light>();
                }

                // Called after the lookups, so both component fields are already set when
                // base.Awake runs.
                base.Awake();
            }
        }
    }
}
