/*
 * Pushes a rigidbody back and forth by applying a force and torque that are local to the body and
 * whose sign flips every half cycle. Each physics step advances a phase timer and switches phase
 * once half of cycleTime has passed. It then eases currentFactor toward the phase target of +1, or
 * of -1 or 0 in reverse, and applies force and torque scaled by that factor.
 */
using UnityEngine;

namespace SOLVEREN
{
    public class CycleForce : MonoBehaviour
    {
        public Rigidbody applyToRigidbody;

        public float cycleTime = 1f;
        public float quickness = 1f;
        public float forceFactor = 1f;
        public float torqueFactor = 1f;
        public Vector3 force;
        public Vector3 torque;
        public bool applyOnReverse = true;

        /// <summary>
        /// Phase target: +1 in the forward phase, and -1 in the reverse phase, or 0 there when
        /// applyOnReverse is off.
        /// </summary>
        protected float currentTarget = 1f;
        protected bool isReversing = false;
        protected float currentTime = 0f;
        protected float currentFactor = 0f;

        public float CurrentFactor
        {
            get
            {
                return currentFactor;
            }
        }

        protected void FixedUpdate()
        {
            // The phase timer does not advance either, so the cycle resumes where it stopped once
            // a non-kinematic body is present.
            if (applyToRigidbody == null || applyToRigidbody.isKinematic)
            {
                return;
            }

            currentTime += Time.fixedDeltaTime;

            // Each phase lasts half of cycleTime; with cycleTime 1 the push changes direction
            // every 0.5 s.
            float half = cycleTime * 0.5f;

            if (isReversing)
            {
                if (currentTime > half)
                {
                    currentTime = 0f;
                    isReversing = false;
                    currentTarget = 1f;
                }
            }
            else
            {
                if (currentTime > half)
                {
                    currentTime = 0f;
                    isReversing = true;
                    if (applyOnReverse)
                    {
                        currentTarget = -1f;
                    }
                    else
                    {
                        currentTarget = 0f;
                    }
                }
            }

            // A zero target cuts the factor at once and applies nothing, so the next forward phase
            // eases up from zero.
            if(currentTarget == 0f)
            {
                currentFactor = 0f;
                return;
            }

            // Lerp step t = quickness*2*dt/half; with quickness 1, cycleTime 1 and dt 0.02, t =
            // 0.08, so the factor closes 8% of its remaining gap each step. When t reaches 1 or
            // more the lerp clamps and the factor jumps to the target.
            currentFactor = Mathf.Lerp(currentFactor, currentTarget, quickness * 2f * Time.fixedDeltaTime / half);

            // Converts the local vectors to world space so the push turns with the body.
            Vector3 f = applyToRigidbody.transform.TransformDirection(force);
            Vector3 t = applyToRigidbody.transform.TransformDirection(torque);
            applyToRigidbody.AddForce(f * currentFactor * forceFactor, ForceMode.Force);
            applyToRigidbody.AddTorque(t * currentFactor * torqueFactor, ForceMode.Force);
        }
    }
}
