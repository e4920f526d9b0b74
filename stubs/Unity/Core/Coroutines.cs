// Stand-in for the Unity engine (not the engine): coroutine handles and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the yield instructions the player loop understands.</summary>
    public partial class YieldInstruction { }

    /// <summary>A running coroutine: a stack of routines (nested ones on top) and what it waits for.</summary>
    public sealed partial class Coroutine : YieldInstruction
    {
        internal enum Wait { None, Frame, Seconds, EndOfFrame, FixedUpdate, Coroutine }

        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Wait wait;
        internal int frame;
        internal long fixedStep;
        internal double until;
        internal Coroutine waitingOn;
        internal bool done;

        internal Coroutine() { }
    }

    /// <summary>Waits the given scaled seconds (at least one frame).</summary>
    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Waits for the end of the frame, after LateUpdate.</summary>
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Waits for the next FixedUpdate step.</summary>
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>A yield instruction that waits while <see cref="keepWaiting"/> is true, checked once a frame.</summary>
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>Waits the given unscaled seconds.</summary>
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.unscaledD + waitTime;
                if (Time.unscaledD + 1e-9 < until) return true;
                until = -1;
                return false;
            }
        }
    }

    /// <summary>Waits until the predicate is true.</summary>
    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    /// <summary>Waits while the predicate is true.</summary>
    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
}
