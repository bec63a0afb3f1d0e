/*
 * Counts frames and recomputes Fps once at least one second of real time has passed.
 */
using UnityEngine;

namespace Melvezo
{
	public class FpsModule : Module
	{
		public float ElapsedTime;
		public int Frames;
		public float Fps;
		public bool FpsChanged;

		float lastMeasureTime;

		public override void Update()
		{
			++Frames;

			float t = Time.realtimeSinceStartup;
			if (t - lastMeasureTime >= 1.0f)
			{
				ElapsedTime = t - lastMeasureTime;
				lastMeasureTime = t;
				// For example, 61 frames over 1.02 seconds gives about 59.8; FpsChanged is true
				// only on that update.
				Fps = (float)Frames / ElapsedTime;
				Frames = 0;
				FpsChanged = true;
			}
			else
			{
				FpsChanged = false;
			}
		}
	}
}
