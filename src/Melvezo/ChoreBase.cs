using System.Collections;

namespace Melvezo
{
    /// <summary>
    /// A chore written as a class: Start gives its routine, End is called when it ends.
    /// </summary>
    public abstract class ChoreBase : Chore
    {
        protected ChoreBase()
        {
            routine = Start;
            OnFinished += End;
        }

        public abstract IEnumerator Start();

        public virtual void End(Chore chore)
        {
        }
    }
}
