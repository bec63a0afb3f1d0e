/*
 * Holds a flat set of string key/value pairs that can be parsed from a separated "key=value" line
 * and written back into one, with typed getters and setters that convert through StringConv. Parse
 * clears the dictionary before filling it, so each call replaces the previous contents. Serialize
 * and Deserialize map an object's fields, as listed by KeyValueLineParser.GetClassInfo, to and
 * from entries named after each field. Both throw when that class info reports the type as not
 * serializable.
 */
using System.Collections.Generic;
using System;
using System.Text;



namespace Melvezo
{
	/// <summary>
	/// Example)
	/// strName=value, iAge=25
	/// </summary>
	public class KeyValueLine
	{
		/// <summary>
		/// Public and writable, so callers can insert entries directly, including the empty keys or
		/// values that Parse would skip.
		/// </summary>
		public Dictionary<string, string> KeyValues = new Dictionary<string, string>();



		public KeyValueLine()
		{
		}

		public KeyValueLine(string str)
		{
			Parse(str);
		}

		/// <summary>
		/// Returns false, with the dictionary left empty, only when IsValidFormat rejects the
		/// input. Otherwise it returns true even if no pair survives. Each piece is split at '=' by
		/// SliceWithTrim, and a piece that cannot be split, or that yields an empty key or value,
		/// is dropped without affecting the others.
		/// </summary>
		public bool Parse(string str)
		{
			KeyValues.Clear();
			if(!IsValidFormat(str))
			{
				return false;
			}

			string[] kvArray = str.Split(Separator.COMMA_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			foreach(var kv in kvArray)
			{
				string key = null;
				string value = null;
				if(!kv.SliceWithTrim('=', out key, out value))
				{
					continue;
				}

				if(key.IsNullOrEmpty() || value.IsNullOrEmpty())
				{
					continue;
				}

				KeyValues.AddOrUpdate(key, value);
			}

			return true;
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException on an existing key, unlike AddOrUpdate and the
		/// indexer setter.
		/// </summary>
		public void Add(string key, string value)
		{
			KeyValues.Add(key, value);
		}
		public bool AddOrUpdate(string key, string value)
		{
			return KeyValues.AddOrUpdate(key, value);
		}

		public bool Remove(string key)
		{
			return KeyValues.Remove(key);
		}
		public bool ContainKey(string key)
		{
			return KeyValues.ContainsKey(key);
		}

		public bool TryGetValue(string key, out string value)
		{
			return KeyValues.TryGetValue(key, out value);
		}

		/// <summary>
		/// The overloads without a default index the dictionary directly, so a missing key throws
		/// KeyNotFoundException. The overloads with a default read through the indexer instead and
		/// let the converter fall back to defValue.
		/// </summary>
		public bool GetBool(string key)
		{
			return StringConv.ToBool(KeyValues[key], false);
		}
		public bool GetBool(string key, bool defValue)
		{
			return StringConv.ToBool(this[key], defValue);
		}
		public void SetBool(string key, bool value)
		{
			KeyValues[key] = value.ToString();
		}

		public int GetInt(string key)
		{
			return StringConv.ToInt(KeyValues[key], 0);
		}
		public int GetInt(string key, int defValue)
		{
			return StringConv.ToInt(this[key], defValue);
		}
		public void SetInt(string key, int value)
		{
			KeyValues[key] = value.ToString();
		}

		public long GetLong(string key)
		{
			return StringConv.ToLong(KeyValues[key], 0L);
		}
		public long GetLong(string key, long defValue)
		{
			return StringConv.ToLong(this[key], defValue);
		}
		public void SetLong(string key, long value)
		{
			KeyValues[key] = value.ToString();
		}

		public float GetFloat(string key)
		{
			return StringConv.ToFloat(KeyValues[key], 0f);
		}
		public float GetFloat(string key, float defValue)
		{
			return StringConv.ToFloat(this[key], defValue);
		}
		public void SetFloat(string key, float value)
		{
			KeyValues[key] = value.ToString();
		}

		public double GetDouble(string key)
		{
			return StringConv.ToDouble(KeyValues[key], 0d);
		}
		public double GetDouble(string key, double defValue)
		{
			return StringConv.ToDouble(this[key], defValue);
		}
		public void SetDouble(string key, double value)
		{
			KeyValues[key] = value.ToString();
		}

		public string GetString(string key)
		{
			return KeyValues[key];
		}
		public string GetString(string key, string defValue)
		{
			// Falls back to defValue only when the indexer yields null.
			return this[key] ?? defValue;
		}
		public void SetString(string key, string value)
		{
			KeyValues[key] = value;
		}

		public T GetEnum<T>(string key, T defValue)
		{
			return StringConv.ToEnum<T>(this[key], defValue, false);
		}
		public void SetEnum<T>(string key, T value)
		{
			KeyValues[key] = value.ToString();
		}

		public override string ToString()
		{
			return ToString(false);
		}
		/// <summary>
		/// A separator is written only before the second and later entries. For example, {a=1, b=2}
		/// gives "a=1,b=2", or "a=1, b=2" with addSpace, and an empty dictionary gives "". Entries
		/// follow the dictionary's enumeration order.
		/// </summary>
		public string ToString(bool addSpace)
		{
			StringBuilder sb = new StringBuilder();
			foreach(var kv in KeyValues)
			{
				if(sb.Length > 0)
				{
					sb.Append(',');
					if(addSpace)
					{
						sb.Append(' ');
					}
				}

				sb.Append(kv.Key);
				sb.Append('=');
				sb.Append(kv.Value);
			}

			return sb.ToString();
		}

		/// <summary>
		/// String fields must pass KeyValueLineParser.IsValidString or an exception is thrown.
		/// Other fields use ToString, so a null value in such a field throws
		/// NullReferenceException.
		/// </summary>
		public static KeyValueLine Serialize(object obj)
		{
			Type type = obj.GetType();
			KeyValueLineParser.ClassInfo classInfo = KeyValueLineParser.GetClassInfo(type);

			if(!classInfo.IsSerializable)
			{
				throw new Exception("Unserializable type: " + classInfo.Type);
			}

			KeyValueLine kvLine = new KeyValueLine();
			foreach(var field in classInfo.Fields)
			{
				// valueStr 가져오기
				object value = field.GetValue(obj);
				string valueStr;
				if(field.FieldType == typeof(string))
				{
					valueStr = (string)value;
					if(!KeyValueLineParser.IsValidString(valueStr))
					{
						throw new Exception("Invalid string value: " + field.DumpString());
					}
				}
				else
				{
					valueStr = value.ToString();
				}

				kvLine[field.Name] = valueStr;
			}

			return kvLine;
		}

		/// <summary>
		/// Starts from a fresh instance, so fields with no matching entry keep their constructor
		/// values.
		/// </summary>
		public static T Deserialize<T>(KeyValueLine kvLine)where T : new()
		{
			return Deserialize<T>(kvLine, new T());
		}
		/// <summary>
		/// The object is boxed once and every SetValue call targets that box. For a struct T, this
		/// lets the updates reach the returned value. Fields with no entry in kvLine are left
		/// untouched.
		/// </summary>
		public static T Deserialize<T>(KeyValueLine kvLine, T obj)
		{
			Type type = typeof(T);
			object boxed = obj;
			KeyValueLineParser.ClassInfo classInfo = KeyValueLineParser.GetClassInfo(type);

			if(!classInfo.IsSerializable)
			{
				throw new Exception("Unserializable type: " + classInfo.Type);
			}

			foreach(var field in classInfo.Fields)
			{
				string fieldName = field.Name;
				string value;
				if(!kvLine.TryGetValue(fieldName, out value))
				{
					continue;
				}

				if(field.FieldType == typeof(string))
				{
					field.SetValue(boxed, value);
				}
				else
				{
					object valueObj = StringConv.To(field.FieldType, value);
					field.SetValue(boxed, valueObj);
				}
			}

			return (T)boxed;
		}



		/// <summary>
		/// Only checks that some '=' exists, so "abc" fails while "a,b=1" passes.
		/// </summary>
		private bool IsValidFormat(string str)
		{
			if(str.IsNullOrEmpty())
			{
				return false;
			}

			int index = str.IndexOf('=');
			return index != -1;
		}

		public string this[string key]
		{
			get { return KeyValues.GetOrDefault(key); }
			// Adds the key or replaces its value, so repeated assignment never throws.
			set { KeyValues.AddOrUpdate(key, value); }
		}
	}
}
