namespace Channel
{
    /// <summary>
    /// Buffers for the channel layer. No channel is opened (see ChannelMaster), so it holds none.
    /// </summary>
    public class PacketPool
    {
        public PacketPool(int capacity)
        {
        }

        public void Clear()
        {
        }
    }
}
