#if ULTIMATE_CONTROL_INCLUDED
using UnityEngine;
using UltimateCore;
using UltimatePhysicsRig;
using UltimateUtilities;

namespace UltimateControl
{
	public class PhysicsRigNodesInstantStateChange : PhysicsRigStateChange
	{
		protected Vector3[] _gameObjectPosition;
		protected Quaternion[] _gameObjectRotation;
		protected Vector3[] _gameObjectVelocity;
		protected Vector3[] _gameObjectAngularVelocity;

		public PhysicsRigNodesInstantStateChange(PhysicsRig physicsRig)
        {
			_physicsRig = physicsRig;
			_physicsRigPath = UndoManager.GetTransformPath(physicsRig.transform);
			
			int nodeCount = _physicsRig.physicsRigNodes.Count;
			_gameObjectPosition = new Vector3[nodeCount];
			_gameObjectRotation = new Quaternion[nodeCount];
			_gameObjectVelocity = new Vector3[nodeCount];
			_gameObjectAngularVelocity = new Vector3[nodeCount];

            for (int i = 0; i < nodeCount; i++)
            {
                PhysicsRigNode physicsRigNode = _physicsRig.physicsRigNodes[i];
                if (physicsRigNode.Enabled && physicsRigNode.ConnectedGameObject)
				{
					_gameObjectPosition[i] = physicsRigNode.ConnectedGameObject.transform.position;
					_gameObjectRotation[i] = physicsRigNode.ConnectedGameObject.transform.rotation;

					Rigidbody rigidbody = physicsRigNode.ConnectedGameObject.GetComponent<Rigidbody>();
					if (rigidbody != null)
					{
						_gameObjectVelocity[i] = rigidbody.linearVelocity;
						_gameObjectAngularVelocity[i] = rigidbody.angularVelocity;
					}
				}
            }
        }
		
		protected override void CaptureBeginStateInternal()
		{
            throw new System.Exception("PhysicsRigNodesInstantStateChange: CaptureBeginStateInternal: Should not be called");
        }
		
		protected override void CaptureEndStateInternal()
		{
            throw new System.Exception("PhysicsRigNodesInstantStateChange: CaptureEndStateInternal: Should not be called");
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

            return "PhysicsRig " + n + " Instant Nodes State Change";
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
						physicsRigNode.SetTransformAndVelocity(_gameObjectPosition[i], _gameObjectRotation[i], _gameObjectVelocity[i], _gameObjectAngularVelocity[i]);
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
						physicsRigNode.SetTransformAndVelocity(_gameObjectPosition[i], _gameObjectRotation[i], _gameObjectVelocity[i], _gameObjectAngularVelocity[i]);
					}
				}
			}
		}
	}
}
#endif
