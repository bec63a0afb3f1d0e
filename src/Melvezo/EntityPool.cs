/*
 * Hands out reusable entities from one Pool, runs their Setup with zero to three arguments, and
 * takes them back after Cleanup. The Pool lives on the non-generic EntityPool, so every
 * EntityPool<T> shares the same instance. Each Spawn overload chooses the Setup arity by casting
 * the pooled object to the matching IResettableEntity interface.
 */
namespace Melvezo
{
    public class EntityPool
    {
        protected static Pool Pool = new Pool();
    }

    public class EntityPool<T> : EntityPool
        where T : class, IResettableEntityBase, new()
    {
        public static T Spawn()
        {
            var t = Pool.Spawn<T>();
            // The cast decides the arity: a T that does not implement IResettableEntity fails
            // here, is logged, and yields null.
            var e = t as IResettableEntity;
            if (e == null)
            {
                UnityEngine.Debug.LogError("EntityPool.Spawn(): Can't spawn with 0 argument: " + typeof(T));
                return null;
            }
            e.Setup();
            return t;
        }

        public static T Spawn<T1>(T1 arg1)
        {
            var t = Pool.Spawn<T>();
            var e = t as IResettableEntity<T1>;
            if (e == null)
            {
                UnityEngine.Debug.LogError("EntityPool.Spawn(): Can't spawn with 1 argument: " + typeof(T));
                return null;
            }
            e.Setup(arg1);
            return t;
        }

        public static T Spawn<T1, T2>(T1 arg1, T2 arg2)
        {
            var t = Pool.Spawn<T>();
            var e = t as IResettableEntity<T1, T2>;
            if (e == null)
            {
                UnityEngine.Debug.LogError("EntityPool.Spawn(): Can't spawn with 2 argument: " + typeof(T));
                return null;
            }
            e.Setup(arg1, arg2);
            return t;
        }

        public static T Spawn<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3)
        {
            var t = Pool.Spawn<T>();
            var e = t as IResettableEntity<T1, T2, T3>;
            if (e == null)
            {
                UnityEngine.Debug.LogError("EntityPool.Spawn(): Can't spawn with 3 argument: " + typeof(T));
                return null;
            }
            e.Setup(arg1, arg2, arg3);
            return t;
        }

        public static void Despawn(T e)
        {
            if (e == null)
                return;

            // Cleanup runs before the object goes back to the pool, so every pooled object has
            // already been through Cleanup.
            e.Cleanup();

            Pool.Despawn(e);
        }

        public static void Despawn(ref T e)
        {
            if (e == null)
                return;

            e.Cleanup();

            Pool.Despawn(e);
            // Clearing the caller's reference stops it from using the object once it is back in
            // the pool.
            e = null;
        }
    }
}
