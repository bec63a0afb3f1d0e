/*
 * Records what a camera renders into an animated GIF, sending frames to an AniGifEncodeModule
 * registered on a separate EncodingCord. StartRecording creates the cord on first use, allocates
 * the frame texture, sends StartEncodingCall and enables RenderImageAssistant, so that each
 * rendered image arrives as a Rendered message. That handler always passes the image through to
 * its destination. When enough real time has passed, it also draws the chosen Area, scaled to
 * Size, into frameTex and sends the pixels as an AddFrameCall. StopRecording disables the hook,
 * sends FinishEncodingCall and frees the texture. After that, EncodingCompleted messages can log
 * progress measured against the recorded frame count.
 */
using Moments.Encoder;
using UnityEngine;
using UnityEngine.UI;

namespace Melvezo
{
	public class AniGifModule : Module
	{
		public class Options
		{
			public int            Quality = 10;       // lower value is higher quality (1 - 30)
			public int            FrameRate = 15;
			public int            Repeat;             // -1 (once), 0 (loop forever), 1 ~ (repeat count)
			public PointI         Size;
			/// <summary>
			/// Source region in normalized texture coordinates; DrawQuad uses 1 - top and 1 -
			/// bottom, so top and bottom are measured down from the image's top edge.
			/// </summary>
			public RectF          Area;
			public bool           LogEncodingProgress;
			/// <summary>
			/// Period for the TimeTracker created in StopRecording, which throttles the progress
			/// logs.
			/// </summary>
			public float          EncodingProgressPeriod = 4.0f;
		}

		private class EncodingCord : Cord
		{
			public EncodingCord()
				: base()
			{
			}

			protected override void OnInitialize()
			{
				Polling = false;
				RegisterModule(new AniGifEncodeModule());
			}
		}

		public const string DEFAULT_SAVE_DIRECTORY = "Screenshots/AniGif";
		public const string DEFAULT_SAVE_NAME = "Ani";

		public string       SaveFileFolder = DEFAULT_SAVE_DIRECTORY;
		public string       SaveFileName = DEFAULT_SAVE_NAME;

		Camera              targetCamera;

		Options             opt;

		float               captureStartTime;
		float               lastFrameCaptureTime;
		int                 frameCount;

		TimeTracker         progressTracker;

		Material            blitMat;
		Texture2D           frameTex;
		/// <summary>
		/// Created on the first StartRecording and reused by later recordings; it is stopped and
		/// dropped only in OnUnregistering.
		/// </summary>
		Cord                cord;


		public bool IsRecording { get; private set; }

		public int RecordedFrameCount { get { return frameCount; } }

		public float RecordedTime { get { return lastFrameCaptureTime - captureStartTime; } }


		public override void OnRegistered()
		{
			PrepareBlitMaterial();
		}

		public override void OnUnregistering()
		{
			// Stopping here finishes the file without opening it.
			if (IsRecording)
				StopRecording(false);

			if (cord != null)
			{
				var msg = new Cord.StopCall();
				Cord.DispatchTo(cord, msg);
				// Dropping the reference makes a later StartRecording create a fresh cord.
				cord = null;
			}
			Smart.Cleanup(ref blitMat);
		}


		public void StartRecording(Camera camera, Options options)
		{
			targetCamera = camera;
			opt = options;
			PrepareEncoder();
			PrepareTexture();

			var msg = new AniGifEncodeModule.StartEncodingCall();
			// The folder is taken relative to the project and turned into a full path;
			// AssureUniqueFilePath chooses the final name from SaveFileName and the .gif
			// extension.
			msg.FilePath = UnityPath.ProjectToFullPath(SaveFileFolder).AssureUniqueFilePath(SaveFileName, ".gif");
			msg.Quality = opt.Quality;
			msg.FrameRate = opt.FrameRate;
			msg.Repeat = opt.Repeat;
			Cord.DispatchTo(cord, msg);

			IsRecording = true;
			// Zero marks that no frame has been captured yet; the Rendered handler tests for this
			// to start timing and counting.
			lastFrameCaptureTime = 0;

			RenderImageAssistant.Enable(targetCamera, this);
		}

		[Handler]
		void Handler(RenderImageAssistant.Rendered msg)
		{
			// The pass-through blit runs before the frame-rate check, so the camera output stays
			// visible on frames that are not captured.
			blitMat.SetTexture("_MainTex", msg.Source);
			Graphics.Blit(msg.Source, msg.Dest, blitMat);

			// With FrameRate 15 the interval is about 0.0667 s. Take last capture at 10.00: a
			// render at 10.05 is skipped, and one at 10.07 is captured and becomes the new last
			// capture time.
			float interval = 1.0f / opt.FrameRate;
			float next = lastFrameCaptureTime + interval;

			float timeNow = TimeEx.RealtimeSinceStartup;
			if (timeNow < next)
				return;
			// On the first frame, next is just one interval after zero, so the first render is
			// captured unless the app started less than one interval ago.
			if (lastFrameCaptureTime == 0)
			{
				lastFrameCaptureTime = next;
				captureStartTime = TimeEx.RealtimeSinceStartup;
				frameCount = 0;
			}
			else
			{
				// Storing the real time rather than next keeps every gap at least one interval
				// wide; late frames are not made up.
				lastFrameCaptureTime = timeNow;
			}

			// Temporary target of the output Size; BlitToFrameTexture draws Area into it and reads
			// it back into frameTex before it is released.
			var frameSrc = RenderTexture.GetTemporary(opt.Size.x, opt.Size.y, 0, msg.Source.format);
			BlitToFrameTexture(msg.Source, frameSrc);
			RenderTexture.ReleaseTemporary(frameSrc);

			var msg2 = new AniGifEncodeModule.AddFrameCall();
			msg2.Frame = new GifFrame();
			msg2.Frame.Width = frameTex.width;
			msg2.Frame.Height = frameTex.height;
			msg2.Frame.Data = frameTex.GetPixels32();
			Cord.DispatchTo(cord, msg2);

			// Counts only frames sent to the encoder; it becomes the denominator of the progress
			// percentage.
			frameCount++;
		}

		public void StopRecording(bool openFile)
		{
			IsRecording = false;
			RenderImageAssistant.Disable(targetCamera);

			var msg = new AniGifEncodeModule.FinishEncodingCall();
			msg.ShowInfo = true;
			msg.OpenFile = openFile;
			Cord.DispatchTo(cord, msg);
				
			CleanupTexture();
			targetCamera = null;

			// opt stays set after stopping because the progress handler reads LogEncodingProgress
			// and the tracker uses its period.
			progressTracker = TimeTracker.Create(opt.EncodingProgressPeriod, ClockType.UnityFrameTime);
		}

		[Handler]
		void Handler(AniGifEncodeModule.EncodingCompleted msg)
		{
			// Completions that arrive during recording are ignored; progress is reported only for
			// the encoding that remains after stop.
			if (IsRecording)
				return;

			if (!opt.LogEncodingProgress)
				return;

			if (progressTracker.IsPeriodOver)
			{	
				// For example, 30 encoded frames out of 120 recorded logs 25.00%.
				float progress = 100f * msg.FrameCount / frameCount;
				Debug.Log($"EncodingProgress: {progress:F2}%");
			}
		}

		void PrepareBlitMaterial()
		{
			blitMat = new Material(Shader.Find("Hidden/BlitCopy"));
			// HideAndDontSave keeps the material out of the hierarchy and out of saved data, so it
			// is destroyed explicitly with Smart.Cleanup in OnUnregistering.
			blitMat.hideFlags = HideFlags.HideAndDontSave;
		}

		void PrepareEncoder()
		{
			if (cord != null)
				return;

			cord = new EncodingCord();
			cord.Run("AniGifEncodingCord");
		}

		void PrepareTexture()
		{
			// Sized to opt.Size like the temporary render texture, because ReadPixels copies a
			// rectangle of frameTex's full size from it.
			frameTex = new Texture2D(opt.Size.x, opt.Size.y, TextureFormat.ARGB32, false);
		}

		void CleanupTexture()
		{
			Smart.Cleanup(ref frameTex);
		}

		void BlitToFrameTexture(RenderTexture src, RenderTexture dest)
		{
			// Pushing and popping the active render texture restores whatever target was active
			// before.
			RenderTextureEx.PushActive(dest);

			blitMat.SetTexture("_MainTex", src);
			GL.PushMatrix();
			// LoadOrtho maps 0..1 onto the target, so DrawQuad's unit square fills the whole
			// destination.
			GL.LoadOrtho();
			blitMat.SetPass(0);

			DrawQuad();

			GL.PopMatrix();

			frameTex.ReadPixels(new Rect(0, 0, frameTex.width, frameTex.height), 0, 0, false);

			RenderTextureEx.PopActive();
		}

		void DrawQuad()
		{
			// Four strip vertices cover the unit square. With Area left 0.25, right 0.75, top 0
			// and bottom 0.5, the v coordinates become 0.5 at the lower edge and 1.0 at the upper
			// edge, which captures the horizontal middle half of the image's upper half.
			GL.Begin(GL.TRIANGLE_STRIP);
			GL.TexCoord2(opt.Area.left, 1.0f - opt.Area.bottom);
			GL.Vertex3(0.0f, 0.0f, 0.0f);

			GL.TexCoord2(opt.Area.left, 1.0f - opt.Area.top);
			GL.Vertex3(0.0f, 1.0f, 0.0f);

			GL.TexCoord2(opt.Area.right, 1.0f - opt.Area.bottom);
			GL.Vertex3(1.0f, 0.0f, 0.0f);

			GL.TexCoord2(opt.Area.right, 1.0f - opt.Area.top);
			GL.Vertex3(1.0f, 1.0f, 0.0f);
			GL.End();
		}

		void Resize(Texture2D tex, int width, int height)
		{
			if (tex.width == width && tex.height == height)
				return;

			var pix = new Color[width * height];
			float wInterval = 1.0f / width;
			float hInterval = 1.0f / height;
			for (int i = 0; i < pix.Length; i++)
			{
				int x = i % width;
				int y = i / width;
				pix[i] = tex.GetPixelBilinear(wInterval * x, hInterval * y);
			}

			tex.Resize(width, height);
			tex.SetPixels(pix, 0);
			tex.Apply();
		}
	}
}
