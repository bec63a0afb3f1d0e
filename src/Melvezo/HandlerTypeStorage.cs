/*
 * Static lookup from a message type to the three delegate types that can handle it; a type is
 * known only after Prepare<T> has been called for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    public class HandlerTypeStorage
    {
        private static Dictionary<Type, Type> handlerMap = new Dictionary<Type, Type>();
        private static Dictionary<Type, Type> chainHandlerMap = new Dictionary<Type, Type>();
        private static Dictionary<Type, Type> choreHandlerMap = new Dictionary<Type, Type>();

        public static void Prepare<T>()
        {
            // Prepare<Foo> stores Action<Foo>, Func<Foo,bool> and Func<Foo,IEnumerator>; calling
            // it again overwrites them with the same values.
            handlerMap[typeof(T)] = typeof(Action<T>);
            chainHandlerMap[typeof(T)] = typeof(Func<T,bool>);
            choreHandlerMap[typeof(T)] = typeof(Func<T,IEnumerator>);
        }

        public static Type GetHandlerType(Type messageType)
        {
            return handlerMap.GetOrDefault(messageType);
        }

        public static Type GetChainHandlerType(Type messageType)
        {
            return chainHandlerMap.GetOrDefault(messageType);
        }

        public static Type GetChoreHandlerType(Type messageType)
        {
            return choreHandlerMap.GetOrDefault(messageType);
        }
    }
}
