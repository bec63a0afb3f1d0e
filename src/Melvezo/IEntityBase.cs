/*
 * Base of the entity interfaces, holding the single Cleanup method that the disposable and
 * resettable bases inherit.
 */
namespace Melvezo
{
    public interface IEntityBase
    {
        void Cleanup();
    }
}
