/*
 * Drives a GifEncoder through a start, add-frame and finish sequence, driven by three request
 * messages. StartEncodingCall configures the encoder, opens the target file, resets the counters
 * and sets IsEncoding. AddFrameCall and FinishEncodingCall are refused with a logged error until
 * that has happened. Each added frame is timed and followed by an EncodingCompleted message
 * carrying the running frame count. Finishing can log totals and, on Windows only, open the
 * finished file.
 */
using System.Diagnostics;
using Moments.Encoder;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;

namespace Melvezo
{
	public class AniGifEncodeModule : Module
	{
		#region Messages

		public class StartEncodingCall : MessageBase
		{
			public string FilePath;
			public int FrameRate;
			public int Repeat = -1;
			public int Quality = 10;
		}

		public class AddFrameCall : MessageBase
		{
			public GifFrame Frame;
		}

		public class FinishEncodingCall : MessageBase
		{
			public bool ShowInfo;
			public bool OpenFile;
		}

		public class EncodingCompleted : MessageBase
		{
			public int FrameCount;
		}
		#endregion

		GifEncoder          encoder = new GifEncoder();
		Stopwatch stopwatch = new Stopwatch();

		string filePath;
		int frameCount;
		/// <summary>
		/// Sum in milliseconds of the time spent inside encoder.AddFrame alone, across all frames
		/// of the current recording.
		/// </summary>
		long totalEncodingTime;

		public bool IsEncoding { get; private set; }


		public override void OnRegistered()
		{
			// nothing to do
		}

		public override void OnUnregistering()
		{
			// nothing to do
		}


		[Handler]
		void Handler(StartEncodingCall msg)
		{
			encoder.SetRepeat(msg.Repeat);
			encoder.SetQuality(msg.Quality);
			encoder.SetFrameRate(msg.FrameRate);
			encoder.ResetSize();

			filePath = msg.FilePath;
			filePath.AssurePath();
			encoder.Start(filePath);
			frameCount = 0;
			totalEncodingTime = 0;
			IsEncoding = true;
		}

		[Handler]
		void Handler(AddFrameCall msg)
		{
			if (!IsEncoding)
			{
				Debug.LogError("AniGifEncodeModule.Handler(): Currently not encoding");
				return;
			}

			// Reset before Start makes ElapsedMilliseconds cover only this frame; without it the
			// stopwatch would accumulate across frames and be added in again.
			stopwatch.Reset();
			stopwatch.Start();
			encoder.AddFrame(msg.Frame);
			stopwatch.Stop();
   			frameCount++;

			totalEncodingTime += stopwatch.ElapsedMilliseconds;

			// Sent once per frame, so FrameCount equals the number of frames added so far in this
			// recording.
			var notify = new EncodingCompleted();
			notify.FrameCount = frameCount;
			Cord.DispatchTo(null, notify);
		}

		[Handler]
		void Handler(FinishEncodingCall msg)
		{
			if (!IsEncoding)
			{
				Debug.LogError("AniGifEncodeModule.Handler(): Currently not encoding");
				return;
			}

			encoder.Finish();
			// Cleared before the optional logging and file opening, so a later StartEncodingCall
			// is needed before frames are accepted again.
			IsEncoding = false;

			if (msg.ShowInfo)
			{
				// Float division of the totals, e.g. 900 ms over 60 frames gives 15.0 ms per
				// frame.
				float perFrameTime = totalEncodingTime / (float)frameCount;
				Debug.Log($"Encoding Finished: {filePath} / Frames: {frameCount} / {totalEncodingTime / 1000:F1}s / {perFrameTime:F1}ms");
			}

			if (msg.OpenFile)
			{
				// On other platforms OpenFile has no effect.
				if (UnityPlatform.Kind == PlatformKind.Windows)
				{
					var si = new ProcessStartInfo();
					si.FileName = filePath;
					// Shell execute hands the .gif path to the operating system, which opens it
					// with the associated application.
					si.UseShellExecute = true;
					Process.Start(si);
				}
			}
		}
	}
}
