// Stand-in for the Unity engine (not the engine): coroutine handles and yield instructions.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the yield instructions the player loop understands.</summary>
    public partial class YieldInstruction { }

    /// <summary>A running coroutine: a stack of routines (nested ones on top) and what it waits for.</summary>
    public sealed partial class Coroutine : YieldInstruction
    {
        internal enum Wait { None, Frame, Coroutine }

        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Wait wait;
        internal int frame;
        internal Coroutine waitingOn;
        internal bool done;

        internal Coroutine() { }
    }
}
