/*
 * Marks an addon game object as a figure by reporting the category "Figure".
 */
using UnityEngine;
using UltimateUtilities;
using UltimateSkin;
using UnityEngine.Playables;
using UltimatePhysicsRig;
using UnityEngine.Animations;

namespace SOLVEREN {
    public class Figure : AddonGameObject {
        public override string Category => "Figure";
    }
}
