/*
 * Creates message handler objects from a pool, choosing the handler class from the shape of the
 * delegate it wraps; it also pools handler lists and arbitrary objects. The chosen classes are
 * computed once per delegate type and cached in handlerTypeInfos. Spawn takes a pooled instance
 * and calls its Setup with the delegate and the description. Despawn cleans a handler before
 * returning it to the pool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Melvezo
{
    public class HandlerPool
    {
        private class HandlerTypeInfo
        {
            public GeneralDelegate.Info DgInfo;

            public Type ThreadedHandler;
            public Type ProperHandler;
        }

        private Pool pool = new Pool();
        private Dictionary<Type, HandlerTypeInfo> handlerTypeInfos = new Dictionary<Type, HandlerTypeInfo>();

        public HandlerPool()
        {
        }

        public HandlerBase Spawn<T>(Delegate dg, HandlerDesc desc)
            where T : MessageCore
        {
            var info = GetHandlerTypeInfo(dg.GetType(), typeof(T));
            HandlerBase h = null;

            // A thread scheme always uses ThreadedHandler, which GetHandlerTypeInfo sets only for
            // Action delegates.
            if (desc.Scheme == ChoreScheme.Thread)
            {
                h = pool.Spawn(info.ThreadedHandler) as HandlerBase;
            }
            else if (info.ProperHandler != null)
            {
                h = pool.Spawn(info.ProperHandler) as HandlerBase;
            }

            // Returns null when no handler class fits the delegate or when Setup rejects it. For
            // example, a Func returning int leaves ProperHandler unset.
            if (h == null)
                return null;

            if (!h.Setup(dg, desc))
                return null;

            return h;
        }

        public void Despawn(HandlerBase h)
        {
            h.Cleanup();
            pool.Despawn(h);
        }

        public List<HandlerBase> SpawnList()
        {
            return pool.Spawn<List<HandlerBase>>();
        }

        public void Despawn(List<HandlerBase> list)
        {
            pool.Despawn(list);
        }

        public T SpawnGeneric<T>()
            where T : class, new()
        {
            return pool.Spawn<T>();
        }

        public void DespawnGeneric(object obj)
        {
            pool.Despawn(obj);
        }

        //============================================================
        //  구현
        //============================================================
        [Conditional("SUF_DEBUG")]
        private void DebugCheckDelegateType(Type effType, GeneralDelegate.Info info)
        {
            if (info.ArgCount != 1)
                throw new Exception("Handler argument count should be 1");

            if (!info.ArgTypes[0].IsAssignableFrom(effType))
                throw new Exception(string.Format("Handler argument({0}) is not compatible to {1}: ",
                        info.ArgTypes[0].GetCodableName(), effType.GetCodableName()));
        }

        private HandlerTypeInfo GetHandlerTypeInfo(Type dgType, Type effType)
        {
            // The cache is keyed by delegate type only; the handler classes are made generic over
            // the delegate's first argument type.
            var info = handlerTypeInfos.GetOrDefault(dgType);
            if (info == null)
            {
                var dgInfo = GeneralDelegate.GetInfo(dgType);
                var argType = dgInfo.ArgTypes[0];

                info = new HandlerTypeInfo();
                info.DgInfo = dgInfo;
                // For example, Action<Foo> maps to ThreadedHandler<Foo> and RegularHandler<Foo>,
                // Func<Foo,bool> maps to ChainHandler<Foo>, and Func<Foo,IEnumerator> maps to
                // ChoreHandler<Foo>. Any other return type leaves both handlers unset.
                if (dgInfo.IsAction)
                {
                    info.ThreadedHandler = typeof(ThreadedHandler<>).MakeGenericType(argType);
                    info.ProperHandler = typeof(RegularHandler<>).MakeGenericType(argType);
                }
                else if (dgInfo.RetType == typeof(bool))
                {
                    info.ProperHandler = typeof(ChainHandler<>).MakeGenericType(argType);
                }
                else if (dgInfo.RetType == typeof(System.Collections.IEnumerator))
                {
                    info.ProperHandler = typeof(ChoreHandler<>).MakeGenericType(argType);
                }

                handlerTypeInfos.Add(dgType, info);
            }

            return info;

        }
    }
}
