namespace Melvezo
{
    /// <summary>
    /// Yielded by a chore routine to tell the scheduler how to end it.
    /// </summary>
    public abstract class ChoreInstruction
    {
        public ChoreInstructionType Type { get; private set; }

        protected ChoreInstruction(ChoreInstructionType type)
        {
            Type = type;
        }
    }
}
