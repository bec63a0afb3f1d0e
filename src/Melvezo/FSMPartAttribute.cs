using System;

namespace Melvezo
{
    /// <summary>
    /// Marks a field holding an FSM part, whose state methods join those of the context.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FSMPartAttribute : Attribute
    {
    }
}
