/*
 * Adds addon information to a blend shape controllables set. When parameters are saved to JSON, a
 * float parameter bound to a blend shape carries the "addon" tag from that shape's data bank. When
 * shapes are grouped, the data bank's "addonGroup" name yields "By Addon/..." paths alongside the
 * "All/..." and "By Creator/..." ones. The alternate-group method takes the main group name as
 * input and leaves out any path equal to it, so a shape is not listed twice under one name.
 */
using System;
using System.Collections.Generic;
using UltimateControl;
using UltimateCore;
using UltimateSkin;
using UltimateUtilities;
using UnityEngine;

public class AddonAwareBlendShapeControllablesSet : BlendShapeControllablesSet
{
    /// <summary>
    /// Writes id and the runtime type name, then one entry per storable parameter under "params",
    /// keyed by parameter id. Returns true only if at least one parameter produced JSON, though id,
    /// type and an empty params object are written to jc either way.
    /// </summary>
    protected override bool StoreJSONInternal(JSONClass jc, BooleanExpression tagMatchExpression = null, bool forceStore = false)
    {
        bool hasData = false;

        jc["id"] = Id;
        jc["type"] = GetType().Name;


        JSONClass jsonParams = new JSONClass();
        jc["params"] = jsonParams;

        foreach (Controllable c in _controllablesList)
        {
            if (c is Param p)
            {
                if (p.isStorable)
                {
                    JSONClass jsonParam = p.StoreJSON(tagMatchExpression, forceStore);
                    // A null result means the parameter had nothing to store for this tag
                    // expression and force flag, so it is skipped and does not set hasData.
                    if (jsonParam != null)
                    {
                        jsonParam["displayName"] = p.DisplayName;

                        if(p is ParamFloat pf)
                        {
                            // Only float parameters found in paramToBlendShape get an addon entry;
                            // the key is left out when the data bank is missing or its "addon"
                            // metadata is null or empty.
                            if(paramToBlendShape.TryGetValue(pf, out UltimateBlendShape ubs))
                            {
                                UltimateSkin.UltimateBlendShapeDataBank dataBank = ubs.DataBank;
                                if(dataBank != null)
                                {
                                    string addon = dataBank.GetMetaData("addon");
                                    if(!string.IsNullOrEmpty(addon))
                                    {
                                        jsonParam["addon"] = addon;
                                    }
                                }
                            }
                        }

                        hasData = true;

                        jsonParams[p.Id] = jsonParam;
                    }
                }
            }
        }

        return hasData;
    }


    /// <summary>
    /// Keeps the text before the first '/' of group and files it under the addon group if the data
    /// bank names one, else under All. E.g. "Face/Eyes" with addonGroup "A" gives "By
    /// Addon/A/Face", without it "All/Face", and an empty group with no addonGroup gives "All".
    /// group must not be null, since IndexOf is called on it.
    /// </summary>
    protected override string GetBlendShapeMainGroupName(string group, UltimateBlendShape ultimateBlendShape)
    {
        string baseGroupName = group;
        int lastSlashIndex = group.IndexOf('/');
        if (lastSlashIndex >= 0)
        {
            baseGroupName = group.Substring(0, lastSlashIndex);
        }

        string addonDisplay = null;
        UltimateSkin.UltimateBlendShapeDataBank db = ultimateBlendShape.DataBank;
        if(db != null)
        {
            addonDisplay = db.GetMetaData("addonGroup");
        }

        if (!string.IsNullOrEmpty(addonDisplay))
        {
            if (!string.IsNullOrEmpty(baseGroupName))
            {
                baseGroupName = "By Addon/" + addonDisplay + "/" + baseGroupName;
            }
            else
            {
                baseGroupName = "By Addon/" + addonDisplay;
            }

        }
        else if (!string.IsNullOrEmpty(baseGroupName))
        {
            baseGroupName = "All/" + baseGroupName;
        }
        else
        {
            baseGroupName = "All";
        }

        return baseGroupName;

    }

    /// <summary>
    /// By Creator paths are never compared with mainGroupName, since the main name never starts
    /// with that prefix; the other path kinds are skipped when equal to it.
    /// </summary>
    protected override List<string> GetBlendShapeAltGroupNames(string group, string mainGroupName, UltimateBlendShape ultimateBlendShape)
    {
        List<string> result = new List<string>();

        if (mainGroupName != "All")
        {
            result.Add("All");
        }

        string creator = ultimateBlendShape.Creator;
        if (!string.IsNullOrEmpty(creator))
        {
            result.Add("By Creator/" + creator);
        }

        string addonDisplay = null;
        UltimateSkin.UltimateBlendShapeDataBank db = ultimateBlendShape.DataBank;
        if (db != null)
        {
            addonDisplay = db.GetMetaData("addonGroup");
        }

        if (!string.IsNullOrEmpty(addonDisplay))
        {
            string addonGroupName = "By Addon/" + addonDisplay;
            if (addonGroupName != mainGroupName)
            {
                result.Add(addonGroupName);
            }
        }

        if (!string.IsNullOrEmpty(group))
        {
            string allGroup = "All/" + group;
            if (allGroup != mainGroupName)
            {
                result.Add(allGroup);
            }

            if (!string.IsNullOrEmpty(creator))
            {
                result.Add("By Creator/" + creator + "/" + group);
            }

            if (!string.IsNullOrEmpty(addonDisplay))
            {
                allGroup = "By Addon/" + addonDisplay + "/" + group;
                if (allGroup != mainGroupName)
                {
                    result.Add(allGroup);
                }
            }

            // Each proper prefix of a nested group also gets entries. E.g. group "Face/Eyes",
            // creator "C", addonGroup "A", main "By Addon/A/Face": the loop runs once with
            // currPath "Face", adds "All/Face" and "By Creator/C/Face", and skips "By
            // Addon/A/Face" as the main name.
            string[] groupParts = group.Split('/');
            if (groupParts.Length > 1)
            {
                string currPath = "";
                for (int i = 0; i < groupParts.Length - 1; i++)
                {
                    if (currPath != "")
                    {
                        currPath += "/" + groupParts[i];
                    }
                    else
                    {
                        currPath = groupParts[i];
                    }

                    allGroup = "All/" + currPath;
                    if (allGroup != mainGroupName)
                    {
                        result.Add(allGroup);
                    }
                    if (!string.IsNullOrEmpty(creator))
                    {
                        result.Add("By Creator/" + creator + "/" + currPath);
                    }
                    if (!string.IsNullOrEmpty(addonDisplay))
                    {
                        allGroup = "By Addon/" + addonDisplay + "/" + currPath;
                        if (allGroup != mainGroupName)
                        {
                            result.Add(allGroup);
                        }
                    }
                }
            }
        }

        return result;
    }
}
