using System;

namespace Melvezo
{
    /// <summary>
    /// The variable's value is kept in the local prefs and restored when the groups register.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DevVariableBindAttribute : Attribute
    {
    }
}
