// Stand-in for the Silvervine Server Engine client's [BiDir] (marks a message sent both ways).
using System;

namespace SSE
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BiDirAttribute : Attribute
    {
    }
}
