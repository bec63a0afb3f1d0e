// Stand-in for the DestMath namespace of Dest.Math (imported, nothing used; a type makes the namespace exist).
namespace DestMath
{
    internal static class Namespace
    {
    }
}
