namespace Melvezo
{
    /// <summary>
    /// Base of the poolable entities; kept out of TypeCatalog listing like the other entity bases.
    /// </summary>
    public abstract class PoolableEntityBase : EntityBase
    {
    }
}
