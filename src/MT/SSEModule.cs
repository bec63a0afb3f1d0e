using System.Collections;
using System.IO;
using Melvezo;
using MT.Protocol;
using LogLevel = SilvervineServerEngine.LogLevel;
using SSEClient = SilvervineServerEngine.SSEClient;

namespace MT
{
    /// <summary>
    /// Carries every request of MTProtocol to the game server and its reply back: the request half
    /// is written by MTSerializeRoutine, the reply half read and merged into the request, which is
    /// then answered. While not connected no request is taken, so senders see Success false.
    /// </summary>
    public class SSEModule : Module
    {
        public LogLevel SseLogLevel = LogLevel.Info;

        readonly SSEClient client = new SSEClient();
        readonly MTProtocol protocol = new MTProtocol();

        public bool IsConnected => client.IsConnected;

        public override void OnRegistered()
        {
            client.LogLevel = SseLogLevel;
        }

        public override void OnUnregistering()
        {
            client.Close();
        }

        public IEnumerator Connect(string host, int port)
        {
            var connect = client.Connect(host, port, 3000);
            while (!connect.IsCompleted)
                yield return null;
        }

        public void Disconnect()
        {
            client.Close();
        }

        [RequestHandler]
        bool Handler(SuccessRequestBase req)
        {
            SSE.SSEProtocol.Entry entry;
            if (!protocol.Entries.TryGetValue(req.GetType(), out entry) || !client.IsConnected)
                return false;
            Chore.Execute(Carry(req, entry.TypeSignature));
            return true;
        }

        IEnumerator Carry(SuccessRequestBase req, int typeSignature)
        {
            var body = new MemoryStream();
            MTSerializeRoutine.SerializeReq(new BinaryWriter(body), req);
            var call = client.Call(typeSignature, body.ToArray());
            while (!call.IsCompleted)
                yield return null;

            if (call.Result == null)
            {
                req.ReplyResult(false);
                yield break;
            }
            var rep = MTSerializeRoutine.DeserializeRep(new BinaryReader(new MemoryStream(call.Result)), req);
            MTSerializeRoutine.MergeRequestReply(req, rep);
            req.Reply();
        }
    }
}
