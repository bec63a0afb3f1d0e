namespace MT
{
    /// <summary>
    /// Names of the buttons that many dialog prefabs share.
    /// </summary>
    public static class CommonButton
    {
        public static class Names
        {
            public const string OkButton = "OkButton";
            public const string CloseButton = "CloseButton";
            public const string AdWatchButton = "AdWatchButton";
            public const string NoticeKRButton = "NoticeKRButton";
        }
    }
}
