/*
 * Drives a state machine keyed by an enum, binding attribute-marked methods of a context object,
 * and recursively of its parts, to states through reflection. Setup groups plain handlers into one
 * StateHandler per event type, registers message methods with the dispatcher behind a
 * state-checking wrapper, and lists coroutine Updating methods per state. A switch sends EndState
 * to the old state and BeginState to the new one, cancelling and restarting chores around them.
 * Switches asked for during that work are queued in pending and run afterwards by a bounded loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// A state machine over the enum TState that runs the [FSM] methods of a context and its
    /// [FSMPart]s: BeginState on entering a state, Updating on each Update (a coroutine Updating
    /// method runs as a chore from entry to exit), EndState on leaving, and message methods only
    /// while their state is current.
    /// </summary>
    public class FSM<TState> : FSM where TState : struct
    {
        /// <summary>
        /// Resolved once per TState so that Bind can build the Forward wrapper for an event type
        /// known only at run time.
        /// </summary>
        private static readonly MethodInfo forwardMethod = typeof(FSM<TState>).GetMethod("Forward", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly Dictionary<Type, StateHandler> handlers = new Dictionary<Type, StateHandler>();
        /// <summary>
        /// Coroutine Updating methods per state int, started as chores on each entry to that state.
        /// </summary>
        private readonly Dictionary<int, List<Func<Updating, IEnumerator>>> choreMethods = new Dictionary<int, List<Func<Updating, IEnumerator>>>();
        /// <summary>
        /// Chores running for the current state, both entry chores and coroutine message handlers;
        /// all of them are cancelled on leaving.
        /// </summary>
        private readonly List<Chore> chores = new List<Chore>();
        private readonly List<Delegate> messageHandlers = new List<Delegate>();
        private readonly List<FormalFSMPartBase> formalParts = new List<FormalFSMPartBase>();
        private Dispatcher dispatcher;
        private bool isSetup;
        /// <summary>
        /// True while states are being left or entered; during that time SwitchTo only records
        /// pending instead of switching at once.
        /// </summary>
        private bool switching;
        private bool hasPending;
        /// <summary>
        /// Only the latest requested target is kept; a second request made before the loop takes
        /// the first one replaces it.
        /// </summary>
        private TState pending;
        private TState current;
        /// <summary>
        /// The int form of current, used as the key by handlers, choreMethods and the Forward
        /// wrappers.
        /// </summary>
        private int currentInt;

        public TState CurrentState
        {
            get { return current; }
            // Goes through SwitchTo, so assigning the current state again does nothing.
            set { SwitchTo(value); }
        }

        public TState PrevState { get; private set; }

        public override string CurrentStateName
        {
            get { return current.ToString(); }
        }

        public void Setup(object context, TState initial)
        {
            // Cleanup(false) cancels the chores of an earlier Setup without sending EndState, so
            // Setup can be called again on the same FSM.
            Cleanup(false);

            dispatcher = Cord.Current.GetDispatcher();
            var binds = new Dictionary<Type, Dictionary<int, Delegate>>();
            Bind(GetClassInfo(context.GetType(), typeof(TState)), context, context, binds);
            // binds holds one combined delegate per state for each event type, gathered from the
            // context and all its parts; the StateHandlers are built from it only now.
            foreach (var pair in binds)
            {
                StateHandler handler = SpawnStateHandler(pair.Key);
                foreach (var state in pair.Value)
                    handler.Add(state.Key, state.Value);
                handlers.Add(pair.Key, handler);
            }

            isSetup = true;
            // PrevState starts out equal to the initial state, since there is no earlier one.
            PrevState = initial;
            SetCurrent(initial);
            // switching is raised so that a SwitchTo from a BeginState method is queued rather
            // than nested; SwitchPending then carries it out.
            switching = true;
            Enter();
            switching = false;
            SwitchPending();
        }

        /// <summary>
        /// Runs the current state's plain Updating methods; coroutine Updating methods already run
        /// as chores.
        /// </summary>
        public void Update()
        {
            Send(typeof(Updating), Updating.Instance);
        }

        /// <summary>
        /// Ends the FSM; with exitState the current state gets its EndState first.
        /// </summary>
        public void Cleanup(bool exitState = true)
        {
            // A call before Setup, or a second Cleanup, does nothing.
            if (!isSetup)
                return;

            // Raised so that a SwitchTo from an EndState method is only queued; hasPending is
            // cleared below, so such a switch never happens.
            switching = true;
            if (exitState)
                Leave();
            else
                CancelChores();
            isSetup = false;
            switching = false;
            hasPending = false;

            foreach (var handler in messageHandlers)
                dispatcher.UnregisterHandler(handler);
            messageHandlers.Clear();
            foreach (var pair in handlers)
                DespawnStateHandler(pair.Key, pair.Value);
            handlers.Clear();
            choreMethods.Clear();
            foreach (var part in formalParts)
                part.Cleanup();
            formalParts.Clear();
        }

        /// <summary>
        /// Leaves the current state for another. The same state is entered again only with
        /// recurrent. A switch asked for while states are being left or entered follows when that
        /// is done.
        /// </summary>
        public bool SwitchTo(TState state, bool recurrent = false)
        {
            // Returns true whenever the request is accepted, even if it is only queued to run
            // after the current switch.
            if (!isSetup || (!recurrent && EqualityComparer<TState>.Default.Equals(state, current)))
                return false;

            pending = state;
            hasPending = true;
            if (!switching)
                SwitchPending();
            return true;
        }

        public override bool SwitchTo(string stateName, bool recurrentable = false)
        {
            TState state;
            if (!Enum.TryParse(stateName, out state))
            {
                Debug.LogError("FSM.SwitchTo(): No such state: " + stateName);
                return false;
            }
            return SwitchTo(state, recurrentable);
        }

        private void SwitchPending()
        {
            switching = true;
            // Each pass takes the pending state, leaves the current one and enters the new one. A
            // SwitchTo made from that EndState or BeginState sets hasPending again and adds a
            // pass: for example, SwitchTo(B) whose BeginState asks for C runs two passes and ends
            // in C. A switch still pending after MAX_CONT_SWITCHING passes is dropped with an
            // error.
            for (int i = 0; hasPending && i < MAX_CONT_SWITCHING; i++)
            {
                TState next = pending;
                // Cleared before Leave so that a switch asked for from EndState counts as a new
                // request and gets its own pass.
                hasPending = false;
                Leave();
                PrevState = current;
                SetCurrent(next);
                if (TraceStateChange)
                    Debug.Log("FSM(" + DebugId + "): " + PrevState + " -> " + current);
                Enter();
            }
            switching = false;
            if (hasPending)
            {
                hasPending = false;
                Debug.LogError("FSM.SwitchTo(): Too many switches at once: " + current);
            }
        }

        private void SetCurrent(TState state)
        {
            current = state;
            currentInt = Convert.ToInt32(state);
        }

        private void Enter()
        {
            ResetStateBeginTime();
            Send(typeof(BeginState), BeginState.Instance);
            List<Func<Updating, IEnumerator>> methods;
            // If BeginState has already asked for another state, no chores start, because the next
            // pass would cancel them at once.
            if (hasPending || !choreMethods.TryGetValue(currentInt, out methods))
                return;
            foreach (var method in methods)
                chores.Add(Chore.Execute(method, Updating.Instance));
        }

        private void Leave()
        {
            CancelChores();
            Send(typeof(EndState), EndState.Instance);
        }

        private void CancelChores()
        {
            // The list is emptied first and the cancels run over a copy, so changes to chores
            // during a Cancel don't disturb the loop.
            var running = chores.ToArray();
            chores.Clear();
            foreach (var chore in running)
                chore.Cancel();
        }

        private void Send(Type eventType, object e)
        {
            StateHandler handler;
            // Event types with no bound method have no handler and are ignored.
            if (handlers.TryGetValue(eventType, out handler))
                handler.Dispatch(currentInt, e);
        }

        private void Bind(ClassInfo info, object target, object context, Dictionary<Type, Dictionary<int, Delegate>> binds)
        {
            foreach (var m in info.Methods)
            {
                // Methods bound to states of another enum type give null here and are skipped.
                List<int> states = m.StateTypeToStateInts.GetOrDefault(typeof(TState));
                if (states == null)
                    continue;

                Delegate dg = Delegate.CreateDelegate(m.HandlerType, target, m.Info);
                if (m.IsDispatcherMessage)
                {
                    // Forward is generic in the message type, so it is built per method through
                    // reflection; the wrapper filters by state before calling dg.
                    var handler = (Delegate)forwardMethod.MakeGenericMethod(m.EventType).Invoke(this, new object[] { dg, states });
                    dispatcher.RegisterHandler(handler, m.HandlerAttr.Filter, HandlerPriority.Default, DispatchKind.Message, false);
                    messageHandlers.Add(handler);
                }
                else if (m.IsChoreHandler)
                {
                    // Only a Func<Updating, IEnumerator> is accepted as a chore method; any other
                    // chore handler is skipped.
                    var method = dg as Func<Updating, IEnumerator>;
                    if (method == null)
                        continue;
                    foreach (int state in states)
                    {
                        List<Func<Updating, IEnumerator>> list;
                        if (!choreMethods.TryGetValue(state, out list))
                            choreMethods.Add(state, list = new List<Func<Updating, IEnumerator>>());
                        list.Add(method);
                    }
                }
                else
                {
                    Dictionary<int, Delegate> byState;
                    if (!binds.TryGetValue(m.EventType, out byState))
                        binds.Add(m.EventType, byState = new Dictionary<int, Delegate>());
                    foreach (int state in states)
                        byState[state] = Delegate.Combine(byState.GetOrDefault(state), dg);
                }
            }

            foreach (var p in info.Parts)
            {
                object part = p.Field.GetValue(target);
                // An empty part field with a default constructor is filled with a new instance,
                // which is written back into the target.
                if (part == null && p.Class.DefaultConstructor != null)
                {
                    part = p.Class.DefaultConstructor.Invoke(null);
                    p.Field.SetValue(target, part);
                }
                if (part == null)
                    continue;

                var formal = part as FormalFSMPartBase;
                if (formal != null)
                {
                    // Formal parts receive the root context and are set up before their own
                    // methods are bound; parts of parts are bound by the recursive call with the
                    // same context.
                    formal.SetContext(context);
                    formal.Setup();
                    formalParts.Add(formal);
                }
                Bind(p.Class, part, context, binds);
            }
        }

        /// <summary>
        /// The dispatcher handler of one message method: it runs only in the method's states.
        /// </summary>
        private Action<T> Forward<T>(Delegate dg, List<int> states)
        {
            var action = dg as Action<T>;
            var coroutine = dg as Func<T, IEnumerator>;
            return msg =>
            {
                // The state is checked when a message arrives, not when the wrapper was
                // registered, so one wrapper serves all of the method's states.
                if (!states.Contains(currentInt))
                    return;
                if (action != null)
                    action(msg);
                else
                    chores.Add(Chore.Execute(coroutine, msg));
            };
        }
    }
}
