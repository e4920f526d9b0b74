using UnityEngine;

namespace UltimateSkin
{
    /// <summary>
    /// A MonoBehaviour - UltimateBlendShape tester.
    /// </summary>
    public class UltimateBlendShapeTester : MonoBehaviour
    {
        /// <summary>
        /// The targeted SkinnedMeshRenderer.
        /// </summary>
        public UltimateSkinnedMeshRenderer ultimateSkinnedMeshRenderer;
        /// <summary>
        /// The Uid of the blend shape to test.
        /// </summary>
        public string blendShapeUid;
        /// <summary>
        /// The blend shape lower limit.
        /// </summary>
        public float blendShapeValueLow;
        /// <summary>
        /// The blend shape upper limit.
        /// </summary>
        public float blendShapeValueHigh = 1;
        /// <summary>
        /// The lerp between low and high time.
        /// </summary>
        public float transitionTime = 4;
        /// <summary>
        /// The transition animation curve.
        /// </summary>
        public AnimationCurve animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        // The current UltimateBlendShape instance.
        protected UltimateBlendShape blendShape;
        // The current value of the blend shape.
        protected float currentValue;
        // The current "animation" time.
        protected float testCurrentTime;
        // If the current test is in reverse order, or standard order(0 >> 1) etc.
        protected bool testBackward;

        /// <summary>
        /// The lookup runs on every frame where no blend shape is held, so a missing uid is retried
        /// each frame. Values only start changing on the frame after a successful lookup.
        /// </summary>
        void Update()
        {
            // If there is a connected blend shape.
            if (blendShape != null)
            {
                // Increment current Time.
                testCurrentTime += Time.deltaTime;

                // Reset Current Time, and reverse bool if the Time is bigger than the transition time.
                if (testCurrentTime > transitionTime)
                {
                    // Resetting to 0 instead of subtracting transitionTime drops that frame's
                    // overshoot. Afterwards testCurrentTime / transitionTime stays within 0 to 1
                    // while transitionTime is positive.
                    testCurrentTime = 0;
                    testBackward = !testBackward;
                }

                // Evaluate the transition between values.
                float lerpValue;

                // If the test is in a backward orientation, evaluate backwards.
                if (testBackward)
                {
                    // Swapping the ends makes the backward pass start where the forward pass
                    // stopped, so the value does not jump at the flip as long as the curve runs
                    // from 0 to 1.
                    lerpValue = Mathf.Lerp(blendShapeValueHigh, blendShapeValueLow, animationCurve.Evaluate(testCurrentTime / transitionTime));
                }
                // If the test is in a forward orientation, evaluate forwards.
                else
                {
                    // Example with the defaults: at testCurrentTime 1 of 4, the EaseInOut curve at
                    // 0.25 gives 0.15625, so the value is 0.15625 between 0 and 1.
                    lerpValue = Mathf.Lerp(blendShapeValueLow, blendShapeValueHigh, animationCurve.Evaluate(testCurrentTime / transitionTime));
                }

                // Set the final value.
                blendShape.SetValue = lerpValue;

            }
            // If there is not a connected blend shape, but there is a connected SkinnedMeshRenderer component.
            else if (ultimateSkinnedMeshRenderer != null)
            {
                // Get the desired BlendShape.
                blendShape = ultimateSkinnedMeshRenderer.GetBlendShape(blendShapeUid);
            }
        }
    }
}
