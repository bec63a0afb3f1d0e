namespace Melvezo
{
    /// <summary>
    /// The network channels of a GameSystem or Cord. The program opens none here (the server is
    /// reached through SSEModule), so there is nothing to service.
    /// </summary>
    public class ChannelMaster
    {
        public void Initialize()
        {
        }

        public void Update()
        {
        }

        public void Cleanup()
        {
        }
    }
}
