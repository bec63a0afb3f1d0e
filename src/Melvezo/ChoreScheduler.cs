using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Steps the running chores of one GameSystem or Cord: once a frame in Update, and at
    /// OnDisplaying those that wait for the display.
    /// </summary>
    public class ChoreScheduler
    {
        private readonly List<Chore> chores = new List<Chore>();
        private readonly List<WaitFor.DisplaySignal> displaying = new List<WaitFor.DisplaySignal>();

        internal int Frame { get; private set; }

        public void Initialize()
        {
            Frame = 0;
        }

        /// <summary>
        /// Cancels every chore.
        /// </summary>
        public void Cleanup()
        {
            foreach (Chore chore in chores.ToArray())
                chore.Cancel();
            chores.Clear();
            displaying.Clear();
        }

        /// <summary>
        /// A new frame begins: chores that waited for a frame may go on.
        /// </summary>
        public void PreUpdate()
        {
            Frame++;
        }

        public void Update()
        {
            StepAll(null);
        }

        /// <summary>
        /// No chore waits for the fixed step.
        /// </summary>
        public void FixedUpdate()
        {
        }

        public void EndFrame()
        {
        }

        /// <summary>
        /// Releases the WaitFor.OnDisplaying signals and runs their chores on.
        /// </summary>
        public void OnDisplaying()
        {
            if (displaying.Count == 0)
                return;
            var signals = displaying.ToArray();
            displaying.Clear();
            foreach (var signal in signals)
                signal.Release();
            foreach (var signal in signals)
                StepAll(signal);
        }

        /// <summary>
        /// A Cord's pass: a frame with all its phases at once.
        /// </summary>
        public void Service()
        {
            PreUpdate();
            Update();
            OnDisplaying();
        }

        internal void Add(Chore chore)
        {
            if (!chores.Contains(chore))
                chores.Add(chore);
        }

        internal void Remove(Chore chore)
        {
            chores.Remove(chore);
        }

        internal void AddDisplaying(WaitFor.DisplaySignal signal)
        {
            displaying.Add(signal);
        }

        private void StepAll(ChoreSignal signal)
        {
            foreach (Chore chore in chores.ToArray())
            {
                if (signal == null || chore.IsWaitingFor(signal))
                    chore.Step();
            }
        }
    }
}
