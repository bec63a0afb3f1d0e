// Stands in for the Unity engine (Assertions): the namespace is imported, nothing of it is called.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
