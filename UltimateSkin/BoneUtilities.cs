/*
 * Wraps each Euler angle component toward the -180 to 180 range by adding or subtracting 360 once,
 * and leaves the other components alone.
 */
using UnityEngine;

namespace UltimateSkin
{
    public static class BoneUtilities
    {
        public static Vector3 NormalizeEulerAngles(Vector3 eulerAngles)
        {
            Vector3 canonicalEulerAngles;
            // Each component is wrapped only once. For example, 270 becomes -90 and -200 becomes
            // 160, but 600 becomes 240, which stays out of range. Exactly -180 and 180 are
            // returned unchanged.
            if (eulerAngles.x < -180f)
            {
                canonicalEulerAngles.x = eulerAngles.x + 360f;
            }
            else if (eulerAngles.x > 180f)
            {
                canonicalEulerAngles.x = eulerAngles.x - 360f;
            }
            else
            {
                canonicalEulerAngles.x = eulerAngles.x;
            }

            if (eulerAngles.y < -180f)
            {
                canonicalEulerAngles.y = eulerAngles.y + 360f;
            }
            else if (eulerAngles.y > 180f)
            {
                canonicalEulerAngles.y = eulerAngles.y - 360f;
            }
            else
            {
                canonicalEulerAngles.y = eulerAngles.y;
            }

            if (eulerAngles.z < -180f)
            {
                canonicalEulerAngles.z = eulerAngles.z + 360f;
            }
            else if (eulerAngles.z > 180f)
            {
                canonicalEulerAngles.z = eulerAngles.z - 360f;
            }
            else
            {
                canonicalEulerAngles.z = eulerAngles.z;
            }

            return canonicalEulerAngles;
        }
    }
}
