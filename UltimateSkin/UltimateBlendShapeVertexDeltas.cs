using UnityEngine;
using System;
using System.Text;
using System.Globalization;

namespace UltimateSkin
{
    /// <summary>
    /// A struct, that stores the deltas for position, normal, and tangent from a vertex.
    /// </summary>
    [Serializable()]
    public struct UltimateBlendShapeVertexDeltas
    {
        public int vertexIndex;
        public Vector3 positionDelta;
        public Vector3 normalDelta;
        public Vector3 tangentDelta;

        /// <summary>
        /// Fields are written in a fixed order: index, then position, normal and tangent, each as
        /// x, y, z. Anything reading this text back depends on that order.
        /// </summary>
        public void AppendDataToString(StringBuilder sb)
        {
            // Vertex Index
            sb.Append(vertexIndex.ToString());

            // Position Delta
            sb.Append(positionDelta.x.ToString("G9", CultureInfo.InvariantCulture));
            // "G9" gives nine significant digits, enough for any float to parse back to the same
            // value. Formatting uses the invariant culture, so the decimal separator is always a period.
            sb.Append(positionDelta.y.ToString("G9", CultureInfo.InvariantCulture));
            sb.Append(positionDelta.z.ToString("G9", CultureInfo.InvariantCulture));

            // Normal Delta
            sb.Append(normalDelta.x.ToString("G9", CultureInfo.InvariantCulture));
            sb.Append(normalDelta.y.ToString("G9", CultureInfo.InvariantCulture));
            sb.Append(normalDelta.z.ToString("G9", CultureInfo.InvariantCulture));

            // Tangent Delta
            sb.Append(tangentDelta.x.ToString("G9", CultureInfo.InvariantCulture));
            sb.Append(tangentDelta.y.ToString("G9", CultureInfo.InvariantCulture));
            sb.Append(tangentDelta.z.ToString("G9", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// A struct, that stores the deltas for position only from a vertex.
    /// </summary>
    [Serializable()]
    public struct UltimateBlendShapeVertexDeltasLite
    {
        /// <summary>
        /// The vertex Index.
        /// </summary>
        public int vertexIndex;
        /// <summary>
        /// The position Delta.
        /// </summary>
        public Vector3 positionDelta;

        /// <summary>
        /// This is the full record's layout without normal and tangent, so the two layouts cannot
        /// be read back as each other.
        /// </summary>
        public void AppendDataToString(StringBuilder sb)
        {
            // Vertex Index
            sb.Append(vertexIndex.ToString());

            // Position Delta
            sb.Append(positionDelta.x.ToString("G9", CultureInfo.InvariantCulture));
            sb.Append(positionDelta.y.ToString("G9", CultureInfo.InvariantCulture));
            sb.Append(positionDelta.z.ToString("G9", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// A struct, that stores the deltas for position, and rotation from a Bone.
    /// </summary>
    [Serializable()]
    public struct UltimateBlendShapeBoneDeltas
    {
        public int boneIndex;
        public Vector3 positionDelta;
        public Vector3 rotationDelta;

        /// <summary>
        /// The order is index, then position x, y, z, then rotation x, y, z.
        /// </summary>
        public void AppendDataToString(StringBuilder sb)
        {
            // Bone Index
            sb.Append(boneIndex.ToString());

            // Position Delta
            sb.Append(positionDelta.x.ToString("G9", CultureInfo.InvariantCulture));
            sb.Append(positionDelta.y.ToString("G9", CultureInfo.InvariantCulture));
            sb.Append(positionDelta.z.ToString("G9", CultureInfo.InvariantCulture));

            // Rotation Delta
            sb.Append(rotationDelta.x.ToString("G9", CultureInfo.InvariantCulture));
            sb.Append(rotationDelta.y.ToString("G9", CultureInfo.InvariantCulture));
            sb.Append(rotationDelta.z.ToString("G9", CultureInfo.InvariantCulture));
        }
    }
}
