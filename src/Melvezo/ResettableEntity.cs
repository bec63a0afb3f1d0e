/*
 * Four abstract bases give EntityBase a Setup that takes zero to three arguments, and every one
 * follows the same sequence. It calls BeginSetup, then the subclass's OnSetup with the same
 * arguments, then EndSetup or RevokeSetup, chosen by OnSetup's result. Subclasses implement only
 * OnSetup, and the public Setup fixes the order.
 */
namespace Melvezo
{
    /// <summary>
    /// Entity whose Setup may be called again: an initialised entity is cleaned up first. A failed
    /// OnSetup is rolled back and Setup returns false.
    /// </summary>
    public abstract class ResettableEntity : EntityBase, IResettableEntity
    {
        protected abstract bool OnSetup();

        public bool Setup()
        {
            BeginSetup();
            // OnSetup's bool picks exactly one finishing call. That call's own return value
            // becomes Setup's, so the caller gets EndSetup's or RevokeSetup's result rather than
            // OnSetup's.
            return OnSetup() ? EndSetup() : RevokeSetup();
        }
    }

    public abstract class ResettableEntity<T1> : EntityBase, IResettableEntity<T1>
    {
        protected abstract bool OnSetup(T1 arg1);

        public bool Setup(T1 arg1)
        {
            BeginSetup();
            // This follows the same sequence as the parameterless Setup. The arguments go only to
            // OnSetup, not to the begin or finish steps.
            return OnSetup(arg1) ? EndSetup() : RevokeSetup();
        }
    }

    public abstract class ResettableEntity<T1, T2> : EntityBase, IResettableEntity<T1, T2>
    {
        protected abstract bool OnSetup(T1 arg1, T2 arg2);

        public bool Setup(T1 arg1, T2 arg2)
        {
            BeginSetup();
            return OnSetup(arg1, arg2) ? EndSetup() : RevokeSetup();
        }
    }

    public abstract class ResettableEntity<T1, T2, T3> : EntityBase, IResettableEntity<T1, T2, T3>
    {
        protected abstract bool OnSetup(T1 arg1, T2 arg2, T3 arg3);

        public bool Setup(T1 arg1, T2 arg2, T3 arg3)
        {
            BeginSetup();
            return OnSetup(arg1, arg2, arg3) ? EndSetup() : RevokeSetup();
        }
    }
}
