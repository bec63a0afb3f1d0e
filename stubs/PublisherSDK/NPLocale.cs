// Stand-in for the publisher SDK's NPLocale.
namespace NPA
{
    public enum NPLocale
    {
        Unknown,
        Ko,
        En,
        ZhCn,
        ZhTw,
        Fr,
        De,
        Es,
    }
}
