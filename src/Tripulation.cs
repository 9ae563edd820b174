using Global;
using UnityEngine;

/// <summary>
/// A crew member and its level.
/// </summary>
public class Tripulation : MonoBehaviour
{
	[Header("Crew")]
	public int index;
	public int level;

	/// <summary>
	/// Takes the level saved for this crew member, as a cloud download leaves it.
	/// </summary>
	public void FakeLoad()
	{
		level = PlayerPrefs.GetInt(GlobalConstants.CREW + index);
		Debug.Log("[Tripulation] " + name + " level " + level);
	}
}
