using UnityEngine;

/// <summary>
/// Shows the player what a reward gave.
/// </summary>
public static class RewardVisualEffect
{
	public enum TYPE
	{
		COINS,
		GEMS
	}

	public static void StartEffect(TYPE type, int amount)
	{
		Debug.Log("[RewardVisualEffect] " + type + " x" + amount);

		if (AudioManager.instance != null)
			AudioManager.instance.PlaySFX(type == TYPE.COINS ? AudioManager.SFX.CoinDrop : AudioManager.SFX.PickUp);
	}
}
