namespace Melvezo
{
    /// <summary>
    /// GameSystem's executor for work not tied to a Cord. Nothing in the program hands it work, so
    /// it holds nothing to start or wait for.
    /// </summary>
    public class SharedExecution
    {
        public void Initialize()
        {
        }

        public void Cleanup(float waitSeconds)
        {
        }
    }
}
