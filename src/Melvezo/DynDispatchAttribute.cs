using System;
using JetBrains.Annotations;

namespace Melvezo
{
    /// <summary>
    /// Marks a method that DynDispatcher may pick by name and argument types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [MeansImplicitUse]
    public class DynDispatchAttribute : Attribute
    {
    }
}
