// Stand-in for the game server: a console program answering MT.Protocol.MTProtocol's requests on the given address.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        /// <summary>
        /// Arguments: --host ADDRESS --port PORT --data PLAYER_FILE.
        /// </summary>
        public static int Main(string[] args)
        {
            string host = Arg(args, "--host"), port = Arg(args, "--port"), data = Arg(args, "--data");
            if (host == null || port == null || data == null)
            {
                Console.Error.WriteLine("usage: GameServer --host ADDRESS --port PORT --data PLAYER_FILE");
                return 1;
            }
            var book = PlayerBook.Load(data);
            var listener = new TcpListener(IPAddress.Parse(host), int.Parse(port));
            listener.Start();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                var thread = new Thread(() => new Session(book).Run(client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        static string Arg(string[] args, string name)
        {
            int i = Array.IndexOf(args, name);
            return 0 <= i && i + 1 < args.Length ? args[i + 1] : null;
        }
    }
}
