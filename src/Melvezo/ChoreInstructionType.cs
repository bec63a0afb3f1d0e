namespace Melvezo
{
    /// <summary>
    /// What the scheduler does with a yielded ChoreInstruction.
    /// </summary>
    public enum ChoreInstructionType
    {
        /// <summary>Ends the yielding routine; its caller goes on.</summary>
        Exit,
        /// <summary>Ends the whole chain of nested routines, and so the chore.</summary>
        ExitAllChain,
        /// <summary>Ends the chain and runs another routine in its place.</summary>
        ExitAndContinue,
        /// <summary>Runs the instruction outside the routine; the routine goes on unless that ended its chore.</summary>
        Exitable,
    }
}
