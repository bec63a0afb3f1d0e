/*
 * One T per closed type, built once by its parameterless constructor.
 */
namespace Melvezo
{
    public class Singleton<T> where T : class, new()
    {
        public static readonly T Instance = new T();
    }
}
