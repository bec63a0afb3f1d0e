namespace Melvezo
{
    /// <summary>
    /// An entity that can be set up again (as EntityPool does), with zero to four arguments. The
    /// arguments are contravariant, so an entity set up with a Tile is spawned with a ColorTile.
    /// </summary>
    public interface IResettableEntity : IResettableEntityBase
    {
        bool Setup();
    }

    public interface IResettableEntity<in T1> : IResettableEntityBase
    {
        bool Setup(T1 arg1);
    }

    public interface IResettableEntity<in T1, in T2> : IResettableEntityBase
    {
        bool Setup(T1 arg1, T2 arg2);
    }

    public interface IResettableEntity<in T1, in T2, in T3> : IResettableEntityBase
    {
        bool Setup(T1 arg1, T2 arg2, T3 arg3);
    }

    public interface IResettableEntity<in T1, in T2, in T3, in T4> : IResettableEntityBase
    {
        bool Setup(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
    }
}
