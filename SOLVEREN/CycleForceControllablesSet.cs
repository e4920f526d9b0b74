/*
 * Exposes a CycleForce component's settings as params. A chooser picks the target rigidbody by
 * name, float params set force, torque, timing and factors, and a read-only param shows the
 * component's current factor each frame. base.Awake builds the params through InitControllables,
 * then SyncRigidbodyChoices fills the chooser. Each change handler writes straight into cycleForce
 * and does nothing while cycleForce is null.
 */
using System.Collections.Generic;
using UnityEngine;
using UltimateCore;


namespace SOLVEREN
{
	public class CycleForceControllablesSet : ControllablesSet 
	{
		/// <summary>
		/// Root searched for rigidbodies; when null, this object's own hierarchy is searched
		/// instead.
		/// </summary>
		public Transform rigidbodyContainer;
		public CycleForce cycleForce;
		
		/// <summary>
		/// The chooser holds names, so the chosen body is looked up by name here.
		/// </summary>
		protected Dictionary<string, Rigidbody> rigidbodyNameToRigidbody = new Dictionary<string, Rigidbody>();
		protected List<string> rigidbodyNames = new List<string>();

		protected ParamStringChooser rigidbodyChooser;
		protected ParamFloat forceXParam;
		protected ParamFloat forceYParam;
		protected ParamFloat forceZParam;
		protected ParamFloat torqueXParam;
		protected ParamFloat torqueYParam;
		protected ParamFloat torqueZParam;
		protected ParamFloat cycleTimeParam;
		protected ParamFloat quicknessParam;
		protected ParamFloat forceFactorParam;
		protected ParamFloat torqueFactorParam;
		protected ParamBool applyOnReverseParam;
		protected ParamFloat currentFactorParam;
		
		/// <summary>
		/// Call SyncRigidbodyChoices afterwards so the choices come from the new container.
		/// </summary>
		public void SetRigidbodyContainerToParent()
		{
			rigidbodyContainer = transform.parent;
		}

		public void SyncRigidbodyChoices()
		{
			// Clearing both first keeps "None" as the only first entry, even though
			// InitControllables added it too.
			rigidbodyNameToRigidbody.Clear();
			rigidbodyNames.Clear();
			rigidbodyNames.Add("None");

			Rigidbody[] rigidbodies = null;
			if (rigidbodyContainer != null)
			{
				// Passing true includes inactive children.
				rigidbodies = rigidbodyContainer.GetComponentsInChildren<Rigidbody>(true);
			}
			else
			{
				rigidbodies = GetComponentsInChildren<Rigidbody>(true);
			}

			foreach(Rigidbody rigidbody in rigidbodies)
			{
				// Kinematic bodies are left out of the choices. Two bodies with the same name both
				// add a list entry, but the map keeps only the later one.
				if(!rigidbody.isKinematic)
				{
					rigidbodyNameToRigidbody[rigidbody.name] = rigidbody;
					rigidbodyNames.Add(rigidbody.name);
				}
			}
			// Needs rigidbodyChooser, so this must run after InitControllables.
			rigidbodyChooser.SetChoices(rigidbodyNames);
		}

		/// <summary>
		/// The chooser exists once the base has built the controllables, so the choices are filled here.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			SyncRigidbodyChoices();
		}

		/// <summary>
		/// A name with no map entry, such as "None", sets applyToRigidbody to null.
		/// </summary>
		protected void OnRigidbodyChange(ParamStringChooser chooser)
		{
			if (cycleForce != null)
			{
				string chosenRigidbodyName = chooser.Value;
				Rigidbody chosenRigidbody;
				if (rigidbodyNameToRigidbody.TryGetValue(chosenRigidbodyName, out chosenRigidbody))
				{
					cycleForce.applyToRigidbody = chosenRigidbody;
				}
				else
				{
					cycleForce.applyToRigidbody = null;
				}
			}
		}

		/// <summary>
		/// Rebuilds the whole vector from all three params, so one handler serves X, Y and Z. For
		/// example, X changed to 0.5 with Y 0 and Z -1 gives (0.5, 0, -1). OnTorqueChange works the
		/// same way.
		/// </summary>
		protected void OnForceChange(ParamFloat param)
		{
			if (cycleForce != null)
			{
				Vector3 force;
				force.x = forceXParam.Value;
				force.y = forceYParam.Value;
				force.z = forceZParam.Value;
				cycleForce.force = force;
			}
		}

		protected void OnTorqueChange(ParamFloat param)
		{
			if (cycleForce != null)
			{
				Vector3 torque;
				torque.x = torqueXParam.Value;
				torque.y = torqueYParam.Value;
				torque.z = torqueZParam.Value;
				cycleForce.torque = torque;
			}
		}

		protected void OnCycleTimeChange(ParamFloat param)
		{
			if (cycleForce != null)
			{
				cycleForce.cycleTime = param.Value;
			}
		}
		
		protected void OnQuicknessChange(ParamFloat param)
		{
			if (cycleForce != null)
			{
				cycleForce.quickness = param.Value;
			}
		}

		protected void OnForceFactorChange(ParamFloat param)
		{
			if (cycleForce != null)
			{
				cycleForce.forceFactor = param.Value;
			}
		}

		protected void OnTorqueFactorChange(ParamFloat param)
		{
			if (cycleForce != null)
			{
				cycleForce.torqueFactor = param.Value;
			}
		}

		protected void OnApplyOnReverseChange(ParamBool param)
		{
			if (cycleForce != null)
			{
				cycleForce.applyOnReverse = param.Value;
			}
		}

		protected override List<Controllable> InitControllables()
		{
			// Unlike the handlers, this reads cycleForce without a null check, so cycleForce must
			// be assigned before it runs. Only "None" is offered until Awake calls
			// SyncRigidbodyChoices, which fills in the list.
			rigidbodyNames.Add("None");

			List<Controllable> controllables = new List<Controllable>();

			rigidbodyChooser = new ParamStringChooser(this, "rigidbody", "Rigidbody", "Rigidbody", "None", rigidbodyNames);
			rigidbodyChooser.OnValueChanged.AddListener(OnRigidbodyChange);
			controllables.Add(rigidbodyChooser);

			// Each param starts from cycleForce's current value, so the component's own settings
			// become the defaults. Force and torque components are marked Constrained within -1 to
			// 1.
			forceXParam = new ParamFloat(this, "forceX", "Force X", "Force X", cycleForce.force.x, 2);
			forceXParam.Min = -1f;
			forceXParam.Max = 1f;
			forceXParam.Constrained = true;
			forceXParam.OnValueChanged.AddListener(OnForceChange);
			controllables.Add(forceXParam);
			forceYParam = new ParamFloat(this, "forceY", "Force Y", "Force Y", cycleForce.force.y, 2);
			forceYParam.Min = -1f;
			forceYParam.Max = 1f;
			forceYParam.Constrained = true;
			forceYParam.OnValueChanged.AddListener(OnForceChange);
			controllables.Add(forceYParam);
			forceZParam = new ParamFloat(this, "forceZ", "Force Z", "Force Z", cycleForce.force.z, 2);
			forceZParam.Min = -1f;
			forceZParam.Max = 1f;
			forceZParam.Constrained = true;
			forceZParam.OnValueChanged.AddListener(OnForceChange);
			controllables.Add(forceZParam);
			torqueXParam = new ParamFloat(this, "torqueX", "Torque X", "Torque X", cycleForce.torque.x, 2);
			torqueXParam.Min = -1f;
			torqueXParam.Max = 1f;
			torqueXParam.Constrained = true;
			torqueXParam.OnValueChanged.AddListener(OnTorqueChange);
			controllables.Add(torqueXParam);
			torqueYParam = new ParamFloat(this, "torqueY", "Torque Y", "Torque Y", cycleForce.torque.y, 2);
			torqueYParam.Min = -1f;
			torqueYParam.Max = 1f;
			torqueYParam.Constrained = true;
			torqueYParam.OnValueChanged.AddListener(OnTorqueChange);
			controllables.Add(torqueYParam);
			torqueZParam = new ParamFloat(this, "torqueZ", "Torque Z", "Torque Z", cycleForce.torque.z, 2);
			torqueZParam.Min = -1f;
			torqueZParam.Max = 1f;
			torqueZParam.Constrained = true;
			torqueZParam.OnValueChanged.AddListener(OnTorqueChange);
			controllables.Add(torqueZParam);
			// Cycle time gets only a Max and is not marked Constrained; the factor params below
			// set Min and Max without Constrained.
			cycleTimeParam = new ParamFloat(this, "cycleTime", "Cycle Time", "Cycle Time", cycleForce.cycleTime, 2);
			cycleTimeParam.Max = 5f;
			cycleTimeParam.OnValueChanged.AddListener(OnCycleTimeChange);
			controllables.Add(cycleTimeParam);
			quicknessParam = new ParamFloat(this, "quickness", "Quickness", "Quickness", cycleForce.quickness, 2);
			quicknessParam.Min = 0f;
			quicknessParam.Max = 10f;
			quicknessParam.OnValueChanged.AddListener(OnQuicknessChange);
			controllables.Add(quicknessParam);
			forceFactorParam = new ParamFloat(this, "forceFactor", "Force Factor", "Force Factor", cycleForce.forceFactor, 2);
			forceFactorParam.Min = 0f;
			forceFactorParam.Max = 5000f;
			forceFactorParam.OnValueChanged.AddListener(OnForceFactorChange);
			controllables.Add(forceFactorParam);
			torqueFactorParam = new ParamFloat(this, "torqueFactor", "Torque Factor", "Torque Factor", cycleForce.torqueFactor, 2);
			torqueFactorParam.Min = 0f;
			torqueFactorParam.Max = 500f;
			torqueFactorParam.OnValueChanged.AddListener(OnTorqueFactorChange);
			controllables.Add(torqueFactorParam);
			applyOnReverseParam = new ParamBool(this, "applyOnReverse", "Apply On Reverse", "Apply On Reverse", cycleForce.applyOnReverse);
			applyOnReverseParam.OnValueChanged.AddListener(OnApplyOnReverseChange);
			controllables.Add(applyOnReverseParam);
			// Display only: it is never interactable, is not stored or restored, and has no change
			// handler.
			currentFactorParam = new ParamFloat(this, "currentFactor", "Current Factor", "Current Factor", 0f, 2);
			currentFactorParam.Min = -1f;
			currentFactorParam.Max = 1f;
			currentFactorParam.isRestorable = false;
			currentFactorParam.isStorable = false;
			currentFactorParam.SetNeverInteractable();
			controllables.Add(currentFactorParam);
			return controllables;
		}

		/// <summary>
		/// Copies CycleForce.CurrentFactor into the display param every frame while both exist.
		/// </summary>
		protected void Update()
		{
			if (cycleForce != null)
			{
				if (currentFactorParam != null)
				{
					currentFactorParam.Value = cycleForce.CurrentFactor;
				}
			}
		}
	}
}
