/*
 * Interface for entities that take an Update call with no arguments.
 */
namespace Melvezo
{
    public interface IEntityUpdate
    {
        void Update();
    }
}
