using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
    /// <summary>
    /// Finds the handler methods of a type once ([Handler], [RequestHandler], [ReplyHandler] on an
    /// instance method of the type or its bases, taking one message) and keeps their descriptions.
    /// Methods that also carry [FSM] are left to the FSM, which registers them by state. Shared by
    /// every Cord, so the cache is locked.
    /// </summary>
    public static class DispatcherRegistry
    {
        private static readonly Dictionary<Type, List<HandlerDesc>> descs = new Dictionary<Type, List<HandlerDesc>>();

        public static void Initialize()
        {
        }

        public static void Cleanup()
        {
            lock (descs)
            {
                descs.Clear();
            }
        }

        /// <summary>
        /// void gives Action&lt;T&gt;, bool gives Func&lt;T,bool&gt;, IEnumerator gives
        /// Func&lt;T,IEnumerator&gt;; any other return type gives null.
        /// </summary>
        public static Type DecideDelegateType(Type returnType, Type eventType)
        {
            if (returnType == typeof(void))
            {
                return HandlerTypeStorage.GetHandlerType(eventType) ?? typeof(Action<>).MakeGenericType(eventType);
            }
            if (returnType == typeof(bool))
            {
                return HandlerTypeStorage.GetChainHandlerType(eventType) ?? typeof(Func<,>).MakeGenericType(eventType, typeof(bool));
            }
            if (returnType == typeof(IEnumerator))
            {
                return HandlerTypeStorage.GetChoreHandlerType(eventType) ?? typeof(Func<,>).MakeGenericType(eventType, typeof(IEnumerator));
            }
            return null;
        }

        public static List<HandlerDesc> GetHandlerDescs(Type type)
        {
            lock (descs)
            {
                List<HandlerDesc> list;
                if (!descs.TryGetValue(type, out list))
                {
                    list = Scan(type);
                    descs.Add(type, list);
                }
                return list;
            }
        }

        private static List<HandlerDesc> Scan(Type type)
        {
            var list = new List<HandlerDesc>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = (HandlerAttribute)Attribute.GetCustomAttribute(m, typeof(HandlerAttribute), false);
                    if (attr == null || Attribute.IsDefined(m, typeof(FSMAttribute), true))
                    {
                        continue;
                    }

                    ParameterInfo[] ps = m.GetParameters();
                    Type dgType = ps.Length == 1 ? DecideDelegateType(m.ReturnType, ps[0].ParameterType) : null;
                    if (dgType == null || !ps[0].ParameterType.IsSubclassOf(typeof(MessageCore)))
                    {
                        UnityEngine.Debug.LogError("DispatcherRegistry: Invalid handler: " + t.FullName + "." + m.Name);
                        continue;
                    }
                    // An override found lower down already stands for the base declaration.
                    if (m.IsVirtual && list.Exists(d => d.Method.Name == m.Name && d.MessageType == ps[0].ParameterType))
                    {
                        continue;
                    }

                    var desc = new HandlerDesc();
                    desc.MessageType = ps[0].ParameterType;
                    desc.Kind = attr is RequestHandlerAttribute ? DispatchKind.Request
                        : attr is ReplyHandlerAttribute ? DispatchKind.Reply
                        : desc.MessageType.IsSubclassOf(typeof(QueryBase)) ? DispatchKind.Query
                        : DispatchKind.Message;
                    desc.Filter = attr.Filter;
                    desc.Scheme = attr.Scheme;
                    desc.Local = attr.Local;
                    desc.Method = m;
                    desc.DelegateType = dgType;
                    list.Add(desc);
                }
            }
            return list;
        }
    }
}
