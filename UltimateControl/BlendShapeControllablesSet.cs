/*
 * Mirrors the blend shapes of a primary skinned mesh renderer, and of any secondary renderers, as
 * float parameters and keeps both sides in step. SyncBlendShapes rebuilds the parameter list from
 * the renderers. ParamFloatFromUltimateBlendShape names and groups each parameter from its blend
 * shape and wires listeners in both directions through two lookup dictionaries.
 * ClearParamToBlendShape removes those listeners and empties the dictionaries, and it runs before
 * every rebuild. Storing writes each parameter's display name next to its JSON, so a restore can
 * fall back to matching by display name when a stored id is not found.
 */
using System;
using System.Collections.Generic;
using UltimateCore;
using UltimateUtilities;
using UltimateSkin;
using UnityEngine;

namespace UltimateControl
{
    public class BlendShapeControllablesSet : ControllablesSet
    {
        /// <summary>
        /// Decimal precision passed to every ParamFloat this set creates.
        /// </summary>
        public int precision = 3;

        /// <summary>
        /// Sync happens only when this is set. Its blend shapes always produce parameters.
        /// </summary>
        public UltimateSkinnedMeshRenderer primaryUltimateSkinnedMeshRenderer;
        /// <summary>
        /// Only blend shapes whose Id is not among the primary renderer's shapes are added from
        /// these renderers.
        /// </summary>
        public UltimateSkinnedMeshRenderer[] secondaryUltimateSkinnedMeshRenderers;

        /// <summary>
        /// Kept in step with blendShapeToParam: both are filled in ParamFloatFromUltimateBlendShape
        /// and emptied together in ClearParamToBlendShape.
        /// </summary>
        protected Dictionary<ParamFloat, UltimateBlendShape> paramToBlendShape = new Dictionary<ParamFloat, UltimateBlendShape>();
        protected Dictionary<UltimateBlendShape, ParamFloat> blendShapeToParam = new Dictionary<UltimateBlendShape, ParamFloat>();

        /// <summary>
        /// Reusable buffer for the parameter list built by SyncBlendShapes.
        /// </summary>
        protected List<Controllable> newControllablesList = new List<Controllable>();

        /// <summary>
        /// Ids of the primary renderer's shapes, used to skip secondary shapes with the same Id.
        /// </summary>
        protected HashSet<string> primaryBlendShapeIds = new HashSet<string>();

        /// <summary>
        /// Reusable set of parameter ids matched by id during the current restore pass. It is
        /// created lazily and cleared on each restore.
        /// </summary>
        protected HashSet<string> _foundRestoreParamIds;

        /// <summary>
        /// Writes id, type and a params object, with one entry per storable parameter whose
        /// StoreJSON returns non-null, each tagged with its displayName. The params object is
        /// written even when empty. The return value is true only if at least one parameter was
        /// stored.
        /// </summary>
        protected override bool StoreJSONInternal(JSONClass jc, BooleanExpression tagMatchExpression, bool forceStore)
        {
            bool anythingStored = false;

            jc["id"] = Id;
            jc["type"] = GetType().Name;
            JSONClass paramsJC = new JSONClass();
            jc["params"] = paramsJC;

            foreach (Controllable c in _controllablesList)
            {
                Param p = c as Param;
                if (p != null && p.isStorable)
                {
                    JSONClass pJC = p.StoreJSON(tagMatchExpression, forceStore);
                    if (pJC != null)
                    {
                        pJC["displayName"] = p.DisplayName;
                        anythingStored = true;
                        paramsJC[p.Id] = pJC;
                    }
                }
            }

            return anythingStored;
        }

        protected override void RestoreFromJSONInternal(JSONClass jc, BooleanExpression tagMatchExpression, bool setMissingToDefault, Param.RestoreTime restoreTime)
        {
            JSONClass paramsJC = null;
            if (jc != null)
            {
                if (jc.HasKey("params"))
                {
                    paramsJC = jc["params"].AsObject;
                }
            }
            // With no params object but setMissingToDefault true, every restorable parameter still
            // receives the restore call, with a null object.
            if (paramsJC != null || setMissingToDefault)
            {
                if (_foundRestoreParamIds == null)
                {
                    _foundRestoreParamIds = new HashSet<string>();
                }
                else
                {
                    _foundRestoreParamIds.Clear();
                }

                foreach (Controllable c in _controllablesList)
                {
                    Param p = c as Param;
                    if (p != null && p.isRestorable)
                    {
                        JSONClass pJC = null;
                        if (paramsJC != null)
                        {
                            if (paramsJC.HasKey(p.Id))
                            {
                                pJC = paramsJC[p.Id].AsObject;
                                if (pJC != null)
                                {
                                    // Remembers which stored keys matched by id, so the second
                                    // pass only handles the rest.
                                    _foundRestoreParamIds.Add(p.Id);
                                }
                            }
                        }

                        // restoreTime selects which of the three restore stages to run for this
                        // parameter.
                        switch (restoreTime)
                        {
                            case Param.RestoreTime.Early:
                                p.EarlyRestoreFromJSON(pJC, tagMatchExpression, setMissingToDefault);
                                break;
                            case Param.RestoreTime.Normal:
                                p.RestoreFromJSON(pJC, tagMatchExpression, setMissingToDefault);
                                break;
                            case Param.RestoreTime.Late:
                                p.LateRestoreFromJSON(pJC, tagMatchExpression, setMissingToDefault);
                                break;
                        }
                    }
                }

                if (paramsJC != null)
                {
                    // Second pass: a stored key with no matching id is matched by its saved
                    // displayName. For example, an entry saved under an old id but named "Smile"
                    // restores the current parameter displayed as "Smile". Only the first
                    // parameter with that name is used, and that may be one already restored by id
                    // in the first pass.
                    foreach (KeyValuePair<string, JSONNode> kvp in paramsJC)
                    {
                        string key = kvp.Key;
                        if (!_foundRestoreParamIds.Contains(key))
                        {
                            JSONClass pJC = kvp.Value.AsObject;
                            if (pJC != null)
                            {
                                string displayName = pJC["displayName"];
                                if (!string.IsNullOrEmpty(displayName))
                                {
                                    foreach (Controllable c in _controllablesList)
                                    {
                                        Param p = c as Param;
                                        if (p != null && p.isRestorable)
                                        {
                                            if (p.DisplayName == displayName)
                                            {
                                                switch (restoreTime)
                                                {
                                                    case Param.RestoreTime.Early:
                                                        p.EarlyRestoreFromJSON(pJC, tagMatchExpression, setMissingToDefault);
                                                        break;
                                                    case Param.RestoreTime.Normal:
                                                        p.RestoreFromJSON(pJC, tagMatchExpression, setMissingToDefault);
                                                        break;
                                                    case Param.RestoreTime.Late:
                                                        p.LateRestoreFromJSON(pJC, tagMatchExpression, setMissingToDefault);
                                                        break;
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets tempDisableFormulas on every mapped blend shape for the duration of the base
        /// restore, then clears it again.
        /// </summary>
        public override void RestoreFromJSON(JSONClass jc, BooleanExpression tagMatchExpression = null, bool setMissingToDefault = true)
        {
            foreach(UltimateBlendShape ultimateBlendShape in paramToBlendShape.Values)
            {
                ultimateBlendShape.tempDisableFormulas = true;
            }
            base.RestoreFromJSON(jc, tagMatchExpression, setMissingToDefault);
            foreach (UltimateBlendShape ultimateBlendShape in paramToBlendShape.Values)
            {
                ultimateBlendShape.tempDisableFormulas = false;
            }
        }

        /// <summary>
        /// Forwards a parameter's value to its linked blend shape. Parameters not in the map are
        /// ignored. The three handlers below do the same for Constrained (mapped to Clamped), Min
        /// and Max.
        /// </summary>
        protected void ParamValueChanged(ParamFloat param)
        {
            if(paramToBlendShape.TryGetValue(param, out UltimateBlendShape ultimateBlendShape))
            {
                ultimateBlendShape.SetValue = param.Value;
            }
        }

        protected void ParamConstrainedChanged(ParamFloat param)
        {
            if (paramToBlendShape.TryGetValue(param, out UltimateBlendShape ultimateBlendShape))
            {
                ultimateBlendShape.Clamped = param.Constrained;
            }
        }

        protected void ParamMinChanged(ParamFloat param)
        {
            if (paramToBlendShape.TryGetValue(param, out UltimateBlendShape ultimateBlendShape))
            {
                ultimateBlendShape.Min = param.Min;
            }
        }


        protected void ParamMaxChanged(ParamFloat param)
        {
            if (paramToBlendShape.TryGetValue(param, out UltimateBlendShape ultimateBlendShape))
            {
                ultimateBlendShape.Max = param.Max;
            }
        }

        /// <summary>
        /// Reverse direction: a change to the blend shape's SetValue is copied into its parameter.
        /// </summary>
        protected void BlendShapeValueChanged(UltimateBlendShape ultimateBlendShape, float value)
        {
            if(blendShapeToParam.TryGetValue(ultimateBlendShape, out ParamFloat paramFloat))
            {
                paramFloat.Value = value;
            }
        }

        /// <summary>
        /// Unsubscribes every listener added by ParamFloatFromUltimateBlendShape before emptying
        /// both maps, so no parameter or shape keeps a link to a pair that is no longer mapped.
        /// </summary>
        protected void ClearParamToBlendShape()
        {
            foreach(KeyValuePair<ParamFloat, UltimateBlendShape> kvp in paramToBlendShape)
            {
                kvp.Key.OnValueChanged.RemoveListener(ParamValueChanged);
                kvp.Key.OnConstrainedChanged.RemoveListener(ParamConstrainedChanged);
                kvp.Key.OnMinChanged.RemoveListener(ParamMinChanged);
                kvp.Key.OnMaxChanged.RemoveListener(ParamMaxChanged);
                kvp.Value.SetValueChanged -= BlendShapeValueChanged;
            }

            paramToBlendShape.Clear();
            blendShapeToParam.Clear();
        }

        /// <summary>
        /// Fallback chain: DisplayName, then Id, then Name, then Uid, taking the first that is not
        /// null or empty.
        /// </summary>
        protected virtual string GetBlendShapeDisplayName(UltimateBlendShape ultimateBlendShape)
        {
            string displayName = ultimateBlendShape.DisplayName;
            if(string.IsNullOrEmpty(displayName))
            {
                if(string.IsNullOrEmpty(ultimateBlendShape.Id))
                {
                    if(string.IsNullOrEmpty(ultimateBlendShape.Name))
                    {
                        displayName = ultimateBlendShape.Uid;
                    }
                    else
                    {
                        displayName = ultimateBlendShape.Name;
                    }
                }
                else
                {
                    displayName = ultimateBlendShape.Id;
                }
            }

            return displayName;
        }

        /// <summary>
        /// Strips one leading '/' from the group and prefixes the region. For example, region
        /// "Face" with group "/Mouth/Lips" gives "Face/Mouth/Lips"; a null or empty group with no
        /// region gives "Uncategorized".
        /// </summary>
        protected virtual string GetBlendShapeGroup(UltimateBlendShape ultimateBlendShape)
        {
            string region = ultimateBlendShape.Region;

            string group = ultimateBlendShape.Group;
            if(group != null && group.StartsWith("/"))
            {
                group = group.Substring(1);
            }

            if(!string.IsNullOrEmpty(region))
            {
                if(group != null)
                {
                    group = region + "/" + group;
                }
                else
                {
                    group = region;
                }
            }

            if(string.IsNullOrEmpty(group))
            {
                group = "Uncategorized";
            }

            return group;
        }

        /// <summary>
        /// Takes the first path segment under "All". For example, "Face/Mouth/Lips" gives
        /// "All/Face", and a group with no slash such as "Eyes" gives "All/Eyes".
        /// </summary>
        protected virtual string GetBlendShapeMainGroupName(string group, UltimateBlendShape ultimateBlendShape)
        {
            string firstPath = group;
            int firstSlashIndex = group.IndexOf('/');
            if(firstSlashIndex >= 0)
            {
                firstPath = group.Substring(0, firstSlashIndex);
            }
            if (!string.IsNullOrEmpty(firstPath))
            {
                firstPath = "All/" + firstPath;
            }
            else
            {
                firstPath = "All";
            }

            return firstPath;
        }

        /// <summary>
        /// Trace for group "Face/Mouth/Lips", main "All/Face" and creator "X". It adds "All", "By
        /// Creator/X", "All/Face/Mouth/Lips" and "By Creator/X/Face/Mouth/Lips". The loop covers
        /// every prefix except the full path: "All/Face" is skipped because it equals the main
        /// group, then it adds "By Creator/X/Face", "All/Face/Mouth" and "By Creator/X/Face/Mouth".
        /// </summary>
        protected virtual List<string> GetBlendShapeAltGroupNames(string group, string mainGroupName, UltimateBlendShape ultimateBlendShape)
        {
            List<string> names = new List<string>();

            if (mainGroupName != "All")
            {
                names.Add("All");
            }

            string creator = ultimateBlendShape.Creator;
            if (!string.IsNullOrEmpty(creator))
            {
                names.Add("By Creator/" + creator);
            }

            if (!string.IsNullOrEmpty(group))
            {
                string allGroup = "All/" + group;
                if (allGroup != mainGroupName)
                {
                    names.Add(allGroup);
                }

                if (!string.IsNullOrEmpty(creator))
                {
                    names.Add("By Creator/" + creator + "/" + group);
                }

                string[] subPaths = group.Split('/');
                if (subPaths.Length > 1)
                {
                    string cur = "";
                    for (int i = 0; i < subPaths.Length - 1; ++i)
                    {
                        if(cur != "")
                        {
                            cur += "/" + subPaths[i];
                        }
                        else
                        {
                            cur = subPaths[i];
                        }

                        allGroup = "All/" + cur;
                        if (allGroup != mainGroupName)
                        {
                            names.Add(allGroup);
                        }

                        if (!string.IsNullOrEmpty(creator))
                        {
                            names.Add("By Creator/" + creator + "/" + cur);
                        }
                    }
                }
            }

            return names;
        }

        /// <summary>
        /// Reuses an existing parameter whose id is the shape's Uid, otherwise creates one with the
        /// shape's bounds, clamping and visibility; it is storable and restorable only if
        /// interactable. Either way it then takes the shape's current value, gets its listeners and
        /// is added to both maps. Dictionary.Add throws if the parameter or the shape is already
        /// mapped, which is why ClearParamToBlendShape must run first.
        /// </summary>
        protected ParamFloat ParamFloatFromUltimateBlendShape(UltimateBlendShape ultimateBlendShape)
        {
            ParamFloat paramFloat = (ParamFloat)GetParam(ultimateBlendShape.Uid);
            if (paramFloat == null)
            {
                string displayName = GetBlendShapeDisplayName(ultimateBlendShape);
                string path = GetBlendShapeGroup(ultimateBlendShape);
                string mainGroupName = GetBlendShapeMainGroupName(path, ultimateBlendShape);
                List<string> altGroupNames = GetBlendShapeAltGroupNames(path, mainGroupName, ultimateBlendShape);
                paramFloat = new ParamFloat(this, ultimateBlendShape.Uid, "BlendShape", displayName, ultimateBlendShape.DefaultValue, precision, mainGroupName, altGroupNames, true);
                paramFloat.Min = ultimateBlendShape.Min;
                paramFloat.Max = ultimateBlendShape.Max;
                paramFloat.Constrained = ultimateBlendShape.Clamped;
                paramFloat.AddTag("BlendShape");
                paramFloat.Visible = ultimateBlendShape.Visible;
                paramFloat.Interactable = ultimateBlendShape.DataBank.interactable;
                paramFloat.isStorable = paramFloat.Interactable;
                paramFloat.isRestorable = paramFloat.Interactable;
            }
            // Set before the listeners are attached, so this initial copy is not forwarded back to
            // the shape.
            paramFloat.Value = ultimateBlendShape.SetValue;

            paramFloat.OnValueChanged.AddListener(ParamValueChanged);
            paramFloat.OnConstrainedChanged.AddListener(ParamConstrainedChanged);
            paramFloat.OnMinChanged.AddListener(ParamMinChanged);
            paramFloat.OnMaxChanged.AddListener(ParamMaxChanged);

            paramToBlendShape.Add(paramFloat, ultimateBlendShape);
            blendShapeToParam.Add(ultimateBlendShape, paramFloat);
            ultimateBlendShape.SetValueChanged += BlendShapeValueChanged;

            return paramFloat;
        }

        /// <summary>
        /// Does nothing without a primary renderer. Otherwise it unlinks everything, maps the
        /// primary shapes and then the secondary shapes not sharing a primary Id, sorts the list by
        /// display name with the culture-sensitive string.CompareTo, and rebuilds the controllables
        /// and groups from it.
        /// </summary>
        protected void SyncBlendShapes(UltimateSkinnedMeshRenderer ums)
        {
            if (primaryUltimateSkinnedMeshRenderer != null)
            {
                ClearParamToBlendShape();
                newControllablesList.Clear();

                primaryBlendShapeIds.Clear();
                foreach (UltimateBlendShape ultimateBlendShape in primaryUltimateSkinnedMeshRenderer.GetBlendShapes())
                {
                    primaryBlendShapeIds.Add(ultimateBlendShape.Id);
                    ParamFloat paramFloat = ParamFloatFromUltimateBlendShape(ultimateBlendShape);
                    newControllablesList.Add(paramFloat);
                }

                if (secondaryUltimateSkinnedMeshRenderers != null)
                {
                    foreach (UltimateSkinnedMeshRenderer ums2 in secondaryUltimateSkinnedMeshRenderers)
                    {
                        if (ums2 != null)
                        {
                            foreach (UltimateBlendShape ultimateBlendShape in ums2.GetBlendShapes())
                            {
                                if (!primaryBlendShapeIds.Contains(ultimateBlendShape.Id))
                                {
                                    ParamFloat paramFloat = ParamFloatFromUltimateBlendShape(ultimateBlendShape);
                                    newControllablesList.Add(paramFloat);
                                }
                            }
                        }
                    }
                }

                newControllablesList.Sort((a, b) =>
                {
                    return a.DisplayName.CompareTo(b.DisplayName);
                });

                RebuildControllablesFrom(newControllablesList);
                SortGroups();
            }
        }

        /// <summary>
        /// Handler for any watched renderer's list change: a full resync followed by a UI
        /// visibility request.
        /// </summary>
        protected void OnBlendShapesChanged(UltimateSkinnedMeshRenderer ums)
        {
            SyncBlendShapes(ums);
            RequestUIVisibility();
        }

        /// <summary>
        /// Always asks the base set to create an active-parameters group.
        /// </summary>
        protected override bool ShouldCreateActiveParamsGroup
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// No fixed controllables: the list is supplied by SyncBlendShapes through
        /// RebuildControllablesFrom.
        /// </summary>
        protected override List<Controllable> InitControllables()
        {
            return null;
        }

        /// <summary>
        /// Unity's Reset callback gives a default id of "BlendShapes" only if none is set.
        /// </summary>
        protected virtual void Reset()
        {
            if (string.IsNullOrEmpty(_id))
            {
                _id = "BlendShapes";
            }
        }

        /// <summary>
        /// base.Awake runs first, then the initial sync. Change events are subscribed only when a
        /// primary renderer exists, and that covers the secondary renderers too.
        /// </summary>
        public override void Awake()
        {
            if(!awakeCalled)
            {
                base.Awake();

                if (primaryUltimateSkinnedMeshRenderer != null)
                {
                    SyncBlendShapes(primaryUltimateSkinnedMeshRenderer);
                    primaryUltimateSkinnedMeshRenderer.blendShapesListChanged += OnBlendShapesChanged;
                    if (secondaryUltimateSkinnedMeshRenderers != null)
                    {
                        foreach(UltimateSkinnedMeshRenderer ums2 in secondaryUltimateSkinnedMeshRenderers)
                        {
                            if(ums2 != null)
                            {
                                ums2.blendShapesListChanged += OnBlendShapesChanged;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes what Awake and the syncs set up: parameter and shape listeners, then the renderer
        /// list-change subscriptions under the same primary-renderer condition.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            ClearParamToBlendShape();
            if(primaryUltimateSkinnedMeshRenderer != null)
            {
                primaryUltimateSkinnedMeshRenderer.blendShapesListChanged -= OnBlendShapesChanged;
                if(secondaryUltimateSkinnedMeshRenderers != null)
                {
                    foreach(UltimateSkinnedMeshRenderer ums2 in secondaryUltimateSkinnedMeshRenderers)
                    {
                        if (ums2 != null)
                        {
                            ums2.blendShapesListChanged -= OnBlendShapesChanged;
                        }
                    }
                }
            }
        }

    }
}
