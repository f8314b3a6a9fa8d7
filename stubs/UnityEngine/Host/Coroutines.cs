// Part of the Unity engine stand-in: runs coroutines (yield null, WaitForSeconds, nested routines,
// Coroutine, AsyncOperation and CustomYieldInstruction) once a frame after Update.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Host
{
    static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() { running.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            var co = new Coroutine { owner = owner, method = method };
            co.stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, string method) { Remove(c => c.owner == (object)owner && c.method == method); }
        internal static void Stop(MonoBehaviour owner, IEnumerator routine) { Remove(c => c.owner == (object)owner && c.stack.Count > 0 && c.Bottom == routine); }
        internal static void Stop(Coroutine co) { Remove(c => c == co); }
        internal static void StopAll(MonoBehaviour owner) { Remove(c => c.owner == (object)owner); }

        static void Remove(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in running.ToArray())
                if (match(c))
                {
                    c.done = true;
                    running.Remove(c);
                }
        }

        internal static void Run()
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done || co.frame == Time.frameCount)
                    continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    running.Remove(co);
                    continue;
                }
                if (Ready(co.waitFor))
                    Step(co);
            }
        }

        static bool Ready(object wait)
        {
            switch (wait)
            {
                case WaitForSeconds w: return Time.time >= w.until;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                // Any other yielded object, such as WaitForEndOfFrame or WaitForFixedUpdate, only
                // waits one frame and resumes in the next Run after Update. Unity resumes those
                // after rendering or after FixedUpdate.
                default: return true;
            }
        }

        static void Step(Coroutine co)
        {
            co.frame = Time.frameCount;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                    co.stack.Clear();
                    co.stack.Push(top);
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        running.Remove(co);
                        // As in Unity, a coroutine waiting on this one goes on in the same frame.
                        foreach (Coroutine waiting in running.ToArray())
                            if (waiting.waitFor == co && waiting.frame != Time.frameCount)
                                Step(waiting);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is WaitForSeconds w)
                    w.until = Time.time + w.seconds;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (current is CustomYieldInstruction custom)
                {
                    co.stack.Push(custom);
                    co.waitFor = null;
                    return;
                }
                co.waitFor = current;
                if (current is Coroutine c && c.done || current is AsyncOperation op && op.isDone)
                    continue;
                return;
            }
        }
    }
}
