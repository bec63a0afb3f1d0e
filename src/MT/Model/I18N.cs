/*
 * Keeps the current language, cleans escape sequences in loaded text rows, looks up text with
 * language fallbacks, maps language codes to platform locale codes and formats durations for
 * display. GameDB calls Prepare after the text table loads. ChangeLanguage updates Code and
 * dispatches LanguageChanged so that listeners can refresh. Every lookup and time format reads
 * Code at call time.
 */
using System;
using UnityEngine;
using Melvezo;
using MT.Common;
using NPA;

namespace MT.Model
{
	public static class I18N
	{
		public class LanguageChanged : MessageBase { }

		public static LangCode Code { get; private set; }

		public static void Prepare()
		{
			for (int i = 0; i < GameDB.TextTable.Rows.Count; i++)
			{
				TextRow row = GameDB.TextTable.Rows[i];
				// Every language column, including the English fallback column, gets the same
				// escape replacement.
				row.English = ProcessText(row.English);
				row.KO = ProcessText(row.KO);
				row.EN = ProcessText(row.EN);
				row.ZH_CN = ProcessText(row.ZH_CN);
				row.ZH_TW = ProcessText(row.ZH_TW);
				row.DE = ProcessText(row.DE);
				row.FR = ProcessText(row.FR);
				row.ES = ProcessText(row.ES);
			}
		}

		public static void ChangeLanguage(LangCode code)
		{
			// Choosing the current language again does nothing and dispatches no message.
			if (Code == code)
				return;

			SwitchLangFont(code.ToString());
			Code = code;

			new LanguageChanged().Dispatch();
		}

		public static void RestoreEditorFont()
		{
			// Outside the editor this does nothing; in the editor it switches to the KO font.
			if (!Application.isEditor)
				return;

			SwitchLangFont("KO");
		}

		public static bool IsExist(string textId)
		{
			return GameDB.TextTable.IdMap.ContainsKey(textId);
		}

		public static string GetText(string textId)
		{
			TextRow row = GameDB.TextTable[textId];
			if (row == null)
			{
				UnityEngine.Debug.LogWarning("Text not found. " + textId);
				// A missing id is returned as the text itself, after a warning.
				return textId;
			}
			return SelectLanguage(row);
		}

		public static string GetFormatText(string textId, params object[] args)
		{
			// string.Format throws FormatException if the text refers to more arguments than are
			// given.
			return string.Format(GetText(textId), args);
		}

		public static NPLocale GetNPLocale(LangCode langCode)
		{
			switch (langCode)
			{
				case LangCode.KO:		return NPLocale.Ko;
				case LangCode.EN:		return NPLocale.En;
				case LangCode.ZH_CN:	return NPLocale.ZhCn;
				case LangCode.ZH_TW:	return NPLocale.ZhTw;
				case LangCode.FR:		return NPLocale.Fr;
				case LangCode.DE:		return NPLocale.De;
				case LangCode.ES:		return NPLocale.Es;
				default:				return NPLocale.Unknown;
			}
		}

		public static LangCode GetSystemLangCode()
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Korean:					return LangCode.KO;
				case SystemLanguage.English:				return LangCode.EN;
				case SystemLanguage.ChineseTraditional:
				// Generic Chinese is treated as Traditional.
				case SystemLanguage.Chinese:				return LangCode.ZH_TW;
				case SystemLanguage.ChineseSimplified:		return LangCode.ZH_CN;
				case SystemLanguage.German:					return LangCode.DE;
				case SystemLanguage.French:					return LangCode.FR;
				case SystemLanguage.Spanish:				return LangCode.ES;
				// Any unlisted system language falls back to EN.
				default:									return LangCode.EN;
			}
		}

		public static string GetLocalizedTimeSpan(TimeSpan timeSpan)
		{
			// 45m30s gives "45:30"; 2 days 5 hours stays under 3 days and gives "53:00:00"; 4 days
			// 6 hours gives only the day count, dropping the hours.
			if (timeSpan.TotalHours < 1)
			{
				return string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
			}
			else if (3 < timeSpan.TotalDays)
			{
				return string.Concat(timeSpan.Days, TimeSpace(), DayText());
			}
			else
			{
				return string.Format("{0:00}:{1:00}:{2:00}", (timeSpan.Hours + timeSpan.Days * 24), timeSpan.Minutes, timeSpan.Seconds);
			}
		}

		public static string GetLocalizedTimeSpanShort(TimeSpan timeSpan)
		{
			// Beyond 2 days only the days show. Between 2 hours and 2 days, total hours are shown.
			// From 1 to 2 hours, hours plus any minutes are shown, so 1h30m gives hours then
			// minutes and exactly 2h gives "2" with no minute part.
			if (2 < timeSpan.TotalDays)
			{
				return string.Concat(timeSpan.Days, TimeSpace(), DayText());
			}
			else if (2 < timeSpan.TotalHours)
			{
				return string.Concat(timeSpan.Hours + timeSpan.Days * 24, TimeSpace(), GetText("timescale_short_hour"));
			}
			else if (1 <= timeSpan.TotalHours)
			{
				return string.Concat(timeSpan.Hours, TimeSpace(), GetText("timescale_short_hour"), 
					timeSpan.Minutes != 0 ? " " + timeSpan.Minutes + TimeSpace() + GetText("timescale_short_minute") : string.Empty);
			}
			else if (2 <= timeSpan.TotalMinutes)
			{
				return string.Concat(timeSpan.Minutes, TimeSpace(), GetText("timescale_short_minute"));
			}
			else if (1 <= timeSpan.TotalMinutes)
			{
				// 90 seconds reaches this branch and prints 1 minute followed by 30 seconds; whole
				// minutes omit the seconds.
				return string.Concat(timeSpan.Minutes, TimeSpace(), GetText("timescale_short_minute"),
					timeSpan.Seconds != 0 ? " " + timeSpan.Seconds + TimeSpace() + GetText("timescale_short_second") : string.Empty);
			}
			else
			{
				return string.Concat(timeSpan.Seconds, TimeSpace(), GetText("timescale_short_second"));
			}
		}

		public static string GetLocalizedTimeSpanForStatus(TimeSpan timeSpan)
		{
			if (timeSpan.TotalHours < 1)
			{
				return string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
			}
			// Total hours are truncated and may exceed 24, so 26h15m gives "26:15", and seconds
			// are dropped.
			return string.Format("{0:00}:{1:00}", (int)timeSpan.TotalHours, timeSpan.Minutes);
		}

		private static string ProcessText(string str)
		{
			// Turns literal backslash sequences from the CSV into real carriage returns, newlines
			// and quotes.
			str = str.Replace("\\r", "\r");
			str = str.Replace("\\n", "\n");
			str = str.Replace("\\\"", "\"");
			return str;
		}

		private static string SelectLanguage(TextRow row)
		{
			// Korean returns its column directly, with no fallback even when it is empty.
			if (Code == LangCode.KO)
				return row.KO;

			string result = row.EN;
			switch (Code)
			{
				case LangCode.EN:		result = row.EN;		break;
				case LangCode.ZH_CN:	result = row.ZH_CN;		break;
				case LangCode.ZH_TW:	result = row.ZH_TW;		break;
				case LangCode.DE:		result = row.DE;		break;
				case LangCode.FR:		result = row.FR;		break;
				case LangCode.ES:		result = row.ES;		break;
			}

			// Other languages fall back to EN and then to English, so an empty DE cell with an
			// empty EN cell shows the English column.
			if (!string.IsNullOrEmpty(result))
				return result;

			if (!string.IsNullOrEmpty(row.EN))
				return row.EN;

			return row.English;
		}

		private static void SwitchLangFont(string fontCode)
		{
		}

		private static string TimeSpace()
		{
			// Only EN, DE, FR and ES put a space between number and unit; the other languages join
			// them directly.
			switch (Code)
			{
				case LangCode.EN:
				case LangCode.DE:
				case LangCode.FR:
				case LangCode.ES:
					return " ";
				default:
					return string.Empty;
			}
		}

		private static string DayText()
		{
			// Only EN uses the long day word.
			switch (Code)
			{
				case LangCode.EN:
					return GetText("timescale_long_day");
				default:
					return GetText("timescale_short_day");
			}
		}
	}
}
