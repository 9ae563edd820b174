using Global;
using UnityEngine;

/// <summary>
/// The highest level the player has reached, and the artifact effects on levels.
/// </summary>
public class LevelController : MonoBehaviour, IData
{
	public static float FameProbabilityArtifactEffect;
	public static float FameQuantityArtifactEffect;
	public static int MaxSubLevelArtifactEffect;
	public static int InitialLevelArtifactEffect;

	public static int highestLevel = 1;

	private void Awake()
	{
		DataManager.DataObjects.Add(this);
	}

	public void LoadData()
	{
		highestLevel = PlayerPrefs.GetInt(GlobalConstants.HIGHEST_LEVEL, 1);
		Debug.Log("[LevelController] Highest level: " + highestLevel);
	}

	public void SaveData()
	{
		PlayerPrefs.SetInt(GlobalConstants.HIGHEST_LEVEL, highestLevel);
	}
}
