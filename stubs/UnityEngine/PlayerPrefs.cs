// Stand-in for the Unity engine's PlayerPrefs: int and string values in one readable file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store store;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		/// <summary>Read from the file at first use.</summary>
		static Store Values
		{
			get
			{
				if (store == null)
					store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
				return store;
			}
		}

		public static bool HasKey(string key) => Values.ints.ContainsKey(key) || Values.strings.ContainsKey(key);

		public static void DeleteKey(string key)
		{
			Values.ints.Remove(key);
			Values.strings.Remove(key);
		}

		public static void DeleteAll() => store = new Store();

		public static void SetInt(string key, int value)
		{
			DeleteKey(key);
			Values.ints[key] = value;
		}

		public static void SetString(string key, string value)
		{
			DeleteKey(key);
			Values.strings[key] = value;
		}

		public static int GetInt(string key, int defaultValue = 0) => Values.ints.TryGetValue(key, out int value) ? value : defaultValue;

		public static string GetString(string key, string defaultValue = "") => Values.strings.TryGetValue(key, out string value) ? value : defaultValue;

		/// <summary>
		/// Values reach the file only when Save is called, unlike Unity, which also writes them
		/// when the application quits.
		/// </summary>
		public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
	}
}
