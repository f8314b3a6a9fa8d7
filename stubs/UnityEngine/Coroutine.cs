// Stand-in for Unity's coroutine and yield types (UnityEngine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal string method;
        internal object waitFor;
        internal bool done;
        internal int frame = -1;

        internal IEnumerator Bottom { get { return stack.ToArray()[stack.Count - 1]; } }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Reads 0.9 until done, then 1; Unity's progress climbs from 0 as the operation loads.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0.9f; } }
    }
}
