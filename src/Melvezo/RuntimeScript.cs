/*
 * Calls static methods of the runtime assembly from a "Namespace.Type.Method" string and caches
 * each resolved MethodInfo under that string. The cache is tied to the catalog's assembly:
 * FindCached empties it whenever that assembly differs from the one recorded by the last
 * AddCached, so no entry outlives a reload. A cache miss goes through Parse, FindType, FindMethod
 * and then AddCached. InvokeEnumerator, CreateChore and ExecuteChore build on InvokeWithReturn to
 * get an IEnumerator and optionally wrap it in a Chore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Melvezo
{
    public class RuntimeScript
    {
        /// <summary>
        /// Keyed by the method string only, so one name holds one overload at a time; a call with
        /// other argument types evicts the entry and caches the new match.
        /// </summary>
        private static Dictionary<string, MethodInfo> cachedMethods = new Dictionary<string, MethodInfo>();
        private static Assembly lastAssembly;
        /// <summary>
        /// Public and non-public static methods both match; without the Instance flag, instance
        /// methods are never found.
        /// </summary>
        private const BindingFlags BIND_FLAGS = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        
        /// <summary>
        /// Logs and returns false when the string has no dot, the type is unknown or no overload
        /// fits; the target's return value is discarded. Exceptions thrown by the target come out
        /// wrapped in TargetInvocationException.
        /// </summary>
        public static bool Invoke(string fullMethodName, params object[] parameters)
        {
            MethodInfo method = FindCached(fullMethodName, null, parameters);
            if (method == null)
            {
                string typePart;
                string methodPart;
                if (!Parse(fullMethodName, out typePart, out methodPart))
                    return false;

                Type type = FindType(typePart);
                if (type == null)
                {
                    UnityEngine.Debug.LogError("RuntimeScript.Invoke(): No such class found: " + fullMethodName);
                    return false;
                }

                method = FindMethod(type, methodPart, parameters);
                if (method == null)
                {
                    UnityEngine.Debug.LogError("RuntimeScript.Invoke(): No such method. Check method name, static, parameter type: " + fullMethodName);
                    return false;
                }

                AddCached(fullMethodName, method);
            }

            method.Invoke(null, parameters);
            return true;
        }

        /// <summary>
        /// The method's return type must equal T exactly, not merely be assignable, so a method
        /// returning int fails for T = object. ret stays default(T) on every failure path.
        /// </summary>
        public static bool InvokeWithReturn<T>(string fullMethodName, out T ret, params object[] parameters)
        {
            ret = default(T);

            // Passing typeof(T) makes a cached entry with another return type miss and be evicted.
            MethodInfo method = FindCached(fullMethodName, typeof(T), parameters);
            if (method == null)
            {
                string typePart;
                string methodPart;
                if (!Parse(fullMethodName, out typePart, out methodPart))
                    return false;

                Type type = FindType(typePart);
                if (type == null)
                {
                    UnityEngine.Debug.LogError("RuntimeScript.InvokeWithReturn(): No such class found: " + fullMethodName);
                    return false;
                }

                method = FindMethod(type, methodPart, parameters);
                if (method == null)
                {
                    UnityEngine.Debug.LogError("RuntimeScript.InvokeWithReturn(): No such method. Check method name, static, parameter type: " + fullMethodName);
                    return false;
                }

                if (method.ReturnType != typeof(T))
                {
                    UnityEngine.Debug.LogError("RuntimeScript.InvokeWithReturn(): Return type invalid. It should be " + typeof(T).Name + " : " + fullMethodName);
                    return false;
                }

                AddCached(fullMethodName, method);
            }

            object obj = method.Invoke(null, parameters);
            // This cast cannot fail on type, since the return type was checked equal to T, either
            // below or in FindCached.
            ret = (T)obj;
            return true;
        }

        /// <summary>
        /// Needs a static method declared to return exactly IEnumerator. One declared as
        /// IEnumerator&lt;T&gt; or IEnumerable fails the return-type check, and the result is null.
        /// </summary>
        public static IEnumerator InvokeEnumerator(string fullMethodName, params object[] parameters)
        {
            IEnumerator enumerator;
            if (!InvokeWithReturn(fullMethodName, out enumerator, parameters))
                return null;

            return enumerator;
        }

        /// <summary>
        /// Returns null instead of a Chore when InvokeEnumerator fails. ExecuteChore below follows
        /// the same rule but hands the enumerator to Chore.Execute.
        /// </summary>
        public static Chore CreateChore(string fullMethodName, params object[] parameters)
        {
            var enumerator = InvokeEnumerator(fullMethodName, parameters);
            if (enumerator == null)
                return null;

            return Chore.Create(enumerator);
        }

        public static Chore ExecuteChore(string fullMethodName, params object[] parameters)
        {
            var enumerator = InvokeEnumerator(fullMethodName, parameters);
            if (enumerator == null)
                return null;

            return Chore.Execute(enumerator);
        }

        private static MethodInfo FindCached(string fullMethodName, Type retType, object[] parameters)
        {
            var asm = GameSystem.RuntimeAssembly.Catalog.Assembly;
            // An assembly change clears the whole cache and reports a miss. lastAssembly changes
            // only in AddCached, so the cache stays empty until the next successful lookup stores
            // an entry.
            if( lastAssembly != asm )
            {
                cachedMethods.Clear();
                return null;
            }

            MethodInfo mi = cachedMethods.GetOrDefault(fullMethodName);
            if (mi == null) // no cached method
                return null;

            // for safety
            if (!IsParameterTypeValid(mi, parameters))
            {
                cachedMethods.Remove(fullMethodName);
                return null;
            }

            // for safety
            if (retType != null && mi.ReturnType != retType)
            {
                cachedMethods.Remove(fullMethodName);
                return null;
            }

            return mi;
        }

        private static void AddCached(string fullMethodName, MethodInfo methodInfo)
        {
            lastAssembly = GameSystem.RuntimeAssembly.Catalog.Assembly;
            cachedMethods.Add(fullMethodName, methodInfo);
        }

        private static bool Parse(string methodName, out string classPart, out string methodPart)
        {
            classPart = null;
            methodPart = null;

            // The last dot is the split point, so for "A.B.C.Run" the split falls at index 5,
            // between "A.B.C" and "Run".
            int pos = methodName.LastIndexOf('.');
            if (pos == -1)
            {
                UnityEngine.Debug.LogError("RuntimeScript.Parse(): Method string should contain class part: " + methodName);
                return false;
            }

            methodName.Slice(pos, out classPart, out methodPart);
            return true;
        }

        private static Type FindType(string typeName)
        {
            var asm = GameSystem.RuntimeAssembly.Catalog.Assembly;
            // Searches only the catalog's assembly, and the false argument makes an unknown name
            // return null instead of throwing.
            Type type = asm.GetType(typeName, false);
            return type;
        }

        private static MethodInfo FindMethod(Type type, string methodName, object[] parameters)
        {
            // The first method in GetMethods order with this name and matching arguments wins.
            foreach (var mi in type.GetMethods(BIND_FLAGS))
            {
                if (mi.Name != methodName)
                    continue;

                if (!IsParameterTypeValid(mi, parameters))
                    continue;

                return mi;
            }

            return null;
        }

        /// <summary>
        /// Matches by exact runtime type with no conversion or inheritance: an int argument fails
        /// an object or long parameter, and a derived instance fails its base type. A null argument
        /// fits any reference-type parameter but no value-type one, so Nullable parameters never
        /// match. The counts must be equal, so optional and params parameters are never filled in.
        /// </summary>
        private static bool IsParameterTypeValid(MethodInfo method, object[] parameters)
        {
            ParameterInfo[] param = method.GetParameters();
            if (param.Length != parameters.Length)
                return false;

            for (int i = 0; i < parameters.Length; i++)
            {
                object paramValue = parameters[i];
                Type paramType = param[i].ParameterType;
                
                if (paramValue == null)
                {
                    if (paramType.IsValueType)
                        return false;
                }
                else
                {
                    if (paramValue.GetType() != paramType)
                        return false;
                }
            }

            return true;
        }
    }
}
