using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Routines that return a value: they are IEnumerator&lt;ChoreReturn&lt;T&gt;&gt;, yield
    /// Control(x) to wait on x and Return(value) (or the value itself) to end, and are run with Call.
    /// </summary>
    public static class ChoreReturn
    {
        /// <summary>
        /// A yielded wait, convertible to any ChoreReturn&lt;T&gt;.
        /// </summary>
        public sealed class Yield
        {
            internal readonly object Instruction;

            internal Yield(object instruction)
            {
                Instruction = instruction;
            }
        }

        public static ChoreReturnEnumerator<T> Call<T>(IEnumerator<ChoreReturn<T>> routine)
        {
            return new ChoreReturnEnumerator<T>(routine);
        }

        public static Yield Control(object yieldable)
        {
            return new Yield(yieldable);
        }

        public static ChoreReturn<T> Return<T>(T value)
        {
            return value;
        }
    }

    /// <summary>
    /// One step of a routine that returns T: a wait, or the returned value.
    /// </summary>
    public struct ChoreReturn<T>
    {
        internal readonly bool IsReturn;
        internal readonly T Value;
        internal readonly object Instruction;

        private ChoreReturn(bool isReturn, T value, object instruction)
        {
            IsReturn = isReturn;
            Value = value;
            Instruction = instruction;
        }

        public static implicit operator ChoreReturn<T>(T value)
        {
            return new ChoreReturn<T>(true, value, null);
        }

        public static implicit operator ChoreReturn<T>(ChoreReturn.Yield yield)
        {
            return new ChoreReturn<T>(false, default(T), yield.Instruction);
        }

        public static implicit operator ChoreReturn<T>(ChoreSignal signal)
        {
            return new ChoreReturn<T>(false, default(T), signal);
        }
    }
}
