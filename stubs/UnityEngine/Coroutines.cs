// Stands in for the Unity engine: the scheduler that runs MonoBehaviour coroutines on the frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        /// <summary>
        /// Start itself does not check that the owner is active, and steps the routine to its first
        /// yield at once; Unity's StartCoroutine on an inactive object logs an error and starts
        /// nothing. An inactive owner's coroutine is only dropped at the next Run.
        /// </summary>
        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        public static void Stop(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (var c in running)
                if (c.owner == owner && (c == co || (routine != null && c.stack.Contains(routine))))
                    c.done = true;
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in running)
                if (ReferenceEquals(c.owner, owner))
                    c.done = true;
        }

        /// <summary>Resumes the coroutines that are ready: after Update, or at the end of the frame.</summary>
        public static void Run(bool endOfFrame)
        {
            foreach (var co in running.ToArray())
            {
                if (co.done || endOfFrame != co.waiting is WaitForEndOfFrame)
                    continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                if (Ready(co))
                    Step(co);
            }
            running.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waiting)
            {
                case WaitForSeconds _:
                    return Time.time >= co.resumeAt;
                case Coroutine other:
                    return other.done;
                case AsyncOperation op:
                    return op.isDone;
                case WaitForEndOfFrame _:
                    return true;
                default:
                    return Time.frameCount > co.stepFrame;
            }
        }

        static void Step(Coroutine co)
        {
            co.waiting = null;
            co.stepFrame = Time.frameCount;
            while (co.stack.Count > 0)
            {
                var e = co.stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                var y = e.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds w)
                    co.resumeAt = Time.time + w.seconds;
                co.waiting = y;
                return;
            }
            co.done = true;
        }
    }
}
