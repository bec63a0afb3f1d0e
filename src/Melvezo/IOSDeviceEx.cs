namespace Melvezo
{
    public static class IOSDeviceEx
    {
        /// <summary>
        /// Keeps the file out of iCloud backups; only iOS has the flag, so elsewhere it does nothing.
        /// </summary>
        public static void SetNoBackupFlag(string path)
        {
        }
    }
}
