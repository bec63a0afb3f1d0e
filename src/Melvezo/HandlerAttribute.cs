using System;
using JetBrains.Annotations;

namespace Melvezo
{
    /// <summary>
    /// Marks a method taking one message as its handler. Filter (or ObjectName, an object path)
    /// limits it to messages sent with an equal filter; a path starting with "./" is relative to
    /// the owner's transform. Local handlers go only on a DispatcherNodeComponent's dispatcher.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [MeansImplicitUse]
    public class HandlerAttribute : Attribute
    {
        public object Filter;
        public ChoreScheme Scheme;
        public bool Local;

        public HandlerAttribute()
        {
        }

        public HandlerAttribute(object filter)
        {
            Filter = filter;
        }

        public HandlerAttribute(ChoreScheme scheme)
        {
            Scheme = scheme;
        }

        public HandlerAttribute(object filter, ChoreScheme scheme)
        {
            Filter = filter;
            Scheme = scheme;
        }

        public string ObjectName
        {
            get { return Filter as string; }
            set { Filter = value; }
        }
    }
}
