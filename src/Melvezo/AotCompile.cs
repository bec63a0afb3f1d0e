namespace Melvezo
{
    /// <summary>
    /// Names a generic type in code so that an ahead-of-time compiler builds it.
    /// </summary>
    public static class AotCompile
    {
        static bool never;

        public static void Reify<T>() where T : new()
        {
            if (never) new T();
        }
    }
}
