/*
 * Describes one blend shape as sparse per-vertex deltas plus optional bone and bone-pose deltas,
 * with display metadata and formulas linking it to other blend shapes. The static factories fill
 * it by comparing two meshes (and optionally two bone sets), by reading frame 0 of an existing
 * mesh blend shape, or leave it blank; the mesh-compare factories drop entries whose deltas fall
 * under a tolerance. ComputeUID hashes the delta content and formulas into _uid. Each setter for
 * bone deltas or formulas reruns it when the reference changes, so the uid follows content rather
 * than the name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;
using UnityEngine.Animations;
using System.Text;
using System.Globalization;
using Unity.Mathematics;
using UnityEngine.Video;

namespace UltimateSkin
{
    [System.Serializable]
    public class UltimateBlendShapeData
    {
        /// <summary>
        /// How a secondary controlling blend shape combines with this one; ComputeUID hashes the
        /// member name, so renaming a member changes existing uids.
        /// </summary>
        public enum SecondaryBlendShapeFormulaType
        {
            Multiplicative,
            Additive
        }

        /// <summary>
        /// Link to another blend shape by id with a scale factor. Only blendShapeId and multiplier
        /// feed the uid; blendShapeLongId is stored but not hashed.
        /// </summary>
        [System.Serializable]
        public class MultiplierBlendShapeFormula
        {
            public string blendShapeLongId;
            public string blendShapeId;
            public float multiplier = 1f;
        }

        /// <summary>
        /// Same link as MultiplierBlendShapeFormula plus formulaType, which is also hashed into the
        /// uid.
        /// </summary>
        [System.Serializable]
        public class SecondaryMultiplierBlendShapeFormula
        {
            public string blendShapeLongId;
            public string blendShapeId;
            public SecondaryBlendShapeFormulaType formulaType;
            public float multiplier = 1f;
        }

        [SerializeField]
        protected string _name;

        /// <summary>
        /// Content hash written by ComputeUID; it stays unset for blank data, and for
        /// CreateFromMeshCompare output built with generateUid false, until ComputeUID runs.
        /// </summary>
        [SerializeField]
        protected string _uid;
        public string Name { get { return _name; } }
        public string Uid { get { return _uid; } }

        [SerializeField]
        protected string _id;
        /// <summary>
        /// Set to the name by every factory; ComputeUID hashes it only when no vertex delta, bone
        /// delta, pose delta or control-other formula was appended.
        /// </summary>
        [SerializeField]
        protected string _longId;
        [SerializeField]
        protected string _displayName;
        [SerializeField]
        protected string _region;
        [SerializeField]
        protected string _group;
        [SerializeField]
        protected float _defaultValue;
        /// <summary>
        /// _min, _max and _clamped are only stored and exposed here; nothing in this class reads
        /// them.
        /// </summary>
        [SerializeField]
        protected float _min;
        [SerializeField]
        protected float _max = 1f;
        [SerializeField]
        protected bool _clamped = true;
        [SerializeField]
        protected bool _visible = true;
        /// <summary>
        /// True means vertex deltas live in _vertexDeltasLite (positions only); false means
        /// _vertexDeltas with normals and tangents. ComputeUID hashes only the array this flag
        /// selects.
        /// </summary>
        [SerializeField]
        protected bool _isLite;
        [SerializeField][HideInInspector]
        protected UltimateBlendShapeVertexDeltas[] _vertexDeltas;
        [SerializeField][HideInInspector]
        protected UltimateBlendShapeVertexDeltasLite[] _vertexDeltasLite;
        [SerializeField]
        protected UltimateBlendShapeBoneDeltas[] _boneDeltas;
        /// <summary>
        /// Hashed separately from _boneDeltas; no factory here fills it, only the BonePoseDeltas
        /// setter.
        /// </summary>
        [SerializeField]
        protected UltimateBlendShapeBoneDeltas[] _bonePoseDeltas;
        [SerializeField]
        protected MultiplierBlendShapeFormula[] _controlOtherBlendShapeFormulas;
        [SerializeField]
        protected MultiplierBlendShapeFormula _controlledByBlendShapeFormula;
        [SerializeField]
        protected SecondaryMultiplierBlendShapeFormula _controlledBySecondaryBlendShapeFormula;

        public string Id { get { return _id; } }
        public string LongId { get { return _longId; } }
        public string DisplayName { get { return _displayName; } }
        public string Region { get { return _region; } }
        public string Group { get { return _group; } }
        public float DefaultValue { get { return _defaultValue; } }
        public float Min { get { return _min; } }
        public float Max { get { return _max; } }
        public bool Clamped { get { return _clamped; } }
        public bool Visible { get { return _visible; } }
        public bool IsLite { get { return _isLite; } }
        public UltimateBlendShapeVertexDeltas[] VertexDeltas { get { return _vertexDeltas; } }
        public UltimateBlendShapeVertexDeltasLite[] VertexDeltasLite { get { return _vertexDeltasLite; } }
        public UltimateBlendShapeBoneDeltas[] BoneDeltas
        {
            get
            {
                return _boneDeltas;
            }
            set
            {
                // Comparison is by reference here and in the setters below: filling the same array
                // in place and assigning it back does not rerun ComputeUID.
                if (_boneDeltas != value)
                {
                    _boneDeltas = value;
                    ComputeUID();
                }
            }
        }
        public UltimateBlendShapeBoneDeltas[] BonePoseDeltas
        {
            get
            {
                return _bonePoseDeltas;
            }
            set
            {
                if (_bonePoseDeltas != value)
                {
                    _bonePoseDeltas = value;
                    ComputeUID();
                }
            }
        }
        public MultiplierBlendShapeFormula[] ControlOtherBlendShapeFormulas
        {
            get
            {
                return _controlOtherBlendShapeFormulas;
            }
            set
            {
                if (_controlOtherBlendShapeFormulas != value)
                {
                    _controlOtherBlendShapeFormulas = value;
                    ComputeUID();
                }
            }
        }
        public MultiplierBlendShapeFormula ControlledByBlendShapeFormula
        {
            get
            {
                return _controlledByBlendShapeFormula;
            }
            set
            {
                if (_controlledByBlendShapeFormula != value)
                {
                    _controlledByBlendShapeFormula = value;
                    ComputeUID();
                }
            }
        }
        public SecondaryMultiplierBlendShapeFormula ControlledBySecondaryBlendShapeFormula
        {
            get
            {
                return _controlledBySecondaryBlendShapeFormula;
            }
            set
            {
                if (_controlledBySecondaryBlendShapeFormula != value)
                {
                    _controlledBySecondaryBlendShapeFormula = value;
                    ComputeUID();
                }
            }
        }

        /// <summary>
        /// Builds one string in a fixed order (vertex deltas of the active kind, bone deltas,
        /// bone-pose deltas, control-other formulas, then the two controlled-by formulas) and
        /// passes it to UIDUtilities.ComputeUID. Reordering these steps changes the uid of every
        /// existing blend shape.
        /// </summary>
        protected void ComputeUID()
        {
            StringBuilder hashStr = new StringBuilder();
            bool useLongId = false;
            if (_isLite)
            {
                if (_vertexDeltasLite != null)
                {
                    for (int i = 0; i < _vertexDeltasLite.Length; i++)
                    {
                        // useLongId flips only when an array has at least one element; a non-null
                        // empty array leaves it false.
                        useLongId = true;
                        _vertexDeltasLite[i].AppendDataToString(hashStr);
                    }
                }
            }
            else
            {
                if (_vertexDeltas != null)
                {
                    for (int i = 0; i < _vertexDeltas.Length; i++)
                    {
                        useLongId = true;
                        _vertexDeltas[i].AppendDataToString(hashStr);
                    }
                }
            }
            if (_boneDeltas != null)
            {
                for (int i = 0; i < _boneDeltas.Length; i++)
                {
                    useLongId = true;
                    _boneDeltas[i].AppendDataToString(hashStr);
                }
            }
            if (_bonePoseDeltas != null)
            {
                for (int i = 0; i < _bonePoseDeltas.Length; i++)
                {
                    useLongId = true;
                    _bonePoseDeltas[i].AppendDataToString(hashStr);
                }
            }
            if (_controlOtherBlendShapeFormulas != null)
            {
                for (int i = 0; i < _controlOtherBlendShapeFormulas.Length; i++)
                {
                    useLongId = true;
                    hashStr.Append(_controlOtherBlendShapeFormulas[i].blendShapeId);
                    // G9 with the invariant culture prints a float with enough digits to
                    // round-trip and always uses '.' as separator, so the hash does not depend on
                    // machine locale; 0.5f appends "0.5".
                    hashStr.Append(_controlOtherBlendShapeFormulas[i].multiplier.ToString("G9", CultureInfo.InvariantCulture));
                }
            }
            // The controlled-by formulas are skipped when their id is null or empty, and they
            // never set useLongId, so a shape whose only content is these formulas still appends
            // _longId.
            if (_controlledByBlendShapeFormula != null && !string.IsNullOrEmpty(_controlledByBlendShapeFormula.blendShapeId))
            {
                hashStr.Append(_controlledByBlendShapeFormula.blendShapeId);
                hashStr.Append(_controlledByBlendShapeFormula.multiplier.ToString("G9", CultureInfo.InvariantCulture));
            }
            if (_controlledBySecondaryBlendShapeFormula != null && !string.IsNullOrEmpty(_controlledBySecondaryBlendShapeFormula.blendShapeId))
            {
                hashStr.Append(_controlledBySecondaryBlendShapeFormula.blendShapeId);
                hashStr.Append(_controlledBySecondaryBlendShapeFormula.multiplier.ToString("G9", CultureInfo.InvariantCulture));
                hashStr.Append(_controlledBySecondaryBlendShapeFormula.formulaType.ToString());
            }
            // With no delta content the name-based _longId is the main input, so two such shapes
            // with the same name and no formulas build the same hash string.
            if (!useLongId)
            {
                hashStr.Append(_longId);
            }

            _uid = global::UIDUtilities.ComputeUID(hashStr.ToString());
        }

        /// <summary>
        /// Returns true as soon as one vector has any exactly non-zero component; an empty array
        /// gives false and a null array throws on Length. No tolerance is applied, so a component
        /// of 1e-9 counts.
        /// </summary>
        public static bool CheckIfPositionDeltasAreValid(Vector3[] positionDeltas)
        {
            bool isValid = false;
            for (int i = 0; i < positionDeltas.Length; i++)
            {
                if (positionDeltas[i].x != 0f || positionDeltas[i].y != 0f || positionDeltas[i].z != 0f)
                {
                    isValid = true;
                    break;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Throws when submesh count or per-submesh index count differs; individual index
        /// mismatches are only logged and the scan continues, so the call returns normally even if
        /// every index differs.
        /// </summary>
        public static void CompareMeshIndices(Mesh mesh1, Mesh mesh2)
        {
            if (mesh1.subMeshCount != mesh2.subMeshCount)
            {
                throw new System.Exception("Meshes do not have the same submesh count");
            }
            for (int i = 0; i < mesh1.subMeshCount; i++)
            {
                int[] indices1 = mesh1.GetIndices(i);
                int[] indices2 = mesh2.GetIndices(i);
                
                if (indices1.Length != indices2.Length)
                {
                    throw new System.Exception("Meshes do not have the same index count for submesh " + i);
                }
                for (int j = 0; j < indices1.Length; j++)
                {
                    if (indices1[j] != indices2[j])
                    {
                        Debug.Log("Meshes do not have the same indices for submesh " + i + " at index " + j + " Mesh1: " + indices1[j] + " Mesh2: " + indices2[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs vertex i of one mesh with vertex i of the other, so both must share vertex order;
        /// a vertex count mismatch throws. Name, id and long id all take the name argument. With
        /// generateUid false the caller must run ComputeUID after adding more content, as
        /// CreateFromMeshAndTransformCompare does.
        /// </summary>
        public static UltimateBlendShapeData CreateFromMeshCompare(string name, string displayName, string group, string region, Mesh originalMesh, Mesh blendShapeMesh, bool generateUid = true, float positionTolerance = 0.00001f, bool useLite = false)
        {
            UltimateBlendShapeData outBlendShapeData = new UltimateBlendShapeData();
            outBlendShapeData._name = name;
            outBlendShapeData._id = name;
            outBlendShapeData._longId = name;
            outBlendShapeData._displayName = displayName;
            outBlendShapeData._group = group;
            outBlendShapeData._region = region;

            if (originalMesh.vertexCount != blendShapeMesh.vertexCount)
            {
                throw new System.Exception("Original mesh and blend shape mesh do not have the same vertex count");
            }
            // The lite path stores positions only, so normals and tangents are never read.
            if (useLite)
            {
                Vector3[] originalVertices = originalMesh.vertices;
                Vector3[] blendShapeVertices = blendShapeMesh.vertices;

                List<UltimateBlendShapeVertexDeltasLite> outVertexDeltas = new List<UltimateBlendShapeVertexDeltasLite>();
                for (int i = 0; i < originalMesh.vertexCount; i++)
                {
                    Vector3 deltaPosition = blendShapeVertices[i] - originalVertices[i];
                    bool isXNearZero = false;
                    bool isYNearZero = false;
                    bool isZNearZero = false;
                    // Each axis under the tolerance is snapped to 0 on its own. With tolerance
                    // 0.00001, delta (0.000004, 0.2, -0.000002) becomes (0, 0.2, 0) and is kept
                    // because y survived; (0.000004, 0, 0) is dropped.
                    if (Mathf.Abs(deltaPosition.x) < positionTolerance)
                    {
                        deltaPosition.x = 0f;
                        isXNearZero = true;
                    }
                    if (Mathf.Abs(deltaPosition.y) < positionTolerance)
                    {
                        deltaPosition.y = 0f;
                        isYNearZero = true;
                    }
                    if (Mathf.Abs(deltaPosition.z) < positionTolerance)
                    {
                        deltaPosition.z = 0f;
                        isZNearZero = true;
                    }
                    // A vertex is stored only when at least one axis reaches the tolerance, so the
                    // array is sparse and vertexIndex records which vertex each entry belongs to.
                    if (!isXNearZero || !isYNearZero || !isZNearZero)
                    {
                        UltimateBlendShapeVertexDeltasLite outVertexDeltasItem;
                        outVertexDeltasItem.vertexIndex = i;
                        outVertexDeltasItem.positionDelta = deltaPosition;
                        outVertexDeltas.Add(outVertexDeltasItem);
                    }
                }
                outBlendShapeData._vertexDeltasLite = outVertexDeltas.ToArray();
                outBlendShapeData._isLite = true;
            }
            else
            {
                Vector3[] originalVertices = originalMesh.vertices;
                Vector3[] originalNormals = originalMesh.normals;
                Vector4[] originalTangents = originalMesh.tangents;
                Vector3[] blendShapeVertices = blendShapeMesh.vertices;
                Vector3[] blendShapeNormals = blendShapeMesh.normals;
                Vector4[] blendShapeTangents = blendShapeMesh.tangents;
                List<UltimateBlendShapeVertexDeltas> outVertexDeltas = new List<UltimateBlendShapeVertexDeltas>();
                for (int i = 0; i < originalMesh.vertexCount; i++)
                {
                    Vector3 deltaPosition = blendShapeVertices[i] - originalVertices[i];
                    bool isXNearZero = false;
                    bool isYNearZero = false;
                    bool isZNearZero = false;
                    if (Mathf.Abs(deltaPosition.x) < positionTolerance)
                    {
                        deltaPosition.x = 0f;
                        isXNearZero = true;
                    }
                    if (Mathf.Abs(deltaPosition.y) < positionTolerance)
                    {
                        deltaPosition.y = 0f;
                        isYNearZero = true;
                    }
                    if (Mathf.Abs(deltaPosition.z) < positionTolerance)
                    {
                        deltaPosition.z = 0f;
                        isZNearZero = true;
                    }
                    if (!isXNearZero || !isYNearZero || !isZNearZero)
                    {
                        UltimateBlendShapeVertexDeltas outVertexDeltasItem;
                        outVertexDeltasItem.vertexIndex = i;
                        outVertexDeltasItem.positionDelta = deltaPosition;

                        // Normal and tangent deltas are taken raw, with no tolerance, and only
                        // when the blend shape mesh has that channel at this index; otherwise they
                        // are zero. A vertex whose position stays within tolerance gets no entry
                        // even if its normal changed.
                        if (i < blendShapeNormals.Length)
                        {
                            outVertexDeltasItem.normalDelta = blendShapeNormals[i] - originalNormals[i];
                        }
                        else
                        {
                            outVertexDeltasItem.normalDelta = Vector3.zero;
                        }

                        if (i < blendShapeTangents.Length)
                        {
                            outVertexDeltasItem.tangentDelta = blendShapeTangents[i] - originalTangents[i];
                        }
                        else
                        {
                            outVertexDeltasItem.tangentDelta = Vector3.zero;
                        }
                        outVertexDeltas.Add(outVertexDeltasItem);
                    }
                }
                outBlendShapeData._vertexDeltas = outVertexDeltas.ToArray();
                outBlendShapeData._isLite = false;
            }
            if (generateUid)
            {
                outBlendShapeData.ComputeUID();
            }

            return outBlendShapeData;

        }

        /// <summary>
        /// Adds per-bone deltas between two bone arrays matched by index, whose names must agree.
        /// Returns null after logging on a length or name mismatch, while a vertex count mismatch
        /// still throws from the mesh step. The rootBone entry gets no delta. The uid is computed
        /// once at the end so it covers vertex and bone content together.
        /// </summary>
        public static UltimateBlendShapeData CreateFromMeshAndTransformCompare(string name, string displayname, string group, string region, Mesh originalMesh, Mesh blendShapeMesh, Transform[] originalTransforms, Transform[] blendShapeTransforms, Transform rootBone, float positionTolerance = 0.00001f, float rotationTolerance = 0.01f, bool useLite = false)
        {
            UltimateBlendShapeData dataFromMeshCompare = CreateFromMeshCompare(name, displayname, group, region, originalMesh, blendShapeMesh, generateUid: false, positionTolerance, useLite);

            if (originalTransforms.Length != blendShapeTransforms.Length)
            {
                Debug.LogError("Transforms are not of same length between original and target blend shape. Cannot create blendshape " + name + " " + displayname);
                return null;
            }

            List<UltimateBlendShapeBoneDeltas> boneDeltas = new List<UltimateBlendShapeBoneDeltas>();
            for (int i = 0; i < originalTransforms.Length; i++)
            {
                if (originalTransforms[i] == rootBone)
                {
                    continue;
                }
                if (originalTransforms[i].name != blendShapeTransforms[i].name)
                {
                    Debug.LogError("Original transform name " + originalTransforms[i].name + " does not match target blend shape transform name " + blendShapeTransforms[i].name + ". Cannot create blendshape " + name + " " + displayname);
                    return null;
                }
                // Transform.position and rotation are world space, so the delta includes movement
                // inherited from parents, not only the bone's own local change.
                Vector3 positionDelta = blendShapeTransforms[i].position - originalTransforms[i].position;

                bool isXPosNearZero = false;
                bool isYPosNearZero = false;
                bool isZPosNearZero = false;
                bool isXRotNearZero = false;
                bool isYRotNearZero = false;
                bool isZRotNearZero = false;

                if (Mathf.Abs(positionDelta.x) < positionTolerance)
                {
                    positionDelta.x = 0f;
                    isXPosNearZero = true;
                }
                if (Mathf.Abs(positionDelta.y) < positionTolerance)
                {
                    positionDelta.y = 0f;
                    isYPosNearZero = true;
                }
                if (Mathf.Abs(positionDelta.z) < positionTolerance)
                {
                    positionDelta.z = 0f;
                    isZPosNearZero = true;
                }
                // Difference of the two XYZ Euler angle sets converted to degrees, so
                // rotationTolerance is in degrees while positionTolerance is in scene units.
                Vector3 rotationDelta = (QuaternionUtilities.GetAnglesRadians(blendShapeTransforms[i].rotation, QuaternionUtilities.RotationOrder.XYZ) - QuaternionUtilities.GetAnglesRadians(originalTransforms[i].rotation, QuaternionUtilities.RotationOrder.XYZ)) * Mathf.Rad2Deg;
                // Each axis is shifted once by 360 toward -180..180, so a wrap-around difference
                // takes the short way: 340 becomes -20, -350 becomes 10.
                if (rotationDelta.x > 180f)
                {
                    rotationDelta.x -= 360f;
                }
                else if (rotationDelta.x < -180f)
                {
                    rotationDelta.x += 360f;
                }
                if (rotationDelta.y > 180f)
                {
                    rotationDelta.y -= 360f;
                }
                else if (rotationDelta.y < -180f)
                {
                    rotationDelta.y += 360f;
                }
                if (rotationDelta.z > 180f)
                {
                    rotationDelta.z -= 360f;
                }
                else if (rotationDelta.z < -180f)
                {
                    rotationDelta.z += 360f;
                }

                if (Mathf.Abs(rotationDelta.x) < rotationTolerance)
                {
                    rotationDelta.x = 0f;
                    isXRotNearZero = true;
                }
                
                if (Mathf.Abs(rotationDelta.y) < rotationTolerance)
                {
                    rotationDelta.y = 0f;
                    isYRotNearZero = true;
                }
                
                if (Mathf.Abs(rotationDelta.z) < rotationTolerance)
                {
                    rotationDelta.z = 0f;
                    isZRotNearZero = true;
                }
                // A bone is recorded if any of its six axes survived the tolerance; boneIndex is
                // its slot in the transform arrays, counting the skipped root, so indices stay
                // aligned with those arrays.
                if (!isXPosNearZero || !isYPosNearZero || !isZPosNearZero || !isXRotNearZero || !isYRotNearZero || !isZRotNearZero)
                {
                    UltimateBlendShapeBoneDeltas outBoneDelta = new UltimateBlendShapeBoneDeltas();
                    outBoneDelta.boneIndex = i;
                    outBoneDelta.positionDelta = positionDelta;
                    outBoneDelta.rotationDelta = rotationDelta;
                    boneDeltas.Add(outBoneDelta);
                }
            }

            dataFromMeshCompare._boneDeltas = boneDeltas.ToArray();
            dataFromMeshCompare.ComputeUID();
            return dataFromMeshCompare;
        }

        /// <summary>
        /// Converts frame 0 of the mesh blend shape at shapeIndex into sparse deltas, keeping
        /// vertices whose position delta is exactly non-zero (no tolerance). The name comes from
        /// useName when given, else from the mesh; DisplayName is left unset. Returns null when no
        /// vertex moves, even if normals or tangents change.
        /// </summary>
        public static UltimateBlendShapeData CreateFromBlendShapeFrame(string group, string region, Mesh mesh, int shapeIndex, bool useLite = false, string useName = null)
        {
            string name;
            if (useName != null)
            {
                name = useName;
            }
            else
            {
                name = mesh.GetBlendShapeName(shapeIndex);
            }
            UltimateBlendShapeData outBlendShapeData = new UltimateBlendShapeData();
            outBlendShapeData._name = name;
            outBlendShapeData._id = name;
            outBlendShapeData._longId = name;
            outBlendShapeData._group = group;
            outBlendShapeData._region = region;

            int vertexCount = mesh.vertexCount;

            if (useLite)
            {
                // All three arrays are sized to vertexCount because GetBlendShapeFrameVertices
                // fills one entry per vertex for each channel; this path then reads positions
                // only.
                Vector3[] deltaPositions = new Vector3[vertexCount];
                Vector3[] deltaNormals = new Vector3[vertexCount];
                Vector3[] deltaTangents = new Vector3[vertexCount];

                mesh.GetBlendShapeFrameVertices(shapeIndex, 0, deltaPositions, deltaNormals, deltaTangents);

                List<UltimateBlendShapeVertexDeltasLite> outVertexDeltas = new List<UltimateBlendShapeVertexDeltasLite>();
                for (int i = 0; i < deltaPositions.Length; i++)
                {
                    if (deltaPositions[i].x != 0f || deltaPositions[i].y != 0f || deltaPositions[i].z != 0f)
                    {
                        UltimateBlendShapeVertexDeltasLite outVertexDeltasItem;
                        outVertexDeltasItem.vertexIndex = i;
                        outVertexDeltasItem.positionDelta = deltaPositions[i];
                        outVertexDeltas.Add(outVertexDeltasItem);
                    }
                }
                if (outVertexDeltas.Count > 0)
                {
                    outBlendShapeData._vertexDeltasLite = outVertexDeltas.ToArray();
                    outBlendShapeData._isLite = true;
                    outBlendShapeData.ComputeUID();
                    return outBlendShapeData;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                Vector3[] deltaPositions = new Vector3[vertexCount];
                Vector3[] deltaNormals = new Vector3[vertexCount];
                Vector3[] deltaTangents = new Vector3[vertexCount];

                mesh.GetBlendShapeFrameVertices(shapeIndex, 0, deltaPositions, deltaNormals, deltaTangents);

                List<UltimateBlendShapeVertexDeltas> outVertexDeltas = new List<UltimateBlendShapeVertexDeltas>();
                for (int i = 0; i < deltaPositions.Length; i++)
                {
                    if (deltaPositions[i].x != 0f || deltaPositions[i].y != 0f || deltaPositions[i].z != 0f)
                    {
                        UltimateBlendShapeVertexDeltas outVertexDeltasItem;
                        outVertexDeltasItem.vertexIndex = i;
                        outVertexDeltasItem.positionDelta = deltaPositions[i];
                        outVertexDeltasItem.normalDelta = deltaNormals[i];
                        outVertexDeltasItem.tangentDelta = deltaTangents[i];
                        outVertexDeltas.Add(outVertexDeltasItem);
                    }
                }
                if (outVertexDeltas.Count > 0)
                {
                    outBlendShapeData._vertexDeltas = outVertexDeltas.ToArray();
                    outBlendShapeData._isLite = false;
                    outBlendShapeData.ComputeUID();
                    return outBlendShapeData;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Names only, no deltas, marked lite. ComputeUID is not called, so Uid stays unset until a
        /// setter changes a value.
        /// </summary>
        public static UltimateBlendShapeData CreateBlank(string name, string displayName, string group, string region)
        {
            UltimateBlendShapeData outBlendShapeData = new UltimateBlendShapeData();
            outBlendShapeData._name = name;
            outBlendShapeData._id = name;
            outBlendShapeData._longId = name;
            outBlendShapeData._displayName = displayName;
            outBlendShapeData._group = group;
            outBlendShapeData._region = region;
            outBlendShapeData._isLite = true;
            return outBlendShapeData;
        }
    }
}
