/*
 * Names the platforms the code tells apart, with Etc last.
 */
namespace Melvezo
{
    public enum PlatformKind
    {
        OSX,
        Windows,
        Android,
        IOS,
        WebGL,
        Etc,
    }
}
