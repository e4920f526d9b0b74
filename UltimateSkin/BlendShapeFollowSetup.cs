/*
 * Wires BlendShapeFollow components by GameObject name. RunSetup searches under this transform for
 * the source object and for each target named in followTos. It gives every target a
 * BlendShapeFollow, reusing one if present, and sets its source renderer, target renderer and both
 * name prefixes. A missing source stops the whole run, while a missing target is logged and
 * skipped.
 */
using UnityEngine;

namespace UltimateSkin
{

    public class BlendShapeFollowSetup : MonoBehaviour
    {
        public string followFromGameObjectName;
        public string followFromBlendShapePrefix;

        [System.Serializable]
        public class FollowTo
        {
            public string followToGameObjectName;
            public string followToBlendShapePrefix;
        }

        public FollowTo[] followTos;

        /// <summary>
        /// Pre-order depth-first search that checks t itself before its children. It returns the
        /// first exact, case-sensitive name match, or null if none is found.
        /// </summary>
        Transform FindInHierarchy(Transform t, string gameObjectName)
        {
            if (t.name == gameObjectName)
            {
                return t;
            }
            foreach (Transform child in t)
            {
                Transform tc = FindInHierarchy(child, gameObjectName);
                if (tc != null)
                {
                    return tc;
                }
            }
            return null;
        }

        public void RunSetup()
        {
            Transform transformFollowFrom = FindInHierarchy(this.transform, followFromGameObjectName);
            if (transformFollowFrom != null)
            {
                // followTos must be non-null, since foreach over a null array throws.
                foreach (var followTo in followTos)
                {
                    Transform transformFollowTo = FindInHierarchy(this.transform, followTo.followToGameObjectName);
                    if (transformFollowTo != null)
                    {
                        BlendShapeFollow blendShapeFollow = transformFollowTo.GetComponent<BlendShapeFollow>();
                        // Reusing an existing component means repeated runs update it instead of
                        // stacking duplicates.
                        if (blendShapeFollow == null)
                        {
                            blendShapeFollow = transformFollowTo.gameObject.AddComponent<BlendShapeFollow>();
                        }
                        // GetComponent returns null when the object has no
                        // UltimateSkinnedMeshRenderer, and BlendShapeFollow then builds no pairs.
                        blendShapeFollow.followFrom = transformFollowFrom.GetComponent<UltimateSkinnedMeshRenderer>();
                        blendShapeFollow.followFromBlendShapePrefix = followFromBlendShapePrefix;
                        blendShapeFollow.followTo = transformFollowTo.GetComponent<UltimateSkinnedMeshRenderer>();
                        blendShapeFollow.followToBlendShapePrefix = followTo.followToBlendShapePrefix;
                    }
                    else
                    {
                        // Only this entry is skipped; the loop goes on to the remaining targets.
                        Debug.LogError("Could not find follow to game object " + followTo.followToGameObjectName);
                    }
                }
            }
            else
            {
                Debug.LogError("Could not find follow from game object " + followFromGameObjectName);
            }
        }
    }
}
