using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace Global
{
	public static class GlobalVariables
	{
		public static bool isFXMuted = false;
		public static bool isMusicMuted = false;
		public static int numTreasuresObtained = 0;

		public static Sprite GetImageByString(string name)
		{
			return (Sprite)Resources.Load("Sprites/" + name);
		}

		/// <summary>
		/// A tutorial step is completed once its status key is recorded, in plain or obscured prefs.
		/// </summary>
		public static bool GetTutorialCompleted(int id)
		{
			return PlayerPrefs.HasKey(GlobalConstants.TUTORIAL_STATUS_ + id) || ObscuredPrefs.HasKey(GlobalConstants.TUTORIAL_STATUS_ + id);
		}

		public static void InstantiateTreasureCanvas()
		{
			Debug.Log("[GlobalVariables] Opening the treasure canvas");
			Object.Instantiate(Resources.Load("Prefabs/UI/TreasureCanvas") as GameObject);
		}
	}
}
