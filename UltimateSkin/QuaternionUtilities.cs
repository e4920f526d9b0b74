using UnityEngine;

namespace UltimateSkin
{
    /// <summary>Static functions for dealing with things related to quaternions.</summary>
    public static class QuaternionUtilities
    {
        #region Euler

        /// <summary>The order that an euler cooridinate set should be rotated when converting to quaternions.</summary>
        public enum RotationOrder
        {
            /// <summary>Rotate first around X, then Y then Z</summary>
            XYZ,
            /// <summary>Rotate first around X, then Z then Y</summary>
            XZY,
            /// <summary>Rotate first around Y, then X then Z</summary>
            YXZ,
            /// <summary>Rotate first around Y, then Z then X</summary>
            YZX,
            /// <summary>Rotate first around Z, then X then Y</summary>
            ZXY,
            /// <summary>Rotate first around Z, then Y then X</summary>
            ZYX
        };

        /// <summary>Gets the inverse of an euler order, for when needing to go from a quaternion back to euler space.</summary>
        public static RotationOrder InverseRotationOrder(RotationOrder ro)
        {
            RotationOrder inverseOrder;
            switch (ro)
            {
                case RotationOrder.XYZ:
                    inverseOrder = RotationOrder.ZYX;
                    break;
                case RotationOrder.XZY:
                    inverseOrder = RotationOrder.YZX;
                    break;
                case RotationOrder.YXZ:
                    inverseOrder = RotationOrder.ZXY;
                    break;
                case RotationOrder.YZX:
                    inverseOrder = RotationOrder.XZY;
                    break;
                case RotationOrder.ZXY:
                    inverseOrder = RotationOrder.YXZ;
                    break;
                case RotationOrder.ZYX:
                    inverseOrder = RotationOrder.XYZ;
                    break;
                // Any value outside the six named orders maps to ZYX.
                default:
                    inverseOrder = RotationOrder.ZYX;
                    break;
            }

            return inverseOrder;
        }

        /// <summary>Gets the euler angles for each axis specified by a quaternion's rotation.  Unity's quaternion library actually gets this wrong, so this is a fix that gets those euler angles correctly.</summary>
        /// <param name="q">The quaternion to get euler angles of.</param>
        /// <param name="ro">The order that the euler angles are created.</param>
        /// <returns>A Vector3 representing the euler angles for each axis of the quaternion in euler angle space.
        /// <para>X = rotation around the X axis.</para>
        /// <para>Y = rotation around the Y axis.</para>
        /// <para>Z = rotation around the Z axis.</para></returns>
        public static Vector3 GetAnglesRadians(Quaternion q, RotationOrder ro)
        {
            // q should be unit length, because the 1 - 2(...) terms below equal the full quadratic
            // forms only when w² + x² + y² + z² = 1.
            float w = q.w;

            float x;
            float y;
            float z;
            float mult;
            // Rearrange things depending on the rotation order being used to get around this error
            switch (ro)
            {
                // Components are relabelled so that one formula serves every order. mult is -1
                // exactly when the relabelling swaps two components (XYZ, YZX, ZXY), which flips
                // the sign of the cross terms. The cyclic relabellings (XZY, YXZ) and ZYX keep 1.
                case RotationOrder.XYZ:
                    mult = -1f;
                    x = q.z;
                    y = q.y;
                    z = q.x;
                    break;
                case RotationOrder.XZY:
                    mult = 1f;
                    x = q.y;
                    y = q.z;
                    z = q.x;
                    break;
                case RotationOrder.YXZ:
                    mult = 1f;
                    x = q.z;
                    y = q.x;
                    z = q.y;
                    break;
                case RotationOrder.YZX:
                    mult = -1f;
                    x = q.x;
                    y = q.z;
                    z = q.y;
                    break;
                case RotationOrder.ZXY:
                    mult = -1f;
                    x = q.y;
                    y = q.x;
                    z = q.z;
                    break;
                case RotationOrder.ZYX:
                    mult = 1f;
                    x = q.x;
                    y = q.y;
                    z = q.z;
                    break;
                default:
                    mult = 1f; //note: in the specification, this should be -1, but it works better for my application
                    x = q.x;
                    y = q.y;
                    z = q.z;
                    break;
            }

            float xSqr = x * x;
            float ySqr = y * y;
            float zSqr = z * z;

            // The Atan2 results lie in -π..π. The Asin result lies in -π/2..π/2 and always lands
            // on the middle axis of the order, so that axis has the narrower range.
            float angle0 = Mathf.Atan2(2 * (w * x - mult * y * z), +1 - (2 * (xSqr + ySqr)));
            float angle1 = Mathf.Asin(2 * (w * y + mult * x * z));
            float angle2 = Mathf.Atan2(2 * (w * z - mult * x * y), 1 - (2 * (ySqr + zSqr)));

            Vector3 eulerAngles;
            // Each angle goes back to the axis its component was taken from. For example, with
            // XYZ, angle0 goes to z and angle2 goes to x. The result is in radians.
            switch (ro)
            {
                case RotationOrder.XYZ:
                    eulerAngles.z = angle0;
                    eulerAngles.y = angle1;
                    eulerAngles.x = angle2;
                    break;
                case RotationOrder.XZY:
                    eulerAngles.y = angle0;
                    eulerAngles.z = angle1;
                    eulerAngles.x = angle2;
                    break;
                case RotationOrder.YXZ:
                    eulerAngles.z = angle0;
                    eulerAngles.x = angle1;
                    eulerAngles.y = angle2;
                    break;
                case RotationOrder.YZX:
                    eulerAngles.x = angle0;
                    eulerAngles.z = angle1;
                    eulerAngles.y = angle2;
                    break;
                case RotationOrder.ZXY:
                    eulerAngles.y = angle0;
                    eulerAngles.x = angle1;
                    eulerAngles.z = angle2;
                    break;
                case RotationOrder.ZYX:
                    eulerAngles.x = angle0;
                    eulerAngles.y = angle1;
                    eulerAngles.z = angle2;
                    break;
                // An order outside the six named values returns zero angles.
                default:
                    eulerAngles = Vector3.zero;
                    break;
            }

            return eulerAngles;
        }

        /// <summary>Converts euler space axis angles to a quaternion rotation.</summary>
        /// <param name="r">The euler axis angles to convert to a quaternion rotation.  X is the axis rotation on the X axis and so forth.</param>
        /// <param name="ro">The order to construct the rotation.</param>
        /// <returns>A quaternion representing the specified euler axis angles constructed into a quaternion rotation.</returns>
        public static Quaternion EulerToQuaternion(Vector3 r, RotationOrder ro)
        {
            // step one, get the individual quaternion rotations for each axis
            Quaternion X = Quaternion.AngleAxis(r.x, Vector3.right);
            // Quaternion.AngleAxis takes degrees, so r is in degrees, unlike the radians from
            // GetAnglesRadians. Convert those with Mathf.Rad2Deg before passing them back in.
            Quaternion Y = Quaternion.AngleAxis(r.y, Vector3.up);
            Quaternion Z = Quaternion.AngleAxis(r.z, Vector3.forward);
            // quaternions multiply from right to left, so they need to be concatenated in the opposite order of what the transforms should occur
            Quaternion resultantRotation = X;
            // Because resultantRotation starts as X, an order outside the six cases yields only
            // the X rotation. For XYZ, Z * Y * X applies X first, then Y, then Z.
            switch (ro)
            {
                case RotationOrder.XYZ:
                    resultantRotation = Z * Y * X;
                    break;
                case RotationOrder.XZY:
                    resultantRotation = Y * Z * X;
                    break;
                case RotationOrder.YXZ:
                    resultantRotation = Z * X * Y;
                    break;
                case RotationOrder.YZX:
                    resultantRotation = X * Z * Y;
                    break;
                case RotationOrder.ZXY:
                    resultantRotation = Y * X * Z;
                    break;
                case RotationOrder.ZYX:
                    resultantRotation = X * Y * Z;
                    break;
            }

            return resultantRotation;
        }

        #endregion

        #region Quaternion Alignment


        /// <summary>The axis of a 3D space in relation to an object.</summary>
        public enum Axis
        {
            /// <summary>The positive X axis.</summary>
            X,
            /// <summary>The negative X axis.</summary>
            NegX,
            /// <summary>The positive Y axis.</summary>
            Y,
            /// <summary>The negative Y axis.</summary>
            NegY,
            /// <summary>The positive Z axis.</summary>
            Z,
            /// <summary>The negative Z axis.</summary>
            NegZ
        }

        #endregion
    }
}
