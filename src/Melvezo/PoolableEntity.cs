namespace Melvezo
{
    /// <summary>
    /// Poolable entities named by their own type, with zero to three Setup arguments.
    /// </summary>
    public abstract class PoolableEntity<T> : PoolableEntityBase where T : PoolableEntity<T>
    {
    }

    public abstract class PoolableEntity<T, T1> : PoolableEntityBase where T : PoolableEntity<T, T1>
    {
    }

    public abstract class PoolableEntity<T, T1, T2> : PoolableEntityBase where T : PoolableEntity<T, T1, T2>
    {
    }

    public abstract class PoolableEntity<T, T1, T2, T3> : PoolableEntityBase where T : PoolableEntity<T, T1, T2, T3>
    {
    }
}
