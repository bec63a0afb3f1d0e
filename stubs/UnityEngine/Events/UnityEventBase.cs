// Stands in for the Unity engine: UnityEngine.Events.UnityEventBase (runtime listeners only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => listeners.Clear();

        public int GetPersistentEventCount() => 0;

        /// <summary>Calls each listener; one that throws is logged and the rest still run, as in Unity.</summary>
        protected void InvokeAll(params object[] args)
        {
            foreach (var d in listeners.ToArray())
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }
    }
}
