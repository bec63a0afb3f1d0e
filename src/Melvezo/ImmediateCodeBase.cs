/*
 * Base class with empty Run and Cleanup hooks to override; CancelChoresFromPreviousAssembly is
 * false unless overridden.
 */
namespace Melvezo
{
    public abstract class ImmediateCodeBase
    {
        public virtual bool CancelChoresFromPreviousAssembly
        {
            get { return false; }
        }

        public virtual void Run()
        {
        }

        public virtual void Cleanup()
        {
        }
    }
}
