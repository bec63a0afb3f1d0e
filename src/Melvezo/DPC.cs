/*
 * Runs an action later by wrapping it in a Dpc_Internal message that GameSystem delivers after the
 * given delay to DPCModule's handler, which simply invokes it. DPC is a static front that forwards
 * to DPCModule, and the periodic form sends the same message again from inside the wrapped action.
 */
using System;

namespace Melvezo
{
	/// <summary>
	/// Delayed Procedure Call
	/// </summary>
	public class DPC
	{
		public static void Reserve(float delay, Action procedure)
		{
			DPCModule.Reserve(delay, procedure);
		}

		public static void PeriodicReserve(float period, Action procedure)
		{
			DPCModule.PeriodicReserve(period, procedure);
		}
	}

	/// <summary>
	/// A module for DPC, makes it easy to use delayed call.
	/// </summary>
	public class DPCModule : Module
	{
		public class Dpc_Internal : MessageBase
		{
			public float Delay;
			public Action Procedure;
		}

		public override void Update()
		{
		}

		[Handler]
		void Handler_Dpc_Internal(Dpc_Internal msg)
		{
			msg.Procedure();
		}
		
		public static void Reserve(float delay, Action procedure)
		{
			Dpc_Internal msg = new Dpc_Internal();
			msg.Delay = delay;
			msg.Procedure = procedure;
			GameSystem.DelayedDispatch(msg.Delay, msg, null);
		}

		public static void PeriodicReserve(float period, Action procedure)
		{
			Dpc_Internal msg = new Dpc_Internal();
			msg.Delay = period;
			// The wrapper schedules the next run only after the user action returns, so if it
			// throws, no further run is scheduled.
			msg.Procedure = () =>
			{
				procedure();
				GameSystem.DelayedDispatch(msg.Delay, msg, null);
			};
			GameSystem.DelayedDispatch(msg.Delay, msg, null);
		}
	}
}
