/*
 * Keeps an ordered list of serializable nodes, each bound by name to a GameObject found under a
 * root transform, and keeps name lookups, parent/child links and connected objects in step with
 * that hierarchy. The manager builds a name-to-descendant map by walking the root's transform
 * tree. Each node resolves its name through that map to choose its connected GameObject. The
 * linked list is mirrored into a plain List for serialization and rebuilt after deserialization,
 * with node syncing deferred to the next Update. Nodes route component and GameObject creation and
 * destruction through the manager, so subclasses can override those hooks.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


namespace UltimateUtilities
{
    [ExecuteInEditMode]
    public class MultiGameObjectManager : MonoBehaviour, ISerializationCallbackReceiver
    {
        //Transform to be used as the root of the expected hierarchy, will check and spawn all/missing objects as if it was a child of this transform:
        //If null, defaults to gameObject.transform
        protected Transform _useRoot = null;
        /// <summary>
        /// Assigning a different root first calls Destroy on every node. It then rebuilds the
        /// descendant map and parent links under the new root and re-resolves each node with
        /// FixInvalidNodes. Assigning the same root does nothing. The nodes list must already
        /// exist.
        /// </summary>
        public Transform UseRoot { get{ return _useRoot; } set { if (_useRoot != value) { foreach (MultiGameObjectNode node in nodes) { node.Destroy(); } _useRoot = value; SyncDescendantLookup(); SyncParentChildRelationships(); FixInvalidNodes(); } } } 

        public LinkedList<MultiGameObjectNode> nodes = null;
        /// <summary>
        /// Maps each non-empty node name to the first node with that name in list order; later
        /// nodes with a duplicate name are not reachable by name.
        /// </summary>
        protected Dictionary<string, MultiGameObjectNode> nodeNameToNode = null;

        internal void SyncNodeNameToNode()
        {
            if (nodeNameToNode == null) { nodeNameToNode = new Dictionary<string, MultiGameObjectNode>(); }
            else { nodeNameToNode.Clear(); }

            if (nodes != null) { foreach (MultiGameObjectNode node in nodes) { string nodeName = node.NodeName; if (nodeName != null && nodeName != "" && nodeNameToNode.ContainsKey(node.NodeName) == false) { nodeNameToNode.Add(node.NodeName, node); } } }
        }
        public MultiGameObjectNode GetNodeByName(string nodeName)
        {
            MultiGameObjectNode ret = null;
            // Returns null if the map has not been built yet or no node has that name.
            if (nodeNameToNode != null) { nodeNameToNode.TryGetValue(nodeName, out ret); }
            return ret;
        }

        protected bool _active = false;
        /// <summary>
        /// Hook for subclasses; the Active setter calls it only when the value actually changes.
        /// </summary>
        protected virtual void SyncActive() {  }
        public virtual bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                if (_active != value)
                {
                    _active = value;
                    SyncActive();
                }
            }
        }

        //Returns false if something with non-matching names exists:
        public virtual bool CheckNodeValidity()
        {
            // Stops at the first invalid node. A null or empty list counts as valid.
            if (nodes != null)
            {
                foreach (MultiGameObjectNode n in nodes)
                {
                    if (n.CheckValidity() == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        //This will remove components from game objects that are invalidated by outside changes (NOTE: this ignores removed/added children and their components):
        public virtual void FixInvalidNodes()
        {
            // Each node re-resolves against the descendant map, which rebuilds itself only when
            // null or empty, so renamed children need SyncDescendantLookup first.
            if (nodes != null)
            {
                foreach (MultiGameObjectNode n in nodes)
                {
                    n.FixInvalid();
                }
            }
        }
        //Forces update of all nodes:
        public virtual void SyncNodes()
        {
            // Needs the nodes list to exist, which Awake or OnAfterDeserialize ensure.
            foreach (MultiGameObjectNode node in nodes)
            {
                node.Sync();
            }
        }

        /// <summary>
        /// Set through SetDirty, which nodes call from their component-destroy hook. Clean consumes
        /// it, so any number of changes leads to one SyncNodes call.
        /// </summary>
        protected bool _dirty = false;

        public virtual void SetDirty()
        {
            _dirty = true;
        }

        public virtual void Clean()
        {
            if (_dirty == true)
            {
                SyncNodes();
                _dirty = false;
            }
        }

        /// <summary>
        /// Nodes add components through this virtual hook, so a subclass can change how every
        /// component is added.
        /// </summary>
        public virtual T AddComponentTo<T>(GameObject go) where T : Component
        {
            return go.AddComponent<T>();
        }
        public void DestroyComponent(Component component)
        {
            if (component != null)
            {
                // Destroy is deferred and meant for play mode; with ExecuteInEditMode this can
                // also run in the editor, where DestroyImmediate is required.
                if (Application.isPlaying) { Destroy(component); } else { DestroyImmediate(component); }
            }
        }
        public bool IsPartOfPrefabAsset(UnityEngine.Object componentOrGameObject)
        {
            return false;
        }
        public bool IsPartOfPrefabInstance(UnityEngine.Object componentOrGameObject)
        {
            return false;
        }
        public bool CanBeDestroyed(GameObject gameObject)
        {
            return true;
        }

        public void DestroyGameObject(GameObject go)
        {
            if (go != null)
            {
                if (Application.isPlaying) { Destroy(go); } else { DestroyImmediate(go); }
            }
        }

        public virtual GameObject CreateGameObject(Transform prefab = null, Transform parent = null)
        {
            GameObject go;
            if (prefab != null)
            {
                Transform t = Instantiate(prefab, parent);
                // Instantiate appends "(Clone)" to the name; removing it keeps the prefab's name,
                // so "Arm(Clone)" becomes "Arm".
                t.name = t.name.Replace("(Clone)", "");
                go = t.gameObject;
            }
            else
            {
                // Without a prefab, the new object gets the default name and the parent argument
                // is ignored.
                go = new GameObject();
            }
            return go;
        }

        public virtual MultiGameObjectNode AddNode()
        {
            // The new node has no name, so it connects to nothing until NodeName is set.
            MultiGameObjectNode node = new MultiGameObjectNode(this);
            nodes.AddLast(node);
            return node;
        }
        /// <summary>
        /// Holds a reference to the copied node, not a snapshot, so a later paste reads that node's
        /// state at paste time.
        /// </summary>
        protected MultiGameObjectNode nodeCopy = null;
        public MultiGameObjectNode NodeCopy { get { return nodeCopy; } internal set { nodeCopy = value; } }
        public virtual MultiGameObjectNode DuplicateNode(MultiGameObjectNode node)
        {
            // LinkedList.Find searches linearly. A node that is not in this manager's list gives
            // null and nothing is inserted.
            LinkedListNode<MultiGameObjectNode> findNode = nodes.Find(node);
            if (findNode != null)
            {
                // The copy gets the same manager and name, so it resolves to the same GameObject
                // as the source. Because the name map keeps the first match, GetNodeByName still
                // returns the source.
                MultiGameObjectNode newNode = new MultiGameObjectNode(node);
                nodes.AddAfter(findNode, newNode);
                return newNode;
            }
            return null;
        }
        public virtual MultiGameObjectNode PasteNewNode()
        {
            MultiGameObjectNode pasteNode = null;
            if (nodeCopy != null)
            {
                // Paste appends at the end, while Duplicate inserts right after the source node.
                pasteNode = new MultiGameObjectNode(nodeCopy);
                nodes.AddLast(pasteNode);
            }
            return pasteNode;
        }
        public virtual void RemoveNode(MultiGameObjectNode node)
        {
            nodes.Remove(node);
            // In the base class, a node's Destroy only marks the manager dirty; subclasses remove
            // what they added.
            node.Destroy();
        }
        public virtual void MoveNodeUp(MultiGameObjectNode node)
        {
            LinkedListNode<MultiGameObjectNode> findFirstNode = nodes.Find(node);
            LinkedListNode<MultiGameObjectNode> findOtherNode = findFirstNode?.Previous;
            if (findFirstNode != null && findOtherNode != null)
            {
                // Moving the LinkedListNode before its predecessor swaps the two. The first node
                // has no Previous, so nothing happens; likewise the last node in MoveNodeDown.
                nodes.Remove(findFirstNode);
                nodes.AddBefore(findOtherNode, findFirstNode);
            }
        }
        public virtual void MoveNodeDown(MultiGameObjectNode node)
        {
            LinkedListNode<MultiGameObjectNode> findFirstNode = nodes.Find(node);
            LinkedListNode<MultiGameObjectNode> findOtherNode = findFirstNode?.Next;
            if (findFirstNode != null && findOtherNode != null)
            {
                nodes.Remove(findFirstNode);
                nodes.AddAfter(findOtherNode, findFirstNode);
            }
        }

        public virtual void CopyFrom(MultiGameObjectManager copyFrom)
        {
            if (copyFrom != null)
            {
                // Round-trips through JsonUtility. Serializing copyFrom fills its
                // multiGameObjectNodes mirror, and overwriting this object runs
                // OnAfterDeserialize, which rebuilds the list and points the copied nodes at this
                // manager. FixInvalidNodes then re-resolves them against this manager's own
                // hierarchy.
                JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(copyFrom), this);
                FixInvalidNodes();
            }
        }

        protected Dictionary<string, GameObject> _descendantNameToGameObject = null;

        public virtual Dictionary<string, GameObject> DescendantNameToGameObject
        {
            get
            {
                // Built lazily when missing or empty. A non-empty map is not refreshed here; only
                // SyncDescendantLookup rebuilds it, through OnEnable or a root change.
                if (_descendantNameToGameObject == null || _descendantNameToGameObject.Count == 0)
                {
                    SyncDescendantLookup();
                }
                return _descendantNameToGameObject;
            }
        }
        protected virtual void SyncDescendantLookupRecursive(Transform t)
        {
            foreach(Transform tChild in t)
            {
                // The walk is depth-first in child order, and the root itself is not added. For
                // duplicate names the last-visited descendant wins: if two parents each have a
                // child "Hand", the one visited later is kept.
                if (_descendantNameToGameObject.ContainsKey(tChild.name) == true)
                {
                    _descendantNameToGameObject.Remove(tChild.name);
                }
                _descendantNameToGameObject.Add(tChild.name, tChild.gameObject);

                SyncDescendantLookupRecursive(tChild);
            }
        }
        protected virtual void SyncDescendantLookup()
        {
            if (_descendantNameToGameObject == null) { _descendantNameToGameObject = new Dictionary<string, GameObject>(); }
            else { _descendantNameToGameObject.Clear(); }

            if (_useRoot != null)
            {
                SyncDescendantLookupRecursive(_useRoot);
            }
            else
            {
                SyncDescendantLookupRecursive(transform);
            }
        }

        protected virtual void SyncParentChildRelationshipsRecursive(MultiGameObjectNode lastParentNode, Transform t)
        {
            // At the top of the walk the root itself may match a node, which then becomes the
            // parent for matches below it and gets a fresh child list.
            if (lastParentNode == null)
            {
                lastParentNode = GetNodeByName(t.name);
                if (lastParentNode != null) { lastParentNode.ChildNodes = new List<MultiGameObjectNode>(); }
            }

            // Transforms without a matching node are passed through, handing the nearest matching
            // ancestor down. For root → A(node) → B(no node) → C(node), C's ParentNode is A.
            // Matching nodes directly under a non-matching root get a null parent.
            foreach (Transform tChild in t)
            {
                MultiGameObjectNode childNode = GetNodeByName(tChild.name);
                if (childNode != null)
                {
                    childNode.ParentNode = lastParentNode;
                    childNode.ChildNodes = new List<MultiGameObjectNode>();
                    if (lastParentNode != null) { lastParentNode.ChildNodes.Add(childNode); }
                    SyncParentChildRelationshipsRecursive(childNode, tChild);
                }
                else
                {
                    SyncParentChildRelationshipsRecursive(lastParentNode, tChild);
                }
            }
        }
        public virtual void SyncParentChildRelationships()
        {
            // Links are rebuilt only in play mode; in the editor ParentNode and ChildNodes keep
            // whatever they held.
            if (Application.isPlaying == true)
            {
                if (_useRoot != null)
                {
                    SyncParentChildRelationshipsRecursive(null, _useRoot);
                }
                else
                {
                    SyncParentChildRelationshipsRecursive(null, transform);
                }
            }
        }

        [HideInInspector]
        public List<MultiGameObjectNode> multiGameObjectNodes = null;
        public virtual void OnBeforeSerialize()
        {
            // A fresh list is built each time in linked-list order, so RebuildNodesLinkedList
            // restores the same order.
            multiGameObjectNodes = new List<MultiGameObjectNode>();
            if (nodes != null)
            {
                foreach (MultiGameObjectNode node in nodes)
                {
                    multiGameObjectNodes.Add(node);
                }
            }
        }

        protected virtual void CleanDeserialization()
        {

        }

        protected virtual void RebuildNodesLinkedList()
        {
            nodes = new LinkedList<MultiGameObjectNode>();
            if (multiGameObjectNodes != null)
            {
                foreach (MultiGameObjectNode node in multiGameObjectNodes)
                {
                    nodes.AddLast(node);
                }
            }
        }

        protected bool _deserializationDirty = false;
        public virtual void OnAfterDeserialize()
        {
            // Only records pending work. Unity may run serialization callbacks off the main
            // thread, so node syncing waits for Update.
            _deserializationDirty = true;

            RebuildNodesLinkedList();
            SyncNodeNameToNode();
            foreach (MultiGameObjectNode node in nodes)
            {
                // Node managers are NonSerialized, so every deserialized node must get its manager
                // back here.
                node.Manager = this;
            }
        }

        protected virtual void Awake()
        {
            // Deserialization may already have built the list, so it is created only when missing.
            if (nodes == null)
            {
                nodes = new LinkedList<MultiGameObjectNode>();
            }
        }

        protected virtual void OnEnable()
        {
            // Setting Active triggers SyncActive only on a change. The lookup and parent links are
            // rebuilt because the hierarchy may have changed while disabled.
            Active = true;
            SyncDescendantLookup();
            SyncParentChildRelationships();
        }
        protected virtual void OnDisable()
        {
            Active = false;
        }

        protected virtual void Update()
        {
            // Pending deserialization work is consumed once, on the first Update after it was
            // flagged.
            if (_deserializationDirty == true)
            {
                CleanDeserialization();
                SyncNodes();
                _deserializationDirty = false;
            }
        }

        protected virtual void OnDestroy()
        {
            if (nodes != null)
            {
                foreach(MultiGameObjectNode node in nodes)
                {
                    // Each node gets its destroy hook before the list is emptied.
                    node.Destroy();
                }
                nodes.Clear();
            }
        }
    }

    /// <summary>
    /// A name-bound entry of a manager. Its name, connected object and enabled state are
    /// serialized; manager and parent/child links are runtime-only and restored by the manager.
    /// </summary>
    [Serializable]
    public class MultiGameObjectNode
    {
        [NonSerialized]
        protected MultiGameObjectManager _manager = null;
        //Returns if the two nodes are related in a child/parent connection:
        public static bool IsRelated(MultiGameObjectNode nodeA, MultiGameObjectNode nodeB)
        {
            // Checks only a direct parent link in either direction, so a grandparent is not
            // related; a null argument gives false.
            if (nodeA != null && nodeB != null)
            {
                if (nodeA.ParentNode != null)
                {
                    if (nodeA.ParentNode == nodeB)
                    {
                        return true;
                    }
                }
                if (nodeB.ParentNode != null)
                {
                    if (nodeB.ParentNode == nodeA)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        [SerializeField]
        protected string _nodeName;
        [NonSerialized]
        protected MultiGameObjectNode _parentNode = null;
        [NonSerialized]
        protected List<MultiGameObjectNode> _childNodes = null;
        [SerializeField]
        [HideInInspector]
        protected GameObject _connectedGameObject;
        [SerializeField]
        [HideInInspector]
        protected bool _enabled = true;
        public MultiGameObjectNode(MultiGameObjectManager multiGameObjectManager)
        {
            // Going through the setter lets subclasses react when the manager is assigned.
            Manager = multiGameObjectManager;
        }
        public MultiGameObjectNode(MultiGameObjectNode copyFrom)
        {
            if (copyFrom != null)
            {
                // The manager is set before the name, so the name setter can resolve through the
                // manager's descendant map and refresh its name map.
                Manager = copyFrom.Manager;
                NodeName = copyFrom.NodeName;

                PasteSettingsFrom(copyFrom);
            }
        }
        public virtual MultiGameObjectManager Manager
        {
            get
            {
                return _manager;
            }
            set
            {
                if (_manager != value)
                {
                    _manager = value;
                }
            }
        }
        public MultiGameObjectNode ParentNode { get { return _parentNode; } internal set { _parentNode = value; } }
        public List<MultiGameObjectNode> ChildNodes { get { return _childNodes; } internal set { _childNodes = value; } }

        public virtual GameObject ConnectedGameObject
        {
            get
            {
                return _connectedGameObject;
            }
            protected set
            {
                if (_connectedGameObject != value)
                {
                    _connectedGameObject = value;
                }
            }
        }

        public virtual T AddComponent<T>() where T : Component
        {
            return Manager.AddComponentTo<T>(_connectedGameObject);
        }
        public virtual T AddComponentTo<T>(GameObject gameObject) where T : Component
        {
            return Manager.AddComponentTo<T>(gameObject);
        }
        public virtual void DestroyComponent(Component component)
        {
            Manager.DestroyComponent(component);
        }
        public virtual void DestroyGameObject(GameObject gameObject)
        {
            Manager.DestroyGameObject(gameObject);
        }
        /// <summary>
        /// Subclasses are expected to remove what they added to the connected object. The base only
        /// marks the manager dirty, so the next Clean runs SyncNodes.
        /// </summary>
        protected virtual void DestroyConnectedGameObjectComponents()
        {
            //Nothing by default but marking the manager dirty:
            Manager.SetDirty();
        }
        //Returns false if has a connected object with non-matching name:
        public virtual bool CheckValidity()
        {
            // When the node is enabled and its name resolves, the connected object must be exactly
            // that object; otherwise there must be none. For example, a name resolving to an
            // object while nothing is connected gives false, and so does a disabled node still
            // holding an object.
            if (_enabled == true && _nodeName != null && _manager != null && _manager.DescendantNameToGameObject != null && _manager.DescendantNameToGameObject.TryGetValue(_nodeName, out GameObject go) == true)
            {
                if (_connectedGameObject == null || _connectedGameObject != go)
                {
                    return false;
                }
            }
            else if (_connectedGameObject != null)
            {
                return false;
            }
            return true;
        }
        public virtual void FixInvalid()
        {
            // Needs a manager. Enabled state is handled inside SyncConnectedGameObject, which
            // leaves a disabled node disconnected.
            if (_nodeName != null && _manager.DescendantNameToGameObject.TryGetValue(_nodeName, out GameObject go) == true)
            {
                if (_connectedGameObject == null || _connectedGameObject != go)
                {
                    ConnectedGameObject = null;
                    SyncConnectedGameObject();
                }
            }
            else if (_connectedGameObject != null)
            {
                // When the name no longer resolves, the link is cleared directly, without calling
                // the component-destroy hook.
                ConnectedGameObject = null;
            }
        }

        protected virtual void SyncConnectedGameObject()
        {
            // A null or empty name is treated like a disabled node: any connected object is
            // dropped.
            if (_enabled == true && _nodeName != null && _nodeName != "")
            {
                if (_manager.DescendantNameToGameObject.TryGetValue(_nodeName, out GameObject go) == true)
                {
                    // The hook runs once against the old object and once against the new one, even
                    // when both are the same object.
                    DestroyConnectedGameObjectComponents();
                    ConnectedGameObject = go;
                    DestroyConnectedGameObjectComponents();
                    return;
                }
                else if (_connectedGameObject != null)
                {
                    DestroyConnectedGameObjectComponents();
                    ConnectedGameObject = null;
                    return;
                }
            }
            else if (_connectedGameObject != null)
            {
                DestroyConnectedGameObjectComponents();
                ConnectedGameObject = null;
            }
        }
        public virtual void Destroy()
        {
            DestroyConnectedGameObjectComponents();
        }
        public string NodeName
        {
            get
            {
                return _nodeName;
            }
            // Each real rename re-resolves the connection and rebuilds the manager's whole name
            // map.
            set
            {
                if (_nodeName != value)
                {
                    _nodeName = value;
                    SyncConnectedGameObject();
                    if (_manager != null) { _manager.SyncNodeNameToNode(); }
                }
            }
        }
        /// <summary>
        /// Toggling reconnects by name or drops the connected object.
        /// </summary>
        public bool Enabled { get { return _enabled; } set { if (_enabled != value) { _enabled = value; SyncConnectedGameObject(); } } }

        public virtual void Sync()
        {
            //Nothing for now.
        }

        public virtual void Remove()
        {
            // These commands delegate to the manager and require one to be set.
            _manager.RemoveNode(this);
        }
        public virtual void MoveUp()
        {
            _manager.MoveNodeUp(this);
        }
        public virtual void MoveDown()
        {
            _manager.MoveNodeDown(this);
        }
        public virtual void Copy()
        {
            // Stores a reference that PasteNewNode and PasteSettings read later.
            _manager.NodeCopy = this;
        }
        public virtual void Duplicate()
        {
            _manager.DuplicateNode(this);
        }
        public virtual void PasteSettingsFrom(MultiGameObjectNode other)
        {
            //Empty by default:
        }
        public virtual void PasteSettings()
        {
            // Does nothing when nothing has been copied. The base PasteSettingsFrom is empty, so
            // subclasses decide which settings transfer.
            if (_manager.NodeCopy != null)
            {
                PasteSettingsFrom(_manager.NodeCopy);
            }
        }
    }
}
