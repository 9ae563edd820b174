// Stand-in for the Anti-Cheat Toolkit: ObscuredPrefs keeps keys and values obscured inside PlayerPrefs, ObscuredInt keeps its value obscured in memory.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// Keys and values are only XOR-masked and Base64-encoded here, and nothing detects edited
	/// values, unlike the real toolkit; a stored value that is not Base64 makes GetString throw.
	/// </summary>
	public static class ObscuredPrefs
	{
		static readonly byte[] cipher = Encoding.ASCII.GetBytes("ACTkPrefs");

		static byte[] Xor(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
				data[i] ^= cipher[i % cipher.Length];
			return data;
		}

		static string Hide(string text) => Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text ?? string.Empty)));

		static string Reveal(string text) => Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text)));

		public static bool HasKey(string key) => PlayerPrefs.HasKey(Hide(key));

		public static string GetString(string key, string defaultValue = "") => HasKey(key) ? Reveal(PlayerPrefs.GetString(Hide(key))) : defaultValue;

		public static void SetString(string key, string value) => PlayerPrefs.SetString(Hide(key), Hide(value));

		public static int GetInt(string key, int defaultValue = 0) => int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;

		public static void SetInt(string key, int value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));

		public static long GetLong(string key, long defaultValue = 0) => long.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : defaultValue;

		public static void SetLong(string key, long value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));

		public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(Hide(key));

		public static void DeleteAll() => PlayerPrefs.DeleteAll();
	}

	public struct ObscuredInt
	{
		readonly int key, hidden;

		ObscuredInt(int value)
		{
			key = System.Random.Shared.Next(int.MinValue, int.MaxValue);
			hidden = value ^ key;
		}

		public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
		public static implicit operator int(ObscuredInt value) => value.hidden ^ value.key;
		public static ObscuredInt operator ++(ObscuredInt value) => value + 1;
	}
}
