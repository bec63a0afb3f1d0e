/*
 * Static accessors find the depot through Cord.Current, so a routine yielding Exit gets its own
 * world's instance rather than a new object per yield.
 */
namespace Melvezo
{
    /// <summary>
    /// The shared instructions of one GameSystem or Cord; the static accessors give those of the
    /// current thread's world.
    /// </summary>
    public class ChoreInstructionDepot
    {
        /// <summary>
        /// Carries only its type; Exit and ExitAllChain need no further data, so both use this
        /// class.
        /// </summary>
        private class Plain : ChoreInstruction
        {
            public Plain(ChoreInstructionType type) : base(type) {}
        }

        private readonly ChoreInstruction exit = new Plain(ChoreInstructionType.Exit);
        private readonly ChoreInstruction exitAllChain = new Plain(ChoreInstructionType.ExitAllChain);
        private readonly ExitAndContinueInstrution exitAndContinue = new ExitAndContinueInstrution();

        /// <summary>
        /// Looked up again on each read, so the result follows whichever thread reads it.
        /// </summary>
        public static ChoreInstruction Exit
        {
            get { return Cord.Current.GetChoreInstuctionDepot().exit; }
        }

        public static ChoreInstruction ExitAllChain
        {
            get { return Cord.Current.GetChoreInstuctionDepot().exitAllChain; }
        }

        public static ExitAndContinueInstrution ExitAndContinue
        {
            get { return Cord.Current.GetChoreInstuctionDepot().exitAndContinue; }
        }
    }
}
