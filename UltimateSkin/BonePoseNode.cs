#if INCLUDE_BONE_POSE_MANAGEMENT

using UltimateUtilities;
using UnityEngine;

namespace UltimateSkin
{
    [System.Serializable]
    public class BonePoseNode : MultiGameObjectNode
    {
        protected Bone _connectedBone;

        public Vector3 boneAnglesToSet;

        [SerializeField, HideInInspector]
        protected bool _ignoreForPose;

        public BonePoseNode(BonePoseManager bonePoseManager) : base(bonePoseManager)
        {
           
        }

        public BonePoseNode(BonePoseNode copyFrom) : base(copyFrom)
        {
        }

        public virtual Bone ConnectedBone
        {
            get
            {
                if (_connectedBone == null && _connectedGameObject != null)
                {
                    _connectedBone = _connectedGameObject.GetComponent<Bone>();
                }
                return _connectedBone;
            }
        }
        public Vector3 GetCurrentBoneAngles()
        {
            if (_connectedBone == null && _connectedGameObject != null)
            {
                _connectedBone = _connectedGameObject.GetComponent<Bone>();
            }

            if (_connectedBone != null)
            {
                return _connectedBone.CurrentAnglesDegrees;
            }
            else
            {
                return Vector3.zero;
            }
        }

        public Vector3 GetCurrentBoneAnglesClamped()
        {
            if (_connectedBone == null && _connectedGameObject != null)
            {
                _connectedBone = _connectedGameObject.GetComponent<Bone>();
            }

            if (_connectedBone != null)
            {
                return _connectedBone.CurrentAnglesDegreesClamped;
            }
            else
            {
                return Vector3.zero;
            }
        }

        public Vector3 GetCurrentBoneAnglesRounded()
        {
            if (_connectedBone == null && _connectedGameObject != null)
            {
                _connectedBone = _connectedGameObject.GetComponent<Bone>();
            }

            if (_connectedBone != null)
            {
                return _connectedBone.CurrentAnglesDegreesRounded;
            }
            else
            {
                return Vector3.zero;
            }
        }

        public Vector3 GetBoneAnglesLowLimit()
        {
            if (_connectedBone == null && _connectedGameObject != null)
            {
                _connectedBone = _connectedGameObject.GetComponent<Bone>();
            }

            if (_connectedBone != null)
            {
                return _connectedBone.lowLimit;
            }
            else
            {
                return Vector3.zero;
            }
        }

        public Vector3 GetBoneAnglesHighLimit()
        {
            if (_connectedBone == null && _connectedGameObject != null)
            {
                _connectedBone = _connectedGameObject.GetComponent<Bone>();
            }

            if (_connectedBone != null)
            {
                return _connectedBone.highLimit;
            }
            else
            {
                return Vector3.zero;
            }
        }

        public virtual void SetBoneAngles()
        {
            if (_connectedBone == null && _connectedGameObject != null)
            {
                _connectedBone = _connectedGameObject.GetComponent<Bone>();
            }

            if (_connectedBone != null)
            {
                _connectedBone.SetLocalRotationAngles(boneAnglesToSet);
            }
        }

        public virtual void ResetBoneRotation()
        {
            if (_connectedBone == null && _connectedGameObject != null)
            {
                _connectedBone = _connectedGameObject.GetComponent<Bone>();
            }

            if (_connectedBone != null)
            {
                _connectedBone.ResetRotation();
            }
        }

        public override void PasteSettingsFrom(MultiGameObjectNode other)
        {
            base.PasteSettingsFrom(other);

            BonePoseNode other_pose = other as BonePoseNode;
            if (other_pose != null)
            {
                boneAnglesToSet = other_pose.boneAnglesToSet;
                _ignoreForPose = other_pose.IgnoreForPose;
            }
        }

        public bool IgnoreForPose
        {
            get
            {
                return _ignoreForPose;
            }
            set
            {
                if (_ignoreForPose != value)
                {
                    _ignoreForPose = value;
                }
            }
        }
    }
}

#endif
