using System;

namespace Melvezo
{
    /// <summary>
    /// Marks a request field that carries the reply.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReplyAttribute : Attribute
    {
    }
}
