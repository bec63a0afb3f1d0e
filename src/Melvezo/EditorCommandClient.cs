namespace Melvezo
{
    /// <summary>
    /// Client of the editor's command port. This build opens no connection: Open only keeps the
    /// address.
    /// </summary>
    public class EditorCommandClient : Module
    {
        public string Host { get; private set; }
        public int Port { get; private set; }

        public void Open(string host, int port)
        {
            Host = host;
            Port = port;
        }
    }
}
