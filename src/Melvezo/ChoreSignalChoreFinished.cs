namespace Melvezo
{
    /// <summary>
    /// Starts the chore if it is neither running nor done; triggered once it is done: run through,
    /// exited or cancelled.
    /// </summary>
    public class ChoreSignalChoreFinished : ChoreSignal
    {
        private readonly Chore chore;

        public ChoreSignalChoreFinished(Chore chore)
        {
            IsSharable = true;
            this.chore = chore;
            if (!chore.IsExecuting && !chore.IsDone)
                chore.Execute();
        }

        protected override void Poll()
        {
            if (chore.IsDone)
                Trigger();
        }
    }
}
