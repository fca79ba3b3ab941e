// Stand-in of the Unity engine (see README): PlayerPrefs, kept in a JSON file in persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>Typed key/value preferences, loaded from and saved to PlayerPrefs.json in persistentDataPath.</summary>
	public sealed class PlayerPrefs
	{
		private static Dictionary<string, string[]> s_Values;
		private static string s_Path;

		private static Dictionary<string, string[]> Values
		{
			get
			{
				if (s_Values == null)
				{
					s_Path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
					s_Values = new Dictionary<string, string[]>();
					if (File.Exists(s_Path))
					{
						s_Values = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(s_Path)) ?? new Dictionary<string, string[]>();
					}
				}
				return s_Values;
			}
		}

		/// <summary>Drops the values in memory (Engine.Reset); the file is read again on next use.</summary>
		internal static void Forget()
		{
			s_Values = null;
		}

		private static string Get(string a_Key, string a_Type)
		{
			string[] entry;
			if (Values.TryGetValue(a_Key, out entry) && entry[0] == a_Type)
			{
				return entry[1];
			}
			return null;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteAll()
		{
			Values.Clear();
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = new string[] { "int", value.ToString(CultureInfo.InvariantCulture) };
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string value = Get(key, "int");
			return value == null ? defaultValue : int.Parse(value, CultureInfo.InvariantCulture);
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = new string[] { "float", value.ToString("R", CultureInfo.InvariantCulture) };
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string value = Get(key, "float");
			return value == null ? defaultValue : float.Parse(value, CultureInfo.InvariantCulture);
		}

		public static void SetString(string key, string value)
		{
			Values[key] = new string[] { "string", value };
		}

		public static string GetString(string key, string defaultValue)
		{
			return Get(key, "string") ?? defaultValue;
		}

		/// <summary>Writes the values to the file.</summary>
		public static void Save()
		{
			Dictionary<string, string[]> values = Values;
			File.WriteAllText(s_Path, JsonSerializer.Serialize(values));
		}
	}
}
