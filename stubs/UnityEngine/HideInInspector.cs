// Stands in for the Unity engine: UnityEngine.HideInInspector (an editor mark; no effect here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public sealed class HideInInspector : Attribute
    {
    }
}
