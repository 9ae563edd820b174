using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Localized texts, by table and index, in the device's language (English unless it is Spanish).
/// </summary>
public static class LM
{
	public enum LANGUAGES
	{
		ENGLISH,
		SPANISH
	}

	public static LANGUAGES selectedLanguage = Application.systemLanguage == SystemLanguage.Spanish ? LANGUAGES.SPANISH : LANGUAGES.ENGLISH;

	static Dictionary<string, string[]> texts;

	public static string GetText(string table, int index)
	{
		if (texts == null)
		{
			// One text a line: table, index, English, Spanish, separated by tabs.
			texts = new Dictionary<string, string[]>();
			foreach (string line in ((TextAsset)Resources.Load("Texts/texts")).text.Split('\n'))
			{
				string[] fields = line.TrimEnd('\r').Split('\t');
				if (fields.Length == 4)
					texts[fields[0] + ":" + fields[1]] = new string[] { fields[2], fields[3] };
			}
		}

		return texts[table + ":" + index][(int)selectedLanguage];
	}
}
