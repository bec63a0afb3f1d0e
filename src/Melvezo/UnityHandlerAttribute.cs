using System;
using JetBrains.Annotations;

namespace Melvezo
{
    /// <summary>
    /// Marks a method that the engine calls by name (OnEnable, OnPreCull…).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [MeansImplicitUse]
    public class UnityHandlerAttribute : Attribute
    {
    }
}
