using System;
using UltimateUtilities;
using UnityEngine;

namespace UltimateSkin
{
	/// <summary>
	/// This class drives a single BlendShape on an UltimateSkinnedMeshRenderer. It's driven by the angle of the Bone according to the boneAxis set.
	/// </summary>
	[ExecuteInEditMode]
	public class BoneDrivenBlendShape : MonoBehaviour
	{
		/// <summary>
		/// The manager that added this component, if it was added by a BoneDrivenBlendShapeManager.
		/// </summary>
		public BoneDrivenBlendShapeManager managedBy;

		// BlendShape change listening
		protected bool _blendShapeChangeListenerRegistered = false;

		/// <summary>
		/// The SkinnedMeshRenderer for this object.
		/// </summary>
		[SerializeField]
		protected UltimateSkinnedMeshRenderer _skinnedMeshRenderer;

		/// <summary>
		/// The Bone driving the movement of this object.
		/// </summary>
		public Bone bone;

		/// <summary>
		/// The Axis of the Bone that is driving this objects movement.
		/// </summary>
		public QuaternionUtilities.Axis boneAxis;

		/// <summary>
		/// The name of the BlendShape this script is driving
		/// </summary>
		public string blendShapeName;

		/// <summary>
		/// The strength of the BlendShape.
		/// </summary>
		public float strength = 1f;

		/// <summary>
		/// Flagged when values are changed so the next update contains new recalculations.
		/// </summary>
		public bool dataDirty = false;

		/// <summary>
		/// Starting angle.
		/// </summary>
		public float axisAngleStart = 0f;

		/// <summary>
		/// Ending angle.
		/// </summary>
		public float axisAngleStop = 90f;

		/// <summary>
		/// Clamp the angle between the start and stop angles.
		/// </summary>
		public bool clampStartAngle = true;

		/// <summary>
		/// Clamp the angle between the start and stop angles.
		/// </summary>
		public bool clampStopAngle = true;

		/// <summary>
		/// The BlendShape value to use at the start angle to the stop angle.
		/// </summary>
		public float valueStart = 0f;

		/// <summary>
		/// The BlendShape value to use through from the start angle to the stop angle.
		/// </summary>
		public float valueStop = 1f;

		/// <summary>
		/// Clamp the BlendShape value to the range of the valueStart and valueStop or not.
		/// </summary>
		public bool clampValue = true;

		/// <summary>
		/// The current value of the BlendShape.
		/// </summary>
		protected float _currentValue;

		/// <summary>
		/// Whether to use a secondary axis.
		/// </summary>
		public bool useSecondaryAxis = false;
		public enum OperationType { Multiply, Add }

		/// <summary>
		/// What operation to use to combine the primary and secondary axis.
		/// </summary>
		public OperationType secondaryOperationType = OperationType.Multiply;

		/// <summary>
		/// Whether to use a different Bone for the secondary axis or not.
		/// </summary>
		public bool useDifferentSecondaryBone = false;

		/// <summary>
		/// The Bone to use for the secondary axis.
		/// </summary>
		public Bone secondaryBone;

		/// <summary>
		/// The Axis of the secondary Bone to use.
		/// </summary>
		public QuaternionUtilities.Axis secondaryBoneAxis;

		/// <summary>
		/// The starting angle of the secondary axis.
		/// </summary>
		public float secondaryAxisAngleStart = 0f;

		/// <summary>
		/// The stopping angle of the secondary axis.
		/// </summary>
		public float secondaryAxisAngleStop;

		/// <summary>
		/// This tracks the connected SkinnedMeshRenderer that this object is connected to.
		/// </summary>
		protected UltimateSkinnedMeshRenderer connectedSkinnedMeshRenderer;

		/// <summary>
		/// Tracks the connected blend shape.
		/// </summary>
		protected UltimateBlendShape connectedBlendShape;

		/// <summary>
		/// Tracks the current connected blend shape name.
		/// </summary>
		protected string connectedBlendShapeName;

		/// <summary>
		/// Any time the blend shape list is changed, this will be called so the blend shape can be validated anew.
		/// </summary>
		/// <param name="usmr"></param>
		protected void BlendShapesListChange(UltimateSkinnedMeshRenderer usmr)
		{
			// The renderer's shape list changed, so the shape found under this name may now be a
			// different object or gone; Validate compares it again and reconnects if needed.
			Validate();
		}

		/// <summary>
		/// Registers the blend shape change listener.
		/// </summary>
		protected void RegisterBlendShapeChangeListener()
		{
			if (_skinnedMeshRenderer != null && !_blendShapeChangeListenerRegistered)
			{
				// The flag is set before subscribing, so calling this twice never adds the handler
				// twice.
				_blendShapeChangeListenerRegistered = true;
				_skinnedMeshRenderer.blendShapesListChanged += BlendShapesListChange;
			}
		}

		/// <summary>
		/// Deregisters the blend shape change listener.
		/// </summary>
		protected void DeregisterBlendShapeChangeListener()
		{
			if (_skinnedMeshRenderer != null && _blendShapeChangeListenerRegistered)
			{
				_blendShapeChangeListenerRegistered = false;
				_skinnedMeshRenderer.blendShapesListChanged -= BlendShapesListChange;
			}
		}

		/// <summary>
		/// The SkinnedMeshRenderer for this object.
		/// </summary>
		public UltimateSkinnedMeshRenderer SkinnedMeshRenderer
		{
			get
			{
				return _skinnedMeshRenderer;
			}
			set
			{
				// Deregistering uses the current field, so it must run before the field is
				// replaced; otherwise the old renderer keeps calling this object.
				if (_skinnedMeshRenderer != value)
				{
					// Deregister from the change listener.
					DeregisterBlendShapeChangeListener();

					_skinnedMeshRenderer = value;

					// Register to the change listener.
					RegisterBlendShapeChangeListener();

					// Validations and reconnect blend shape.
					Validate();
				}
			}
		}

		/// <summary>
		/// True if the BlendShape is connected, false if not.
		/// </summary>
		public bool Connected { get; protected set; }

		/// <summary>
		/// Gets and sets the BlendShape to the rounded to 3 decimal places value, for performance sake. Some parts of the scene bounce back and forth ever so slightly
		/// and when this happens, you don't want to redirty the SpacialData every time the value is tweaked by a .0001d.
		/// </summary>
		public float CurrentValue
		{
			get
			{
				return _currentValue;
			}
			protected set
			{
				// Values are stored to 3 decimals, so 0.12349 and 0.1234 both store 0.123 and tiny
				// jitter does not count as a change.
				float rounded = (float)Math.Round(value, 3);
				if (_currentValue != rounded)
				{
					_currentValue = rounded;
				}
			}
		}

		/// <summary>
		/// Disconnects the blend shape.
		/// </summary>
		protected void Disconnect()
		{
			if (Connected)
			{
				// The weight is zeroed before the reference is dropped, so the mesh is not left at
				// the last driven value.
				connectedBlendShape.SetValue = 0f;
				connectedSkinnedMeshRenderer = null;
				connectedBlendShape = null;
				Connected = false;
			}
		}

		/// <summary>
		/// Validates the connection to the SkinnedMeshRenderer, and reconnects if necessary.
		/// </summary>
		protected void Validate()
		{
			if (Connected)
			{
				// Disconnects when the renderer was cleared or swapped, the name changed, or the
				// renderer now returns a different shape object for that name.
				if (_skinnedMeshRenderer == null || connectedBlendShapeName != blendShapeName || connectedSkinnedMeshRenderer != _skinnedMeshRenderer || _skinnedMeshRenderer.GetBlendShapeByName(blendShapeName) != connectedBlendShape) Disconnect();
			}

			if (!Connected && _skinnedMeshRenderer != null)
			{
				UltimateBlendShape blendShapeData = _skinnedMeshRenderer.GetBlendShapeByName(blendShapeName);
				if (blendShapeData != null)
				{
					// A shape without Data is never connected, and Update then writes nothing.
					if (blendShapeData.Data != null)
					{
						connectedSkinnedMeshRenderer = _skinnedMeshRenderer;
						connectedBlendShape = blendShapeData;
						connectedBlendShapeName = blendShapeName;
						Connected = true;
					}
				}
			}
		}

		/// <summary>
		/// On Update, check the bone current angles, and update the BlendShape if dirty or not.
		/// </summary>
		protected void Update()
		{
			if (bone != null)
			{
				// Get current angles to check against.
				Vector3 currentAngles = bone.CurrentAnglesDegrees;

				// Get the axis angle magnitude from the current angles.
				float axisAngleMagnitude = 0f;
				// Neg axes flip the sign, so rotation the other way maps onto the same start/stop
				// range. Any other Axis value leaves the magnitude at 0.
				switch (boneAxis)
				{
					case QuaternionUtilities.Axis.X:
						axisAngleMagnitude = currentAngles.x;
						break;
					case QuaternionUtilities.Axis.NegX:
						axisAngleMagnitude = -currentAngles.x;
						break;
					case QuaternionUtilities.Axis.Y:
						axisAngleMagnitude = currentAngles.y;
						break;
					case QuaternionUtilities.Axis.NegY:
						axisAngleMagnitude = -currentAngles.y;
						break;
					case QuaternionUtilities.Axis.Z:
						axisAngleMagnitude = currentAngles.z;
						break;
					case QuaternionUtilities.Axis.NegZ:
						axisAngleMagnitude = -currentAngles.z;
						break;
				}

				// Calculate value from angle start and angle stop.
				float angleDistanceToTravel = axisAngleStop - axisAngleStart;
				float lerpDistance;
				// A zero span gives factor 0, which avoids dividing by zero and yields valueStart.
				// Example: start 0, stop 90, angle 45 gives (45 - 0) / 90 = 0.5.
				if (angleDistanceToTravel == 0) lerpDistance = 0;
				else lerpDistance = (axisAngleMagnitude - axisAngleStart) / angleDistanceToTravel;

				// Clamp with clamping options.
				if (clampStartAngle)
				{
					// Both flags keep the factor in 0..1. clampStartAngle alone floors it at 0,
					// and clampStopAngle alone caps it at 1.
					if (clampStopAngle)
					{
						lerpDistance = Mathf.Clamp01(lerpDistance);
					}
					else if (lerpDistance < 0) lerpDistance = 0;
				}
				else if (clampStopAngle && lerpDistance > 1) lerpDistance = 1;

				// Factor in the secondary axis if necessary.
				if (useSecondaryAxis)
				{
					// Get current angles to use.
					if (useDifferentSecondaryBone && secondaryBone != null && secondaryBone != bone) currentAngles = secondaryBone.CurrentAnglesDegrees;

					// Get the secondary axis angle magnitude from the current angles.
					float secondaryAxisAngleMagnitude = 0f;
					// Uses the primary bone's angles unless a different, non-null secondary bone
					// that is not the primary is set. The primary clamp flags also apply here.
					switch (secondaryBoneAxis)
					{
						case QuaternionUtilities.Axis.X:
							secondaryAxisAngleMagnitude = currentAngles.x;
							break;
						case QuaternionUtilities.Axis.NegX:
							secondaryAxisAngleMagnitude = -currentAngles.x;
							break;
						case QuaternionUtilities.Axis.Y:
							secondaryAxisAngleMagnitude = currentAngles.y;
							break;
						case QuaternionUtilities.Axis.NegY:
							secondaryAxisAngleMagnitude = -currentAngles.y;
							break;
						case QuaternionUtilities.Axis.Z:
							secondaryAxisAngleMagnitude = currentAngles.z;
							break;
						case QuaternionUtilities.Axis.NegZ:
							secondaryAxisAngleMagnitude = -currentAngles.z;
							break;
					}

					// Calculate value from angle start and angle stop.
					float secondaryAngleDistanceToTravel = secondaryAxisAngleStop - secondaryAxisAngleStart;
					float secondaryLerpDistance;
					// A zero secondary span gives factor 0, so Multiply then yields valueStart
					// whatever the primary angle is.
					if (secondaryAngleDistanceToTravel == 0) secondaryLerpDistance = 0;
					else secondaryLerpDistance = (secondaryAxisAngleMagnitude - secondaryAxisAngleStart) / secondaryAngleDistanceToTravel;

					// Clamp with clamping options.
					if (clampStartAngle)
					{
						if (clampStopAngle)
						{
							secondaryLerpDistance = Mathf.Clamp01(secondaryLerpDistance);
						}
						else if (secondaryLerpDistance < 0) secondaryLerpDistance = 0;
					}
					else if (clampStopAngle && secondaryLerpDistance > 1) secondaryLerpDistance = 1;

					// Factor in secondary axis and clamp (or not) to the BlendShape value range.
					if (clampValue)
					{
						// With factors 0.5 and 0.75, Add gives 1.25, which Lerp clamps to 1, so
						// the result is valueStop. Multiply gives 0.375.
						if (secondaryOperationType == OperationType.Add)
						{
							CurrentValue = Mathf.Lerp(valueStart, valueStop, lerpDistance + secondaryLerpDistance) * strength;
						}
						else // Muliply
						{
							CurrentValue = Mathf.Lerp(valueStart, valueStop, lerpDistance * secondaryLerpDistance) * strength;
						}
					}
					else if (secondaryOperationType == OperationType.Add)
					{
						// Unclamped, the same 1.25 with values 0 to 1 gives 1.25 before strength
						// is applied.
						CurrentValue = Mathf.LerpUnclamped(valueStart, valueStop, lerpDistance + secondaryLerpDistance) * strength;
					}
					else // Muliply
					{
						CurrentValue = Mathf.LerpUnclamped(valueStart, valueStop, lerpDistance * secondaryLerpDistance) * strength;
					}
				}
				else // No secondary axis.
				{
					if (clampValue)
					{
						// Strength is applied after the lerp, so clampValue limits only the
						// factor. With strength 2, the weight can reach twice valueStop.
						CurrentValue = Mathf.Lerp(valueStart, valueStop, lerpDistance) * strength;
					}
					else CurrentValue = Mathf.LerpUnclamped(valueStart, valueStop, lerpDistance) * strength;
				}

				// Validate the connection.
				if (dataDirty) Validate();

				// Set the BlendShape.
				if (Connected) connectedBlendShape.SetValue = CurrentValue;
			}
		}

		/// <summary>
		/// On Start, call update once.
		/// </summary>
		protected void Start()
		{
			Update();
		}

		/// <summary>
		/// Checks for the bone and validates the blend shaper.
		/// </summary>
		protected void OnEnable()
		{
			// A Bone on this GameObject overrides any assigned bone. Without one, the assigned
			// bone stays.
			Bone boneCheck = this.GetComponent<Bone>();
			if (boneCheck != null)
			{
				bone = boneCheck;
			}

			// Register to the change listener.
			RegisterBlendShapeChangeListener();

			Validate();
		}

		/// <summary>
		/// Disconnect on disable.
		/// </summary>
		protected void OnDisable()
		{
			// Disconnect runs first so the driven weight is reset to 0 while this component is
			// off.
			Disconnect();
			DeregisterBlendShapeChangeListener();
		}
	}
}
