/*
 * Connects a BoneDrivenBlendShapeManager to the figure it is attached to. After attaching, the
 * receiver's attachment point is assigned through a property that unloads from any previous point
 * before loading onto the new one. Loading finds the FigureLODControl above the point and sets the
 * manager's root and skinned mesh renderer; unloading clears them. Enabling and disabling repeat
 * the load and unload, in edit mode too.
 */
using UnityEngine;
using UltimatePhysicsRig;
using UltimateUtilities;
using UltimateSkin;
using UltimateControl;

namespace SOLVEREN
{
	[ExecuteInEditMode]
	public class BoneDrivenBlendShapeManagerAttachment : Attachment
	{
		public BoneDrivenBlendShapeManager boneDrivenBlendShapeManager;

		[SerializeField] 
		protected BoneDrivenBlendShapeManagerAttachmentPoint _boneDrivenBlendShapeManagerAttachmentPoint;

		protected BoneDrivenBlendShapeManager createdBoneDriveBlendShapeManager;

		public override string Category => "Blend Shapes";

		public BoneDrivenBlendShapeManagerAttachmentPoint BoneDrivenBlendShapeManagerAttachmentPoint
		{
			get { return _boneDrivenBlendShapeManagerAttachmentPoint; }
			set
			{
				// Assigning the same point again does nothing, so it is not reloaded.
				if(_boneDrivenBlendShapeManagerAttachmentPoint != value)
				{
					if(_boneDrivenBlendShapeManagerAttachmentPoint != null)
					{
						UnloadBoneDrivenBlendShapeManager();
					}
					_boneDrivenBlendShapeManagerAttachmentPoint = value;
					if(_boneDrivenBlendShapeManagerAttachmentPoint != null)
					{
						LoadBoneDrivenBlendShapeManager();
					}
				}
			}
		}

		protected BoneDrivenBlendShapeManagerAttachmentPoint BoneDrivenBlendShapeManagerAttachmentPointToUse
		{
			get
			{
				if(_boneDrivenBlendShapeManagerAttachmentPoint != null)
				{
					return _boneDrivenBlendShapeManagerAttachmentPoint;
				}
				return null;
			}
		}

		protected void LoadBoneDrivenBlendShapeManager()
		{
			if(BoneDrivenBlendShapeManagerAttachmentPointToUse != null)
			{
				// Looked up in the point's parents; without a control, or without a manager
				// assigned, nothing is changed.
				FigureLODControl figureLODControl = BoneDrivenBlendShapeManagerAttachmentPointToUse.GetComponentInParent<FigureLODControl>();
				bool clone = false;
				if(figureLODControl != null && boneDrivenBlendShapeManager != null)
				{
					if(clone)
					{
						if(createdBoneDriveBlendShapeManager == null)
						{
							createdBoneDriveBlendShapeManager = figureLODControl.gameObject.AddComponent<BoneDrivenBlendShapeManager>();
							createdBoneDriveBlendShapeManager.CopyFrom(boneDrivenBlendShapeManager);
							createdBoneDriveBlendShapeManager.SkinnedMeshRenderer = BoneDrivenBlendShapeManagerAttachmentPointToUse.mainUltimateSkinnedMeshRenderer;
						}
					}
					else
					{
						// The manager follows the figure's root transform and drives the point's
						// main skinned mesh renderer.
						boneDrivenBlendShapeManager.UseRoot = figureLODControl.transform;
						boneDrivenBlendShapeManager.SkinnedMeshRenderer = BoneDrivenBlendShapeManagerAttachmentPointToUse.mainUltimateSkinnedMeshRenderer;
					}
				}
			}
		}

		public void UnloadBoneDrivenBlendShapeManager()
		{
			if(createdBoneDriveBlendShapeManager != null)
			{
				// Destroy is not allowed outside play mode, so edit-mode teardown uses
				// DestroyImmediate.
				if(Application.isPlaying)
				{
					Destroy(createdBoneDriveBlendShapeManager);
				}
				else
				{
					DestroyImmediate(createdBoneDriveBlendShapeManager);
				}
				createdBoneDriveBlendShapeManager = null;
			}
			else if(boneDrivenBlendShapeManager != null)
			{
				boneDrivenBlendShapeManager.UseRoot = null;
				boneDrivenBlendShapeManager.SkinnedMeshRenderer = null;
			}
		}

		protected override void PostAttach()
		{
			// Null when the receiver lacks the component, in which case the setter only unloads
			// the previous point.
			BoneDrivenBlendShapeManagerAttachmentPoint = receiver.GetComponent<BoneDrivenBlendShapeManagerAttachmentPoint>();
			
			base.PostAttach();
		}

		protected override void PostDetach()
		{
			BoneDrivenBlendShapeManagerAttachmentPoint = null;
			
			base.PostDetach();
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			LoadBoneDrivenBlendShapeManager();
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// Clears the manager while the point stays assigned, so a later OnEnable can load it
			// again.
			UnloadBoneDrivenBlendShapeManager();
		}
	}
}
