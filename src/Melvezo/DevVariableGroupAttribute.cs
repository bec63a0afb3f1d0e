using System;

namespace Melvezo
{
    /// <summary>
    /// Marks a static class whose static fields are dev variables, named "Class.Field".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DevVariableGroupAttribute : Attribute
    {
    }
}
