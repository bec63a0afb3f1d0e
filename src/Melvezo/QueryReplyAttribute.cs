using System;

namespace Melvezo
{
    /// <summary>
    /// Marks a query field that carries the answer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class QueryReplyAttribute : Attribute
    {
    }
}
