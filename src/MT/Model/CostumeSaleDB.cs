/*
 * An in-memory table of costume sale rows keyed by unique key, loaded once from a JSON resource
 * and written back to the same project path. Rows live in a dictionary for lookup, while keyList
 * keeps the index order used by GetRowAt and GetKeyAt; AddOrUpdate and Remove change both so they
 * stay in step. Load must run before any lookup, and Save refuses to write until it has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using MT.Common;
using UnityEngine;

namespace MT.Model
{
	#region serializable class
	[Serializable]
	public class CostumeSaleRow
	{
		//////////////////////////////////////////////////////////////////////////
		//
		// 한글 엑셀 문서의 컬럼 정의
		//
		//////////////////////////////////////////////////////////////////////////
		// DB 저장을 위한 변수 목록
		public bool IsOnSale;
		public string CostumeId;
		public string Tag;
		public string CharacterId;
		public CostumeItemType Parts;
		/// <summary>
		/// The unlock condition read by CostumeSaleHelper; a Type of None means the costume is
		/// always unlocked.
		/// </summary>
		public UserRecordData UserRecordData;
		public CostumeSalePrice Price;
		public string Memo;

		//////////////////////////////////////////////////////////////////////////
		//
		// public methods
		//
		//////////////////////////////////////////////////////////////////////////
		public CostumeSaleRow(CostumeItemType parts, string characterId, string costumeId)
		{
			// New rows start off sale, so Exist with logicalSearch ignores them until enabled.
			IsOnSale = false;
			CostumeId = costumeId;
			Tag = string.Empty;

			CharacterId = characterId;
			Parts = parts;
			UserRecordData = new UserRecordData();
			Price = new CostumeSalePrice();

			Memo = string.Empty;
		}
	}
	#endregion
	
	#region serializable class/CostumeSalePrice
	[Serializable]
	public struct CostumeSalePrice
	{
		/// <summary>
		/// When Advertisement is true the item is obtained by watching an ad, and IsValid and
		/// GetAmount ignore Gold and EventTicket.
		/// </summary>
		public int Gold;
		public int EventTicket;
		public bool Advertisement;

		public bool IsValid()
		{
			if (Advertisement == true)
			{
				return true;
			}
			
			// A price that is not an ad price is valid when neither amount is negative.
			return (0 <= Gold && 0 <= EventTicket);
		}

		public int GetAmount()
		{
			if (Advertisement == true)
			{
				return 75;
			}
			
			// Each event ticket counts as 25, so Gold 100 and EventTicket 2 gives 100 + 50 = 150;
			// an ad price is a flat 75.
			return (Gold + EventTicket * 25);
		}

		public static CostumeSalePrice MaxValue()
		{
			return new CostumeSalePrice { Gold = int.MaxValue, EventTicket = int.MaxValue };
		}

		public static CostumeSalePrice operator +(CostumeSalePrice a, CostumeSalePrice b)
		{
			// The sum always has Advertisement set to false, whatever the operands hold.
			return new CostumeSalePrice { Gold = a.Gold + b.Gold, EventTicket = a.EventTicket + b.EventTicket };
		}
	}
	#endregion
	
	//////////////////////////////////////////////////////////////////////////
	//
	// static class
	//
	//////////////////////////////////////////////////////////////////////////
	public static class CostumeSaleDB
	{
		public const string DB_SAVE_PATH = "Assets/MT/Resources/Town/CostumeSaleDB.json";
		
		//////////////////////////////////////////////////////////////////////////
		// static members
		//////////////////////////////////////////////////////////////////////////
		private static Dictionary<string, CostumeSaleRow> rows = new Dictionary<string, CostumeSaleRow>();
		private static List<string> keyList = new List<string>();

		//////////////////////////////////////////////////////////////////////////
		//
		// properties
		//
		//////////////////////////////////////////////////////////////////////////
		public static bool IsInitialized { get; private set; }

		//////////////////////////////////////////////////////////////////////////
		//
		// Load and Save methods
		//
		//////////////////////////////////////////////////////////////////////////
		public static void Load()
		{
			// A second Load only logs a warning, so the table keeps the data from its first load.
			if (IsInitialized == true)
			{
				Debug.LogWarning("CostumeSaleDB already loaded.");
				return;
			}
			
			rows.Clear();
			keyList.Clear();

			string json = ResourcesEx.LoadText(DB_SAVE_PATH);
			// An empty or missing resource still marks the table initialized, leaving it empty.
			if (json.IsNullOrEmpty() == false)
			{
				JsonUtilityEx.FromJson(rows, json);

				// keyList takes the dictionary's key order at load time; AddOrUpdate appends any
				// later keys.
				keyList.AddRange(rows.Keys.ToList());
			}

			IsInitialized = true;
		}
		
		public static void Save()
		{
			if (IsInitialized == false)
			{
				Debug.LogError("CostumeSaleDB not loaded.");
				return;
			}
			
			string file = UnityPath.ProjectToFullPath(DB_SAVE_PATH);
    
			// 파일 저장 시도
			JsonUtilityEx.SaveToJson(rows, file, prettyPrint: false);
		}
		
		//////////////////////////////////////////////////////////////////////////
		// Data accessing
		//////////////////////////////////////////////////////////////////////////
		public static bool Exist(string uniqueKey, bool logicalSearch = true)
		{
			bool exist = rows.ContainsKey(uniqueKey);

			// With the default logicalSearch, off-sale rows count as absent; pass false to test
			// only whether the key is present.
			return (logicalSearch == false) ? exist : (exist == true && rows[uniqueKey].IsOnSale);
		}

		public static CostumeSaleRow GetRow(string uniqueKey)
		{
			// Indexes the dictionary directly, so a missing key throws KeyNotFoundException, which
			// is why callers check Exist first.
			return rows[uniqueKey];
		}

		public static CostumeSaleRow GetRowAt(int index)
		{
			return rows[keyList[index]];
		}

		public static string GetKeyAt(int index)
		{
			return keyList[index];
		}

		public static List<string> GetAllUniqueKeys(bool includeNoSale = false)
		{
			// With includeNoSale it returns a copy of every key; otherwise it returns only on-sale
			// keys, in keyList order.
			return (includeNoSale == true) ? keyList.Clone() : keyList.Where(key => rows[key].IsOnSale).ToList();
		}

		public static int GetRowCount()
		{
			// Counts every row, on sale or not, which matches the range of the index methods.
			return rows.Count;
		}

		// 원하는 복장의 Sale데이터 추가
		public static void AddOrUpdate(string uniqueKey, CostumeSaleRow row)
		{
			rows.AddOrUpdate(uniqueKey, row);

			// Updating an existing key replaces its row but keeps its index position.
			keyList.AddIfNotExist(uniqueKey);
		}

		// 원하는 Sale 데이터 삭제
		public static void Remove(string uniqueKey)
		{
			rows.Remove(uniqueKey);
			// Removing a key shifts the later indices in keyList down by one.
			keyList.Remove(uniqueKey);
		}
	}
}
