using UnityEngine;
using UltimateCore;
using System.Security.Policy;
#if UNITY_EDITOR
using UnityEditor;
#endif



namespace UltimateControl
{
    // State Changes

    // transform

    public class TransformControllablesSetStateChange : StateChange
    {
        public bool used;

        // additional members

        protected string _transformPath;
        protected bool _usePosition;
        protected bool _useRotation;

        protected Transform _transform;

        protected TransformControllablesSet _transformControllablesSet;
        protected bool _hasRemoteControlTarget;



        public Vector3 beginPosition;
        public Vector3 endPosition;
        public Quaternion beginRotation;
        public Quaternion endRotation;



        public TransformControllablesSet TransformControllablesSet
        {
            get
            {
                return _transformControllablesSet;
            }
        }



        protected void ValidateTransformControllablesSet()
        {
            if (_transformControllablesSet == null)
            {
                _transform = UndoManager.FindTransform(_transformPath);

                if (_transform != null)
                {
                    _transformControllablesSet = _transform.GetComponent<TransformControllablesSet>();
                }
            }
        }



        public TransformControllablesSetStateChange(TransformControllablesSet transformControllablesSet)
        {
            _transformControllablesSet = transformControllablesSet;

            _transform = _transformControllablesSet.transform;
            
            _transformPath = UltimateCore.UndoManager.GetTransformPath(_transform);

            _usePosition = _transformControllablesSet.TrackPosition;
            _useRotation = _transformControllablesSet.TrackRotation;

           _hasRemoteControlTarget = _transformControllablesSet.remoteControlTarget != null && _transformControllablesSet.ControlAttached;
        }



        protected override void CaptureBeginStateInternal()
        {
            if (_transformControllablesSet != null)
            {
                if (_usePosition)
                {
                    beginPosition = _transform.position;
                }

                if (_useRotation)
                {
                    beginRotation = _transform.rotation;
                }
            }
        }
     
        protected override void CaptureEndStateInternal()
        {
            if (_transform != null)
            {
                if (_usePosition)
                {
                    endPosition = _transform.position;
                }

                if (_useRotation)
                {
                    endRotation = _transform.rotation;
                }
            }
        }



        public override string ToString()
        {
            string transformName;

            if (_transform != null)
            {
                transformName = _transform.name;
            }
            else
            {
                transformName = _transformPath + " (Destroyed)";
            }

            if (_usePosition && _useRotation)
            {
                return "Transform Change " + transformName + " Position: " + beginPosition.ToString("F3") + " -> " + endPosition.ToString("F3") + " Rotation: " + beginRotation.eulerAngles.ToString("F2") + " -> " + endRotation.eulerAngles.ToString("F2");
            }
            else if (_usePosition)
            {
                return "Transform Change " + transformName + " Position: " + beginPosition.ToString("F3") + " -> " + endPosition.ToString("F3");
            }
            else if (_useRotation) 
            {
                return "Transform Change " + transformName + " Rotation: " + beginRotation.eulerAngles.ToString("F2") + " -> " + endRotation.eulerAngles.ToString("F2");
            }
            else
            {
                return "Transform Change " + transformName;
            }
        }



        protected override void DoInternal()
        {
            ValidateTransformControllablesSet();

            if (_transform != null)
            {
                if (_usePosition)
                {
                    _transform.position = endPosition;
                }

                if (_useRotation)
                {
                    _transform.rotation = endRotation;
                }

                if (_hasRemoteControlTarget)
                {
                    _transformControllablesSet.SyncTracker();
                }
            }
        }

        protected override void UndoInternal()
        {
            ValidateTransformControllablesSet();

            if (_transform != null)
            {
                if (_usePosition)
                {
                    _transform.position = beginPosition;
                }

                if (_useRotation)
                {
                    _transform.rotation = beginRotation;
                }

                if (_hasRemoteControlTarget)
                {
                    _transformControllablesSet.SyncTracker();
                }
            }
        }



        public override void Interpolate(float t)
        {
            ValidateTransformControllablesSet();

            if (_transform != null)
            {
                if (_usePosition)
                {
                    _transform.position = Vector3.Lerp(beginPosition, endPosition, t);
                }

                if (_useRotation)
                {
                    _transform.rotation = Quaternion.Slerp(beginRotation, endRotation, t);
                }

                if (_hasRemoteControlTarget)
                {
                    _transformControllablesSet.SyncTracker();
                }
            }

        }
    }
} // namespace



namespace UltimateControl
{
    // State Changes

    // transform physics

    public class TransformControllablesSetStateChangePhysics : StateChange
    {
        public bool used;

        // additional members

        protected string _transformPath;
        protected bool _usePosition;
        protected bool _useRotation;

        protected Transform _transform;
        protected Rigidbody _rb;

        protected TransformControllablesSet _transformControllablesSet;
        protected bool _hasRemoteControlTarget;



        public Vector3 beginPosition;
        public Vector3 endPosition;

        public Vector3 beginVelocity;
        public Vector3 endVelocity;

        public Quaternion beginRotation;
        public Quaternion endRotation;

        public Vector3 beginAngularVelocity;
        public Vector3 endAngularVelocity;



        public TransformControllablesSet TransformControllablesSet
        {
            get
            {
                return _transformControllablesSet;
            }
        }



        protected void ValidateTransformControllablesSet()
        {
            if (_transformControllablesSet == null)
            {
                _transform = UndoManager.FindTransform(_transformPath);

                if (_transform != null)
                {
                    _transformControllablesSet = _transform.GetComponent<TransformControllablesSet>();
                    _rb = _transform.GetComponent<Rigidbody>();
                }
            }
        }



        public TransformControllablesSetStateChangePhysics(TransformControllablesSet transformControllablesSet)
        {
            _transformControllablesSet = transformControllablesSet;

            _transform = transformControllablesSet.transform;
            
            _transformPath = UltimateCore.UndoManager.GetTransformPath(_transform);

            _rb = _transform.GetComponent<Rigidbody>();

            _usePosition = _transformControllablesSet.TrackPosition;
            _useRotation = _transformControllablesSet.TrackRotation;

            _hasRemoteControlTarget = _transformControllablesSet.remoteControlTarget != null && _transformControllablesSet.ControlAttached;
        }



        protected override void CaptureBeginStateInternal()
        {
            if (_transform != null)
            {
                if (_usePosition)
                {
                    beginPosition = _transform.position;

                    if (_rb != null && !_rb.isKinematic)
                    {
                        beginVelocity = _rb.linearVelocity;
                    }
                }

                if (_useRotation)
                {
                    beginRotation = _transform.rotation;

                    if (_rb != null && !_rb.isKinematic)
                    {
                        beginAngularVelocity = _rb.angularVelocity;
                    }
                }
            }
        }
     
        protected override void CaptureEndStateInternal()
        {
            if (_transform != null)
            {
                if (_usePosition)
                {
                    endPosition = _transform.position;

                    if (_rb != null && !_rb.isKinematic)
                    {
                        endVelocity = _rb.linearVelocity;
                    }
                }

                if (_useRotation)
                {
                    endRotation = _transform.rotation;

                    if (_rb != null && !_rb.isKinematic)
                    {
                        endAngularVelocity = _rb.angularVelocity;
                    }
                }
            }
        }



        public override string ToString()
        {
            string transformName;

            if (_transform != null)
            {
                transformName = _transform.name;
            }
            else
            {
                transformName = _transformPath + " (Destroyed)";
            }

            if (_usePosition && _useRotation)
            {
                return "Transform Change Physics " + transformName + " Position: " + beginPosition.ToString("F3") + " -> " + endPosition.ToString("F3") + " Rotation: " + beginRotation.eulerAngles.ToString("F2") + " -> " + endRotation.eulerAngles.ToString("F2");
            }
            else if (_usePosition)
            {
                return "Transform Change Physics " + transformName + " Position: " + beginPosition.ToString("F3") + " -> " + endPosition.ToString("F3");
            }
            else if (_useRotation)
            {
                return "Transform Change Physics " + transformName + " Rotation: " + beginRotation.ToString("F2") + " -> " + endRotation.ToString("F2");
            }
            else
            {
                return "Transform Change Physics " + transformName;
            }
        }



        protected override void DoInternal()
        {
            ValidateTransformControllablesSet();

            if (_transform != null)
            {
                if (_usePosition)
                {
                    _transform.position = endPosition;

                    if (_rb != null && !_rb.isKinematic)
                    {
                        _rb.linearVelocity = endVelocity;
                    }
                }

                if (_useRotation)
                {
                    _transform.rotation = endRotation;

                    if (_rb != null && !_rb.isKinematic)
                    {
                        _rb.angularVelocity = endAngularVelocity;
                    }
                }

                if (_hasRemoteControlTarget)
                {
                    _transformControllablesSet.SyncTracker();
                }
            }
        }

        protected override void UndoInternal()
        {
            ValidateTransformControllablesSet();

            if (_transform != null)
            {
                if (_usePosition)
                {
                    _transform.position = beginPosition;

                    if (_rb != null && !_rb.isKinematic)
                    {
                        _rb.linearVelocity = beginVelocity;
                    }
                }

                if (_useRotation)
                {
                    _transform.rotation = beginRotation;

                    if (_rb != null && !_rb.isKinematic)
                    {
                        _rb.angularVelocity = beginAngularVelocity;
                    }
                }

                if (_hasRemoteControlTarget)
                {
                    _transformControllablesSet.SyncTracker();
                }
            }
        }



        public override void Interpolate(float t)
        {
            ValidateTransformControllablesSet();

            if (_transform != null)
            {
                if (_usePosition)
                {
                    _transform.position = Vector3.Lerp(beginPosition, endPosition, t);
                }

                if (_useRotation)
                {
                    _transform.rotation = Quaternion.Slerp(beginRotation, endRotation, t);
                }

                if (_hasRemoteControlTarget)
                {
                    _transformControllablesSet.SyncTracker();
                }
            }
        }
    }    
} // namespace
