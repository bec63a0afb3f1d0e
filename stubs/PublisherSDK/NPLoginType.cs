// Stand-in for the publisher SDK's NPLoginType.
namespace NPA
{
    public enum NPLoginType
    {
        NPLoginTypeNone,
        NPLoginTypeNotLogined,
        NPLoginTypeGuest,
        NPLoginTypeFacebook,
        NPLoginTypeGoogle,
        NPLoginTypeTwitter,
    }
}
