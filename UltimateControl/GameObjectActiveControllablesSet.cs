/*
 * Exposes whether this GameObject is active as one boolean param that starts from activeSelf and
 * calls SetActive on every change.
 */
using UnityEngine;
using UnityEngine.Events;
using UltimateCore;
using System.Collections.Generic;

namespace UltimateControl
{
    public class GameObjectActiveControllablesSet : ControllablesSet
    {
        protected override List<Controllable> InitControllables()
        {
            List<Controllable> controllablesList = new List<Controllable>();

            // Leaves isStorable, isRestorable and undoEnabled untouched, unlike the other sets in
            // these files, which switch them off.
            ParamBool paramActive = new ParamBool(this, "active", "GameObjectActive", "Enabled", gameObject.activeSelf);
            paramActive.OnValueChanged.AddListener((param) =>
            {
                gameObject.SetActive(param.Value);
            });
            controllablesList.Add(paramActive);

            return controllablesList;
        }
    }
}
