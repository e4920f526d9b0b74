using System;
using UltimateCore;
using UnityEngine;
using UnityEngine.Events;

namespace SOLVEREN
{
    /// <summary>
    /// A component for managing a Game Object
    /// </summary>
    [RequireComponent(typeof(AddonGameObjectControllablesSetContainer))]
    [RequireComponent(typeof(AttachmentsControllablesSet))]
    public class AddonGameObject : AddonObject
    {
        /// <summary>
        /// Main point of focus when manilapulating this object
        /// </summary>
        public GameObject primaryFocusPoint;

        /// <summary>
        /// Category for the Game Object
        /// </summary>
        public override string Category => "Game Object";
    }
}
