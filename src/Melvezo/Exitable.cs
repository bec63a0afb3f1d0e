namespace Melvezo
{
    /// <summary>
    /// Instructions that do their work outside the yielding routine, so the work may end the routine's chore;
    /// otherwise the routine goes on.
    /// </summary>
    public static class Exitable
    {
        private class ActionInstruction : ExitableInstrution
        {
            private readonly System.Action action;

            public ActionInstruction(System.Action action)
            {
                this.action = action;
                CaptureStack();
            }

            public override void Execute()
            {
                action();
            }
        }

        public static ExitableInstrution Dispatch(MessageBase msg, object filter = null)
        {
            return new ActionInstruction(() => msg.Dispatch(filter));
        }

        public static ExitableInstrution Action(System.Action action)
        {
            return new ActionInstruction(action);
        }

        /// <summary>
        /// Lets an entity end its own chore and then clean itself up.
        /// </summary>
        public static ExitableInstrution Cleanup(EntityBase entity)
        {
            return new ActionInstruction(entity.Cleanup);
        }
    }
}
