// Stand-in for the TOY.Silvervine namespace (imported, nothing used; a type makes the namespace exist).
namespace TOY.Silvervine
{
    internal static class Namespace
    {
    }
}
