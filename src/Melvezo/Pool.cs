using System;
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Object pool keyed by the object's type. A list handed back is cleared, so the next Spawn
    /// gets it empty.
    /// </summary>
    public class Pool
    {
        private Dictionary<Type, Stack<object>> free = new Dictionary<Type, Stack<object>>();

        public virtual T Spawn<T>() where T : class, new()
        {
            var stack = free.GetOrDefault(typeof(T));
            if (stack != null && stack.Count > 0)
                return (T)stack.Pop();
            return new T();
        }

        public virtual object Spawn(Type type)
        {
            var stack = free.GetOrDefault(type);
            if (stack != null && stack.Count > 0)
                return stack.Pop();
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// Null is ignored.
        /// </summary>
        public virtual void Despawn(object obj)
        {
            if (obj == null)
                return;
            var list = obj as IList;
            if (list != null)
                list.Clear();
            free.GetOrNew(obj.GetType()).Push(obj);
        }

        public virtual void Clear()
        {
            free.Clear();
        }
    }

    /// <summary>
    /// Pool of one type. A list handed back is cleared, so the next Spawn gets it empty.
    /// </summary>
    public class Pool<T> where T : class, new()
    {
        private Stack<T> free = new Stack<T>();

        public T Spawn()
        {
            return free.Count > 0 ? free.Pop() : new T();
        }

        /// <summary>
        /// Null is ignored.
        /// </summary>
        public void Despawn(T obj)
        {
            if (obj == null)
                return;
            var list = obj as IList;
            if (list != null)
                list.Clear();
            free.Push(obj);
        }
    }
}
