// Stand-in for the Silvervine Server Engine client's connection: carries serialized requests to the game server over TCP.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SilvervineServerEngine
{
    /// <summary>
    /// One connection to a game server. Requests go out one at a time, in the order sent, as frames
    /// (Int32 length, Int32 type signature, body); each reply comes back as a frame of the same
    /// signature. A failed call answers null and closes the connection.
    /// </summary>
    public sealed class SSEClient
    {
        public LogLevel LogLevel = LogLevel.Info;

        private TcpClient tcp;
        private NetworkStream stream;
        private readonly BlockingCollection<Action> calls = new BlockingCollection<Action>();

        public bool IsConnected => tcp != null && tcp.Connected;

        public SSEClient()
        {
            var worker = new Thread(() => { foreach (var call in calls.GetConsumingEnumerable()) call(); });
            worker.IsBackground = true;
            worker.Start();
        }

        public Task<bool> Connect(string host, int port, int timeoutMs)
        {
            return Enqueue(() =>
            {
                CloseNow();
                var client = new TcpClient();
                if (!client.ConnectAsync(host, port).Wait(timeoutMs))
                {
                    client.Dispose();
                    return false;
                }
                tcp = client;
                stream = client.GetStream();
                return true;
            }, false);
        }

        public Task<byte[]> Call(int typeSignature, byte[] body)
        {
            return Enqueue(() =>
            {
                if (!IsConnected) return null;
                if (LogLevel == LogLevel.Verbose) UnityEngine.Debug.Log("SSE send " + typeSignature + " (" + body.Length + " bytes)");
                WriteFrame(stream, typeSignature, body);
                int signature;
                var reply = ReadFrame(stream, out signature);
                return signature == typeSignature ? reply : null;
            }, null);
        }

        public void Close()
        {
            Enqueue(() => { CloseNow(); return true; }, false);
        }

        public static void WriteFrame(Stream s, int typeSignature, byte[] body)
        {
            var w = new BinaryWriter(s);
            w.Write(body.Length + 4);
            w.Write(typeSignature);
            w.Write(body);
            w.Flush();
        }

        /// <summary>
        /// Null at the end of the stream.
        /// </summary>
        public static byte[] ReadFrame(Stream s, out int typeSignature)
        {
            typeSignature = 0;
            var r = new BinaryReader(s);
            int length;
            try
            {
                length = r.ReadInt32();
            }
            catch (EndOfStreamException)
            {
                return null;
            }
            typeSignature = r.ReadInt32();
            var body = r.ReadBytes(length - 4);
            if (body.Length != length - 4) throw new EndOfStreamException();
            return body;
        }

        private Task<T> Enqueue<T>(Func<T> call, T failed)
        {
            var done = new TaskCompletionSource<T>();
            calls.Add(() =>
            {
                try
                {
                    done.SetResult(call());
                }
                catch (Exception e)
                {
                    if (LogLevel == LogLevel.Verbose) UnityEngine.Debug.Log("SSE failed: " + e.Message);
                    CloseNow();
                    done.SetResult(failed);
                }
            });
            return done.Task;
        }

        private void CloseNow()
        {
            if (tcp != null) tcp.Dispose();
            tcp = null;
            stream = null;
        }
    }
}
