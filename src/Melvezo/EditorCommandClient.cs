using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Client of the editor's command port. Open connects over TCP on a thread of its own; then each
    /// log entry (MessageLogOutput.Logged) goes to the editor as a line "[Kind] text", and each line
    /// the editor sends is a dev command to run: its name, then its parameters, split by tabs.
    /// </summary>
    public class EditorCommandClient : Module
    {
        public string Host { get; private set; }
        public int Port { get; private set; }

        TcpClient client;
        volatile StreamWriter writer;
        readonly ConcurrentQueue<string> received = new ConcurrentQueue<string>();

        public void Open(string host, int port)
        {
            Host = host;
            Port = port;
            client = new TcpClient();
            new Thread(Receive) { IsBackground = true, Name = "EditorCommandClient" }.Start(client);
        }

        public override void OnUnregistering()
        {
            writer = null;
            if (client != null)
                client.Close();
            client = null;
        }

        public override void Update()
        {
            string line;
            while (received.TryDequeue(out line))
            {
                var args = line.Split('\t');
                var command = GameSystem.CommandManager.Commands.Find(c => c.Name == args[0]);
                if (command == null || !GameSystem.CommandManager.Execute(command, args.Skip(1).ToArray()))
                    Debug.LogWarning("EditorCommandClient: cannot run " + line);
            }
        }

        [Handler]
        void Handler(MessageLogOutput.Logged msg)
        {
            var w = writer;
            if (w == null)
                return;
            try
            {
                w.WriteLine("[" + msg.Entry.Kind + "] " + msg.Entry.Format(null));
            }
            catch (IOException)
            {
                writer = null;
            }
        }

        void Receive(object state)
        {
            var tcp = (TcpClient)state;
            try
            {
                tcp.Connect(Host, Port);
                var stream = tcp.GetStream();
                writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                var reader = new StreamReader(stream, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                    received.Enqueue(line);
            }
            catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException)
            {
                // A close from OnUnregistering ends the thread without a word.
                if (client == tcp)
                    Debug.LogWarning("EditorCommandClient: " + e.Message);
            }
            writer = null;
        }
    }
}
