using System;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
    /// <summary>
    /// Calls one of a target's [DynDispatch] overloads by name, chosen by the run-time types of
    /// the arguments: of those that take them, the one with the most derived parameter types.
    /// Throws when none takes them.
    /// </summary>
    public class DynDispatcher
    {
        private object target;
        private readonly List<MethodInfo> methods = new List<MethodInfo>();

        public void Setup(object target)
        {
            this.target = target;
            methods.Clear();
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.IsDefined(typeof(DynDispatchAttribute), false))
                    {
                        methods.Add(m);
                    }
                }
            }
        }

        /// <summary>
        /// With ignoreReturn false, only overloads that return a value are candidates.
        /// </summary>
        public object Dispatch(string methodName, object a0, object a1, bool ignoreReturn)
        {
            MethodInfo best = null;
            ParameterInfo[] bestParams = null;
            foreach (var m in methods)
            {
                if (m.Name != methodName || (!ignoreReturn && m.ReturnType == typeof(void)))
                {
                    continue;
                }
                var ps = m.GetParameters();
                if (ps.Length != 2 || !ps[0].ParameterType.IsInstanceOfType(a0) || !ps[1].ParameterType.IsInstanceOfType(a1))
                {
                    continue;
                }
                if (best == null || (bestParams[0].ParameterType.IsAssignableFrom(ps[0].ParameterType) && bestParams[1].ParameterType.IsAssignableFrom(ps[1].ParameterType)))
                {
                    best = m;
                    bestParams = ps;
                }
            }
            if (best == null)
            {
                throw new MissingMethodException(target.GetType().FullName, methodName);
            }
            return best.Invoke(target, new object[] { a0, a1 });
        }

        public T Dispatch<T>(string methodName, object a0, object a1, bool ignoreReturn)
        {
            return (T)Dispatch(methodName, a0, a1, ignoreReturn);
        }
    }
}
