namespace Melvezo
{
    /// <summary>
    /// Process-wide services under GameSystem. The Logger exists from type initialisation on,
    /// because GameSystem's static fields take it before Initialize runs; Cleanup closes its outputs.
    /// </summary>
    public static class Backbone
    {
        public static Logger Logger = new Logger();

        public static void Initialize()
        {
        }

        public static void Cleanup()
        {
            Logger.Cleanup();
        }
    }
}
