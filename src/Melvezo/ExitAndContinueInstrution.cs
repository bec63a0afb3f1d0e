using System.Collections;

namespace Melvezo
{
    /// <summary>
    /// Ends the chain of the chore and goes on with Enumerator.
    /// </summary>
    public class ExitAndContinueInstrution : ChoreInstruction
    {
        public IEnumerator Enumerator;

        public ExitAndContinueInstrution() : base(ChoreInstructionType.ExitAndContinue) {}
    }
}
