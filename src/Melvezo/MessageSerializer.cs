namespace Melvezo
{
    /// <summary>
    /// Serialiser of messages for the channel layer. No channel is opened (see ChannelMaster);
    /// requests to the server are serialised by SSEModule through MTSerializeRoutine.
    /// </summary>
    public class MessageSerializer
    {
        public void Initialize()
        {
        }

        public void Cleanup()
        {
        }
    }
}
