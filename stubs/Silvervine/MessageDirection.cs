// Stand-in for the Silvervine Server Engine client's MessageDirection.
namespace SSE
{
    public enum MessageDirection
    {
        ToServer,
        Both,
    }
}
