// Stand-in for the publisher SDK's NPSnsType (callers spell Facebook three ways; all name one value).
namespace NPA
{
    public enum NPSnsType
    {
        NPSnsTypeFacebook,
        NPSnsTypeTwitter,
        FACEBOOK = NPSnsTypeFacebook,
        Facebook = NPSnsTypeFacebook,
    }
}
