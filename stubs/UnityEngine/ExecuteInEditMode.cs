// Stands in for the Unity engine: UnityEngine.ExecuteInEditMode (an editor mark; no effect here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
