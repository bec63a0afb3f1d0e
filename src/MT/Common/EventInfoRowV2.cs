using System;
using Melvezo;

namespace MT.Common
{
	// v1 version has a problem that cannot tell IDateTime.Kind(Utc, Utc)
	public class EventInfoRowV2
	{
		/// <summary>
		/// When IsClockTime is set, Begin and End hold local wall-clock values; otherwise they are
		/// UTC and the Utc* properties return them unchanged.
		/// </summary>
		public string Id;
		public string Type;
		public DateTime Begin;
		public DateTime End;
		public bool Active;
		public bool IsClockTime;
		public string ArgsForClient;

		// Utc
		public DateTime UtcBegin => IsClockTime ? DateTime.SpecifyKind(Begin, DateTimeKind.Local).ToUniversalTime() : Begin;
		// Utc
		public DateTime UtcEnd => IsClockTime ? DateTime.SpecifyKind(End, DateTimeKind.Local).ToUniversalTime() : End;

		// (Utc, Local) or (Local, Local)
		public DateTime ClockBegin => IsClockTime ?  Begin.ToClockTime() : Begin.ToLocalTime().ToClockTime();
		// (Utc, Local) or (Local, Local)
		public DateTime ClockEnd => IsClockTime ?  End.ToClockTime() : End.ToLocalTime().ToClockTime();

		// baseTime must be IDateTime(Local, Local)
		public TimeSpan GetRemainTimeFromClock(DateTime baseTime)
		{
			// Throws rather than convert, so a UTC or unspecified-kind time can never be compared
			// against the clock-time bounds.
			if (baseTime.IsClockTime() == false) throw new Exception("Wrong DateTime.Kind");

			// Negative once the clock end has passed; callers must handle a negative span.
			return ClockEnd - baseTime;
		}

		// baseTime must be IDateTime(Local, Local)
		public bool IsBetweenPeriodFromClock(DateTime baseTime)
		{
			if (baseTime.IsClockTime() == false) throw new Exception("Wrong DateTime.Kind");

			// Half-open range: true at exactly ClockBegin, false at exactly ClockEnd.
			return ClockBegin <= baseTime && baseTime < ClockEnd;
		}

		/// <summary>
		/// Same Local clock-time precondition as the two methods above; ignores Begin, so it is
		/// also true before the period starts.
		/// </summary>
		public bool IsUntilPeriodFromClock(DateTime baseTime)
		{
			if (baseTime.IsClockTime() == false) throw new Exception("Wrong DateTime.Kind");

			return baseTime < ClockEnd;
		}
	}
}
