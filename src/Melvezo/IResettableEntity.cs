namespace Melvezo
{
    /// <summary>
    /// An entity that can be set up again (as EntityPool does), with zero to four arguments.
    /// </summary>
    public interface IResettableEntity : IResettableEntityBase
    {
        bool Setup();
    }

    public interface IResettableEntity<T1> : IResettableEntityBase
    {
        bool Setup(T1 arg1);
    }

    public interface IResettableEntity<T1, T2> : IResettableEntityBase
    {
        bool Setup(T1 arg1, T2 arg2);
    }

    public interface IResettableEntity<T1, T2, T3> : IResettableEntityBase
    {
        bool Setup(T1 arg1, T2 arg2, T3 arg3);
    }

    public interface IResettableEntity<T1, T2, T3, T4> : IResettableEntityBase
    {
        bool Setup(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
    }
}
