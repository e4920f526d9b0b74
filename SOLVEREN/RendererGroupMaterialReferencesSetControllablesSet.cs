/*
 * Turns the materials of a RendererGroupMaterialReferencesSet into editable controllables (colors,
 * floats, ranges and textures) once those materials load, and writes edits back into the
 * materials. When all loaded materials share one shader and overlay flag, one shared control set
 * is built from the first material. Extra per-material controls are added only for properties
 * whose values differ from the first; those properties are recorded in materialOverrides so that
 * shared edits skip them. Otherwise every material gets its own group of controls. Awake
 * subscribes to the references set's load, attach and detach events and OnDestroy removes them;
 * controllables exist only after OnMaterialsLoaded calls RebuildControllablesFrom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UltimateCore;
using UnityEngine.Rendering.HighDefinition;

namespace SOLVEREN {
    // A ControllablesSet designed to expose common material properties (such as colors and textures) of a RendererGroupMaterialReferencesSet
    public class RendererGroupMaterialReferencesSetControllablesSet : ControllablesSet {
        public RendererGroupMaterialReferencesSet rendererGroupMaterialReferencesSet;

        /// <summary>
        /// Materials captured at the last load. The index bound into each per-material listener is
        /// a position in this array.
        /// </summary>
        protected RendererGroupMaterialReferencesSet.OverlayMaterialWithReference[] overlayMaterials;
        /// <summary>
        /// Becomes true once a load has rebuilt the controllables, even if no controls were built.
        /// </summary>
        protected bool materialsReady = false;

        /// <summary>
        /// For each material, the names of properties that have their own per-material control;
        /// shared edits leave those properties alone on that material. A material with no entry
        /// accepts every shared edit.
        /// </summary>
        protected Dictionary<RendererGroupMaterialReferencesSet.OverlayMaterialWithReference, HashSet<string>> materialOverrides = new Dictionary<RendererGroupMaterialReferencesSet.OverlayMaterialWithReference, HashSet<string>>();

        /// <summary>
        /// Shared float handler: writes the value to every loaded material except those that have
        /// their own control for this property. It then notifies the references set once, and does
        /// nothing when no materials are loaded.
        /// </summary>
        protected void ParamFloatChanged(ParamFloat paramFloat) {
            if(overlayMaterials != null && overlayMaterials.Length > 0) {
                foreach(RendererGroupMaterialReferencesSet.OverlayMaterialWithReference overlayMaterial in overlayMaterials) {
                    if(overlayMaterial.material != null) {
                        HashSet<string> notAllowedOverride;
                        if(materialOverrides.TryGetValue(overlayMaterial, out notAllowedOverride)) {
                            if (!notAllowedOverride.Contains(paramFloat.Id))
                            {
                                overlayMaterial.material.SetFloat(paramFloat.Id, paramFloat.Value);
                            }
                        }
                        else {
                            overlayMaterial.material.SetFloat(paramFloat.Id, paramFloat.Value);
                        }
                    }
                }
                // A single notification after the loop, rather than one per material.
                rendererGroupMaterialReferencesSet.NotifyMaterialsChanged();
            }
        }

        /// <summary>
        /// Per-material handler bound to one index when the control was built. It writes only to
        /// that material, ignores materialOverrides, and sends no notification when that material
        /// is null.
        /// </summary>
        protected void ParamFloatChanged(ParamFloat paramFloat, int materialIndex) {
            RendererGroupMaterialReferencesSet.OverlayMaterialWithReference overlayMaterial = overlayMaterials[materialIndex];
            if (overlayMaterial.material != null) {
                overlayMaterial.material.SetFloat(paramFloat.Id, paramFloat.Value);
                rendererGroupMaterialReferencesSet.NotifyMaterialsChanged();
            }
        }

        /// <summary>
        /// Color version of the shared handler, with the same skip rule based on materialOverrides.
        /// </summary>
        protected void ParamColorChanged(ParamColor paramColor) {
            if (overlayMaterials != null && overlayMaterials.Length > 0) {
                foreach (RendererGroupMaterialReferencesSet.OverlayMaterialWithReference overlayMaterial in overlayMaterials) {
                    if (overlayMaterial.material != null) {
                        HashSet<string> notAllowedOverride;
                        if(materialOverrides.TryGetValue(overlayMaterial, out notAllowedOverride)) {
                            if (!notAllowedOverride.Contains(paramColor.Id)) {
                                overlayMaterial.material.SetColor(paramColor.Id, paramColor.Value);
                            }
                        }
                        else {
                            overlayMaterial.material.SetColor(paramColor.Id, paramColor.Value);
                        }
                    }
                }
                rendererGroupMaterialReferencesSet.NotifyMaterialsChanged();
            }
        }

        /// <summary>
        /// Color version of the per-material handler; it does not consult materialOverrides.
        /// </summary>
        protected void ParamColorChanged(ParamColor paramColor, int materialIndex) {
            RendererGroupMaterialReferencesSet.OverlayMaterialWithReference overlayMaterial = overlayMaterials[materialIndex];
            if (overlayMaterial.material != null) {
                overlayMaterial.material.SetColor(paramColor.Id, paramColor.Value);
                rendererGroupMaterialReferencesSet.NotifyMaterialsChanged();
            }
        }

        /// <summary>
        /// Appends controls for the shader properties of one material. With index -1 the controls
        /// are shared and call the handlers that touch all materials; any other index binds them to
        /// that one material. For an overlay material, only properties named in its
        /// overlayProperties are exposed.
        /// </summary>
        protected void AddControllablesForOverlayMaterial(List<Controllable> controllables, RendererGroupMaterialReferencesSet.OverlayMaterialWithReference overlayMaterial, string groupName = "", int index = -1) {
            if (overlayMaterial.material != null && overlayMaterial.material.shader != null) {
                HashSet<string> overlayPropertiesNames = null;
                if (overlayMaterial.isOverlay) {
                    overlayPropertiesNames = new HashSet<string>();
                    foreach(RendererGroup.OverlayProperty overlayProperty in overlayMaterial.overlayProperties) {
                        overlayPropertiesNames.Add(overlayProperty.name);
                    }
                }

                var shader = overlayMaterial.material.shader;
                var n = shader.GetPropertyCount();
                for (int i = 0; i < n; i++)
                {
                    ShaderPropertyFlags flags = shader.GetPropertyFlags(i);
                    // Per-renderer properties and normal-map textures get no control.
                    if ((flags.HasFlag(ShaderPropertyFlags.PerRendererData) == false)
                           && (flags.HasFlag(ShaderPropertyFlags.Normal) == false))
                    {
                        string pname = shader.GetPropertyName(i);

                        if (overlayPropertiesNames == null || overlayPropertiesNames.Contains(pname)) {
                            string pdesc = shader.GetPropertyDescription(i);
                            var ptype = shader.GetPropertyType(i);

                            switch (ptype)
                            {
                                case ShaderPropertyType.Color:
                                    Color color = overlayMaterial.material.GetColor(pname);
                                    // A color with any channel above 1, such as an HDR value of
                                    // (2, 1, 1), gets no control.
                                    if (color.r > 1f || color.g > 1f || color.b > 1f) break;
                                    ParamColor colorParam = new ParamColor(this, pname, "MaterialColor", pdesc, overlayMaterial.material.GetColor(pname), groupName);
                                    if (index != -1) {
                                        colorParam.OnValueChanged.AddListener((ParamColor param) => { ParamColorChanged(param, index); });
                                    }
                                    else {
                                        colorParam.OnValueChanged.AddListener(ParamColorChanged);
                                    }
                                    controllables.Add(colorParam);
                                    break;
                                case ShaderPropertyType.Float:
                                    ParamFloat floatParam = new ParamFloat(this, pname, "MaterialFloat", pdesc, overlayMaterial.material.GetFloat(pname), 2, groupName);
                                    if (index != -1) {
                                        floatParam.OnValueChanged.AddListener((ParamFloat param) => { ParamFloatChanged(param, index); });
                                    }
                                    else {
                                        floatParam.OnValueChanged.AddListener(ParamFloatChanged);
                                    }
                                    // Plain float properties are marked Constrained without a Min
                                    // or Max being set here, while Range properties below take
                                    // their limits from the shader.
                                    floatParam.Constrained = true;
                                    controllables.Add(floatParam);
                                    break;
                                case ShaderPropertyType.Range:
                                    // The limits come from the shader declaration; Range(0, 1)
                                    // gives Min 0 and Max 1.
                                    Vector2 range = shader.GetPropertyRangeLimits(i);

                                    ParamFloat rangeParam = new ParamFloat(this, pname, "MaterialFloat", pdesc, overlayMaterial.material.GetFloat(pname), 2, groupName);
                                    if (index != -1) {
                                        rangeParam.OnValueChanged.AddListener((ParamFloat param) => { ParamFloatChanged(param, index); });
                                    }
                                    else {
                                        rangeParam.OnValueChanged.AddListener(ParamFloatChanged);
                                    }
                                    rangeParam.Min = range.x;
                                    rangeParam.Max = range.y;
                                    rangeParam.Constrained = true;
                                    controllables.Add(rangeParam);
                                    break;
                                case ShaderPropertyType.Texture:
                                    Texture texture = overlayMaterial.material.GetTexture(pname);
                                    ParamTexture textureParam = new ParamTexture(this, pname, "MaterialTexture", pdesc, texture, groupName);
                                    // Texture controls get no change listener, and they are hidden
                                    // when the material has no texture in that slot.
                                    textureParam.Visible = texture != null;
                                    controllables.Add(textureParam);
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the references set's loadOnEnable flag and is false when no references set is
        /// assigned.
        /// </summary>
        public bool WillLoadMaterials {
            get {
                if(rendererGroupMaterialReferencesSet != null && rendererGroupMaterialReferencesSet.loadOnEnable) {
                    return true;
                }
                return false;
            }
        }

        public bool MaterialsReady {
            get {
                return materialsReady;
            }
        }

        /// <summary>
        /// Rebuilds all controllables from the freshly loaded materials; it is wired to the
        /// references set's OnMaterialsLoaded event in Awake.
        /// </summary>
        protected void OnMaterialsLoaded(RendererGroupMaterialReferencesSet referencesSet) {
            List<Controllable> newControllables = new List<Controllable>();
            overlayMaterials = referencesSet.overlayMaterials;
            if (overlayMaterials != null && overlayMaterials.Length > 0) {
                // If the first material or its shader is missing, no controls are built. The empty
                // list still replaces the old controllables, and materialsReady still becomes
                // true.
                RendererGroupMaterialReferencesSet.OverlayMaterialWithReference oms = overlayMaterials[0];
                if (oms.material != null && oms.material.shader != null)
                {
                    bool sameTypes = true;
                    var firstShader = overlayMaterials[0].material.shader;
                    var firstIsOverlay = overlayMaterials[0].isOverlay;
                    // Materials count as the same type only when every non-null material uses the
                    // first material's shader and every material has the first material's overlay
                    // flag.
                    for(int i = 1; i < overlayMaterials.Length; i++)
                    {
                        if (overlayMaterials[i].material != null && overlayMaterials[i].material.shader != firstShader)
                        {
                            sameTypes = false;
                            break;
                        }
                        if(overlayMaterials[i].isOverlay != firstIsOverlay)
                        {
                            sameTypes = false;
                            break;
                        }
                    }
                    if (sameTypes)
                    {
                        // Shared controls come from the first material with index -1, so edits to
                        // them reach every material.
                        AddControllablesForOverlayMaterial(newControllables, oms);

                        var shader = oms.material.shader;
                        var n = shader.GetPropertyCount();
                        HashSet<string> overlayPropertiesNames = null;
                        // The overlay property filter is taken from the first material and applied
                        // to every other material as well.
                        if (oms.isOverlay) {
                            overlayPropertiesNames = new HashSet<string>();
                            foreach (RendererGroup.OverlayProperty overlayProperty in oms.overlayProperties) {
                                overlayPropertiesNames.Add(overlayProperty.name);
                            }
                        }
                        for (int k = 1; k < overlayMaterials.Length; k++)
                        {
                            var om = overlayMaterials[k];
                            if (om.material != null && om.material.shader != null) {
                                // Per-material controls are grouped under the material's first
                                // mapped name, or under the material's own name when it has none.
                                var groupName = om.mapToNames.Length > 0 ? om.mapToNames[0] : om.material.name;
                                // A fresh copy for each iteration, so each listener keeps its own
                                // index rather than the loop variable's final value.
                                var indexCopy = k;
                                // Properties are listed from the first material's shader, which
                                // the sameTypes check has shown to be this material's shader too.
                                for (int i = 0; i < n; i++)
                                {
                                    string propName = shader.GetPropertyName(i);
                                    if (overlayPropertiesNames == null || overlayPropertiesNames.Contains(propName)) {
                                        string propDesc = shader.GetPropertyDescription(i);

                                        var ptype = shader.GetPropertyType(i);
                                        switch (ptype)
                                        {
                                            case ShaderPropertyType.Color:
                                                // A control is added only where this material
                                                // differs from the first. For example, if material 0
                                                // has a red _Color and material 2 a blue one,
                                                // material 2 gets its own _Color control and is left
                                                // out of shared _Color edits.
                                                if (oms.material.GetColor(propName) != om.material.GetColor(propName))
                                                {
                                                    var cp = new ParamColor(this, propName, "MaterialColor", propDesc, om.material.GetColor(propName), groupName);
                                                    HashSet<string> notAllowedOverride;
                                                    // The override set is created the first time this
                                                    // material needs one and reused for its later
                                                    // properties.
                                                    if(!materialOverrides.TryGetValue(om, out notAllowedOverride)) {
                                                        notAllowedOverride = new HashSet<string>();
                                                        materialOverrides.Add(om, notAllowedOverride);
                                                    }
                                                    notAllowedOverride.Add(propName);
                                                    cp.OnValueChanged.AddListener((ParamColor param) => { ParamColorChanged(param, indexCopy); });
                                                    newControllables.Add(cp);
                                                }
                                                break;
                                            case ShaderPropertyType.Float:
                                                if (oms.material.GetFloat(propName) != om.material.GetFloat(propName))
                                                {
                                                    var fp = new ParamFloat(this, propName, "MaterialFloat", propDesc, om.material.GetFloat(propName), 2, groupName);
                                                    HashSet<string> notAllowedOverride;
                                                    if(!materialOverrides.TryGetValue(om, out notAllowedOverride)) {
                                                        notAllowedOverride = new HashSet<string>();
                                                        materialOverrides.Add(om, notAllowedOverride);
                                                    }
                                                    notAllowedOverride.Add(propName);
                                                    fp.OnValueChanged.AddListener((ParamFloat param) => { ParamFloatChanged(param, indexCopy); });
                                                    fp.Constrained = true;
                                                    newControllables.Add(fp);
                                                }
                                                break;
                                            case ShaderPropertyType.Range:
                                                if (oms.material.GetFloat(propName) != om.material.GetFloat(propName))
                                                {
                                                    var range = shader.GetPropertyRangeLimits(i);

                                                    var rp = new ParamFloat(this, propName, "MaterialFloat", propDesc, om.material.GetFloat(propName), 2, groupName);
                                                    HashSet<string> notAllowedOverride;
                                                    if(!materialOverrides.TryGetValue(om, out notAllowedOverride)) {
                                                        notAllowedOverride = new HashSet<string>();
                                                        materialOverrides.Add(om, notAllowedOverride);
                                                    }
                                                    notAllowedOverride.Add(propName);
                                                    rp.OnValueChanged.AddListener((ParamFloat param) => { ParamFloatChanged(param, indexCopy); });
                                                    rp.Min = range.x;
                                                    rp.Max = range.y;
                                                    rp.Constrained = true;
                                                    newControllables.Add(rp);
                                                }
                                                break;
                                            case ShaderPropertyType.Texture:
                                                // Textures are compared by reference. The differing
                                                // texture is recorded as an override, but its
                                                // control gets no listener.
                                                if (oms.material.GetTexture(propName) != om.material.GetTexture(propName))
                                                {
                                                    Texture t = om.material.GetTexture(propName);
                                                    var tp = new ParamTexture(this, propName, "MaterialTexture", propDesc, t, groupName);
                                                    tp.Visible = (t != null);
                                                    HashSet<string> notAllowedOverride;
                                                    if(!materialOverrides.TryGetValue(om, out notAllowedOverride)) {
                                                        notAllowedOverride = new HashSet<string>();
                                                        materialOverrides.Add(om, notAllowedOverride);
                                                    }
                                                    notAllowedOverride.Add(propName);
                                                    newControllables.Add(tp);
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With mixed shaders or overlay flags, each material gets its own group of
                        // controls bound to its index. No shared controls and no override entries
                        // are made in this case.
                        for (int i = 0; i < overlayMaterials.Length; i++) {
                            var om = overlayMaterials[i];
                            var groupName = om.mapToNames.Length > 0 ? om.mapToNames[0] : (om.material != null ? om.material.name : "");
                            AddControllablesForOverlayMaterial(newControllables, om, groupName, i);
                        }
                    }
                }
            }
            // Replaces the current controllables even when the new list is empty.
            RebuildControllablesFrom(newControllables);
            materialsReady = true;
        }

        /// <summary>
        /// When the references set is attached, this set calls SearchForContainer and
        /// RequestUIVisibility.
        /// </summary>
        protected void OnReferencesSetAttached(Attachment attachment) {
            SearchForContainer();
            RequestUIVisibility();
        }

        protected void OnReferencesSetDetached(Attachment attachment) {
            // On detach the container reference is dropped and global selection is cleared.
            Container = null;
            GlobalSelected = false;
        }

        /// <summary>
        /// Returns no shared controllables; they are built later, when the materials load.
        /// </summary>
        protected override List<Controllable> InitControllables() {
            // This class is not designed to provide any shared controllables data, it is just helper to create individual control sets depending on what
            // the referenced renderer group is using.
            return null;
        }

        /// <summary>
        /// The awakeCalled guard keeps repeated Awake calls from adding duplicate listeners. When
        /// no references set is assigned, the one on the same GameObject is used.
        /// </summary>
        public override void Awake() {
            if (!awakeCalled) {
                base.Awake();

                if (rendererGroupMaterialReferencesSet == null) {
                    rendererGroupMaterialReferencesSet = GetComponent<RendererGroupMaterialReferencesSet>();
                }
                if (rendererGroupMaterialReferencesSet != null) {
                    rendererGroupMaterialReferencesSet.OnMaterialsLoaded.AddListener(OnMaterialsLoaded);
                    rendererGroupMaterialReferencesSet.onAttached.AddListener(OnReferencesSetAttached);
                    rendererGroupMaterialReferencesSet.onDetached.AddListener(OnReferencesSetDetached);
                }
            }
        }
        /// <summary>
        /// Removes the three listeners added in Awake, so the references set holds no callbacks to
        /// this destroyed component.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            if (rendererGroupMaterialReferencesSet != null) {
                rendererGroupMaterialReferencesSet.OnMaterialsLoaded.RemoveListener(OnMaterialsLoaded);
                rendererGroupMaterialReferencesSet.onAttached.RemoveListener(OnReferencesSetAttached);
                rendererGroupMaterialReferencesSet.onDetached.RemoveListener(OnReferencesSetDetached);
            }
        }
    }
}
