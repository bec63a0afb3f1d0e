using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Runs a value-returning routine inside a chore: its waits are passed on to the scheduler,
    /// and it ends when the routine returns, keeping the Value.
    /// </summary>
    public class ChoreReturnEnumerator<T> : IEnumerator
    {
        private readonly IEnumerator<ChoreReturn<T>> routine;
        private object current;

        public T Value { get; private set; }

        public ChoreReturnEnumerator(IEnumerator<ChoreReturn<T>> routine)
        {
            this.routine = routine;
        }

        public object Current
        {
            get { return current; }
        }

        public bool MoveNext()
        {
            current = null;
            if (!routine.MoveNext())
                return false;

            ChoreReturn<T> step = routine.Current;
            if (step.IsReturn)
            {
                Value = step.Value;
                return false;
            }
            current = step.Instruction;
            return true;
        }

        public void Reset()
        {
            routine.Reset();
        }
    }
}
