using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Delivers messages, requests, replies and queries to the handlers registered on it. A handler
    /// takes a message when its filter is null, equals the message's filter (a path filter also
    /// matches the end of a longer path), or is Filter.This and the message's filter is its owner.
    /// Handlers run in priority then registration order; one added during a delivery waits for
    /// the next. Used only on the thread that owns it.
    /// </summary>
    public class Dispatcher
    {
        /// <summary>
        /// Set by DispatcherNodeComponent: the transform that "./" paths of local handlers start at.
        /// </summary>
        internal Transform Root;

        private HandlerPool pool = new HandlerPool();
        private readonly Dictionary<Type, ObjectContainer<HandlerBase>>[] tables =
        {
            new Dictionary<Type, ObjectContainer<HandlerBase>>(),
            new Dictionary<Type, ObjectContainer<HandlerBase>>(),
            new Dictionary<Type, ObjectContainer<HandlerBase>>(),
            new Dictionary<Type, ObjectContainer<HandlerBase>>(),
        };
        private readonly Dictionary<object, List<HandlerBase>> methodHandlers = new Dictionary<object, List<HandlerBase>>(ReferenceEqualityComparer.Instance);
        private readonly List<HandlerBase> removedWhileRunning = new List<HandlerBase>();
        private int depth;
        private int serial;

        public void Initialize()
        {
            pool = new HandlerPool();
        }

        public void Cleanup()
        {
            foreach (var table in tables)
            {
                foreach (var container in table.Values)
                {
                    foreach (var h in container.GetSnapshotList())
                    {
                        Remove(h);
                    }
                }
                table.Clear();
            }
            methodHandlers.Clear();
        }

        #region Registration

        /// <summary>
        /// Registers obj's handler methods once. With local set, only Local handlers and "./" path
        /// handlers are taken (a DispatcherNodeComponent's dispatcher); otherwise Local handlers
        /// are left out, and "./" handlers need obj to be a Component.
        /// </summary>
        public void RegisterMethods(object obj, object overrideFilter = null, bool local = false)
        {
            if (methodHandlers.ContainsKey(obj))
            {
                return;
            }

            var list = new List<HandlerBase>();
            var component = obj as Component;
            foreach (var template in DispatcherRegistry.GetHandlerDescs(obj.GetType()))
            {
                object filter = overrideFilter ?? template.Filter;
                bool relative = IsRelativePath(filter);
                Transform baseTr = null;
                if (relative)
                {
                    baseTr = local && Root != null ? Root : (component != null ? component.transform : null);
                    if (baseTr == null)
                    {
                        continue;
                    }
                }
                if (local ? !(template.Local || relative) : template.Local)
                {
                    continue;
                }

                var desc = template.Clone();
                desc.Filter = filter;
                desc.Owner = obj;
                desc.Base = baseTr;
                var h = Add(Delegate.CreateDelegate(desc.DelegateType, obj, desc.Method), desc);
                if (h != null)
                {
                    list.Add(h);
                }
            }
            methodHandlers.Add(obj, list);
        }

        public void UnregisterMethods(object obj, object overrideFilter = null, bool local = false)
        {
            List<HandlerBase> list;
            if (!methodHandlers.TryGetValue(obj, out list))
            {
                return;
            }
            methodHandlers.Remove(obj);
            foreach (var h in list)
            {
                Remove(h);
            }
        }

        /// <summary>
        /// Registers one delegate taking a message. Once handlers are removed when they first run;
        /// a reply handler whose filter is the request itself gets that request's reply.
        /// </summary>
        public void RegisterHandler(Delegate handler, object filter, HandlerPriority priority, DispatchKind kind, bool once)
        {
            AddHandler(handler, filter, priority, kind, once);
        }

        public void UnregisterHandler(Delegate handler)
        {
            var type = GeneralDelegate.GetInfo(handler.GetType()).ArgTypes[0];
            foreach (var table in tables)
            {
                ObjectContainer<HandlerBase> container;
                if (!table.TryGetValue(type, out container))
                {
                    continue;
                }
                foreach (var h in container.GetSnapshotList())
                {
                    if (h.Desc.Method == null && h.Delegate.Equals(handler))
                    {
                        Remove(h);
                    }
                }
            }
        }

        #endregion

        #region Delivery

        public bool Dispatch(object receiver, MessageBase msg, object filter)
        {
            msg.Filter = filter;
            return Deliver(DispatchKind.Message, msg, receiver, null, false);
        }

        public bool Query(object receiver, QueryBase query, object filter)
        {
            query.Filter = filter;
            return Deliver(DispatchKind.Query, query, receiver, null, true);
        }

        /// <summary>
        /// replyHandler gets this request's reply once. False when no handler took the request.
        /// </summary>
        public bool Request<T>(T req, Action<T> replyHandler, object filter) where T : RequestBase
        {
            HandlerBase h = replyHandler != null ? AddHandler(replyHandler, req, HandlerPriority.Default, DispatchKind.Reply, true) : null;
            if (DoRequest(req, null, filter, Cord.Current, null))
            {
                return true;
            }
            if (h != null)
            {
                Remove(h);
            }
            return false;
        }

        /// <summary>
        /// The first handler that takes the request handles it. replyAs, when set, is the only
        /// owner whose [ReplyHandler]s get the reply.
        /// </summary>
        public bool Request(RequestBase req, object replyAs, object filter)
        {
            return DoRequest(req, replyAs, filter, Cord.Current, null);
        }

        /// <summary>
        /// A request from another Cord is answered on that Cord's queue. Here the reply goes to the
        /// reply handlers registered for this request and to the [ReplyHandler]s of its type.
        /// </summary>
        public bool Reply(RequestBase req)
        {
            Cord current = Cord.Current;
            if (req.Origin != current)
            {
                req.Origin.GetQueue().EnqueueReply(current, req);
                return true;
            }
            return Deliver(DispatchKind.Reply, req, null, req, false);
        }

        internal bool DoRequest(RequestBase req, object replyAs, object filter, Cord origin, object receiver)
        {
            req.Filter = filter;
            req.ReplyAs = replyAs;
            req.Origin = origin;
            return Deliver(DispatchKind.Request, req, receiver, null, true);
        }

        private bool Deliver(DispatchKind kind, MessageCore msg, object receiver, RequestBase reply, bool stopAtFirst)
        {
            var list = pool.SpawnList();
            depth++;
            try
            {
                Collect(kind, msg, receiver, reply, list);
                bool any = false;
                foreach (var h in list)
                {
                    if (h.IsRemoved)
                    {
                        continue;
                    }
                    if (h.Desc.Once)
                    {
                        Remove(h);
                    }

                    bool ran = false;
                    try
                    {
                        ran = h.Invoke(msg);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    if (ran)
                    {
                        any = true;
                        if (stopAtFirst)
                        {
                            break;
                        }
                    }
                }
                return any;
            }
            finally
            {
                depth--;
                if (depth == 0)
                {
                    foreach (var h in removedWhileRunning)
                    {
                        pool.Despawn(h);
                    }
                    removedWhileRunning.Clear();
                }
                list.Clear();
                pool.Despawn(list);
            }
        }

        private void Collect(DispatchKind kind, MessageCore msg, object receiver, RequestBase reply, List<HandlerBase> list)
        {
            var table = tables[(int)kind];
            for (Type t = msg.GetType(); t != typeof(object); t = t.BaseType)
            {
                ObjectContainer<HandlerBase> container;
                if (!table.TryGetValue(t, out container))
                {
                    continue;
                }
                foreach (var h in container)
                {
                    var d = h.Desc;
                    if (receiver != null && !ReferenceEquals(d.Owner, receiver))
                    {
                        continue;
                    }
                    if (reply == null ? Matches(d, msg.Filter)
                        : ReferenceEquals(d.Filter, reply) || ((reply.ReplyAs == null || ReferenceEquals(d.Owner, reply.ReplyAs)) && Matches(d, reply.Filter)))
                    {
                        list.Add(h);
                    }
                }
            }
            list.Sort((a, b) => a.Desc.Priority != b.Desc.Priority ? a.Desc.Priority.CompareTo(b.Desc.Priority) : a.Serial.CompareTo(b.Serial));
        }

        private static bool Matches(HandlerDesc d, object filter)
        {
            object f = d.Filter;
            if (f == null)
            {
                return true;
            }
            if (filter == null)
            {
                return false;
            }
            if (f is Filter)
            {
                return ReferenceEquals(filter, d.Owner);
            }

            var s = f as string;
            var path = filter as string;
            if (s == null || path == null)
            {
                return f.Equals(filter);
            }
            if (d.Base != null)
            {
                string basePath = d.Base.GetFullName();
                s = s.Length > 2 ? basePath + s.Substring(1) : basePath;
            }
            return path == s || PathMatches(path.Split('/'), s.Split('/'));
        }

        /// <summary>
        /// A filter path matches when its last name is the object's and its other names stand, in order, above it
        /// ("Canvas/Back" matches "UIRoot/Canvas/Menu/Back").
        /// </summary>
        private static bool PathMatches(string[] path, string[] names)
        {
            int n = names.Length - 1;
            if (path.Length <= n || path[path.Length - 1] != names[n])
            {
                return false;
            }
            for (int i = path.Length - 2; i >= 0 && n > 0; i--)
            {
                if (path[i] == names[n - 1])
                {
                    n--;
                }
            }
            return n == 0;
        }

        private static bool IsRelativePath(object filter)
        {
            var s = filter as string;
            return s != null && s.StartsWith("./", StringComparison.Ordinal);
        }

        #endregion

        private HandlerBase AddHandler(Delegate handler, object filter, HandlerPriority priority, DispatchKind kind, bool once)
        {
            var desc = new HandlerDesc();
            desc.MessageType = GeneralDelegate.GetInfo(handler.GetType()).ArgTypes[0];
            desc.Kind = kind;
            desc.Filter = filter;
            desc.Priority = priority;
            desc.Once = once;
            desc.Owner = handler.Target;
            return Add(handler, desc);
        }

        private HandlerBase Add(Delegate dg, HandlerDesc desc)
        {
            var h = pool.Spawn<MessageCore>(dg, desc);
            if (h == null)
            {
                Debug.LogError("Dispatcher: No handler fits " + dg.GetType() + " / " + desc.Scheme);
                return null;
            }
            h.Serial = ++serial;

            var table = tables[(int)desc.Kind];
            ObjectContainer<HandlerBase> container;
            if (!table.TryGetValue(desc.MessageType, out container))
            {
                container = new ObjectContainer<HandlerBase>();
                table.Add(desc.MessageType, container);
            }
            container.Add(h);
            return h;
        }

        /// <summary>
        /// While a delivery runs the handler only leaves its list; it goes back to the pool when
        /// the outermost delivery ends, so no running list sees it reused.
        /// </summary>
        private void Remove(HandlerBase h)
        {
            if (h.IsRemoved)
            {
                return;
            }
            h.IsRemoved = true;
            tables[(int)h.Desc.Kind][h.Desc.MessageType].RemoveNow(h);
            if (depth > 0)
            {
                removedWhileRunning.Add(h);
            }
            else
            {
                pool.Despawn(h);
            }
        }
    }
}
