/*
 * Persists three static costume collections to a JSON file through the LocalJsonStorage hooks.
 * Serialize writes the worn-costume map as a flat array of Key1/Key2/Value objects, the owned set
 * as a plain array and the seen map as Key/Value objects holding arrays. Deserialize reads the
 * same sections back in that order and adds them to the statics. On a format-version mismatch it
 * resets all three to empty instead of reading. Because the collections are static, every instance
 * shares one set of data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Melvezo;
using MT.Common;

namespace MT.Model
{
	public partial class CostumeStorage : LocalJsonStorage
	{
		// 착용중인 코스튬
		// Key2 : 코스튬의 아이템 타입 enum을 키로 사용.
		// Value : 현재 착용중인 캐릭터의 옷
		public static Dictionary<string, CostumeItemType, CostumeItem> WearCostumes = new Dictionary<string, CostumeItemType, CostumeItem>();

		// 보유중인 코스튬 목록
		public static HashSet<CostumeItem> CollectCostumes = new HashSet<CostumeItem>();

		// 유저별 알림을 표시한 코스튬리스트
		public static Dictionary<string, HashSet<CostumeItem>> SeenCostumes = new Dictionary<string, HashSet<CostumeItem>>();

		public CostumeStorage()
		{
			UseIndentedFormat = true;
		}

		public override string SavePath { get { return "CustomizeStorage.json"; } }
		public override int SaveFormatVersion { get { return 1; } }
		public override bool IOSBackupFlag { get { return false; } }

		/// <summary>
		/// Clears the static collections, so the reset reaches every user of them, not just this
		/// instance.
		/// </summary>
		public override void MakeDefault()
		{
			base.MakeDefault();

			WearCostumes.Clear();
			CollectCostumes.Clear();
			SeenCostumes.Clear();
		}

		protected override void Serialize(JsonWriter w)
		{
			w.StartObject();

			w.StartArrayProperty("WearCostumes");
			// The two-level map is flattened into one entry per pair: a key wearing two costume
			// types writes two entries with the same Key1.
			foreach (string key1 in WearCostumes.Raw.Keys)
			{
				foreach (KeyValuePair<CostumeItemType, CostumeItem> kv in WearCostumes.Raw[key1])
				{
					w.StartObject();
					w.Property("Key1", key1);
					w.PropertyEnum("Key2", kv.Key);
					w.PropertyName("Value");
					Serialize(w, kv.Value);
					w.End();
				}
			}
			w.End();

			w.StartArrayProperty("CollectCostumes");
			foreach (var kv in CollectCostumes)
			{
				Serialize(w, kv);
			}
			w.End();

			w.StartArrayProperty("SeenCostumes");
			foreach (KeyValuePair<string, HashSet<CostumeItem>> kv in SeenCostumes)
			{
				w.StartObject();
				w.Property("Key", kv.Key);
				w.StartArrayProperty("Value");
				foreach (CostumeItem item in kv.Value)
				{
					Serialize(w, item);
				}
				w.End();
				w.End();
			}
			w.End();

			w.End();
		}

		protected override void Deserialize(JsonReader r)
		{
			// A file written under another format version is dropped and nothing of it is read.
			if (LoadedFormatVersion != SaveFormatVersion)
			{
				MakeDefault();
				return;
			}

			// Sections are read in the order Serialize writes them, and each is optional. Entries
			// are added to whatever the static collections already hold.
			r.StartObject();
			if (r.TryPropertyName("WearCostumes"))
			{
				r.StartArray();
				while (!r.TryEndArray())
				{
					r.StartObject();
					r.Property("Key1", out string key1);
					r.PropertyEnum("Key2", out CostumeItemType key2);
					r.PropertyName("Value");
					Deserialize(r, out CostumeItem value);
					r.EndObject();

					WearCostumes.Add(key1, key2, value);
				}

			}

			if (r.TryPropertyName("CollectCostumes"))
			{
				r.StartArray();
				while (!r.TryEndArray())
				{
					Deserialize(r, out CostumeItem item);
					CollectCostumes.Add(item);
				}
			}

			if (r.TryPropertyName("SeenCostumes"))
			{
				r.StartArray();
				while (!r.TryEndArray())
				{
					r.StartObject();
					r.Property("Key", out string key);
					r.PropertyName("Value");
					r.StartArray();
					// One fresh set per key; the inner array is consumed by TryEndArray, so only
					// the enclosing object is left to close.
					HashSet<CostumeItem> tempDict = new HashSet<CostumeItem>();
					while (!r.TryEndArray())
					{
						Deserialize(r, out CostumeItem item);
						tempDict.Add(item);
					}
					r.EndObject();

					SeenCostumes.Add(key, tempDict);
				}
			}

			r.EndObject();
		}

		protected override void Validate()
		{

		}

		/// <summary>
		/// Writes the three fields that make up a costume; the Deserialize overload it pairs with
		/// reads them back.
		/// </summary>
		private void Serialize(JsonWriter w, CostumeItem item)
		{
			w.StartObject();
			w.PropertyEnum("ItemType", item.ItemType);
			w.Property("CharacterId", item.CharacterId);
			w.Property("CostumeId", item.CostumeId);
			w.End();
		}
	}
}
