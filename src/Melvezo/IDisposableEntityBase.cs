/*
 * Marker interface that adds nothing to IEntityBase; the IDisposableEntity variants derive from
 * it.
 */
namespace Melvezo
{
    public interface IDisposableEntityBase : IEntityBase
    {
    }
}
