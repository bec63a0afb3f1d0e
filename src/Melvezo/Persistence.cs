/*
 * Groups the request types for saving a Target object and for loading.
 */
namespace Melvezo
{
    public class Persistence
    {
        public class Save : RequestBase
        {
            public object Target;
        }

        public class Load : RequestBase
        {
        }
    }
}
