/*
 * Forwards each Event message to Unity Analytics as a custom event, after enabling device stats
 * and setting the user id to the device identifier at registration.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

#pragma warning disable 0618

public class AnalyticsController : Melvezo.Module
{
	public class Event : Melvezo.MessageBase
	{
		public string Name;
		public Dictionary<string, object> Params = new Dictionary<string, object>();
	}

	public override void OnRegistered() {
		Analytics.deviceStatsEnabled = true;
		Analytics.SetUserId(UnityEngine.SystemInfo.deviceUniqueIdentifier);
    }

	[Melvezo.Handler]
	private void Handler(Event msg) {
		// A message with no parameters sends null instead of an empty table.
		Analytics.CustomEvent(msg.Name, msg.Params.Count == 0 ? null : msg.Params);
	}
}

#pragma warning restore 0618
