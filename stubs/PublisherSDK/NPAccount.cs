// Stand-in for the publisher SDK's NPAccount constants.
namespace NPA
{
    public static class NPAccount
    {
        public const int LOCAL_PUSH_TYPE_NOW = 0;
        public const int LOCAL_PUSH_TYPE_AFTER = 1;
        public const int LOCAL_PUSH_TYPE_ON = 2;
        public const string FRIEND_FILTER_TYPE_FRIENDS = "friends";

        public enum HAS_NEXT
        {
            DISABLED = 0,
            ENABLED = 1,
        }

        public enum VALID_TYPE
        {
            DISABLED = 0,
            ENABLED = 1,
        }
    }
}
