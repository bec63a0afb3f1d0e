using System;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// One handler: what it takes, how it is matched and run, and whose it is. DispatcherRegistry
    /// keeps one per handler method of a type; the Dispatcher copies it for each owner.
    /// </summary>
    public class HandlerDesc
    {
        public Type MessageType;
        public DispatchKind Kind;
        public object Filter;
        public ChoreScheme Scheme;
        public HandlerPriority Priority = HandlerPriority.Default;
        public bool Local;
        public bool Once;
        public object Owner;
        public MethodInfo Method;
        public Type DelegateType;
        /// <summary>
        /// The transform that a "./" path filter is relative to.
        /// </summary>
        public Transform Base;

        public HandlerDesc Clone()
        {
            return (HandlerDesc)MemberwiseClone();
        }
    }
}
