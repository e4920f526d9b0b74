using UltimatePhysicsRig;
using UnityEngine;
using System.Security.AccessControl;
using UltimateSkin;



#if UNITY_EDITOR
using UnityEditor;
#endif

namespace UltimateControl
{
    public class PhysicsRigNodeTransformControllablesSet : TransformControllablesSet
    {
        override protected void Reset()
        {
            base.Reset();

            liveTracking = false;
            disallowPhysicsDriven = false;
            disallowPhysicsDrivenChange = true;
            disallowPhysicsParametersChange = true;
     
        }



        override public void Awake()
        {
            if (!awakeCalled)
            {
                liveTracking = false;
                disallowPhysicsDriven = false;
                disallowPhysicsDrivenChange = true;
                disallowPhysicsParametersChange = true;

                base.Awake();
            }
        }



    }   
} // namespace
