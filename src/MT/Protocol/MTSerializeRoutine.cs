/*
 * Converts protocol objects to and from a compact binary form over BinaryWriter and BinaryReader.
 * Each type has a static overload pair, and nested members are written by calling back into the
 * overload that matches their static type. Every reader must consume fields in exactly the order
 * its writer emits them, because the stream carries no field names: one misplaced read shifts
 * every later value. Optional objects and collections are preceded by a one-byte presence flag,
 * collections by a 7-bit-encoded count, and null strings go out as empty strings. For the two
 * message types, Serialize covers all fields, the Req pair carries only the request half, the Rep
 * pair carries the reply half, and MergeRequestReply copies a decoded reply onto the pending
 * request.
 */
using System;
using System.IO;
using Melvezo;

namespace MT.Protocol {
	public partial class MTSerializeRoutine : ITagSerializeRoutine {
		/// <summary>
		/// Builds a new Friend and never reads the target argument, which only selects this
		/// overload. Object initializer members run top to bottom, so this list is the wire order:
		/// a 64-bit id, a string, an Int32, a string, an Int32, then two DateTimes.
		/// </summary>
		public static MT.Common.Friend Deserialize( BinaryReader reader , MT.Common.Friend target ) {
			return new MT.Common.Friend() {
				UserId = reader.ReadInt64(),
				Npsn = reader.ReadLengthCheckedString(),
				StageNumber = reader.ReadInt32(),
				ButterflyEventId = reader.ReadLengthCheckedString(),
				ButterflyCatchCount = reader.ReadInt32(),
				LastHeartAskingTime = reader.ReadDateTime(),
				LastHeartSendingTime = reader.ReadDateTime(),
			};
		}
		/// <summary>
		/// Writes a count and then, for each element, a presence byte followed by the element only
		/// when it is non-null, so null slots come back as null at the same index. A null list is
		/// written with count 0 and therefore reads back as an empty list, not null.
		/// </summary>
		public static void Serialize( BinaryWriter writer , System.Collections.Generic.List<MT.Common.Friend> target ) {
			int targetCount = target == null ? 0 : target.Count;

			// 7-bit encoding stores counts 0 to 127 in one byte and a count like 300 in two,
			// keeping short lists small.
			writer.Write7BitEncodedInt( targetCount );

			for ( int i = 0; i < targetCount; ++i ) {
				var relay = target[i];

				bool hasValue257 = relay != null;
				writer.Write( hasValue257 );

				if ( hasValue257 ) {
					// Overload resolution on the static type Friend routes this to the
					// single-Friend writer.
					Serialize( writer , relay );
				}
			}
		}
		/// <summary>
		/// Mirrors the list writer: reads the count, checks it against the bytes left, then for
		/// each slot reads the presence byte and either decodes a Friend or adds null.
		/// </summary>
		public static System.Collections.Generic.List<MT.Common.Friend> Deserialize( BinaryReader reader , System.Collections.Generic.List<MT.Common.Friend> target ) {
			int targetCount = reader.Read7BitEncodedInt();

			// Rejects a count that cannot fit in the remaining bytes at 26 bytes per element,
			// before the list allocates that capacity. The long cast keeps the product from
			// wrapping: a count of 100,000,000 gives 2,600,000,000, above int.MaxValue.
			if ( reader.GetLengthLeft() < (long)targetCount * 26 ) {
				reader.ThrowEndOfStream();
			}

			// Any list passed in is discarded, so callers must use the return value.
			target = new System.Collections.Generic.List<MT.Common.Friend>( targetCount );

			for ( int i = 0; i < targetCount; ++i ) {
				// relay is null and serves only to pick the single-Friend overload; the decoded
				// object replaces it.
				MT.Common.Friend relay = null;

				bool hasValue258 = reader.ReadBoolean();

				if ( hasValue258 ) {
					relay = Deserialize( reader , relay );
				}

				target.Add( relay );
			}

			return target;
		}
		/// <summary>
		/// Writes a mail's fields in a fixed order: two 64-bit ids, the strings with null mapped to
		/// empty, the enum as its int, and two timestamps. Attachments follows behind a presence
		/// byte so that null is restored as null.
		/// </summary>
		public static void Serialize( BinaryWriter writer , MT.Common.Mail target ) {
			writer.Write( target.Id );
			writer.Write( target.SenderId );
			writer.WriteLengthCheckedString( target.SenderDisplayName ?? string.Empty );
			// The cast writes the underlying int, and the reader casts it back without checking,
			// so an int with no named MailType member still decodes.
			writer.Write( (int)target.Type );
			writer.WriteLengthCheckedString( target.Title ?? string.Empty );
			writer.WriteLengthCheckedString( target.Content ?? string.Empty );
			writer.Write( target.TimeToSendUtc );
			writer.Write( target.ExpiredAtUtc );

			bool hasValue254 = target.Attachments != null;
			writer.Write( hasValue254 );

			if ( hasValue254 ) {
				Serialize( writer , target.Attachments );
			}
		}
		public static MT.Common.Mail Deserialize( BinaryReader reader , MT.Common.Mail target ) {
			// The argument is overwritten with a fresh Mail; it exists only to select this
			// overload.
			target = new MT.Common.Mail();

			target.Id = reader.ReadInt64();
			target.SenderId = reader.ReadInt64();
			target.SenderDisplayName = reader.ReadLengthCheckedString();
			target.Type = (MT.Common.MailType)reader.ReadInt32();
			target.Title = reader.ReadLengthCheckedString();
			target.Content = reader.ReadLengthCheckedString();
			target.TimeToSendUtc = reader.ReadDateTime();
			target.ExpiredAtUtc = reader.ReadDateTime();

			// When this flag is false, Attachments keeps whatever value the new Mail was
			// constructed with.
			bool hasValue255 = reader.ReadBoolean();

			if ( hasValue255 ) {
				// target.Attachments is passed so overload resolution picks the reader for its
				// type, and the result is assigned back.
				target.Attachments = Deserialize( reader , target.Attachments );
			}

			return target;
		}
		/// <summary>
		/// Uses the same element layout as the friend list: a count, then for each item a presence
		/// byte and the mail when present.
		/// </summary>
		public static void Serialize( BinaryWriter writer , System.Collections.Generic.List<MT.Common.Mail> target ) {
			int targetCount = target == null ? 0 : target.Count;

			writer.Write7BitEncodedInt( targetCount );

			for ( int i = 0; i < targetCount; ++i ) {
				var relay = target[i];

				bool hasValue256 = relay != null;
				writer.Write( hasValue256 );

				if ( hasValue256 ) {
					Serialize( writer , relay );
				}
			}
		}
		/// <summary>
		/// Reads the count, checks it against the bytes left using a 32-byte-per-element floor,
		/// then decodes each slot into a mail or null.
		/// </summary>
		public static System.Collections.Generic.List<MT.Common.Mail> Deserialize( BinaryReader reader , System.Collections.Generic.List<MT.Common.Mail> target ) {
			int targetCount = reader.Read7BitEncodedInt();

			// Without the long cast, any count of 67,108,864 or more times 32 would reach 2^31 and
			// wrap negative, slipping past this check.
			if ( reader.GetLengthLeft() < (long)targetCount * 32 ) {
				reader.ThrowEndOfStream();
			}

			target = new System.Collections.Generic.List<MT.Common.Mail>( targetCount );

			for ( int i = 0; i < targetCount; ++i ) {
				MT.Common.Mail relay = null;

				bool hasValue257 = reader.ReadBoolean();

				if ( hasValue257 ) {
					relay = Deserialize( reader , relay );
				}

				target.Add( relay );
			}

			return target;
		}
		/// <summary>
		/// Writes the count and then each string, with null mapped to empty. A set holding both
		/// null and "" therefore emits two identical strings, and the reader's Add keeps only one,
		/// so the decoded set can be one smaller than the written count.
		/// </summary>
		public static void Serialize( BinaryWriter writer , System.Collections.Generic.HashSet<string> target ) {
			int targetCount = target == null ? 0 : target.Count;

			writer.Write7BitEncodedInt( targetCount );

			// Iteration follows the set's enumeration order, which the reader never relies on,
			// since a set has no positions.
			foreach ( var relay in target ) {
				var relay2 = relay ?? string.Empty;

				writer.WriteLengthCheckedString( relay2 );
			}
		}
		public static System.Collections.Generic.HashSet<string> Deserialize( BinaryReader reader , System.Collections.Generic.HashSet<string> target ) {
			int targetCount = reader.Read7BitEncodedInt();

			// Requires at least one byte left per declared element before any string is read.
			if ( reader.GetLengthLeft() < targetCount ) {
				reader.ThrowEndOfStream();
			}

			// Unlike the list readers, the set is created without a capacity hint.
			target = new System.Collections.Generic.HashSet<string>();

			for ( int i = 0; i < targetCount; ++i ) {
				string relay = null;

				relay = reader.ReadLengthCheckedString();

				// HashSet.Add returns false and keeps the single existing copy when a string
				// repeats, rather than throwing.
				target.Add( relay );
			}

			return target;
		}
		/// <summary>
		/// Writes three booleans of one byte each, then BoughtIds behind a presence byte. The
		/// reader restores them in the same order.
		/// </summary>
		public static void Serialize( BinaryWriter writer , MT.Common.InAppPayInfo target ) {
			writer.Write( target.IsCoin1Bought );
			writer.Write( target.IsCoin2Bought );
			writer.Write( target.IsCoin3Bought );

			bool hasValue255 = target.BoughtIds != null;
			writer.Write( hasValue255 );

			if ( hasValue255 ) {
				Serialize( writer , target.BoughtIds );
			}
		}
		public static MT.Common.InAppPayInfo Deserialize( BinaryReader reader , MT.Common.InAppPayInfo target ) {
			target = new MT.Common.InAppPayInfo();

			target.IsCoin1Bought = reader.ReadBoolean();
			target.IsCoin2Bought = reader.ReadBoolean();
			target.IsCoin3Bought = reader.ReadBoolean();

			bool hasValue256 = reader.ReadBoolean();

			if ( hasValue256 ) {
				// BoughtIds still holds its constructed value here; passing it selects the reader
				// for its type.
				target.BoughtIds = Deserialize( reader , target.BoughtIds );
			}

			return target;
		}
		/// <summary>
		/// Fixed-shape record with no presence flags, so every field is always written. The reader
		/// takes Int32, Int32, DateTime, the enum as Int32, Int32, DateTime, DateTime, so the
		/// writer's order must stay exactly this.
		/// </summary>
		public static void Serialize( BinaryWriter writer , MT.Common.DailyRewardSolid target ) {
			writer.Write( target.MaxFirstRewardDayNumberInPast );
			writer.Write( target.LastFirstRewardDayNumber );
			writer.Write( target.LastFirstRewardTimestamp );
			writer.Write( (int)target.BasicRewardTable );
			writer.Write( target.LastBasicRewardDayNumber );
			writer.Write( target.LastBasicRewardTimestamp );
			writer.Write( target.Timestamp );
		}
		/// <summary>
		/// Initializer members execute in textual order, which keeps this read order matched to the
		/// writer above.
		/// </summary>
		public static MT.Common.DailyRewardSolid Deserialize( BinaryReader reader , MT.Common.DailyRewardSolid target ) {
			return new MT.Common.DailyRewardSolid() {
				MaxFirstRewardDayNumberInPast = reader.ReadInt32(),
				LastFirstRewardDayNumber = reader.ReadInt32(),
				LastFirstRewardTimestamp = reader.ReadDateTime(),
				BasicRewardTable = (MT.Common.BasicDailyRewardTable)reader.ReadInt32(),
				LastBasicRewardDayNumber = reader.ReadInt32(),
				LastBasicRewardTimestamp = reader.ReadDateTime(),
				Timestamp = reader.ReadDateTime(),
			};
		}
		/// <summary>
		/// Writes the whole message, request header and reply fields together. The byte sequence is
		/// identical to SerializeRep, so Deserialize and DeserializeRep can each read the other's
		/// output.
		/// </summary>
		public static void Serialize( BinaryWriter writer , SyncReqV3 target ) {
			writer.Write( (int)target.FlagValue );
			// Filter is carried only when it is a string. Any other value, including null, writes
			// false and nothing more, and the reader then leaves Filter unset.
			bool polymorphicCheck265 = target.Filter is string;
			writer.Write( polymorphicCheck265 );
			if ( polymorphicCheck265 ) {
				// BinaryWriter's string overload writes a 7-bit length prefix and UTF-8 bytes,
				// matching BinaryReader.ReadString on the other side rather than the
				// length-checked string helpers used for other fields.
				writer.Write( target.Filter as string );
			}
			writer.Write( target.LastPostReportId );

			// Each optional member from here on follows one pattern: one presence byte, then the
			// member through the overload matching its static type.
			bool hasValue266 = target.PayItems != null;
			writer.Write( hasValue266 );

			if ( hasValue266 ) {
				Serialize( writer , target.PayItems );
			}

			bool hasValue267 = target.StageAdjustRows != null;
			writer.Write( hasValue267 );

			if ( hasValue267 ) {
				Serialize( writer , target.StageAdjustRows );
			}

			bool hasValue268 = target.StageFixRows != null;
			writer.Write( hasValue268 );

			if ( hasValue268 ) {
				Serialize( writer , target.StageFixRows );
			}

			bool hasValue269 = target.EventInfos != null;
			writer.Write( hasValue269 );

			if ( hasValue269 ) {
				Serialize( writer , target.EventInfos );
			}

			bool hasValue270 = target.SpecialOffers != null;
			writer.Write( hasValue270 );

			if ( hasValue270 ) {
				Serialize( writer , target.SpecialOffers );
			}
			// Plain values are written unconditionally between the optional blocks; their position
			// in this sequence is part of the format.
			writer.Write( target.MainStageNumber );
			writer.Write( target.MainStageLimit );
			writer.WriteLengthCheckedString( target.RepeatStageGroup ?? string.Empty );

			bool hasValue271 = target.TotalItems != null;
			writer.Write( hasValue271 );

			if ( hasValue271 ) {
				Serialize( writer , target.TotalItems );
			}
			writer.WriteLengthCheckedString( target.SnsId ?? string.Empty );

			bool hasValue272 = target.Friends != null;
			writer.Write( hasValue272 );

			if ( hasValue272 ) {
				Serialize( writer , target.Friends );
			}

			bool hasValue273 = target.Mails != null;
			writer.Write( hasValue273 );

			if ( hasValue273 ) {
				Serialize( writer , target.Mails );
			}

			bool hasValue274 = target.InAppPayInfo != null;
			writer.Write( hasValue274 );

			if ( hasValue274 ) {
				Serialize( writer , target.InAppPayInfo );
			}

			bool hasValue275 = target.DailyRewardSolid != null;
			writer.Write( hasValue275 );

			if ( hasValue275 ) {
				Serialize( writer , target.DailyRewardSolid );
			}
		}
		/// <summary>
		/// Reads the full layout written by Serialize and returns the new SyncReqV3 typed as
		/// MessageCore, so callers cast back to reach its fields.
		/// </summary>
		public static MessageCore Deserialize( BinaryReader reader , SyncReqV3 target ) {
			// Any member whose presence byte is false keeps the value this constructor gave it.
			target = new Protocol.SyncReqV3();
			target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
			bool polymorphicCheck265 = reader.ReadBoolean();
			if ( polymorphicCheck265 ) {
				target.Filter = reader.ReadString();
			}
			target.LastPostReportId = reader.ReadInt64();

			bool hasValue266 = reader.ReadBoolean();

			if ( hasValue266 ) {
				target.PayItems = Deserialize( reader , target.PayItems );
			}

			bool hasValue267 = reader.ReadBoolean();

			if ( hasValue267 ) {
				target.StageAdjustRows = Deserialize( reader , target.StageAdjustRows );
			}

			bool hasValue268 = reader.ReadBoolean();

			if ( hasValue268 ) {
				target.StageFixRows = Deserialize( reader , target.StageFixRows );
			}

			bool hasValue269 = reader.ReadBoolean();

			if ( hasValue269 ) {
				target.EventInfos = Deserialize( reader , target.EventInfos );
			}

			bool hasValue270 = reader.ReadBoolean();

			if ( hasValue270 ) {
				target.SpecialOffers = Deserialize( reader , target.SpecialOffers );
			}
			target.MainStageNumber = reader.ReadInt32();
			target.MainStageLimit = reader.ReadInt32();
			target.RepeatStageGroup = reader.ReadLengthCheckedString();

			bool hasValue271 = reader.ReadBoolean();

			if ( hasValue271 ) {
				target.TotalItems = Deserialize( reader , target.TotalItems );
			}
			target.SnsId = reader.ReadLengthCheckedString();

			bool hasValue272 = reader.ReadBoolean();

			if ( hasValue272 ) {
				target.Friends = Deserialize( reader , target.Friends );
			}

			bool hasValue273 = reader.ReadBoolean();

			if ( hasValue273 ) {
				target.Mails = Deserialize( reader , target.Mails );
			}

			bool hasValue274 = reader.ReadBoolean();

			if ( hasValue274 ) {
				target.InAppPayInfo = Deserialize( reader , target.InAppPayInfo );
			}

			bool hasValue275 = reader.ReadBoolean();

			if ( hasValue275 ) {
				target.DailyRewardSolid = Deserialize( reader , target.DailyRewardSolid );
			}
			return target;
		}
		/// <summary>
		/// The request half carries only the flag and the filter; the rest of the payload travels
		/// in the reply.
		/// </summary>
		public static void SerializeReq( BinaryWriter writer , SyncReqV3 target ) {
			writer.Write( (int)target.FlagValue );
			bool polymorphicCheck265 = target.Filter is string;
			writer.Write( polymorphicCheck265 );
			if ( polymorphicCheck265 ) {
				writer.Write( target.Filter as string );
			}
		}
		/// <summary>
		/// The reply half repeats the flag and filter before the payload, exactly as Serialize
		/// does.
		/// </summary>
		public static void SerializeRep( BinaryWriter writer , SyncReqV3 target ) {
			writer.Write( (int)target.FlagValue );
			bool polymorphicCheck265 = target.Filter is string;
			writer.Write( polymorphicCheck265 );
			if ( polymorphicCheck265 ) {
				writer.Write( target.Filter as string );
			}
			writer.Write( target.LastPostReportId );

			bool hasValue266 = target.PayItems != null;
			writer.Write( hasValue266 );

			if ( hasValue266 ) {
				Serialize( writer , target.PayItems );
			}

			bool hasValue267 = target.StageAdjustRows != null;
			writer.Write( hasValue267 );

			if ( hasValue267 ) {
				Serialize( writer , target.StageAdjustRows );
			}

			bool hasValue268 = target.StageFixRows != null;
			writer.Write( hasValue268 );

			if ( hasValue268 ) {
				Serialize( writer , target.StageFixRows );
			}

			bool hasValue269 = target.EventInfos != null;
			writer.Write( hasValue269 );

			if ( hasValue269 ) {
				Serialize( writer , target.EventInfos );
			}

			bool hasValue270 = target.SpecialOffers != null;
			writer.Write( hasValue270 );

			if ( hasValue270 ) {
				Serialize( writer , target.SpecialOffers );
			}
			writer.Write( target.MainStageNumber );
			writer.Write( target.MainStageLimit );
			writer.WriteLengthCheckedString( target.RepeatStageGroup ?? string.Empty );

			bool hasValue271 = target.TotalItems != null;
			writer.Write( hasValue271 );

			if ( hasValue271 ) {
				Serialize( writer , target.TotalItems );
			}
			writer.WriteLengthCheckedString( target.SnsId ?? string.Empty );

			bool hasValue272 = target.Friends != null;
			writer.Write( hasValue272 );

			if ( hasValue272 ) {
				Serialize( writer , target.Friends );
			}

			bool hasValue273 = target.Mails != null;
			writer.Write( hasValue273 );

			if ( hasValue273 ) {
				Serialize( writer , target.Mails );
			}

			bool hasValue274 = target.InAppPayInfo != null;
			writer.Write( hasValue274 );

			if ( hasValue274 ) {
				Serialize( writer , target.InAppPayInfo );
			}

			bool hasValue275 = target.DailyRewardSolid != null;
			writer.Write( hasValue275 );

			if ( hasValue275 ) {
				Serialize( writer , target.DailyRewardSolid );
			}
		}
		/// <summary>
		/// Reads only what SerializeReq writes: the flag and the optional filter. On a stream
		/// produced by Serialize or SerializeRep, it would leave the payload bytes unread.
		/// </summary>
		public static RequestBase DeserializeReq( BinaryReader reader , SyncReqV3 target ) {
			target = new Protocol.SyncReqV3();
			target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
			bool polymorphicCheck265 = reader.ReadBoolean();
			if ( polymorphicCheck265 ) {
				target.Filter = reader.ReadString();
			}
			return target;
		}
		/// <summary>
		/// Reads the reply layout into a fresh SyncReqV3 and returns it as a RequestBase; that
		/// object can then be passed as rep to MergeRequestReply.
		/// </summary>
		public static RequestBase DeserializeRep( BinaryReader reader , SyncReqV3 target ) {
			target = new Protocol.SyncReqV3();
			target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
			bool polymorphicCheck265 = reader.ReadBoolean();
			if ( polymorphicCheck265 ) {
				target.Filter = reader.ReadString();
			}
			target.LastPostReportId = reader.ReadInt64();

			bool hasValue266 = reader.ReadBoolean();

			if ( hasValue266 ) {
				target.PayItems = Deserialize( reader , target.PayItems );
			}

			bool hasValue267 = reader.ReadBoolean();

			if ( hasValue267 ) {
				target.StageAdjustRows = Deserialize( reader , target.StageAdjustRows );
			}

			bool hasValue268 = reader.ReadBoolean();

			if ( hasValue268 ) {
				target.StageFixRows = Deserialize( reader , target.StageFixRows );
			}

			bool hasValue269 = reader.ReadBoolean();

			if ( hasValue269 ) {
				target.EventInfos = Deserialize( reader , target.EventInfos );
			}

			bool hasValue270 = reader.ReadBoolean();

			if ( hasValue270 ) {
				target.SpecialOffers = Deserialize( reader , target.SpecialOffers );
			}
			target.MainStageNumber = reader.ReadInt32();
			target.MainStageLimit = reader.ReadInt32();
			target.RepeatStageGroup = reader.ReadLengthCheckedString();

			bool hasValue271 = reader.ReadBoolean();

			if ( hasValue271 ) {
				target.TotalItems = Deserialize( reader , target.TotalItems );
			}
			target.SnsId = reader.ReadLengthCheckedString();

			bool hasValue272 = reader.ReadBoolean();

			if ( hasValue272 ) {
				target.Friends = Deserialize( reader , target.Friends );
			}

			bool hasValue273 = reader.ReadBoolean();

			if ( hasValue273 ) {
				target.Mails = Deserialize( reader , target.Mails );
			}

			bool hasValue274 = reader.ReadBoolean();

			if ( hasValue274 ) {
				target.InAppPayInfo = Deserialize( reader , target.InAppPayInfo );
			}

			bool hasValue275 = reader.ReadBoolean();

			if ( hasValue275 ) {
				target.DailyRewardSolid = Deserialize( reader , target.DailyRewardSolid );
			}
			return target;
		}
		/* 실제 SyncReq가 처리될 때 req에 응답 패킷이 덮어씌워진다. */
		public static void MergeRequestReply( SyncReqV3 req , SyncReqV3 rep ) {
			// Copies every field except Filter, which stays as the request set it. Assignment
			// shares references rather than duplicating them, so after the merge the Friends and
			// Mails lists, for instance, are the same objects in req and rep.
			req.FlagValue = rep.FlagValue;
			req.LastPostReportId = rep.LastPostReportId;
			req.PayItems = rep.PayItems;
			req.StageAdjustRows = rep.StageAdjustRows;
			req.StageFixRows = rep.StageFixRows;
			req.EventInfos = rep.EventInfos;
			req.SpecialOffers = rep.SpecialOffers;
			req.MainStageNumber = rep.MainStageNumber;
			req.MainStageLimit = rep.MainStageLimit;
			req.RepeatStageGroup = rep.RepeatStageGroup;
			req.TotalItems = rep.TotalItems;
			req.SnsId = rep.SnsId;
			req.Friends = rep.Friends;
			req.Mails = rep.Mails;
			req.InAppPayInfo = rep.InAppPayInfo;
			req.DailyRewardSolid = rep.DailyRewardSolid;
		}
		/// <summary>
		/// Full message: the flag and filter, nine Int32 counters that the request half carries,
		/// then four boolean-plus-timestamp pairs and a final stash timestamp that the reply half
		/// carries.
		/// </summary>
		public static void Serialize( BinaryWriter writer , ProbeSolidTimestampsReq target ) {
			writer.Write( (int)target.FlagValue );
			bool polymorphicCheck276 = target.Filter is string;
			writer.Write( polymorphicCheck276 );
			if ( polymorphicCheck276 ) {
				writer.Write( target.Filter as string );
			}
			writer.Write( target.StoryCurrentAreaNumber );
			writer.Write( target.StoryCurrentDayNumber );
			writer.Write( target.StoryCompletedDayQuestCount );
			writer.Write( target.StoryQuestGroupCount );
			writer.Write( target.StoryCharacterUnlockInfoCount );
			writer.Write( target.StoryPropChangeHistoryCount );
			writer.Write( target.CostumeWearCount );
			writer.Write( target.CostumeCollectCount );
			writer.Write( target.SeenCostumeCount );
			// From here the sequence matches SerializeRep's tail; the nine writes above match
			// SerializeReq's tail.
			writer.Write( target.StorySolidObsoleted );
			writer.Write( target.StoryTimestamp );
			writer.Write( target.StoryCharacterSolidObsoleted );
			writer.Write( target.StoryCharacterTimestamp );
			writer.Write( target.StoryPropSolidObsoleted );
			writer.Write( target.StoryPropTimestamp );
			writer.Write( target.CostumeSolidObsoleted );
			writer.Write( target.CostumeTimestamp );
			writer.Write( target.StashTimestamp );
		}
		/// <summary>
		/// Reads in exactly Serialize's order and returns the message typed as MessageCore.
		/// </summary>
		public static MessageCore Deserialize( BinaryReader reader , ProbeSolidTimestampsReq target ) {
			target = new ProbeSolidTimestampsReq();
			target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
			bool polymorphicCheck276 = reader.ReadBoolean();
			if ( polymorphicCheck276 ) {
				target.Filter = reader.ReadString();
			}
			target.StoryCurrentAreaNumber = reader.ReadInt32();
			target.StoryCurrentDayNumber = reader.ReadInt32();
			target.StoryCompletedDayQuestCount = reader.ReadInt32();
			target.StoryQuestGroupCount = reader.ReadInt32();
			target.StoryCharacterUnlockInfoCount = reader.ReadInt32();
			target.StoryPropChangeHistoryCount = reader.ReadInt32();
			target.CostumeWearCount = reader.ReadInt32();
			target.CostumeCollectCount = reader.ReadInt32();
			target.SeenCostumeCount = reader.ReadInt32();
			target.StorySolidObsoleted = reader.ReadBoolean();
			target.StoryTimestamp = reader.ReadDateTime();
			target.StoryCharacterSolidObsoleted = reader.ReadBoolean();
			target.StoryCharacterTimestamp = reader.ReadDateTime();
			target.StoryPropSolidObsoleted = reader.ReadBoolean();
			target.StoryPropTimestamp = reader.ReadDateTime();
			target.CostumeSolidObsoleted = reader.ReadBoolean();
			target.CostumeTimestamp = reader.ReadDateTime();
			target.StashTimestamp = reader.ReadDateTime();
			return target;
		}
		/// <summary>
		/// The request half writes the nine counters only, none of the obsoleted flags or
		/// timestamps.
		/// </summary>
		public static void SerializeReq( BinaryWriter writer , ProbeSolidTimestampsReq target ) {
			writer.Write( (int)target.FlagValue );
			bool polymorphicCheck276 = target.Filter is string;
			writer.Write( polymorphicCheck276 );
			if ( polymorphicCheck276 ) {
				writer.Write( target.Filter as string );
			}
			writer.Write( target.StoryCurrentAreaNumber );
			writer.Write( target.StoryCurrentDayNumber );
			writer.Write( target.StoryCompletedDayQuestCount );
			writer.Write( target.StoryQuestGroupCount );
			writer.Write( target.StoryCharacterUnlockInfoCount );
			writer.Write( target.StoryPropChangeHistoryCount );
			writer.Write( target.CostumeWearCount );
			writer.Write( target.CostumeCollectCount );
			writer.Write( target.SeenCostumeCount );
		}
		/// <summary>
		/// The reply half writes the flags and timestamps and skips the counters, so a reply stream
		/// cannot be read by DeserializeReq or Deserialize.
		/// </summary>
		public static void SerializeRep( BinaryWriter writer , ProbeSolidTimestampsReq target ) {
			writer.Write( (int)target.FlagValue );
			bool polymorphicCheck276 = target.Filter is string;
			writer.Write( polymorphicCheck276 );
			if ( polymorphicCheck276 ) {
				writer.Write( target.Filter as string );
			}
			writer.Write( target.StorySolidObsoleted );
			writer.Write( target.StoryTimestamp );
			writer.Write( target.StoryCharacterSolidObsoleted );
			writer.Write( target.StoryCharacterTimestamp );
			writer.Write( target.StoryPropSolidObsoleted );
			writer.Write( target.StoryPropTimestamp );
			writer.Write( target.CostumeSolidObsoleted );
			writer.Write( target.CostumeTimestamp );
			writer.Write( target.StashTimestamp );
		}
		/// <summary>
		/// Reads exactly SerializeReq's layout; the reply fields stay at their constructed values.
		/// </summary>
		public static RequestBase DeserializeReq( BinaryReader reader , ProbeSolidTimestampsReq target ) {
			target = new ProbeSolidTimestampsReq();
			target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
			bool polymorphicCheck276 = reader.ReadBoolean();
			if ( polymorphicCheck276 ) {
				target.Filter = reader.ReadString();
			}
			target.StoryCurrentAreaNumber = reader.ReadInt32();
			target.StoryCurrentDayNumber = reader.ReadInt32();
			target.StoryCompletedDayQuestCount = reader.ReadInt32();
			target.StoryQuestGroupCount = reader.ReadInt32();
			target.StoryCharacterUnlockInfoCount = reader.ReadInt32();
			target.StoryPropChangeHistoryCount = reader.ReadInt32();
			target.CostumeWearCount = reader.ReadInt32();
			target.CostumeCollectCount = reader.ReadInt32();
			target.SeenCostumeCount = reader.ReadInt32();
			return target;
		}
		/// <summary>
		/// Reads exactly SerializeRep's layout. The counters stay at their constructed values, and
		/// MergeRequestReply never copies them.
		/// </summary>
		public static RequestBase DeserializeRep( BinaryReader reader , ProbeSolidTimestampsReq target ) {
			target = new ProbeSolidTimestampsReq();
			target.FlagValue = (Melvezo.MessageCore.Flag)reader.ReadInt32();
			bool polymorphicCheck276 = reader.ReadBoolean();
			if ( polymorphicCheck276 ) {
				target.Filter = reader.ReadString();
			}
			target.StorySolidObsoleted = reader.ReadBoolean();
			target.StoryTimestamp = reader.ReadDateTime();
			target.StoryCharacterSolidObsoleted = reader.ReadBoolean();
			target.StoryCharacterTimestamp = reader.ReadDateTime();
			target.StoryPropSolidObsoleted = reader.ReadBoolean();
			target.StoryPropTimestamp = reader.ReadDateTime();
			target.CostumeSolidObsoleted = reader.ReadBoolean();
			target.CostumeTimestamp = reader.ReadDateTime();
			target.StashTimestamp = reader.ReadDateTime();
			return target;
		}
		/* 실제 ProbeSolidTimestampsReq가 처리될 때 req에 응답 패킷이 덮어씌워진다. */
		public static void MergeRequestReply( ProbeSolidTimestampsReq req , ProbeSolidTimestampsReq rep ) {
			// Only the flag and the reply fields move across, so the request's nine counters and
			// its Filter survive the merge unchanged.
			req.FlagValue = rep.FlagValue;
			req.StorySolidObsoleted = rep.StorySolidObsoleted;
			req.StoryTimestamp = rep.StoryTimestamp;
			req.StoryCharacterSolidObsoleted = rep.StoryCharacterSolidObsoleted;
			req.StoryCharacterTimestamp = rep.StoryCharacterTimestamp;
			req.StoryPropSolidObsoleted = rep.StoryPropSolidObsoleted;
			req.StoryPropTimestamp = rep.StoryPropTimestamp;
			req.CostumeSolidObsoleted = rep.CostumeSolidObsoleted;
			req.CostumeTimestamp = rep.CostumeTimestamp;
			req.StashTimestamp = rep.StashTimestamp;
		}
		/// <summary>
		/// Works like the set writer but in index order, so element order is preserved. With no
		/// per-element presence byte, null entries come back as empty strings.
		/// </summary>
		public static void Serialize( BinaryWriter writer , System.Collections.Generic.List<string> target ) {
			int targetCount = target == null ? 0 : target.Count;

			writer.Write7BitEncodedInt( targetCount );

			for ( int i = 0; i < targetCount; ++i ) {
				var relay = target[i];
				var relay2 = relay ?? string.Empty;

				writer.WriteLengthCheckedString( relay2 );
			}
		}
		/// <summary>
		/// Reads the count, requires one byte left per element, then appends each string in stream
		/// order.
		/// </summary>
		public static System.Collections.Generic.List<string> Deserialize( BinaryReader reader , System.Collections.Generic.List<string> target ) {
			int targetCount = reader.Read7BitEncodedInt();

			if ( reader.GetLengthLeft() < targetCount ) {
				reader.ThrowEndOfStream();
			}

			// The capacity hint is safe only because the length check above has already bounded
			// the count.
			target = new System.Collections.Generic.List<string>( targetCount );

			for ( int i = 0; i < targetCount; ++i ) {
				string relay = null;

				relay = reader.ReadLengthCheckedString();

				target.Add( relay );
			}

			return target;
		}
		/// <summary>
		/// Each entry is a 4-byte Int32 key followed by its value string, with null written as
		/// empty.
		/// </summary>
		public static void Serialize( BinaryWriter writer , System.Collections.Generic.Dictionary<int , string> target ) {
			int targetCount = target == null ? 0 : target.Count;

			writer.Write7BitEncodedInt( targetCount );

			foreach ( var relay in target ) {
				var relay2 = relay.Key;
				var relay3 = relay.Value;
				writer.Write( relay2 );
				var relay4 = relay3 ?? string.Empty;

				writer.WriteLengthCheckedString( relay4 );
			}
		}
		/// <summary>
		/// Reads key and value pairs in the writer's order. Dictionary.Add throws ArgumentException
		/// on a repeated key, so a stream with duplicate keys fails instead of keeping one value.
		/// </summary>
		public static System.Collections.Generic.Dictionary<int , string> Deserialize( BinaryReader reader , System.Collections.Generic.Dictionary<int , string> target ) {
			int targetCount = reader.Read7BitEncodedInt();

			// Requires 5 bytes per entry, the 4-byte key plus at least one more; for example, a
			// count of 10 needs 50 bytes left or the read ends with end of stream.
			if ( reader.GetLengthLeft() < (long)targetCount * 5 ) {
				reader.ThrowEndOfStream();
			}

			target = new System.Collections.Generic.Dictionary<int , string>( targetCount );

			for ( int i = 0; i < targetCount; ++i ) {
				var key104 = 0;
				var value104 = default( string );
				key104 = reader.ReadInt32();

				value104 = reader.ReadLengthCheckedString();
				target.Add( key104 , value104 );
			}

			return target;
		}
		/// <summary>
		/// Outer map: for each entry the Int32 key, then a presence byte and the inner map when it
		/// is non-null, so null inner maps come back as null.
		/// </summary>
		public static void Serialize( BinaryWriter writer , System.Collections.Generic.Dictionary<int , System.Collections.Generic.Dictionary<int , string>> target ) {
			int targetCount = target == null ? 0 : target.Count;

			writer.Write7BitEncodedInt( targetCount );

			foreach ( var relay in target ) {
				var relay2 = relay.Key;
				var relay3 = relay.Value;
				writer.Write( relay2 );

				bool hasValue276 = relay3 != null;
				writer.Write( hasValue276 );

				if ( hasValue276 ) {
					Serialize( writer , relay3 );
				}
			}
		}
		public static System.Collections.Generic.Dictionary<int , System.Collections.Generic.Dictionary<int , string>> Deserialize( BinaryReader reader , System.Collections.Generic.Dictionary<int , System.Collections.Generic.Dictionary<int , string>> target ) {
			int targetCount = reader.Read7BitEncodedInt();

			// Each entry is at least the 4-byte key plus the 1-byte presence flag, exactly the 5
			// used here; 1,000 entries need 5,000 bytes left.
			if ( reader.GetLengthLeft() < (long)targetCount * 5 ) {
				reader.ThrowEndOfStream();
			}

			target = new System.Collections.Generic.Dictionary<int , System.Collections.Generic.Dictionary<int , string>>( targetCount );

			for ( int i = 0; i < targetCount; ++i ) {
				var key104 = 0;
				var value104 = default( System.Collections.Generic.Dictionary<int , string> );
				key104 = reader.ReadInt32();

				bool hasValue277 = reader.ReadBoolean();

				if ( hasValue277 ) {
					// value104 is null here and serves only to select the inner-map overload; the
					// returned map replaces it.
					value104 = Deserialize( reader , value104 );
				}

				// A false flag stores a null value under the key rather than skipping the entry.
				target.Add( key104 , value104 );
			}

			return target;
		}
		/// <summary>
		/// Writes the story state: two plain values, six optional members each behind its own
		/// presence byte, then Timestamp.
		/// </summary>
		public static void Serialize( BinaryWriter writer , MT.Common.StorySolid target ) {
			writer.Write( target.CurrentAreaNumber );
			writer.Write( target.CurrentDayNumber );

			bool hasValue277 = target.CompletedDayQuests != null;
			writer.Write( hasValue277 );

			if ( hasValue277 ) {
				Serialize( writer , target.CompletedDayQuests );
			}

			bool hasValue278 = target.CurrentQuests != null;
			writer.Write( hasValue278 );

			if ( hasValue278 ) {
				Serialize( writer , target.CurrentQuests );
			}

			bool hasValue279 = target.ReceivedRewards != null;
			writer.Write( hasValue279 );

			if ( hasValue279 ) {
				Serialize( writer , target.ReceivedRewards );
			}

			bool hasValue280 = target.UnlockedEpisodes != null;
			writer.Write( hasValue280 );

			if ( hasValue280 ) {
				Serialize( writer , target.UnlockedEpisodes );
			}

			bool hasValue281 = target.SeenCutscenes != null;
			writer.Write( hasValue281 );

			if ( hasValue281 ) {
				Serialize( writer , target.SeenCutscenes );
			}

			bool hasValue282 = target.QuestGroups != null;
			writer.Write( hasValue282 );

			if ( hasValue282 ) {
				Serialize( writer , target.QuestGroups );
			}
			// Timestamp comes after all the optional blocks, so a reader finds it only after every
			// preceding block has been consumed in full.
			writer.Write( target.Timestamp );
		}
	}
}
