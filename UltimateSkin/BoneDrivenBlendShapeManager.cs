/*
 * Holds a linked list of BoneDrivenBlendShapeNode entries in the base class's nodes, plus settings
 * every node reads: the target renderer, an enable flag, a strength multiplier and a blend shape
 * name prefix. Changing the enable flag, renderer or prefix calls SyncNodes, while a strength
 * change goes straight to each node's SyncStrength. Before serialization the linked list is copied
 * into boneDrivenBlendShapeNodes, and RebuildNodesLinkedList copies it back in the same order.
 */
using System.Collections.Generic;
using UltimateUtilities;
using UnityEngine;

namespace UltimateSkin
{
	[ExecuteInEditMode]
	public class BoneDrivenBlendShapeManager : BonePoseManager
	{
		/// <summary>
		/// Name of this collection of nodes.
		/// </summary>
		public string collectionName;

		/// <summary>
		/// The UltimateSkinnedMeshRenderer whose BlendShapes are driven by the Bone Driven Shapes.
		/// </summary>
		[SerializeField, HideInInspector]
		protected UltimateSkinnedMeshRenderer _skinnedMeshRenderer;

		/// <summary>
		/// A duplicate of the natural LinkedList of nodes in the base class. Needed for serialization only.
		/// </summary>
		[HideInInspector]
		public List<BoneDrivenBlendShapeNode> boneDrivenBlendShapeNodes;

		/// <summary>
		/// Are the BlendShapes enabled or not?
		/// </summary>
		[SerializeField, HideInInspector]
		protected bool _blendShapesEnabled = true;
		/// <summary>
		/// Only an actual change calls SyncNodes. Each shape ANDs this flag with its own Enabled
		/// flag when it sets its component's enabled state.
		/// </summary>
		public bool BlendShapesEnabled
		{
			get
			{
				return _blendShapesEnabled;
			}
			set
			{
				if (_blendShapesEnabled != value)
				{
					_blendShapesEnabled = value;
					SyncNodes();
				}
			}
		}

		/// <summary>
		/// Strength of the BlendShape.
		/// </summary>
		[SerializeField, HideInInspector]
		protected float _strength = 1f;
		/// <summary>
		/// On a change, every node is cast to BoneDrivenBlendShapeNode, so any other node type in
		/// the list throws. Each shape then sets its component's strength to this value times its
		/// own strength; for example 0.5 × 2 gives 1.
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
					foreach (MultiGameObjectNode node in nodes)
					{
						((BoneDrivenBlendShapeNode)node).SyncStrength();
					}
				}
			}
		}

		/// <summary>
		/// GetComponentsInParent includes the renderer's own object. The flag ends false only when
		/// this manager is among the results. Otherwise an error is logged and the reference is
		/// cleared.
		/// </summary>
		protected void ValidateSkinnedMeshRenderer()
		{
			if (_skinnedMeshRenderer != null)
			{
				BoneDrivenBlendShapeManager[] ancestors = _skinnedMeshRenderer.GetComponentsInParent<BoneDrivenBlendShapeManager>();
				bool validUnderManager = true;
				foreach (BoneDrivenBlendShapeManager ancestor in ancestors)
				{
					if (ancestor == this)
					{
						validUnderManager = false;
					}
				}
				if (validUnderManager)
				{
					Debug.LogError("Skinned Mesh Renderer must be under the Bone Driven Blend Shape Manager transform hierarchy. Setting to null. Please set to a valid transform under the Bone Driven Blend Shape Manager hiearchy.");
					_skinnedMeshRenderer = null;
				}
			}
		}

		/// <summary>
		/// The setter does not call ValidateSkinnedMeshRenderer. Each node's Sync hands this
		/// renderer to every component it owns.
		/// </summary>
		public UltimateSkinnedMeshRenderer SkinnedMeshRenderer
		{
			get
			{
				return _skinnedMeshRenderer;
			}
			set
			{
				if (_skinnedMeshRenderer != value)
				{
					_skinnedMeshRenderer = value;
					SyncNodes();
				}
			}
		}

		[SerializeField, HideInInspector]
		protected string _blendShapeNamePrefix = "";
		/// <summary>
		/// Prepended to every shape's name before it reaches its component. With prefix "L_" and
		/// name "Smile", the component looks up "L_Smile". The default empty prefix leaves names
		/// unchanged.
		/// </summary>
		public string BlendShapeNamePrefix
		{
			get
			{
				return _blendShapeNamePrefix;
			}
			set
			{
				if (_blendShapeNamePrefix != value)
				{
					_blendShapeNamePrefix = value;
					SyncNodes();
				}
			}
		}

		public override MultiGameObjectNode AddNode()
		{
			BoneDrivenBlendShapeNode node = new BoneDrivenBlendShapeNode(this);
			nodes.AddLast(node);
			return node;
		}

		/// <summary>
		/// Find matches the first equal entry. The copy goes directly after it, and null is
		/// returned when the node is not in this list.
		/// </summary>
		public override MultiGameObjectNode DuplicateNode(MultiGameObjectNode node)
		{
			LinkedListNode<MultiGameObjectNode> found = nodes.Find(node);
			if (found != null)
			{
				BoneDrivenBlendShapeNode newNode = new BoneDrivenBlendShapeNode(node as BoneDrivenBlendShapeNode);
				nodes.AddAfter(found, newNode);
				return newNode;
			}
			return null;
		}

		/// <summary>
		/// Returns null when nothing has been copied. Otherwise a new node built from the stored
		/// copy is appended to the end.
		/// </summary>
		public override MultiGameObjectNode PasteNewNode()
		{
			if (nodeCopy != null)
			{
				BoneDrivenBlendShapeNode newNode = new BoneDrivenBlendShapeNode(nodeCopy as BoneDrivenBlendShapeNode);
				if (newNode != null)
				{
					nodes.AddLast(newNode);
				}
				return newNode;
			}
			return null;
		}

		public void ExpandAllShapes()
		{
			foreach (MultiGameObjectNode node in nodes)
			{
				((BoneDrivenBlendShapeNode)node).showShapes = true;
			}
		}

		public void CollapseAllShapes()
		{
			foreach (MultiGameObjectNode node in nodes)
			{
				((BoneDrivenBlendShapeNode)node).showShapes = false;
			}
		}

		// Provides serialization of the LinkedList of Nodes without needing to manually write a custom inspector
		// or implement ISerializationCallbackReceiver on the Node class directly.
		public override void OnBeforeSerialize()
		{
			// The list is reused and cleared rather than reallocated, so it always mirrors the
			// current linked list exactly.
			if (boneDrivenBlendShapeNodes == null) boneDrivenBlendShapeNodes = new List<BoneDrivenBlendShapeNode>();
			else boneDrivenBlendShapeNodes.Clear();
			if (nodes != null)
				foreach (BoneDrivenBlendShapeNode node in nodes)
					boneDrivenBlendShapeNodes.Add(node);
		}
		/// <summary>
		/// Nothing needs cleaning here, because RebuildNodesLinkedList fully rebuilds the list from
		/// the serialized copy.
		/// </summary>
		protected override void CleanDeserialization()
		{
		}
		protected override void RebuildNodesLinkedList()
		{
			// Clearing first keeps repeated rebuilds from adding duplicate entries.
			if (nodes == null) nodes = new LinkedList<MultiGameObjectNode>();
			else nodes.Clear();
			if (boneDrivenBlendShapeNodes != null)
				foreach (BoneDrivenBlendShapeNode node in boneDrivenBlendShapeNodes)
					nodes.AddLast(node);
		}
	}
}
