/*
 * Entity interfaces whose Initialize takes zero to four typed arguments and returns a bool; all
 * share Cleanup through IDisposableEntityBase and IEntityBase. Generic arity picks the variant, so
 * one type can implement several of them.
 */
namespace Melvezo
{
    /// <summary>
    /// An entity initialised once, with zero to four arguments.
    /// </summary>
    public interface IDisposableEntity : IDisposableEntityBase
    {
        bool Initialize();
    }

    public interface IDisposableEntity<T1> : IDisposableEntityBase
    {
        bool Initialize(T1 arg1);
    }

    public interface IDisposableEntity<T1, T2> : IDisposableEntityBase
    {
        bool Initialize(T1 arg1, T2 arg2);
    }

    public interface IDisposableEntity<T1, T2, T3> : IDisposableEntityBase
    {
        bool Initialize(T1 arg1, T2 arg2, T3 arg3);
    }

    public interface IDisposableEntity<T1, T2, T3, T4> : IDisposableEntityBase
    {
        bool Initialize(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
    }
}
