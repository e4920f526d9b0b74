/*
 * Records a change made to several ParamFloat values at once, so it can be undone and redone. The
 * constructor stores the params along with their full paths. The two capture methods copy each
 * current value into begin and end arrays that run parallel to the params. DoInternal writes the
 * end values and UndoInternal the begin values. Both first look up, by its path, any param that is
 * null or disposed, and then skip any that still cannot be found. Both capture methods must run
 * before Do, Undo or ToString, since each of these reads the value arrays.
 */
using UltimateCore;
using UnityEngine;
using System.Collections.Generic;

namespace UltimateControl
{
    public class PhysicsRigMultipleParamFloatStateChange : StateChange
    {
        /// <summary>
        /// Matches paramFloats index for index, so a disposed param can be found again by path.
        /// </summary>
        protected string[] paramFloatPaths;
        protected ParamFloat[] paramFloats;
        protected float[] beginValues;
        protected float[] endValues;

        protected void ValidateParamFloats()
        {
            for (int i = 0; i < paramFloats.Length; i++)
            {
                // Only null or disposed entries are looked up again; live references are kept as
                // they are.
                if (paramFloats[i] == null || paramFloats[i].WasDisposed)
                {
                    paramFloats[i] = ControllablesSetContainer.FindControllableAtPath(paramFloatPaths[i]) as ParamFloat;
                    // The entry stays null after a failed lookup, and it will be looked up again
                    // on the next Do or Undo.
                    if (paramFloats[i] == null)
                    {
                        Debug.LogError("PhysicsRigMultipleParamFloatStateChange: ParamFloat not found at path " + paramFloatPaths[i]);
                    }
                }
            }
        }

        public PhysicsRigMultipleParamFloatStateChange(List<ParamFloat> floatParams)
        {
            paramFloats = floatParams.ToArray();
            paramFloatPaths = new string[paramFloats.Length];
            for (int i = 0; i < paramFloats.Length; i++)
            {
                paramFloatPaths[i] = paramFloats[i].FullPath;
            }
        }

        protected override void CaptureBeginStateInternal()
        {
            beginValues = new float[paramFloats.Length];
            for (int i = 0; i < paramFloats.Length; i++)
            {
                beginValues[i] = paramFloats[i].Value;
            }
        }

        protected override void CaptureEndStateInternal()
        {
            endValues = new float[paramFloats.Length];

            for (int i = 0; i < paramFloats.Length; i++)
            {
                endValues[i] = paramFloats[i].Value;
            }
        }

        public override string ToString()
        {
            string s = $"PhysicsRig Multiple ParamFloat State Change";
            for (int i = 0; i < paramFloats.Length; i++)
            {
                // This is an exact float comparison, so unchanged params are left out. For
                // example, 0.5 to 0.5 is not listed, while 0.5 to 2 appears as "0.5 -> 2.0".
                if (beginValues[i] != endValues[i])
                {
                    s += "\n  " + paramFloats[i].DisplayName + " " + beginValues[i].ToString("F1") + " -> " + endValues[i].ToString("F1");
                }
            }
            return s;
        }

        protected override void DoInternal()
        {
            ValidateParamFloats();
            for (int i = 0; i < paramFloats.Length; i++)
            {
                // Entries that are still null after validation are skipped, so the remaining
                // params still get their values.
                if (paramFloats[i] != null)
                    paramFloats[i].Value = endValues[i];
            }
        }

        protected override void UndoInternal()
        {
            ValidateParamFloats();
            for (int i = 0; i < paramFloats.Length; i++)
            {
                if (paramFloats[i] != null)
                    paramFloats[i].Value = beginValues[i];
            }
        }
    }
}
