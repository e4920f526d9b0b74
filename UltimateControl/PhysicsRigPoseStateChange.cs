#if ULTIMATE_CONTROL_INCLUDED
using UnityEngine;
using UltimateCore;
using UltimatePhysicsRig;
using UltimateUtilities;

namespace UltimateControl
{
	// Represents a change to a pose's recorded node angles.
    public class PhysicsRigPoseStateChange : StateChange
    {
        protected UltimateSkin.BonePoseManager.Pose _pose;
		protected UltimateSkin.BonePoseManager.Pose _beginStatePose;
		protected UltimateSkin.BonePoseManager.Pose _endStatePose;
		
		public PhysicsRigPoseStateChange(UltimateSkin.BonePoseManager.Pose pose)
		{
            _pose = pose;
		}
			
		protected override void CaptureBeginStateInternal()
		{
			_beginStatePose = new UltimateSkin.BonePoseManager.Pose(_pose);
		}
		
		protected override void CaptureEndStateInternal()
		{
			_endStatePose = new UltimateSkin.BonePoseManager.Pose(_pose);
		}
			
		public override string ToString()
		{
			string s = "PhysicsRig Pose State Change" + _pose.name;

            if (_beginStatePose != null && _endStatePose != null)
			{
				for (int i = 0; i < _beginStatePose.nodeNames.Count; i++)
				{
                    Vector3 beginAngles = _beginStatePose.nodeAngles[i];
                    Vector3 endAngles = _endStatePose.nodeAngles[i];
                    if (beginAngles != endAngles)
					{
						string name = _beginStatePose.nodeNames[i];
						s += "\n  " + name + " " + beginAngles.ToString("F1") + " -> " + endAngles.ToString("F1");
                    }
                }
            }

            return s;
        }
		
		protected override void DoInternal()
		{
			_pose.CopyFrom(_endStatePose);
		}
		
		protected override void UndoInternal()
        {
            _pose.CopyFrom(_beginStatePose);
		}
	}
}
#endif
