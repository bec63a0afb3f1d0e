using System;

namespace Melvezo
{
    /// <summary>
    /// Marks the handler that takes a request; it answers with Reply().
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RequestHandlerAttribute : HandlerAttribute
    {
        public RequestHandlerAttribute()
        {
        }

        public RequestHandlerAttribute(ChoreScheme scheme) : base(scheme)
        {
        }

        public RequestHandlerAttribute(object filter) : base(filter)
        {
        }
    }
}
