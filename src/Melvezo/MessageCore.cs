using System;

namespace Melvezo
{
    /// <summary>
    /// Root of every message, request and query: the routing filter and a flag word. The flag
    /// values go over the wire as Int32, so they must keep their numbers.
    /// </summary>
    public abstract class MessageCore
    {
        [Flags]
        public enum Flag
        {
            None = 0,
            Success = 1,
            ChannelClosed = 2,
        }

        public object Filter { get; set; }
        public Flag FlagValue { get; set; }

        protected bool GetFlag(Flag flag)
        {
            return (FlagValue & flag) != 0;
        }

        protected void SetFlag(Flag flag, bool on)
        {
            FlagValue = on ? (FlagValue | flag) : (FlagValue & ~flag);
        }
    }
}
