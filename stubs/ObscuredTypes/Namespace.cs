// Stand-in for the ObscuredTypes namespace of CodeStage Anti-Cheat (imported, nothing used; a type makes the namespace exist).
namespace ObscuredTypes
{
    internal static class Namespace
    {
    }
}
