/*
 * Marker interface that adds nothing beyond IEntityBase's Cleanup.
 */
namespace Melvezo
{
    public interface IResettableEntityBase : IEntityBase
    {
    }
}
