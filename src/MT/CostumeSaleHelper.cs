/*
 * Static queries over CostumeSaleDB rows that check whether a costume's unlock condition is well
 * formed, whether it is met and how far along it is, and that return its locked text and price.
 * Each method first checks for an empty key and an existing row, because CostumeSaleDB.GetRow
 * indexes the dictionary directly. Exist is called with its default logical search, so off-sale
 * rows are treated as missing. A condition pairs the requirement stored in the row's
 * UserRecordData with the player's current record from UserRecord.Get for the same type, compared
 * either as chapter and level episode names or as integer counts.
 */
using Melvezo;
using UnityEngine;
using MT.Model;

namespace MT
{
	//////////////////////////////////////////////////////////////////////////
	//
	// 복장 관련 처리를 돕는 유틸리티 함수들의 집합 클래스
	//
	//////////////////////////////////////////////////////////////////////////
	public static class CostumeSaleHelper
	{
		//////////////////////////////////////////////////////////////////////////
		// static member variables
		//////////////////////////////////////////////////////////////////////////
		private const string COSTUME_LOCKED_NOTICE_DEFAULT = "desc_costumeLocked";
		/// <summary>
		/// I18N keys for the locked notices, one per condition type plus a default; GetLockedText
		/// picks one and fills its placeholders.
		/// </summary>
		private const string COSTUME_LOCKED_NOTICE_EPISODE = "desc_costumeUnlockEpisode";
		private const string COSTUME_LOCKED_NOTICE_LEVEL = "desc_costumeLockedLevel";
		private const string COSTUME_LOCKED_NOTICE_ATTENDANCE = "desc_costumeLockedAttendance";
		private const string COSTUME_LOCKED_NOTICE_COIN = "desc_costumeLockedCoin";
		private const string COSTUME_LOCKED_NOTICE_BUTTERFLY = "desc_costumeLockedButterfly";
		private const string COSTUME_LOCKED_NOTICE_FACEBOOK = "desc_costumeLockedFacebook";
		private const string COSTUME_LOCKED_NOTICE_HEART = "desc_costumeLockedHeart";
		private const string COSTUME_LOCKED_NOTICE_SNAPSHOT = "desc_costumeLockedSnapshot";
		private const string COSTUME_LOCKED_NOTICE_ADVERTISEMENT = "desc_costumeLockedAdvertise";

		//////////////////////////////////////////////////////////////////////////
		//
		// public methods
		//
		//////////////////////////////////////////////////////////////////////////
		public static bool IsValid(string uniqueKey)
		{
			// A row is valid when its condition is well formed and its price passes
			// CostumeSalePrice.IsValid; types with no case here, such as None, go straight to the
			// price check.
			if (uniqueKey.IsNullOrEmpty() == true)
			{
				return false;
			}

			if (CostumeSaleDB.Exist(uniqueKey) == false)
			{
				return false;
			}

			CostumeSaleRow row = CostumeSaleDB.GetRow(uniqueKey);
			switch (row.UserRecordData.Type)
			{
				case UserRecordType.ClearEpisode:
				{
					int chapter, level;
					UserRecordData.ParseEpisodeName(row.UserRecordData.EpisodeName, out chapter, out level);

					// An episode name that parses to chapter 0 or level 0 is treated as malformed.
					if (chapter == 0 || level == 0)
					{
						return false;
					}
				}
				break;
				
				case UserRecordType.ClearLevel:
				case UserRecordType.GetAttendanceReward:
				case UserRecordType.UseCoin:
				case UserRecordType.UseButterfly:
				case UserRecordType.SendHeart:
				case UserRecordType.ShareSnapshot:
				case UserRecordType.WatchAdvertisement:
				{
					// Count conditions need a positive target.
					if (0 >= row.UserRecordData.IntArg)
					{
						return false;
					}
				}
				break;
				
				case UserRecordType.ConnectFacebook:
				{
					// The Facebook condition is valid only with a target of exactly 1.
					if (1 != row.UserRecordData.IntArg)
					{
						return false;
					}
				}
				break;
			}

			return row.Price.IsValid();
		}

		public static bool IsUnlocked(string uniqueKey)
		{
			if (uniqueKey.IsNullOrEmpty() == true)
			{
				return false;
			}

			if (CostumeSaleDB.Exist(uniqueKey) == false)
			{
				return false;
			}

			CostumeSaleRow row = CostumeSaleDB.GetRow(uniqueKey);
			// A row with no condition is unlocked from the start.
			if (row.UserRecordData.Type == UserRecordType.None)
			{
				return true;
			}

			UserRecordData data = UserRecord.Get(row.UserRecordData.Type);
			switch (row.UserRecordData.Type)
			{
				case UserRecordType.ClearEpisode:
				{
					int chapter, level;
					UserRecordData.ParseEpisodeName(row.UserRecordData.EpisodeName, out chapter, out level);

					if (chapter == 0 || level == 0)
					{
						return false;
					}

					int targetC, targetL;
					UserRecordData.ParseEpisodeName(data.EpisodeName, out targetC, out targetL);

					if (targetC == 0 || targetL == 0)
					{
						return false;
					}

					// Chapter is compared first, then level within the same chapter. A requirement
					// of 3-5 with a record of 3-7 gives 5 <= 7, which is unlocked; a requirement
					// of 4-1 with a record of 3-9 fails because chapter 4 is past 3.
					if (chapter < targetC)
					{
						return true;
					}
					else if (targetC < chapter)
					{
						return false;
					}
					else
					{
						return level <= targetL;
					}
				}
				
				case UserRecordType.ClearLevel:
				case UserRecordType.GetAttendanceReward:
				case UserRecordType.UseCoin:
				case UserRecordType.UseButterfly:
				case UserRecordType.ConnectFacebook:
				case UserRecordType.SendHeart:
				case UserRecordType.ShareSnapshot:
				case UserRecordType.WatchAdvertisement:
				{
					// Count conditions unlock once the recorded value reaches the target, e.g. a
					// target of 10 with a record of 12.
					return (row.UserRecordData.IntArg <= data.IntArg);
				}
				
				// Types not listed here stay locked.
				default:
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Returns the default notice for an empty key, a missing or off-sale row, a row with no
		/// condition, or a type not listed below; the level notice takes only the target, the
		/// Facebook notice takes no arguments, and the other count notices take both the target and
		/// the current record.
		/// </summary>
		public static string GetLockedText(this string uniqueKey)
		{
			string text = I18N.GetText(COSTUME_LOCKED_NOTICE_DEFAULT);

			if (uniqueKey.IsNullOrEmpty() == true)
			{
				return text;
			}

			if (CostumeSaleDB.Exist(uniqueKey) == false)
			{
				return text;
			}

			CostumeSaleRow row = CostumeSaleDB.GetRow(uniqueKey);
			if (row.UserRecordData.Type == UserRecordType.None)
			{
				return text;
			}
			
			UserRecordData data = UserRecord.Get(row.UserRecordData.Type);
			
			switch (row.UserRecordData.Type)
			{
				case UserRecordType.ClearEpisode:
				{
					int chapter, level;
					UserRecordData.ParseEpisodeName(row.UserRecordData.EpisodeName, out chapter, out level);
					
					// The episode notice uses the chapter and level parsed from the requirement,
					// not from the player's record.
					text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_EPISODE), chapter, level);
				}
				break;

				case UserRecordType.ClearLevel:
				{
					text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_LEVEL), row.UserRecordData.IntArg);
				}
				break;

				case UserRecordType.GetAttendanceReward:
				{
					text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_ATTENDANCE), row.UserRecordData.IntArg, data.IntArg);
				}
				break;

				case UserRecordType.UseCoin:
				{
					text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_COIN), row.UserRecordData.IntArg, data.IntArg);
				}
				break;

				case UserRecordType.UseButterfly:
				{
					text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_BUTTERFLY), row.UserRecordData.IntArg, data.IntArg);
				}
				break;

				case UserRecordType.ConnectFacebook:
				{
					text = I18N.GetText(COSTUME_LOCKED_NOTICE_FACEBOOK);
				}
				break;

				case UserRecordType.SendHeart:
				{
					text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_HEART), row.UserRecordData.IntArg, data.IntArg);
				}
				break;
				
				case UserRecordType.ShareSnapshot:
				{
					text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_SNAPSHOT), row.UserRecordData.IntArg, data.IntArg);
				}
				break;
				
				case UserRecordType.WatchAdvertisement:
				{
					text = string.Format(I18N.GetText(COSTUME_LOCKED_NOTICE_ADVERTISEMENT), row.UserRecordData.IntArg, data.IntArg);
				}
				break;
			}

			return text;
		}

		/// <summary>
		/// Returns 0 for an empty key or a missing row and 1 when there is no condition; otherwise
		/// it returns the current value divided by the required value, capped at 1.
		/// </summary>
		public static float GetUnlockProgress(string uniqueKey)
		{
			if (uniqueKey.IsNullOrEmpty() == true)
			{
				return 0.0f;
			}

			if (CostumeSaleDB.Exist(uniqueKey) == false)
			{
				return 0.0f;
			}

			CostumeSaleRow row = CostumeSaleDB.GetRow(uniqueKey);
			if (row.UserRecordData.Type == UserRecordType.None)
			{
				return 1f;
			}

			float progress = 0.0f;

			UserRecordData data = UserRecord.Get(row.UserRecordData.Type);
			switch (row.UserRecordData.Type)
			{
				case UserRecordType.ClearEpisode:
				{
					int currentValue = UserRecordData.ConvertEpisodeNameToInt(data.EpisodeName);
					int completeValue = UserRecordData.ConvertEpisodeNameToInt(row.UserRecordData.EpisodeName);
					// Both episode names are converted to integers and divided, so progress
					// follows the ordering that ConvertEpisodeNameToInt produces.
					progress = (float)currentValue / (float)completeValue;
					progress = Mathf.Min(progress, 1);
				}
				break;
				
				case UserRecordType.ClearLevel:
				case UserRecordType.GetAttendanceReward:
				case UserRecordType.UseCoin:
				case UserRecordType.UseButterfly:
				case UserRecordType.ConnectFacebook:
				case UserRecordType.SendHeart:
				case UserRecordType.ShareSnapshot:
				case UserRecordType.WatchAdvertisement:
				{
					// A record of 4 against a target of 10 gives 0.4, which the costume cell shows
					// as 40%; a record of 15 gives 1.5, capped to 1. Types with no case stay at 0.
					progress = (float)data.IntArg / (float)row.UserRecordData.IntArg;
					progress = Mathf.Min(progress, 1);
				}
				break;
			}

			return progress;
		}

		/// <summary>
		/// An empty key or a missing row gives a default price: zero gold, zero tickets and no ad.
		/// </summary>
		public static CostumeSalePrice GetPrice(this string uniqueKey)
		{
			if (uniqueKey.IsNullOrEmpty() == true)
			{
				return new CostumeSalePrice();
			}

			if (CostumeSaleDB.Exist(uniqueKey) == false)
			{
				return new CostumeSalePrice();
			}

			CostumeSaleRow row = CostumeSaleDB.GetRow(uniqueKey);
			return row.Price;
		}
	}
}
