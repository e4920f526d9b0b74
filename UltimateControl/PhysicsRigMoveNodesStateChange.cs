#if ULTIMATE_CONTROL_INCLUDED
using UnityEngine;
using UltimateCore;
using UltimatePhysicsRig;
using UltimateUtilities;

namespace UltimateControl
{
    public class PhysicsRigMoveNodesStateChange : PhysicsRigStateChange
    {
        protected Vector3[] _beginGameObjectPosition;
        protected Quaternion[] _beginGameObjectRotation;
        protected Vector3[] _beginGameObjectVelocity;
        protected Vector3[] _beginGameObjectAngularVelocity;

        protected Vector3[] _endGameObjectPosition;
        protected Quaternion[] _endGameObjectRotation;
        protected Vector3[] _endGameObjectVelocity;
        protected Vector3[] _endGameObjectAngularVelocity;

        public PhysicsRigMoveNodesStateChange(PhysicsRig physicsRig)
		{
			_physicsRig = physicsRig;
			_physicsRigPath = UndoManager.GetTransformPath(physicsRig.transform);
		}
		
		protected override void CaptureBeginStateInternal()
		{
			int nodeCount = _physicsRig.physicsRigNodes.Count;
			_beginGameObjectPosition = new Vector3[nodeCount];
			_beginGameObjectRotation = new Quaternion[nodeCount];
			_beginGameObjectVelocity = new Vector3[nodeCount];
			_beginGameObjectAngularVelocity = new Vector3[nodeCount];

            for (int i = 0; i < nodeCount; i++)
            {
                PhysicsRigNode physicsRigNode = _physicsRig.physicsRigNodes[i];
                if (physicsRigNode.Enabled && physicsRigNode.ConnectedGameObject)
				{
					_beginGameObjectPosition[i] = physicsRigNode.ConnectedGameObject.transform.position;
					_beginGameObjectRotation[i] = physicsRigNode.ConnectedGameObject.transform.rotation;

					Rigidbody rigidbody = physicsRigNode.ConnectedGameObject.GetComponent<Rigidbody>();
					if (rigidbody != null)
					{
						_beginGameObjectVelocity[i] = rigidbody.linearVelocity;
						_beginGameObjectAngularVelocity[i] = rigidbody.angularVelocity;
					}
				}
            }
        }
		
		protected override void CaptureEndStateInternal()
		{
			int nodeCount = _physicsRig.physicsRigNodes.Count;
			_endGameObjectPosition = new Vector3[nodeCount];
			_endGameObjectRotation = new Quaternion[nodeCount];
			_endGameObjectVelocity = new Vector3[nodeCount];
			_endGameObjectAngularVelocity = new Vector3[nodeCount];

			for (int i = 0; i < nodeCount; i++)
			{
				PhysicsRigNode physicsRigNode = _physicsRig.physicsRigNodes[i];
				if (physicsRigNode.Enabled && physicsRigNode.ConnectedGameObject != null)
				{
					_endGameObjectPosition[i] = physicsRigNode.ConnectedGameObject.transform.position;
					_endGameObjectRotation[i] = physicsRigNode.ConnectedGameObject.transform.rotation;

					Rigidbody rigidbody = physicsRigNode.ConnectedGameObject.GetComponent<Rigidbody>();
					if (rigidbody != null)
					{
						_endGameObjectVelocity[i] = rigidbody.linearVelocity;
						_endGameObjectAngularVelocity[i] = rigidbody.angularVelocity;
                    }
                }
			}
		}

        public override string ToString()
        {
			string n = "";
			if (_physicsRig == null)
			{
				n = _physicsRigPath + " (Destroyed)";
			}
			else
			{
				n = _physicsRig.name;
            }

            return "PhysicsRig " + n + " Move Nodes State Change Count: " + _beginGameObjectPosition.Length;
        }
		
		protected override void DoInternal()
		{
			ValidatePhysicsRig();
			
			if (_physicsRig != null)
			{
				int nodeCount = _physicsRig.physicsRigNodes.Count;
				for (int i = 0; i < nodeCount; i++)
				{
					PhysicsRigNode physicsRigNode = _physicsRig.physicsRigNodes[i];
					if (physicsRigNode.Enabled && physicsRigNode.ConnectedGameObject != null)
					{
						physicsRigNode.SetTransformAndVelocity(_endGameObjectPosition[i], _endGameObjectRotation[i],
							_endGameObjectVelocity[i], _endGameObjectAngularVelocity[i]);
					}
				}
			}
		}
		
		protected override void UndoInternal()
		{
			ValidatePhysicsRig();
		
			if (_physicsRig != null)
			{
				int nodeCount = _physicsRig.physicsRigNodes.Count;
				for (int i = 0; i < nodeCount; i++)
				{
					PhysicsRigNode physicsRigNode = _physicsRig.physicsRigNodes[i];
					if (physicsRigNode.Enabled && physicsRigNode.ConnectedGameObject != null)
					{
						physicsRigNode.SetTransformAndVelocity(_beginGameObjectPosition[i], _beginGameObjectRotation[i],
							_beginGameObjectVelocity[i], _beginGameObjectAngularVelocity[i]);
					}
				}
			}
		}
	}
}
#endif
