namespace Melvezo
{
    /// <summary>
    /// How a coroutine handler runs when its message comes again while it runs.
    /// </summary>
    public enum ChoreScheme
    {
        /// <summary>A new chore for every message.</summary>
        Default,
        /// <summary>Messages that come while it runs are ignored.</summary>
        Single,
        /// <summary>As Single; the chore is cancelled when the owner unregisters.</summary>
        SingleManaged,
        /// <summary>A new message cancels the running chore and starts it again.</summary>
        SingleReboot,
        /// <summary>As SingleReboot; the chore is cancelled when the owner unregisters.</summary>
        SingleRebootManaged,
        /// <summary>The handler runs on a worker thread.</summary>
        Thread,
    }
}
