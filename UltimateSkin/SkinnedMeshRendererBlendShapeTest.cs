/*
 * Swings a weight between roughly 0 and 100 and writes it each frame to a range of blend shapes on
 * this object's SkinnedMeshRenderer.
 */
using UnityEngine;

namespace UltimateSkin
{
    public class SkinnedMeshRendererBlendShapeTest : MonoBehaviour
    {
        public int blendShapeStartIndexToTest;
        public int blendShapeStopIndexToTest;

        protected float lerpValue;
        protected float lerpTarget;

        protected SkinnedMeshRenderer smr;

        public void Update()
        {
            // The target flips only below 1 or above 90, so between those values the current
            // direction is kept.
            if (lerpValue < 1f)
            {
                lerpTarget = 100f;
            }
            else if (lerpValue > 90)
            {
                lerpTarget = 0;
            }

            lerpValue = Mathf.Lerp(lerpValue, lerpTarget, Time.deltaTime);

            if (smr != null)
            {
                // Both bounds are inclusive; if start exceeds stop, no weights are set.
                for (int i = blendShapeStartIndexToTest; i <= blendShapeStopIndexToTest; i++)
                {
                    smr.SetBlendShapeWeight(i, lerpValue);
                }
            }
        }

        public void Start()
        {
            smr = GetComponent<SkinnedMeshRenderer>();
        }
    }
}
