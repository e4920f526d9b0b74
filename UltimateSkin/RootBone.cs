using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;
using System.Collections.Generic;

namespace UltimateSkin
{
    /// <summary>Class to handle adding special properties to the root built automatically made by the Asset Pipeline.</summary>
    [ExecuteInEditMode]
    public class RootBone : MonoBehaviour
    {
        /// <summary>Whether or not to draw the bones in the scene.</summary>
        public bool debugDraw = false;
        /// <summary>The mesh to use when drawing debug bones.</summary>
        public Mesh debugMesh;
        /// <summary>The material to use when drawing debug bones.</summary>
        public Material debugMaterial;
        /// <summary>The general local scale to apply to the bones before drawing them.</summary>
        public Vector3 generalScale = new Vector3(0.01f,0.01f,0.01f);
        /// <summary>When drawing bones on and off axis, this is the ratio of width to length applied to those bones as the length increases.</summary>
        public float offAxisRatio = 0.15f;
        /// <summary>When drawing bones on and off axis, this is the maximum width that bones can be when drawn off axis.</summary>
        public float maxOffAxisSize = 0.04f;

        /// <summary>Whether or not to only draw bones with a real rigidbody attached, useful for drawing only the dynamic bones on characters with many dynamic bones.</summary>
        public bool onlyDrawBonesWithRealRigidbodies = false;
        /// <summary>Whether or not to draw a dynamic bone at the end of the chain, which when false means that the length is determined by the parent bone, which it usually better and enables the use of a real rigidbody on the end of a chain.</summary>
        public bool drawBonesAtEndOfChain = false;

        /// <summary>The bones to move around as the character moves around in the scene.</summary>
        protected Bone[] _bones;

        /// <summary>The bones that are actually drawn, which is not the same as all of the bones in game.</summary>
        protected List<Bone> _drawBones;
        /// <summary>The dictionary between bones and their child bones to allow the caching of this information for drawing the whole bone heirarchy in an orderly fashion.</summary>
        protected Dictionary<Bone, List<Bone>> _boneToChildBones;
        /// <summary>The bone matrices that draw the bones in the scene.</summary>
        protected Matrix4x4[] _boneMatrices;

        /// <summary>Whether or not only drawing dynamic bones was set at the time the bone matrices were initialized.</summary>
        protected bool _initOnlyDrawBonesWithRealRigidbodies = false;
        /// <summary>Whether or not drawing bone endings was set at the time the bone matrices were initialized.</summary>
        protected bool _initDrawBonesAtEndOfChain = false;

        /// <summary>Gets the bones associated with this root.</summary>
        public Bone[] Bones
        {
            get
            {
                InitBones();
                return _bones;
            }
        }

        /// <summary>Initializes the bones that are needed to actually draw the bones drawn.</summary>
        protected void InitBones()
        {
            // Rebuilds when nothing has been built, when no Bone was found, or when either drawing
            // flag differs from the value used at the last build, since both flags change how many
            // matrices exist. With no Bones below this object, the rebuild runs on every call.
            if (_bones == null || _bones.Length == 0 || _boneToChildBones == null || _initOnlyDrawBonesWithRealRigidbodies != onlyDrawBonesWithRealRigidbodies || _initDrawBonesAtEndOfChain != drawBonesAtEndOfChain)
            {
                // Passing true includes Bones on inactive objects.
                _bones = GetComponentsInChildren<Bone>(true);
                _drawBones = new List<Bone>();
                _boneToChildBones = new Dictionary<Bone, List<Bone>>();
                List<Matrix4x4> matList = new List<Matrix4x4>();
                _initOnlyDrawBonesWithRealRigidbodies = onlyDrawBonesWithRealRigidbodies;
                _initDrawBonesAtEndOfChain = drawBonesAtEndOfChain;
                for (int i = 0; i < _bones.Length; i++)
                {
                    // Segments are still added toward any Bone child, even a child that this
                    // filter leaves out for lacking a real rigidbody.
                    if (!onlyDrawBonesWithRealRigidbodies || _bones[i].HasRealRigidbody)
                    {
                        _drawBones.Add(_bones[i]);
                        List<Bone> childBones = new List<Bone>();
                        _boneToChildBones.Add(_bones[i], childBones);

                        int real_children_count = 0;
                        foreach(Transform child in _bones[i].transform)
                        {
                            if (child.GetComponent<Bone>() != null)
                            {
                                real_children_count += 1;
                            }
                        }

                        // A bone with five or more Bone children gets no segments. It then counts
                        // as childless and gets an end marker when drawBonesAtEndOfChain is set.
                        if (real_children_count < 5)
                        {
                            foreach (Transform child in _bones[i].transform)
                            {
                                Bone foundBone = child.GetComponent<Bone>();
                                if (foundBone != null)
                                {
                                    // One placeholder is added per segment. LateUpdate fills the
                                    // placeholders walking _drawBones and each child list in this
                                    // same order, so both loops must add and consume matrices
                                    // identically.
                                    matList.Add(Matrix4x4.identity);
                                    childBones.Add(foundBone);
                                }
                            }
                        }

                        if (drawBonesAtEndOfChain && childBones.Count == 0)
                        {
                            matList.Add(Matrix4x4.identity);
                        }
                    }
                }
                _boneMatrices = matList.ToArray();
            }
        }

        /// <summary>Resets all bones to use their fixed transform as their actual transform.</summary>
        public void ResetAllBoneRotations()
        {
            // This fills _bones even if no draw has run yet.
            InitBones();
            foreach (Bone b in _bones)
            {
                b.ResetRotation();
            }
        }

        /// <summary>
        /// LateUpdate runs after animation has posed the bones, and ExecuteInEditMode makes this
        /// draw run in the editor as well.
        /// </summary>
        private void LateUpdate()
        {
            if(debugMesh != null && debugDraw && debugMaterial != null)
            {
                InitBones();

                int boneMatrixIndex = 0;

                foreach(Bone b in _drawBones)
                {
                    List<Bone> childBones;
                    // Every drawn bone has an entry, because InitBones adds one for each.
                    if (_boneToChildBones.TryGetValue(b, out childBones))
                    {
                        if (childBones.Count > 0)
                        {
                            foreach(Bone childBone in childBones)
                            {
                                Vector3 pos = b.transform.position;
                                Vector3 child_pos = childBone.transform.position;
                                Vector3 diff = child_pos - pos;

                                // Quaternion.LookRotation needs a non-zero direction, so joints at
                                // the same position fall back to the bone's own pose at
                                // generalScale.
                                if(diff == Vector3.zero)
                                {
                                    _boneMatrices[boneMatrixIndex].SetTRS(b.transform.position, b.transform.rotation, generalScale);
                                }
                                else
                                {
                                    // The segment is centred between the two joints with its local
                                    // Z along the joint direction, and its roll follows the
                                    // parent's forward.
                                    Vector3 sizePos = (pos + child_pos) * 0.5f;

                                    Quaternion lookAt = Quaternion.LookRotation(diff, b.transform.forward);

                                    // Joints 0.2 apart give a length of 0.19 and a width of
                                    // min(0.0285, 0.04) = 0.0285. Joints 1 apart give a length of
                                    // 0.95 and a width capped at 0.04.
                                    float forwardScale = diff.magnitude * 0.95f;
                                    float nonForwardScale = Mathf.Min(forwardScale * offAxisRatio, maxOffAxisSize);

                                    Vector3 scale = new Vector3(nonForwardScale, nonForwardScale, forwardScale);

                                    _boneMatrices[boneMatrixIndex].SetTRS(sizePos, lookAt, scale);
                                }
                                
                                boneMatrixIndex++;
                            }
                        }
                        else
                        {
                            if(drawBonesAtEndOfChain)
                            {
                                _boneMatrices[boneMatrixIndex].SetTRS(b.transform.position, b.transform.rotation, generalScale);
                                boneMatrixIndex++;
                            }
                        }
                    }
                }

                // Graphics.DrawMeshInstanced takes at most 1023 matrices per call, and the
                // material needs GPU instancing enabled.
                Graphics.DrawMeshInstanced(debugMesh, 0, debugMaterial, _boneMatrices);
            }
        }



    }
}
