/*
 * Base for Exitable instructions: subclasses implement Execute, and CaptureStack calls compile
 * away without SUF_DEBUG.
 */
using System.Diagnostics;

namespace Melvezo
{
    public abstract class ExitableInstrution : ChoreInstruction
    {
        public abstract void Execute();

        protected ExitableInstrution() : base(ChoreInstructionType.Exitable) {}

        [Conditional("SUF_DEBUG")]
        protected void CaptureStack()
        {
        }
    }
}
