using NPA;

namespace Melvezo
{
    /// <summary>
    /// The publisher SDK's error codes that a billing result can carry.
    /// </summary>
    public static class ToyBillingErrorCode
    {
        public const NPErrorCode UserCancelled = NPErrorCode.NPErrorCodeUserCancelled;
        public const NPErrorCode RestoreItemsExist = NPErrorCode.NPErrorCodeRestoreItemsExist;
    }
}
