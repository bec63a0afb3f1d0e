// Stand-in for the publisher SDK's NPErrorCode (0 is success; the stand-in's own answers use UserCancelled, NoConnection, SessionExpired).
namespace NPA
{
    public enum NPErrorCode
    {
        NPErrorCodeNone = 0,
        SUCCESS = NPErrorCodeNone,
        NPErrorCodeUserCancelled = 1,
        NPErrorCodeRestoreItemsExist = 2,
        NPErrorCodeTimeMessage = 3,
        NPErrorCodeSessionExpired = 4,
        NPErrorCodeNotFoundSecurityUser = 1301,
        NPErrorCodeInterruptNetwork = 2001,
        NPErrorCodeGatewayTimeout = 2002,
        NPErrorCodeNoConnection = 2003,
        NPErrorCodeSocketError = 2004,
        NPErrorCodeSSLNoConnection = 2005,
    }
}
