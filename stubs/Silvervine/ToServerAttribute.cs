// Stand-in for the Silvervine Server Engine client's [ToServer] (marks a request sent to the server).
using System;

namespace SSE
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ToServerAttribute : Attribute
    {
    }
}
