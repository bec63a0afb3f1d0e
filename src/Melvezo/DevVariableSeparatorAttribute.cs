using System;

namespace Melvezo
{
    /// <summary>
    /// Starts a new section of the dev panel at this field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DevVariableSeparatorAttribute : Attribute
    {
    }
}
