#if ULTIMATE_CONTROL_INCLUDED
using UnityEngine;
using UltimateCore;
using UltimatePhysicsRig;
using UltimateUtilities;

namespace UltimateControl
{
	public abstract class PhysicsRigStateChange : StateChange
	{
		protected string _physicsRigPath;
		protected PhysicsRig _physicsRig;

		// If physics rig is null, and was replaced, find it back from path.
        protected void ValidatePhysicsRig()
        {
			if (_physicsRig == null)
			{
				Transform t = UndoManager.FindTransform(_physicsRigPath);
				if (t != null)
				{
					_physicsRig = t.GetComponent<PhysicsRig>();
				}
            }
        }
    }
}
#endif
