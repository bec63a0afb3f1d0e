namespace Melvezo
{
    /// <summary>
    /// Triggered once the chore is done: run through, exited or cancelled.
    /// </summary>
    public class ChoreSignalChoreFinished : ChoreSignal
    {
        private readonly Chore chore;

        public ChoreSignalChoreFinished(Chore chore)
        {
            IsSharable = true;
            this.chore = chore;
        }

        protected override void Poll()
        {
            if (chore.IsDone)
                Trigger();
        }
    }
}
