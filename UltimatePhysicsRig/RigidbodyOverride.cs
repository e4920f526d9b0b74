/*
 * Applies optional overrides of inertia tensor, center of mass and solver iterations to the
 * Rigidbody or ArticulationBody on the same GameObject. When an override is off or the component
 * is disabled, it restores the body's own values instead. Each property setter stores a new value
 * and, only when it differs, calls the matching Sync method, which looks up the body and either
 * writes the override or resets it. SyncAll runs all three and is called from OnEnable and
 * OnDisable, which also run in the editor because of ExecuteInEditMode.
 */
using UnityEngine;

namespace UltimatePhysicsRig
{
	[ExecuteInEditMode]
	public class RigidbodyOverride : MonoBehaviour
	{
		/// <summary>
		/// Each use flag gates its paired value; the value is kept while the flag is off and is
		/// written to the body on the next sync after the flag is turned on.
		/// </summary>
		[SerializeField] protected bool _useOverrideInertiaTensor = false;
		[SerializeField] protected Vector3 _overrideInertiaTensor = new Vector3(0.1f, 0.1f, 0.1f);
		[SerializeField] protected bool _useOverrideCenterOfMass = false;
		[SerializeField] protected Vector3 _overrideCenterOfMass = new Vector3(0f,0f,0f);
		[SerializeField] protected bool _useOverrideSolverIterations = false;
		[SerializeField] protected int _overrideSolverIterations = 0;

		/// <summary>
		/// A Rigidbody takes priority: if one is found it is updated and the method returns, so an
		/// ArticulationBody on the same object is left untouched.
		/// </summary>
		protected void SyncInertiaTensor()
		{
			Rigidbody rb = GetComponent<Rigidbody>();
			if(rb != null)
			{
				if(enabled && _useOverrideInertiaTensor == true)
				{
					Vector3 tensor = _overrideInertiaTensor;
					// An all-zero override is replaced by 0.0000003 on each axis rather than
					// written as zero; any other vector, e.g. (0, 1, 0), is passed through
					// unchanged.
					if(_overrideInertiaTensor == Vector3.zero)
					{
						tensor.x = 0.0000003f;
						tensor.y = 0.0000003f;
						tensor.z = 0.0000003f;
					}
					rb.inertiaTensor = tensor;
				}
				else
				{
					rb.ResetInertiaTensor();
				}
				return;
			}
			ArticulationBody ab = GetComponent<ArticulationBody>();
			if(ab != null)
			{
				if(enabled && _useOverrideInertiaTensor == true)
				{
					Vector3 tensor = _overrideInertiaTensor;
					if(_overrideInertiaTensor == Vector3.zero)
					{
						tensor.x = 0.0000003f;
						tensor.y = 0.0000003f;
						tensor.z = 0.0000003f;
					}
					ab.inertiaTensor = tensor;
				}
				else
				{
					ab.ResetInertiaTensor();
				}
			}
		}

		public bool useOverrideInertiaTensor
		{
			set
			{
				// Assigning the value already stored does nothing, so no sync or reset happens.
				if(_useOverrideInertiaTensor != value)
				{
					_useOverrideInertiaTensor = value;
					SyncInertiaTensor();
				}
			}
			get{ return _useOverrideInertiaTensor; }
		}

		public Vector3 overrideInertiaTensor
		{
			set
			{
				if(_overrideInertiaTensor != value)
				{
					_overrideInertiaTensor = value;
					SyncInertiaTensor();
				}
			}
			get{ return _overrideInertiaTensor; }
		}

		protected void SyncCenterOfMass()
		{
			Rigidbody rb = GetComponent<Rigidbody>();
			if(rb != null)
			{
				if(enabled && _useOverrideCenterOfMass == true)
				{
					rb.centerOfMass = _overrideCenterOfMass;
				}
				else
				{
					rb.ResetCenterOfMass();
				}
				return;
			}
			ArticulationBody ab = GetComponent<ArticulationBody>();
			if(ab != null)
			{
				if(enabled && _useOverrideCenterOfMass == true)
				{
					ab.centerOfMass = _overrideCenterOfMass;
				}
				else
				{
					ab.ResetCenterOfMass();
				}
			}
		}

		public bool useOverrideCenterOfMass
		{
			set
			{
				if(_useOverrideCenterOfMass != value)
				{
					_useOverrideCenterOfMass = value;
					SyncCenterOfMass();
				}
			}
			get{ return _useOverrideCenterOfMass; }
		}

		public Vector3 overrideCenterOfMass
		{
			set
			{
				if(_overrideCenterOfMass != value)
				{
					_overrideCenterOfMass = value;
					SyncCenterOfMass();
				}
			}
			get{ return _overrideCenterOfMass; }
		}

		/// <summary>
		/// Only a Rigidbody is handled here. Without an override, Physics.defaultSolverIterations
		/// is restored only in play mode; in edit mode the body's current count is kept.
		/// </summary>
		protected void SyncSolverIterations()
		{
			Rigidbody rb = GetComponent<Rigidbody>();
			if(rb != null)
			{
				if(enabled && _useOverrideSolverIterations == true)
				{
					rb.solverIterations = _overrideSolverIterations;
				}
				else if(Application.isPlaying == true)
				{
					rb.solverIterations = Physics.defaultSolverIterations;
				}
			}
		}

		public bool UseOverrideSolverIterations
		{
			set
			{
				if(_useOverrideSolverIterations != value)
				{
					_useOverrideSolverIterations = value;
					SyncSolverIterations();
				}
			}
			get{ return _useOverrideSolverIterations; }
		}

		public int OverrideSolverIterations
		{
			set
			{
				if(_overrideSolverIterations != value)
				{
					_overrideSolverIterations = value;
					SyncSolverIterations();
				}
			}
			get{ return _overrideSolverIterations; }
		}

		/// <summary>
		/// These read-only getters report 0 when there is no Rigidbody, including when only an
		/// ArticulationBody is present.
		/// </summary>
		public int CurrentSolverIterations
		{
			get
			{
				Rigidbody rb = GetComponent<Rigidbody>();
				if(rb != null)
				{
					return rb.solverIterations;
				}
				return 0;
			}
		}

		public float CurrentMaxAngularVelocity
		{
			get
			{
				Rigidbody rb = GetComponent<Rigidbody>();
				if(rb != null)
				{
					return rb.maxAngularVelocity;
				}
				return 0f;
			}
		}

		public float CurrentMaxDepenetrationVelocity
		{
			get
			{
				Rigidbody rb = GetComponent<Rigidbody>();
				if(rb != null)
				{
					return rb.maxDepenetrationVelocity;
				}
				return 0f;
			}
		}

		public void SyncAll()
		{
			SyncInertiaTensor();
			SyncCenterOfMass();
			SyncSolverIterations();
		}

		private void OnEnable()
		{
			SyncAll();
		}

		/// <summary>
		/// Every sync checks enabled, so calling them here while the component is disabled sends
		/// each through its reset branch.
		/// </summary>
		private void OnDisable()
		{
			SyncAll();
		}
	}
}
