// Test helpers: saved data in the player's prefs, the host's scene and its commands.
using EngineHost;
using Host;
using UnityEngine;

public static class Game
{
	/// <summary>A saved artifact, its children in the positions ArtifactItem reads.</summary>
	public static string Artifact(int id, string category, int level, string upgradeCost = "n", int currentCost = 1, string info = "")
	{
		return "<artifact id=\"" + id + "\"><name>Artifact " + id + "</name><image>artifact_" + id + "</image><category>" + category + "</category>"
			+ "<influence>game</influence><effect /><symbol>%</symbol><description>" + category.ToLower() + "</description><maxlvl />"
			+ "<upgradecost>" + upgradeCost + "</upgradecost><currentupgradecost>" + currentCost + "</currentupgradecost><currenteffect>0</currenteffect>"
			+ "<currentlvl>" + level + "</currentlvl><optionalinfo>" + info + "</optionalinfo><currentdps>0</currentdps></artifact>";
	}

	public static void SaveArtifacts(params string[] artifacts)
	{
		PlayerPrefs.SetInt(Global.GlobalConstants.NUM_ARTIFACTS, artifacts.Length);
		for (int i = 0; i < artifacts.Length; i++)
			PlayerPrefs.SetString(Global.GlobalConstants.ART_ID + i, artifacts[i]);
	}

	/// <summary>The saved form of the treasure table's entry at that position.</summary>
	public static string Treasure(int entry)
	{
		var table = new System.Xml.XmlDocument();
		table.LoadXml(((TextAsset)Resources.Load("XML/tesoros")).text);
		return table.GetElementsByTagName("treasure")[entry].OuterXml;
	}

	public static void SaveTreasures(params string[] treasures)
	{
		PlayerPrefs.SetInt(Global.GlobalConstants.NUM_TREASURES, treasures.Length);
		for (int i = 0; i < treasures.Length; i++)
			PlayerPrefs.SetString(Global.GlobalConstants.TRS_ID + i, treasures[i]);
	}

	/// <summary>Builds the host's scene and runs the commands; the game starts with the first wait.</summary>
	public static void Start(params string[] settings) => Scene.Build(settings);

	public static void Run(params string[] commands)
	{
		foreach (string command in commands)
			Commands.Run(command);
	}

	/// <summary>The player's gems and items, as the PlayFab stand-in holds them.</summary>
	public static PlayFab.ClientModels.GetUserInventoryResult Server()
	{
		PlayFab.ClientModels.GetUserInventoryResult inventory = null;
		PlayFab.PlayFabClientAPI.GetUserInventory(new PlayFab.ClientModels.GetUserInventoryRequest(), result => inventory = result, null);
		Run("wait 0.02");
		return inventory;
	}

	/// <summary>Each text is in the game's log, after the one before it.</summary>
	public static void InOrder(params string[] texts)
	{
		int at = 0;
		foreach (string text in texts)
		{
			int found = Isolated.Log.IndexOf(text, at, System.StringComparison.Ordinal);
			Xunit.Assert.True(found >= 0, "Not in the log after the texts before it: " + text);
			at = found + text.Length;
		}
	}

	public static T Find<T>(string path) => Commands.Find(path).GetComponent<T>();

	/// <summary>The text shown at that path; null when it is not on screen.</summary>
	public static string Text(string path) => Commands.Find(path)?.GetComponent<UnityEngine.UI.Text>().text;

	public static SkillController Skill(int index) => Find<SkillController>("Menu/UI/Bottom/Menu/Layers/Canvas Deck/layer 0/ScrollView/Content/Skill " + index);
}
