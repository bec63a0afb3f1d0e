/*
 * Performs file reads and writes for request messages and turns the outcome into a reply. Each
 * handler is registered with ChoreScheme.Thread and passes its I/O to Execute. Execute stores any
 * exception on the request, sets Success from it, and queues the reply on the cord captured at
 * registration. Because of that, OnRegistered must run before any request is handled.
 */
using System.IO;
using System.Text;

namespace Melvezo
{
	/// <summary>
	/// A module using File IO and processing it into Request/Reply or Message model.
	/// </summary>
	public class FileLoadModule : Module
	{
		public class ModuleRequestBase : SuccessRequestBase
		{
			[Reply]
			public System.Exception Exception;
		}

		public class ReadBytesRequest : ModuleRequestBase
		{
			public string Path;
			[Reply]
			public byte[] Data;
		}

		public class WriteBytesRequest : ModuleRequestBase
		{
			public string Path;
			public byte[] Data;
		}

		public class ReadTextRequest : ModuleRequestBase
		{
			public string Path;
			public System.Text.Encoding Encoding;
			[Reply]
			public string Data;
		}

		public class WriteTextRequest : ModuleRequestBase
		{
			public string Path;
			public System.Text.Encoding Encoding;
			public string Data;
		}

		private System.Text.Encoding utf8NoBOM;
		private Cord cord;

		#region [Module Overrides]
		public override void OnRegistered()
		{
			// UTF-8 without a byte order mark that throws on invalid bytes; it is used as the
			// default for text writes.
			utf8NoBOM = new System.Text.UTF8Encoding(false, true);
			cord = Cord.Current;
		}

		public override void OnUnregistering()
		{
		}
		#endregion //[Module Overrides]
		

		#region [Message Handlers]
		[RequestHandler(ChoreScheme.Thread)]
		void Handler(ReadBytesRequest req)
		{
			Execute(req, (r) => { r.Data = File.ReadAllBytes(r.Path); });
		}
		
		[RequestHandler(ChoreScheme.Thread)]
		void Handler(WriteBytesRequest req)
		{
			Execute(req, (r) => { File.WriteAllBytes(r.Path, r.Data); });
		}

		[RequestHandler(ChoreScheme.Thread)]
		void Handler(ReadTextRequest req)
		{
			// Reads default to Encoding.UTF8, while writes below default to the BOM-less encoding.
			if (req.Encoding == null) req.Encoding = Encoding.UTF8;
			Execute(req, (r) => {r.Data = File.ReadAllText(r.Path, r.Encoding);});
		}

		[RequestHandler(ChoreScheme.Thread)]
		void Handler(WriteTextRequest req)
		{
			if (req.Encoding == null) req.Encoding = utf8NoBOM;
			Execute(req, (r) => {File.WriteAllText(r.Path, r.Data, r.Encoding);});
		}
		#endregion

		void Execute<T>(T req, System.Action<T> action) where T:ModuleRequestBase
		{
			try
			{
				action(req);
			}
			catch (System.Exception ex)
			{
				req.Exception = ex;
			}
			
			// The reply is queued on the captured cord's queue whether the action succeeded or
			// threw.
			req.Success = req.Exception == null;
			cord.GetQueue().EnqueueReply(null, /* callback */ req);
		}
	}
}
