/*
 * A request with a success flag and a read-only ChannelClosed flag; ReplyResult sets Success
 * before replying, so the requester sees it.
 */
namespace Melvezo
{
    public abstract class SuccessRequestBase : RequestBase
    {
        public bool Success
        {
            get { return GetFlag(Flag.Success); }
            set { SetFlag(Flag.Success, value); }
        }

        public bool ChannelClosed
        {
            get { return GetFlag(Flag.ChannelClosed); }
        }

        public bool ReplyResult(bool success)
        {
            Success = success;
            return Reply();
        }
    }
}
