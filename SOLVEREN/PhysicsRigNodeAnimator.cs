/*
 * Drives one named node of a physics rig toward primary, secondary and twist target angles, in
 * edit mode as well as play mode. Each Update looks the node up again only when nodeName changes,
 * and writes an angle only when it differs from the last value written. Targets that stay the same
 * therefore cause no writes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UltimateSkin;
using UltimatePhysicsRig;
using UltimateCore;

namespace SOLVEREN
{
    // Utility to animate a physics rig node between a primary angle and a secondary angle
    [ExecuteInEditMode]
    public class PhysicsRigNodeAnimator : MonoBehaviour
    {
        public PhysicsRig physicsRig;

        protected string lastSetNodeName;
        public string nodeName;

        protected PhysicsRigNode physicsRigNode;

        protected float lastSetPrimaryAngle;
        public float primaryTargetAngle;

        protected float lastSetSecondaryAngle;
        public float secondaryTargetAngle;

        protected float lastSetTwistAngle;
        public float twistTargetAngle;

        private void Update()
        {
            if (physicsRig == null)
            {
                // Nothing happens until a rig is assigned.
                return;
            }

            // If the name does not resolve to a node, physicsRigNode is null and angle writes
            // pause until nodeName changes to a name that does.
            if (lastSetNodeName != nodeName)
            {
                physicsRigNode = (PhysicsRigNode)physicsRig.GetNodeByName(nodeName);
                lastSetNodeName = nodeName;
            }
            if (physicsRigNode != null)
            {
                // The last-set values start at 0 and are kept when the node changes. A target is
                // written only when it differs from the value last written, whichever node that
                // value went to.
                if (primaryTargetAngle != lastSetPrimaryAngle)
                {
                    physicsRigNode.JointDriveTargetRotationPrimary = primaryTargetAngle;
                    lastSetPrimaryAngle = primaryTargetAngle;
                }
                if (secondaryTargetAngle != lastSetSecondaryAngle)
                {
                    physicsRigNode.JointDriveTargetRotationSecondary = secondaryTargetAngle;
                    lastSetSecondaryAngle = secondaryTargetAngle;
                }
                if (twistTargetAngle != lastSetTwistAngle)
                {
                    physicsRigNode.JointDriveTargetRotationTwist = twistTargetAngle;
                    lastSetTwistAngle = twistTargetAngle;
                }
            }
        }
    }
}
