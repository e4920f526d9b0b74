/*
 * Builds params from the shader properties of each distinct material on a MeshRenderer. Slots that
 * share one material asset are grouped, so a single param drives all of them. Edits go to the
 * renderer's own material instances by slot index and leave the shared asset alone. Color, float,
 * range and texture properties become params, while hidden properties, properties that can't be
 * changed and HDR colors are skipped. When there is more than one distinct material, each
 * material's params are grouped under its name.
 */
using System.Collections.Generic;
using UnityEngine;
using UltimateCore;


namespace SOLVEREN
{
    public class MeshRendererMaterialsControllablesSet : ControllablesSet
    {
        public MeshRenderer meshRenderer;

        /// <summary>
        /// These are the renderer's own material instances, indexed by slot number;
        /// InitControllables sets the array before any param listener can run.
        /// </summary>
        protected Material[] materials;

        protected void ParamFloatChanged(ParamFloat paramFloat, List<int> materialIndices)
        {
            foreach (var materialIndex in materialIndices)
            {
                // The param's Id is the shader property name it was created with, so it addresses
                // the same property on each instance.
                materials[materialIndex].SetFloat(paramFloat.Id, paramFloat.Value);
            }
        }

        protected void ParamColorChanged(ParamColor paramColor, List<int> materialIndices)
        {
            foreach (var materialIndex in materialIndices)
            {
                materials[materialIndex].SetColor(paramColor.Id, paramColor.Value);
            }
        }

        /// <summary>
        /// Here indices lists every slot that uses this material, and each listener closes over it
        /// so one edit reaches all those slots.
        /// </summary>
        protected void AddControllablesForMaterial(List<Controllable> controllables, Material material, string groupName, List<int> indices)
        {
            if(material != null && material.shader != null)
            {
                var shader = material.shader;

                int propertyCount = shader.GetPropertyCount();
                for (int i = 0; i < propertyCount; i++)
                {
                    var propertyFlags = shader.GetPropertyFlags(i);
                    // Properties marked HideInInspector or NonModifiableTextureData get no param.
                    if (!propertyFlags.HasFlag(UnityEngine.Rendering.ShaderPropertyFlags.HideInInspector) && 
                        !propertyFlags.HasFlag(UnityEngine.Rendering.ShaderPropertyFlags.NonModifiableTextureData))
                    {
                        var propertyName = shader.GetPropertyName(i);
                        var propertyDescription = shader.GetPropertyDescription(i);
                        var propertyType = shader.GetPropertyType(i);
                        switch (propertyType)
                        {
                            case UnityEngine.Rendering.ShaderPropertyType.Color:
                                var color = material.GetColor(propertyName);
                                // Filter out hdr colors
                                if(color.r > 1 || color.g > 1 || color.b > 1)
                                {
                                    // This continue skips to the next shader property, so no param
                                    // is made; only r, g and b are checked, so a color of (2, 0.5,
                                    // 0.5, 1) is skipped whatever its alpha.
                                    continue;
                                }
                                var paramColor = new ParamColor(this, propertyName, "MaterialColor", propertyDescription, material.GetColor(propertyName), groupName);
                                paramColor.OnValueChanged.AddListener((p) => {
                                    ParamColorChanged(p, indices);
                                });
                                controllables.Add(paramColor);
                                break;
                            case UnityEngine.Rendering.ShaderPropertyType.Float:
                                var paramFloat = new ParamFloat(this, propertyName, "MaterialFloat", propertyDescription, material.GetFloat(propertyName), groupName: groupName);
                                paramFloat.OnValueChanged.AddListener((p) => {
                                    ParamFloatChanged(p, indices);
                                });
                                paramFloat.Constrained = true;
                                controllables.Add(paramFloat);
                                break;
                            case UnityEngine.Rendering.ShaderPropertyType.Range:
                                // Here x is the range's minimum and y its maximum, so a Range(0,
                                // 1) property becomes a constrained param from 0 to 1.
                                var rangeLimits = shader.GetPropertyRangeLimits(i);
                                var paramRange = new ParamFloat(this, propertyName, "MaterialFloat", propertyDescription, material.GetFloat(propertyName), groupName: groupName);
                                paramRange.OnValueChanged.AddListener((p) => {
                                    ParamFloatChanged(p, indices);
                                });
                                paramRange.Min = rangeLimits.x;
                                paramRange.Max = rangeLimits.y;
                                paramRange.Constrained = true;
                                controllables.Add(paramRange);
                                break;
                            case UnityEngine.Rendering.ShaderPropertyType.Texture:
                                var texture = material.GetTexture(propertyName);
                                // No change listener is attached, so this param only shows the
                                // current texture and is hidden when the slot has none.
                                var paramTexture = new ParamTexture(this, propertyName, "MaterialTexture", propertyDescription, texture, groupName: groupName);
                                paramTexture.Visible = texture != null;
                                controllables.Add(paramTexture);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        protected override List<Controllable> InitControllables()
        {
            var controllables = new List<Controllable>();

            var materialsDict = new Dictionary<Material, List<int>>();
            // Groups by the shared material assets; for example, slots [A, B, A] give A mapped to
            // [0, 2] and B mapped to [1].
            var materialsArray = meshRenderer.sharedMaterials;
            for (int i = 0; i < materialsArray.Length; i++)
            {
                var material = materialsArray[i];
                // Empty slots are left out of every group, and their indices are never edited.
                if (material == null)
                {
                    continue;
                }
                if (!materialsDict.ContainsKey(material))
                {
                    materialsDict[material] = new List<int>();
                }
                materialsDict[material].Add(i);
            }

            // Reading renderer.materials makes per-renderer copies in Unity, so param edits don't
            // spread to other objects using the same asset.
            materials = meshRenderer.materials;

            foreach (var item in materialsDict)
            {
                string groupName;
                // With only one distinct material, every param goes in the unnamed group.
                if(materialsDict.Count == 1)
                {
                    groupName = "";
                }
                else
                {
                    groupName = item.Key.name;
                    if (groupName.EndsWith(" (Instance)"))
                    {
                        // Removes the 11-character " (Instance)" suffix, so "Metal (Instance)"
                        // becomes "Metal".
                        groupName = groupName.Substring(0, groupName.Length - 11);
                    }
                }
                AddControllablesForMaterial(controllables, item.Key, groupName, item.Value);
            }

            return controllables;
        }
    }
}
