// Stands in for the Unity engine: UnityEngine.SerializeField (an editor mark; no effect here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public sealed class SerializeField : Attribute
    {
    }
}
