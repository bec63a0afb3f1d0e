using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// A coroutine run by the ChoreScheduler of the world it was made in. Execute runs it to its
    /// first yield at once; the scheduler steps it on from there, once a frame.
    /// </summary>
    public class Chore
    {
        /// <summary>
        /// Fires on every end: run through, exited or cancelled.
        /// </summary>
        public event Action<Chore> OnFinished;

        public bool IsExecuting { get; private set; }

        public bool IsDone { get; private set; }

        protected Func<IEnumerator> routine;

        private readonly ChoreScheduler scheduler;
        private readonly List<IEnumerator> chain = new List<IEnumerator>();
        private ChoreSignal waiting;
        private bool suspended;
        private int run;
        private int resumeFrame;
        private bool topFresh;

        protected Chore()
        {
            scheduler = Cord.Current.GetChoreScheduler();
        }

        private Chore(Func<IEnumerator> routine) : this()
        {
            this.routine = routine;
        }

        public static Chore Create(Func<IEnumerator> method)
        {
            return new Chore(method);
        }

        public static Chore Create(IEnumerator enumerator)
        {
            return new Chore(() => enumerator);
        }

        public static Chore Create<T1>(Func<T1, IEnumerator> method, T1 arg1)
        {
            return new Chore(() => method(arg1));
        }

        public static Chore Create<T1, T2>(Func<T1, T2, IEnumerator> method, T1 arg1, T2 arg2)
        {
            return new Chore(() => method(arg1, arg2));
        }

        public static Chore Create<T1, T2, T3>(Func<T1, T2, T3, IEnumerator> method, T1 arg1, T2 arg2, T3 arg3)
        {
            return new Chore(() => method(arg1, arg2, arg3));
        }

        public static Chore Execute(Func<IEnumerator> method)
        {
            return Create(method).Launch();
        }

        public static Chore Execute(IEnumerator enumerator)
        {
            return Create(enumerator).Launch();
        }

        public static Chore Execute<T1>(Func<T1, IEnumerator> method, T1 arg1)
        {
            return Create(method, arg1).Launch();
        }

        public static Chore Execute<T1, T2>(Func<T1, T2, IEnumerator> method, T1 arg1, T2 arg2)
        {
            return Create(method, arg1, arg2).Launch();
        }

        public static Chore Execute<T1, T2, T3>(Func<T1, T2, T3, IEnumerator> method, T1 arg1, T2 arg2, T3 arg3)
        {
            return Create(method, arg1, arg2, arg3).Launch();
        }

        /// <summary>
        /// Starts the chore from the beginning; a running chore goes on as it is, and one suspended
        /// by WaitFor.Resume goes on from where it stopped.
        /// </summary>
        public void Execute()
        {
            if (IsExecuting)
                return;

            if (!suspended)
            {
                chain.Clear();
                chain.Add(routine());
            }
            suspended = false;
            IsExecuting = true;
            IsDone = false;
            resumeFrame = 0;
            topFresh = false;
            run++;
            scheduler.Add(this);
            Step();
        }

        /// <summary>
        /// Stops the chore; OnFinished fires if it was running.
        /// </summary>
        public void Cancel()
        {
            if (IsExecuting || suspended)
                Finish();
        }

        /// <summary>
        /// Stops the chore without finishing it, so that Execute starts it anew.
        /// </summary>
        public void Reset()
        {
            Stop();
            IsDone = false;
        }

        private Chore Launch()
        {
            Execute();
            return this;
        }

        private void Stop()
        {
            if (waiting != null && !waiting.IsSharable)
                waiting.Cancel();
            waiting = null;
            chain.Clear();
            suspended = false;
            IsExecuting = false;
            run++;
            scheduler.Remove(this);
        }

        private void Finish()
        {
            Stop();
            IsDone = true;
            if (OnFinished != null)
                OnFinished(this);
        }

        internal bool IsWaitingFor(ChoreSignal signal)
        {
            return waiting == signal;
        }

        /// <summary>
        /// Runs the chore on until it waits for a frame or a signal, or ends.
        /// </summary>
        internal void Step()
        {
            int current = run;
            while (IsExecuting && current == run)
            {
                if (waiting != null)
                {
                    if (!waiting.IsTriggered)
                        return;
                    waiting = null;
                }
                else if (scheduler.Frame < resumeFrame)
                {
                    return;
                }

                if (chain.Count == 0)
                {
                    Finish();
                    return;
                }

                IEnumerator top = chain[chain.Count - 1];
                try
                {
                    bool moved = top.MoveNext();
                    if (!IsExecuting || current != run)
                    {
                        // The routine ended its own chore (a state switch) and yielded an Exitable: its work is still done.
                        if (moved && top.Current is ExitableInstrution exitable)
                            exitable.Execute();
                        return;
                    }
                    if (!moved)
                    {
                        chain.RemoveAt(chain.Count - 1);
                        // As in the engine, a nested enumerator that ends at once still takes a frame.
                        if (topFresh && chain.Count > 0)
                            resumeFrame = scheduler.Frame + 1;
                        topFresh = false;
                    }
                    else
                    {
                        topFresh = false;
                        Take(top.Current);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    if (current == run)
                        Finish();
                    return;
                }
            }
        }

        private void Take(object yielded)
        {
            var instruction = yielded as ChoreInstruction;
            if (instruction != null)
            {
                switch (instruction.Type)
                {
                    case ChoreInstructionType.ExitAllChain:
                        chain.Clear();
                        break;
                    case ChoreInstructionType.ExitAndContinue:
                        chain.Clear();
                        chain.Add(((ExitAndContinueInstrution)instruction).Enumerator);
                        break;
                    case ChoreInstructionType.Exitable:
                        // Runs outside the routine, which goes on after it unless the work ended the chore.
                        ((ExitableInstrution)instruction).Execute();
                        break;
                    default:
                        chain.RemoveAt(chain.Count - 1);
                        break;
                }
                return;
            }

            var chore = yielded as Chore;
            if (chore != null)
                yielded = new ChoreSignalChoreFinished(chore);

            var signal = yielded as ChoreSignal;
            if (signal is WaitFor.ResumeSignal)
            {
                suspended = true;
                IsExecuting = false;
                run++;
                scheduler.Remove(this);
            }
            else if (signal != null)
            {
                waiting = signal;
            }
            else if (yielded is IEnumerator)
            {
                chain.Add((IEnumerator)yielded);
                topFresh = true;
            }
            else
            {
                resumeFrame = scheduler.Frame + 1;
            }
        }
    }
}
