/*
 * Builds entities from a type name and can bring them to a ready state in one call. Create looks
 * the name up in GameSystem's assembly catalogs. The typed helpers cast the result to the required
 * base class, then call its Initialize or Setup with zero to three arguments. Every helper logs
 * and returns null when the name is not found or the entity has a different base class, so callers
 * only need a null check.
 */
using UnityEngine;

namespace Melvezo
{
    public class DynamicEntity
    {
        /// <summary>
        /// In the editor, the runtime assembly catalog is tried first and the regular catalog only
        /// if that yields nothing. Outside the editor, only the regular catalog is used.
        /// </summary>
        public static EntityBase Create(string typeName)
        {
            EntityBase e = null;

            // Editor의 경우는 소스가 갱신되었을 수 있으므로 RuntimeAssembly를 우선 찾는다.
            if (Application.isEditor)
            {
                e = GameSystem.RuntimeAssembly.Catalog.Create<EntityBase>(typeName);
            }

            if (e == null)
            {
                e = GameSystem.AssemblyCatalog.Create<EntityBase>(typeName);
            }

            if (e == null)
            {
                // The miss is logged once here; the helpers below return null without logging it
                // again.
                Debug.LogError("DynamicEntity.Create(): Can't find the entity: " + typeName);
            }
            return e;
        }

        public static T Create<T>(string typeName)
            where T : class
        {
            var entity = Create(typeName);
            if (entity == null)
                return null;

            // An entity of the wrong type is logged and discarded, so the caller gets null just as
            // for a miss.
            var target = entity as T;
            if (target == null)
                Debug.LogError("DynamicEntity.Create(): Can't regard " + typeName + " to" + typeof(T));

            return target;
        }

        public static DisposableEntity Initialize(string typeName)
        {
            var entity = Create(typeName);
            if (entity == null)
                return null;

            // The generic DisposableEntity classes do not derive from this one, so an entity built
            // on DisposableEntity<T1> fails this cast and is logged as a 0-argument mismatch.
            var e = entity as DisposableEntity;
            if (e == null)
            {
                Debug.LogError("DynamicEntity.Initialize(): Can't initialize with 0 args:");
                return null;
            }
            e.Initialize();
            return e;
        }

        public static DisposableEntity<T1> Initialize<T1>(string typeName, T1 arg1)
        {
            var entity = Create(typeName);
            if (entity == null)
                return null;

            // T1 is inferred from the argument, so it must match the entity's declared parameter
            // exactly. For an entity on DisposableEntity<long>, Initialize("Name", 5) infers int
            // and the cast fails; pass 5L or give the type argument explicitly.
            var e = entity as DisposableEntity<T1>;
            if (e == null)
            {
                Debug.LogError("DynamicEntity.Initialize(): Can't initialize with 1 args: " + typeof(T1));
                return null;
            }
            e.Initialize(arg1);
            return e;
        }

        public static DisposableEntity<T1, T2> Initialize<T1, T2>(string typeName, T1 arg1, T2 arg2)
        {
            var entity = Create(typeName);
            if (entity == null)
                return null;

            var e = entity as DisposableEntity<T1, T2>;
            if (e == null)
            {
                Debug.LogError("DynamicEntity.Initialize(): Can't initialize with 2 args: " + typeof(T1) + " / " + typeof(T2));
                return null;
            }
            e.Initialize(arg1, arg2);
            return e;
        }

        public static DisposableEntity<T1, T2, T3> Initialize<T1, T2, T3>(string typeName, T1 arg1, T2 arg2, T3 arg3)
        {
            var entity = Create(typeName);
            if (entity == null)
                return null;

            var e = entity as DisposableEntity<T1, T2, T3>;
            if (e == null)
            {
                Debug.LogError("DynamicEntity.Initialize(): Can't initialize with 3 args: " + typeof(T1) + " / " + typeof(T2) + " / " + typeof(T3));
                return null;
            }
            e.Initialize(arg1, arg2, arg3);
            return e;
        }

        public static ResettableEntity Setup(string typeName)
        {
            var entity = Create(typeName);
            if (entity == null)
                return null;

            // Same lookup and cast pattern as Initialize, here against the ResettableEntity class
            // of the matching arity.
            var e = entity as ResettableEntity;
            if (e == null)
            {
                Debug.LogError("DynamicEntity.Setup(): Can't setup with 0 args:");
                return null;
            }

            e.Setup();
            return e;
        }

        public static ResettableEntity<T1> Setup<T1>(string typeName, T1 arg1)
        {
            var entity = Create(typeName);
            if (entity == null)
                return null;

            var e = entity as ResettableEntity<T1>;
            if (e == null)
            {
                Debug.LogError("DynamicEntity.Setup(): Can't setup with 1 args: " + typeof(T1));
                return null;
            }

            e.Setup(arg1);
            return e;
        }

        public static ResettableEntity<T1, T2> Setup<T1, T2>(string typeName, T1 arg1, T2 arg2)
        {
            var entity = Create(typeName);
            if (entity == null)
                return null;

            var e = entity as ResettableEntity<T1, T2>;
            if (e == null)
            {
                Debug.LogError("DynamicEntity.Setup(): Can't setup with 2 args: " + typeof(T1) + " / " + typeof(T2));
                return null;
            }

            e.Setup(arg1, arg2);
            return e;
        }

        public static ResettableEntity<T1, T2, T3> Setup<T1, T2, T3>(string typeName, T1 arg1, T2 arg2, T3 arg3)
        {
            var entity = Create(typeName);
            if (entity == null)
                return null;

            var e = entity as ResettableEntity<T1, T2, T3>;
            if (e == null)
            {
                Debug.LogError("DynamicEntity.Setup(): Can't setup with 3 args: " + typeof(T1) + " / " + typeof(T2) + " / " + typeof(T3));
                return null;
            }

            e.Setup(arg1, arg2, arg3);
            return e;
        }
    }

    /// <summary>
    /// Shows the call shape: the type argument gives the Setup parameter type, and "DynEffect" must
    /// name an entity that casts to ResettableEntity&lt;PointI&gt;.
    /// </summary>
    public class DynamicEntitySample
    {
        public void Test()
        {
            DynamicEntity.Setup<PointI>("DynEffect", default(PointI));
        }
    }
}
