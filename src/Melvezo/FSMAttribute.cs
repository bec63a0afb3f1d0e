using System;
using JetBrains.Annotations;

namespace Melvezo
{
    /// <summary>
    /// Marks a state method of an FSM context or part. The state comes from State, else from the
    /// method name ("Idle" or "StateIdle"); the event parameter (BeginState, Updating, EndState or a
    /// message) decides when it runs. EnterState, ExitState and Updating only restate that.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    [MeansImplicitUse]
    public class FSMAttribute : Attribute
    {
        public object State;
        public bool ForAllState;
        public bool EnterState;
        public bool ExitState;
        public bool Updating;

        public FSMAttribute()
        {
        }

        public FSMAttribute(object state)
        {
            State = state;
        }
    }
}
