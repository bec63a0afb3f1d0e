/*
 * Holds an event id and stage number with a UTC instant, EffectiveUntilUtc.
 */
using System;

namespace MT.Common
{
	public class EventStageProgress
	{
		public string EventId;
		public int StageNumber;
		// Utc
		public DateTime EffectiveUntilUtc;
	}
}
