namespace Melvezo
{
    /// <summary>
    /// Platform set-up that runs before GameSystem. The platform facts are read through
    /// UnityPlatform when needed, so nothing has to be prepared here.
    /// </summary>
    public static class Platform
    {
        public static void Initialize()
        {
        }
    }
}
