/*
 * A serializable node under a BoneDrivenBlendShapeManager. It keeps a list of shape entries, each
 * owning one BoneDrivenBlendShape component on the node's connected game object. Sync assigns
 * itself as each entry's Node, has the entry create or update its component, then passes the
 * manager's renderer to that component. With no connected object, it destroys those components
 * instead. FindBone lets entries resolve a secondary bone by the name of another node under the
 * same manager.
 */
using System;
using System.Collections.Generic;
using UltimateUtilities;
using UnityEngine;

namespace UltimateSkin
{
	[Serializable]
	public class BoneDrivenBlendShapeNode : BonePoseNode
	{
		/// <summary>
		/// The collection of BoneDrivenBlendShapes found by Bone Name. The Bone must be managed by a BonePoseManagers and the BlendShapes must be managed by BoneDrivenBlendShapeManager.
		/// </summary>
		public List<BoneDrivenBlendShapeNodeShape> boneDrivenBlendShapeNodeShapes;

		/// <summary>
		/// Should we show more than one BlendShape per bone? Useful for say the Nose Down Left, Down, and Down Right, etc.
		/// </summary>
		public bool showShapes = true;

		public BoneDrivenBlendShapeNode(BoneDrivenBlendShapeManager boneDrivenBlendShapeManager) : base(boneDrivenBlendShapeManager)
		{
			boneDrivenBlendShapeNodeShapes = new List<BoneDrivenBlendShapeNodeShape>();
		}

		public BoneDrivenBlendShapeNode(BoneDrivenBlendShapeNode copyFrom) : base(copyFrom)
		{
		}

		/// <summary>
		/// Null when the base manager is not a BoneDrivenBlendShapeManager.
		/// </summary>
		public BoneDrivenBlendShapeManager ManagerResolved
		{
			get
			{
				return _manager as BoneDrivenBlendShapeManager;
			}
		}

		protected override void DestroyConnectedGameObjectComponents()
		{
			if (_connectedGameObject != null)
			{
				// Any component on the object whose managedBy is this manager is removed, even one
				// not tracked by this node's entries. The entries then drop the components they
				// track.
				BoneDrivenBlendShape[] allConnectedBoneDrivenBlendShape = _connectedGameObject.GetComponents<BoneDrivenBlendShape>();
				foreach (BoneDrivenBlendShape destroy in allConnectedBoneDrivenBlendShape)
				{
					if (destroy.managedBy == ManagerResolved) DestroyComponent(destroy);
				}
				if (boneDrivenBlendShapeNodeShapes != null)
				{
					foreach (BoneDrivenBlendShapeNodeShape nodeShape in boneDrivenBlendShapeNodeShapes)
					{
						nodeShape.DestroyConnectedBoneDrivenBlendShape();
					}
				}
				base.DestroyConnectedGameObjectComponents();
			}
		}

		/// <summary>
		/// Setting Node on the new entry already syncs it, because its node changes from null. The
		/// explicit sync is kept, and the renderer is assigned only once a component exists.
		/// </summary>
		public void AddBlendShape()
		{
			BoneDrivenBlendShapeNodeShape newNodeShape = new BoneDrivenBlendShapeNodeShape();
			boneDrivenBlendShapeNodeShapes.Add(newNodeShape);
			newNodeShape.Node = this;
			newNodeShape.SyncBoneDrivenBlendShape();
			if (newNodeShape.ConnectedBoneDrivenBlendShape != null)
			{
				newNodeShape.ConnectedBoneDrivenBlendShape.SkinnedMeshRenderer = ManagerResolved.SkinnedMeshRenderer;
			}
		}

		/// <summary>
		/// The entry leaves the list first. Its component is destroyed only if the entry has a
		/// node.
		/// </summary>
		public void RemoveBlendShape(BoneDrivenBlendShapeNodeShape shape)
		{
			boneDrivenBlendShapeNodeShapes.Remove(shape);
			shape.DestroyConnectedBoneDrivenBlendShape();
		}

		/// <summary>
		/// Entries without a component count as connected, so an empty list gives true.
		/// </summary>
		public bool AllShapesConnected
		{
			get
			{
				bool connected = true;
				foreach (BoneDrivenBlendShapeNodeShape shape in boneDrivenBlendShapeNodeShapes)
				{
					if (shape.ConnectedBoneDrivenBlendShape != null)
					{
						if (!shape.ConnectedBoneDrivenBlendShape.Connected)
						{
							return false;
						}
					}
				}
				return connected;
			}
		}

		/// <summary>
		/// Node is reassigned on every call because an entry's node reference is not serialized.
		/// When the node is already set, the setter does nothing, so SyncBoneDrivenBlendShape is
		/// also called directly.
		/// </summary>
		public override void Sync()
		{
			if (_connectedGameObject != null)
			{
				for (int shapeIndex = 0; shapeIndex < boneDrivenBlendShapeNodeShapes.Count; shapeIndex++)
				{
					boneDrivenBlendShapeNodeShapes[shapeIndex].Node = this;
					boneDrivenBlendShapeNodeShapes[shapeIndex].SyncBoneDrivenBlendShape();
					if (boneDrivenBlendShapeNodeShapes[shapeIndex].ConnectedBoneDrivenBlendShape != null)
					{
						boneDrivenBlendShapeNodeShapes[shapeIndex].ConnectedBoneDrivenBlendShape.SkinnedMeshRenderer = ManagerResolved.SkinnedMeshRenderer;
					}
				}
			}
			else
			{
				for (int shapeIndex = 0; shapeIndex < boneDrivenBlendShapeNodeShapes.Count; shapeIndex++)
				{
					boneDrivenBlendShapeNodeShapes[shapeIndex].Node = this;
					boneDrivenBlendShapeNodeShapes[shapeIndex].DestroyConnectedBoneDrivenBlendShape();
				}
			}
		}

		public void SyncStrength()
		{
			for (int shapeIndex = 0; shapeIndex < boneDrivenBlendShapeNodeShapes.Count; shapeIndex++)
			{
				boneDrivenBlendShapeNodeShapes[shapeIndex].SyncStrength();
			}
		}

		public string BlendShapeNamePrefix
		{
			get
			{
				return ManagerResolved.BlendShapeNamePrefix;
			}
		}

		/// <summary>
		/// Returns the Bone on the first node with this name that has, or can sync, a connected
		/// object. A name match with no object is skipped and the search continues. Returns null
		/// when nothing matches.
		/// </summary>
		public Bone FindBone(string boneNodeName)
		{
			Bone result = null;
			foreach (BoneDrivenBlendShapeNode boneDrivenBlendShapeNode in ManagerResolved.nodes)
			{
				if (boneDrivenBlendShapeNode.NodeName == boneNodeName)
				{
					if (boneDrivenBlendShapeNode.ConnectedGameObject == null) boneDrivenBlendShapeNode.SyncConnectedGameObject();
					if (boneDrivenBlendShapeNode.ConnectedGameObject != null)
					{
						result = boneDrivenBlendShapeNode.ConnectedGameObject.GetComponent<Bone>();
						break;
					}
				}
			}
			return result;
		}

		public override void PasteSettingsFrom(MultiGameObjectNode other)
		{
			base.PasteSettingsFrom(other);
			BoneDrivenBlendShapeNode otherTyped = other as BoneDrivenBlendShapeNode;
			if (otherTyped != null)
			{
				// When the source has no list, the current entries are kept. Otherwise they are
				// replaced by copies that carry no node or component, and Sync then attaches and
				// builds them.
				if (otherTyped.boneDrivenBlendShapeNodeShapes != null)
				{
					boneDrivenBlendShapeNodeShapes = new List<BoneDrivenBlendShapeNodeShape>();
					foreach (BoneDrivenBlendShapeNodeShape b in otherTyped.boneDrivenBlendShapeNodeShapes)
					{
						BoneDrivenBlendShapeNodeShape nodeShape = new BoneDrivenBlendShapeNodeShape(b);
						boneDrivenBlendShapeNodeShapes.Add(nodeShape);
					}
					Sync();
				}
			}
		}

		/// <summary>
		/// Each entry re-resolves its secondary bone after the base repair, since bones are found
		/// through node objects.
		/// </summary>
		public override void FixInvalid()
		{
			base.FixInvalid();
			foreach(BoneDrivenBlendShapeNodeShape boneDrivenBlendShapeNodeShape in boneDrivenBlendShapeNodeShapes)
            {
				boneDrivenBlendShapeNodeShape.SyncSecondaryBone();
            }
		}
	}
}
