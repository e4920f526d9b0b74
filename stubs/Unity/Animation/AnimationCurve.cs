// Stand-in for the engine's animation curves (not the engine): the ease-in-out curve between two
// keys that this code builds, evaluated as the engine's flat-tangent keys give it.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial class AnimationCurve
    {
        // An empty curve (all zero) is 0 everywhere.
        [SerializeField] float timeStart, valueStart, timeEnd, valueEnd;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd };

        /// <summary>Smoothstep between the keys; held at the end values outside them.</summary>
        public float Evaluate(float time)
        {
            if (timeEnd <= timeStart) return valueStart;
            float u = Mathf.Clamp01((time - timeStart) / (timeEnd - timeStart));
            return valueStart + (valueEnd - valueStart) * u * u * (3f - 2f * u);
        }
    }
}

