// Stand-in for the Silvervine Server Engine client's LogLevel.
namespace SilvervineServerEngine
{
    public enum LogLevel
    {
        Verbose,
        Info,
    }
}
