using System;

namespace Melvezo
{
    /// <summary>
    /// Marks a handler that receives every reply to requests of its parameter's type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ReplyHandlerAttribute : HandlerAttribute
    {
    }
}
