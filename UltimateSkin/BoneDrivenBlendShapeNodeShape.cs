/*
 * Holds the serialized settings for one bone-driven blend shape and mirrors them onto a
 * BoneDrivenBlendShape component created on its node's connected object. Each setter stores the
 * value only on change, then calls SyncBoneDrivenBlendShape. That call copies every setting across
 * and sets dataDirty, so the component's next Update revalidates its blend shape connection.
 * Nothing is pushed until Node is assigned and the node has a connected object. The secondary bone
 * is kept by name and resolved through the node's FindBone.
 */
using System;
using UnityEngine;

namespace UltimateSkin
{
	[Serializable]
	public class BoneDrivenBlendShapeNodeShape
	{
		/// <summary>
		/// Null after deserialization until Node is set again. Until then, syncing and destroying
		/// do nothing.
		/// </summary>
		[NonSerialized]
		protected BoneDrivenBlendShapeNode _node;
		public BoneDrivenBlendShapeNode Node
		{
			get
			{
				return _node;
			}
			set
			{
				if (_node != value)
				{
					// The secondary bone is resolved before the full sync, so the component
					// receives the freshly found bone.
					_node = value;
					SyncSecondaryBone();
					SyncBoneDrivenBlendShape();
				}
			}
		}

		/// <summary>
		/// Serialized so the created component is kept across reloads instead of being added again.
		/// </summary>
		[SerializeField]
		protected BoneDrivenBlendShape _connectedBoneDrivenBlendShape;

		[SerializeField]
		protected float _strength = 1f;
		/// <summary>
		/// A change only updates the component's strength through SyncStrength, not the full
		/// settings.
		/// </summary>
		public float Strength
		{
			get
			{
				return _strength;
			}
			set
			{
				if (_strength != value)
				{
					_strength = value;
					SyncStrength();
				}
			}
		}

		[SerializeField]
		protected bool _enabled = true;
		/// <summary>
		/// The component is enabled only when this flag and the manager's BlendShapesEnabled are
		/// both true.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				if (_enabled != value)
				{
					_enabled = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected QuaternionUtilities.Axis _boneAxis;
		public QuaternionUtilities.Axis BoneAxis
		{
			get
			{
				return _boneAxis;
			}
			set
			{
				if (_boneAxis != value)
				{
					_boneAxis = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		/// <summary>
		/// Stored without the manager prefix, which is added only when copied to the component.
		/// </summary>
		[SerializeField]
		protected string _blendShapeName = "";
		public string BlendShapeName
		{
			get
			{
				return _blendShapeName;
			}
			set
			{
				if (_blendShapeName != value)
				{
					_blendShapeName = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected float _axisAngleStart;
		/// <summary>
		/// With start 0 and stop 90, a bone at 45 degrees gives a lerp factor of (45 − 0) / 90 =
		/// 0.5. With values 0 to 1 and strength 1, the blend shape becomes 0.5.
		/// </summary>
		public float AxisAngleStart
		{
			get
			{
				return _axisAngleStart;
			}
			set
			{
				if (_axisAngleStart != value)
				{
					_axisAngleStart = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected float _axisAngleStop = 90f;
		public float AxisAngleStop
		{
			get
			{
				return _axisAngleStop;
			}
			set
			{
				if (_axisAngleStop != value)
				{
					_axisAngleStop = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected bool _clampStartAngle = true;
		public bool ClampStartAngle
		{
			get
			{
				return _clampStartAngle;
			}
			set
			{
				if (_clampStartAngle != value)
				{
					_clampStartAngle = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected bool _clampStopAngle = true;
		public bool ClampStopAngle
		{
			get
			{
				return _clampStopAngle;
			}
			set
			{
				if (_clampStopAngle != value)
				{
					_clampStopAngle = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected float _valueStart;
		public float ValueStart
		{
			get
			{
				return _valueStart;
			}
			set
			{
				if (_valueStart != value)
				{
					_valueStart = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected float _valueStop = 1f;
		/// <summary>
		/// If start and stop angles are equal, the component uses a lerp factor of 0, so the value
		/// stays at ValueStart times strength.
		/// </summary>
		public float ValueStop
		{
			get
			{
				return _valueStop;
			}
			set
			{
				if (_valueStop != value)
				{
					_valueStop = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		/// <summary>
		/// Defaults to false here, which replaces the component's own true default on every sync.
		/// </summary>
		[SerializeField]
		protected bool _clampValue;
		public bool ClampValue
		{
			get
			{
				return _clampValue;
			}
			set
			{
				if (_clampValue != value)
				{
					_clampValue = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected bool _useSecondaryAxis;
		/// <summary>
		/// Affects which bone is resolved, so the secondary bone is re-synced before the component.
		/// </summary>
		public bool UseSecondaryAxis
		{
			get
			{
				return _useSecondaryAxis;
			}
			set
			{
				if (_useSecondaryAxis != value)
				{
					_useSecondaryAxis = value;
					SyncSecondaryBone();
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected BoneDrivenBlendShape.OperationType _secondaryOperationType;
		/// <summary>
		/// Multiply combines the two lerp factors as a product, and Add as a sum. Factors of 0.5
		/// and 0.5 give 0.25 or 1.0.
		/// </summary>
		public BoneDrivenBlendShape.OperationType SecondaryOperationType
		{
			get
			{
				return _secondaryOperationType;
			}
			set
			{
				if (_secondaryOperationType != value)
				{
					_secondaryOperationType = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected bool _useDifferentSecondaryBone;
		public bool UseDifferentSecondaryBone
		{
			get
			{
				return _useDifferentSecondaryBone;
			}
			set
			{
				if (_useDifferentSecondaryBone != value)
				{
					_useDifferentSecondaryBone = value;
					SyncSecondaryBone();
					SyncBoneDrivenBlendShape();
				}
			}
		}

		/// <summary>
		/// Not serialized, since it is protected and has no SerializeField. Only the name is stored
		/// and the bone is looked up again.
		/// </summary>
		protected Bone _secondaryBone;

		[SerializeField]
		protected string _secondaryBoneName;

		/// <summary>
		/// The bone stays null unless both secondary flags are on and a node is set. When no node
		/// matches the name, FindBone also yields null, and the component then reads its primary
		/// bone's angles.
		/// </summary>
		public void SyncSecondaryBone()
		{
			if (_useSecondaryAxis && _useDifferentSecondaryBone)
			{
				if (_node != null)
				{
					_secondaryBone = _node.FindBone(_secondaryBoneName);
				}
				else
				{
					_secondaryBone = null;
				}
			}
			else
			{
				_secondaryBone = null;
			}
		}

		public string SecondaryBoneName
		{
			get
			{
				return _secondaryBoneName;
			}
			set
			{
				if (_secondaryBoneName != value)
				{
					_secondaryBoneName = value;
					SyncSecondaryBone();
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected QuaternionUtilities.Axis _secondaryBoneAxis;
		public QuaternionUtilities.Axis SecondaryBoneAxis
		{
			get
			{
				return _secondaryBoneAxis;
			}
			set
			{
				if (_secondaryBoneAxis != value)
				{
					_secondaryBoneAxis = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected float _secondaryAxisAngleStart;
		public float SecondaryAxisAngleStart
		{
			get
			{
				return _secondaryAxisAngleStart;
			}
			set
			{
				if (_secondaryAxisAngleStart != value)
				{
					_secondaryAxisAngleStart = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		[SerializeField]
		protected float _secondaryAxisAngleStop = 90f;
		public float SecondaryAxisAngleStop
		{
			get
			{
				return _secondaryAxisAngleStop;
			}
			set
			{
				if (_secondaryAxisAngleStop != value)
				{
					_secondaryAxisAngleStop = value;
					SyncBoneDrivenBlendShape();
				}
			}
		}

		public BoneDrivenBlendShapeNodeShape() { }

		/// <summary>
		/// Copies settings only. The node, component and resolved bone are left unset, so the copy
		/// builds its own component once given a node.
		/// </summary>
		public BoneDrivenBlendShapeNodeShape(BoneDrivenBlendShapeNodeShape copyFrom)
		{
			_strength = copyFrom._strength;
			_enabled = copyFrom._enabled;
			_boneAxis = copyFrom._boneAxis;
			_blendShapeName = copyFrom._blendShapeName;

			_axisAngleStart = copyFrom._axisAngleStart;
			_axisAngleStop = copyFrom._axisAngleStop;
			_clampStartAngle = copyFrom._clampStartAngle;
			_clampStopAngle = copyFrom._clampStopAngle;

			_valueStart = copyFrom._valueStart;
			_valueStop = copyFrom._valueStop;
			_clampValue = copyFrom._clampValue;

			_useSecondaryAxis = copyFrom._useSecondaryAxis;
			_secondaryOperationType = copyFrom._secondaryOperationType;
			_useDifferentSecondaryBone = copyFrom._useDifferentSecondaryBone;
			_secondaryBoneName = copyFrom._secondaryBoneName;
			_secondaryBoneAxis = copyFrom._secondaryBoneAxis;

			_secondaryAxisAngleStart = copyFrom._secondaryAxisAngleStart;
			_secondaryAxisAngleStop = copyFrom._secondaryAxisAngleStop;
		}

		/// <summary>
		/// With no node, the reference is kept, because destruction goes through the node.
		/// </summary>
		public void DestroyConnectedBoneDrivenBlendShape()
		{
			if (_connectedBoneDrivenBlendShape != null)
			{
				if (_node != null)
				{
					_node.DestroyComponent(_connectedBoneDrivenBlendShape);
					_connectedBoneDrivenBlendShape = null;
				}
			}
		}

		public BoneDrivenBlendShape ConnectedBoneDrivenBlendShape
		{
			get
			{
				return _connectedBoneDrivenBlendShape;
			}
		}

		public void SyncBoneDrivenBlendShape()
		{
			if (_node != null && _node.ConnectedGameObject != null)
			{
				if (_connectedBoneDrivenBlendShape != null)
				{
					// A component on a different object than the node's current one is no longer
					// tracked, and a new one is added below.
					if (_connectedBoneDrivenBlendShape.gameObject != _node.ConnectedGameObject)
					{
						_connectedBoneDrivenBlendShape = null;
					}
				}
				if (_connectedBoneDrivenBlendShape == null)
				{
					_connectedBoneDrivenBlendShape = _node.AddComponent<BoneDrivenBlendShape>();
					// managedBy lets the node's cleanup find and remove components created by this
					// manager.
					_connectedBoneDrivenBlendShape.managedBy = _node.ManagerResolved;
				}
				bool operationallyEnabled;
				if (_node != null)
				{
					operationallyEnabled = _enabled && _node.ManagerResolved.BlendShapesEnabled;
				}
				else
				{
					operationallyEnabled = _enabled;
				}
				// The effective strength is the manager's strength times this entry's strength.
				_connectedBoneDrivenBlendShape.strength = _node.ManagerResolved.Strength * _strength;
				_connectedBoneDrivenBlendShape.enabled = operationallyEnabled;
				_connectedBoneDrivenBlendShape.boneAxis = _boneAxis;
				string blendShapeName;
				if (_node != null)
				{
					blendShapeName = _node.BlendShapeNamePrefix + _blendShapeName;
				}
				else
				{
					blendShapeName = _blendShapeName;
				}
				_connectedBoneDrivenBlendShape.blendShapeName = blendShapeName;
				_connectedBoneDrivenBlendShape.axisAngleStart = _axisAngleStart;
				_connectedBoneDrivenBlendShape.axisAngleStop = _axisAngleStop;
				_connectedBoneDrivenBlendShape.clampStartAngle = _clampStartAngle;
				_connectedBoneDrivenBlendShape.clampStopAngle = _clampStopAngle;
				_connectedBoneDrivenBlendShape.valueStart = _valueStart;
				_connectedBoneDrivenBlendShape.valueStop = _valueStop;
				_connectedBoneDrivenBlendShape.clampValue = _clampValue;
				_connectedBoneDrivenBlendShape.useSecondaryAxis = _useSecondaryAxis;
				_connectedBoneDrivenBlendShape.secondaryOperationType = _secondaryOperationType;
				_connectedBoneDrivenBlendShape.useDifferentSecondaryBone = _useDifferentSecondaryBone;
				_connectedBoneDrivenBlendShape.secondaryBone = _secondaryBone;
				_connectedBoneDrivenBlendShape.secondaryBoneAxis = _secondaryBoneAxis;
				_connectedBoneDrivenBlendShape.secondaryAxisAngleStart = _secondaryAxisAngleStart;
				_connectedBoneDrivenBlendShape.secondaryAxisAngleStop = _secondaryAxisAngleStop;
				// Makes the component's next Update call Validate, which reconnects if the name or
				// renderer changed.
				_connectedBoneDrivenBlendShape.dataDirty = true;
			}
			else
			{
				// Unity's object bool test is false for null and for destroyed components, so only
				// a live component with no usable node logs the error.
				if (_connectedBoneDrivenBlendShape)
				{
					Debug.LogError("Orphaned BoneDrivenBendShape on NodeShape " + _blendShapeName);
				}
			}
		}

		/// <summary>
		/// Does nothing without a node or component. It does not set dataDirty, because strength is
		/// applied every Update.
		/// </summary>
		public void SyncStrength()
		{
			if (_node != null)
			{
				if (_connectedBoneDrivenBlendShape != null)
				{
					_connectedBoneDrivenBlendShape.strength = _node.ManagerResolved.Strength * _strength;
				}
			}
		}
	}
}
