#if INCLUDE_BONE_POSE_MANAGEMENT
using System.Collections.Generic;
using System;
using System.IO;
using UltimateUtilities;
using UnityEngine;
using UnityEngine.Events;

namespace UltimateSkin
{
    public class BonePoseManager : MultiGameObjectManager
    {
        [Serializable]
        public class Pose
        {
            public string name = "";
            public bool modifiable = true;

            public List<string> nodeNames;
            public List<Vector3> nodeAngles;
            protected Dictionary<string, Vector3> _nodeNameToAngles;
            public Dictionary<string, Vector3> NodeNameToAngles
            {
                get
                {
                    if (_nodeNameToAngles == null)
                    {
                        _nodeNameToAngles = new Dictionary<string, Vector3>();
                        for (int i = 0; i < nodeNames.Count; ++i)
                        {
                            if (_nodeNameToAngles.ContainsKey(nodeNames[i]))
                            {
                                _nodeNameToAngles.Remove(nodeNames[i]);
                            }
                            _nodeNameToAngles.Add(nodeNames[i], nodeAngles[i]);
                        }
                    }
                    return _nodeNameToAngles;
                }
            }

            protected UnityEvent<Pose> onPoseChanged = new UnityEvent<Pose>();

            public UnityEvent<Pose> OnPoseChanged => onPoseChanged;

            public Pose(BonePoseManager manager, bool useCurrentAngles)
            {
                SetData(manager, useCurrentAngles);
            }

            public Pose(Pose copyFrom)
            {
                if (copyFrom != null)
                {
                    CopyFrom(copyFrom);
                }
                else
                {
                    nodeNames = new List<string>();
                    nodeAngles = new List<Vector3>();
                }
            }

            public Pose(Stream inputStream)
            {
                LoadFromStream(inputStream);
            }

            public void CopyFrom(Pose copyFrom)
            {
                if (modifiable)
                {
                    name = copyFrom.name;
                    nodeNames = new List<string>(copyFrom.nodeNames);
                    nodeAngles = new List<Vector3>(copyFrom.nodeAngles);

                    _nodeNameToAngles = null;
                    onPoseChanged.Invoke(this);
                }
                else
                {
                    throw new System.Exception("Tried to modify unmodifiable pose " + name);
                }
            }

            public void SetData(BonePoseManager manager, bool useCurrentAngles)
            {
                if (modifiable)
                {
                    if (nodeNames == null)
                    {
                        nodeNames = new List<string>();
                    }
                    else
                    {
                        nodeNames.Clear();
                    }

                    if (nodeAngles == null)
                    {
                        nodeAngles = new List<Vector3>();
                    }
                    else
                    {
                        nodeAngles.Clear();
                    }

                    foreach (BonePoseNode node in manager.nodes)
                    {
                        if (!node.IgnoreForPose)
                        {
                            Vector3 nodeAngle;
                            if (useCurrentAngles)
                            {
                                nodeAngle = node.GetCurrentBoneAnglesRounded();
                            }
                            else
                            {
                                nodeAngle = node.boneAnglesToSet;
                            }

                            nodeNames.Add(node.NodeName);
                            nodeAngles.Add(nodeAngle);
                        }
                    }
                    _nodeNameToAngles = null;
                    onPoseChanged.Invoke(this);
                }
                else
                {
                    throw new System.Exception("Tried to modify unmodifiable pose " + name);
                }
            }

            public void Apply(BonePoseManager manager)
            {
                foreach (BonePoseNode node in manager.nodes)
                {
                    if (!node.IgnoreForPose && NodeNameToAngles.TryGetValue(node.NodeName, out Vector3 angle))
                    {
                        node.boneAnglesToSet = angle;
                        node.SetBoneAngles();
                    }
                }
            }

            public virtual JSONClass SaveToJSON()
            {
                JSONClass jc = new JSONClass();
                jc["name"] = name;
                JSONArray jaNodes = new JSONArray();
                for (int i = 0; i < nodeNames.Count; ++i)
                {
                    JSONClass jcNode = new JSONClass();
                    jcNode["nodeName"] = nodeNames[i];
                    jcNode["xAngle"].AsFloat = nodeAngles[i].x;
                    jcNode["yAngle"].AsFloat = nodeAngles[i].y;
                    jcNode["zAngle"].AsFloat = nodeAngles[i].z;
                    jaNodes.Add(jcNode);
                }
                jc["nodes"] = jaNodes;
                return jc;
            }

            public virtual bool SaveToStream(Stream outStream)
            {
                JSONClass jc = SaveToJSON();
                try
                {
                    using (var sw = new StreamWriter(outStream))
                    {
                        sw.Write(jc.ToString(""));
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Failed to serialize pose {ex.Message}");
                    return false;
                }
                return true;
            }

            public virtual bool LoadFromJSON(JSONClass jc)
            {
                if (jc != null)
                {
                    name = jc["name"];
                    JSONArray jaNodes = jc["nodes"].AsArray;
                    if (jaNodes != null)
                    {
                        nodeNames = new List<string>();
                        nodeAngles = new List<Vector3>();
                        foreach (JSONClass jcNode in jaNodes)
                        {
                            if (jcNode != null)
                            {
                                nodeNames.Add(jcNode["nodeName"]);
                                Vector3 angle;
                                angle.x = jcNode["xAngle"].AsFloat;
                                angle.y = jcNode["yAngle"].AsFloat;
                                angle.z = jcNode["zAngle"].AsFloat;
                                nodeAngles.Add(angle);
                            }
                        }
                    }
                    _nodeNameToAngles = null;
                    onPoseChanged.Invoke(this);
                }
                return true;
            }

            public virtual bool LoadFromStream(Stream inStream)
            {
                try
                {
                    using (var sr = new StreamReader(inStream))
                    {
                        string jsonString = sr.ReadToEnd();

                        JSONClass jc = JSON.Parse(jsonString).AsObject;
                        LoadFromJSON(jc);
                    }
                    _nodeNameToAngles = null;
                    onPoseChanged.Invoke(this);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Failed to deserialize pose {ex.Message}");
                    return false;
                }
                return true;
            }
        }

        [HideInInspector]
        public List<Pose> poses;

        [HideInInspector]
        public bool showPoses = true;

        public override MultiGameObjectNode AddNode()
        {
            BonePoseNode newNode = new BonePoseNode(this);
            nodes.AddLast(newNode);

            return newNode;
        }

        public override MultiGameObjectNode DuplicateNode(MultiGameObjectNode node)
        {
            var found = nodes.Find(node);
            if (found != null)
            {
                BonePoseNode newNode = new BonePoseNode(node as BonePoseNode);
                nodes.AddAfter(found, newNode);
                return newNode;
            }
            return null;
        }

        public override MultiGameObjectNode PasteNewNode()
        {
            if (nodeCopy != null)
            {
                BonePoseNode newNode = new BonePoseNode(nodeCopy as BonePoseNode);
                if (newNode != null)
                {
                    nodes.AddLast(newNode);
                }
                return newNode;
            }

            return null;
        }

        public virtual void SetAllBoneAngles()
        {
            foreach (var node in nodes)
            {
                ((BonePoseNode)node).SetBoneAngles();
            }
        }

        public virtual void ResetAllBoneAngles()
        {
            foreach (var node in nodes)
            {
                ((BonePoseNode)node).ResetBoneRotation();
            }
        }

        public virtual void AddPose(bool useCurrentAngles)
        {
            if (poses == null)
            {
                poses = new List<Pose>();
            }

            Pose newPose = new Pose(this, useCurrentAngles);
            int poseIndex = poses.Count + 1;
            string poseName;
            do
            {
                poseName = "Pose " + poseIndex++;
            } while (poses.Exists(p => p.name == poseName));
            newPose.name = poseName;

            poses.Add(newPose);
        }

        public virtual void ApplyPose(Pose pose)
        {
            pose.Apply(this);
        }

        public virtual void ApplyCurrentAngles()
        {
            Pose thisPose = new Pose(this, true);
            thisPose.Apply(this);
        }

        public virtual void UpdatePose(Pose pose, bool useCurrentAngles)
        {
            pose.SetData(this, useCurrentAngles);
        }

        public virtual void RemovePose(Pose pose)
        {
            poses.Remove(pose);
        }

        public virtual void SaveAllPoses()
        {
            if (!Directory.Exists("Poses"))
            {
                Directory.CreateDirectory("Poses");
            }
            if (Directory.Exists("Poses"))
            {
                foreach (var pose in poses)
                {
                    if (pose.modifiable)
                    {
                        string path = "Poses/" + pose.name + ".json";
                        try
                        {
                            using (var fs = new FileStream(path, FileMode.Create))
                            {
                                pose.SaveToStream(fs);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError("Error saving pose to " + path + " Exception: " + ex.Message);
                        }
                    }
                }
            }
        }

        public virtual void LoadAllPoses()
        {
            List<Pose> nonModifiablePoses = new List<Pose>();
            foreach (var pose in poses)
            {
                if (!pose.modifiable)
                {
                    nonModifiablePoses.Add(pose);
                }
            }
            poses = nonModifiablePoses;

            if (Directory.Exists("Poses"))
            {
                foreach (var path in Directory.GetFiles("Poses", "*.json"))
                {
                    try
                    {
                        using (var fs = new FileStream(path, FileMode.Open))
                        {
                            Pose newPose = new Pose(fs);
                            poses.Add(newPose);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Error loading pose from " + path + " Exception: " + ex.Message);
                    }
                }
            }
        }

        [HideInInspector]
        public List<BonePoseNode> bonePoseNodes;

        public override void OnBeforeSerialize()
        {
            if (bonePoseNodes == null)
            {
                bonePoseNodes = new List<BonePoseNode>();
            }
            else
            {
                bonePoseNodes.Clear();
            }

            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    bonePoseNodes.Add((BonePoseNode)node);
                }
            }
        }

        protected override void RebuildNodesLinkedList()
        {
            if (nodes == null)
            {
                nodes = new LinkedList<MultiGameObjectNode>();
            }
            else
            {
                nodes.Clear();
            }

            if (bonePoseNodes != null)
            {
                foreach (var node in bonePoseNodes)
                {
                    nodes.AddLast(node);
                }
            }
        }
    }
}
#endif
