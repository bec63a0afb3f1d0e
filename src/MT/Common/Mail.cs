/*
 * Describes one mail: sender, type, text, UTC send and expiry times, and attached items, with
 * Attachments starting as an empty list.
 */
using System;
using System.Collections.Generic;

namespace MT.Common
{
	public class Mail
	{
		public long Id;
		public long SenderId;
		public string SenderDisplayName;	// null if systemm
		public MailType Type;
		public string Title;
		public string Content;
		// Utc
		public DateTime TimeToSendUtc;
		// Utc
		public DateTime ExpiredAtUtc;
		public List<ServerItem> Attachments = new List<ServerItem>();

		/// <summary>
		/// An ExpiredAtUtc left at DateTime.MinValue, the default for an unset DateTime, marks the
		/// mail as not expirable.
		/// </summary>
		public bool IsExpirable => ExpiredAtUtc != DateTime.MinValue;
	}
}
