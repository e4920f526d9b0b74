#if ULTIMATE_CONTROL_INCLUDED
using UnityEngine;

namespace UltimateControl
{
    [AddComponentMenu("Ultimate Control/Controls/Non Physics Driven Transform")]
    public class NonPhysicsDrivenTransformControllablesSet : TransformControllablesSet
    {
		protected override void Reset()
        {
            base.Reset();
            disallowPhysicsDriven = true;
        }

        public override void Awake()
        {
            if (!awakeCalled)
            {
                disallowPhysicsDriven = true;
                base.Awake();
            }
        }
    }
}
#endif
