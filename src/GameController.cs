/*
 * Holds the player's gold, fame and the gold and DPS daily bonus multipliers in static fields, so
 * every caller shares one copy. It also exposes static artifact effect values for other code to
 * read. Awake registers the instance with DataManager for loading, saving and reset. LoadData and
 * SaveData move the values to and from PlayerPrefs, storing the double and floats as
 * invariant-culture strings. CalculateGoldReward turns the time since the saved LAST_TIME into
 * gold through AddMoney.
 */
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;
using Global;
using UnityEngine;

/// <summary>
/// The player's money, fame and daily bonuses, and the artifact effects on the game.
/// </summary>
public class GameController : MonoBehaviour, IData, IReseteable
{
	/// <summary>
	/// Artifact effects held here for other code to read. Nothing in this class uses them.
	/// </summary>
	public static float GoldEnemyChanceArtifactEffect;
	public static float TripulationCostArtifactEffect;
	public static float TapCriticalChanceArtifactEffect;
	public static float TapCriticalDamageArtifactEffect;
	public static float IncreaseDPSArtifactEffect;

	[Header("Crew")]
	public GameObject[] crewMembersGO;

	/// <summary>
	/// Static copy of the inspector array, made in Awake, so static code can reach the crew.
	/// </summary>
	public static GameObject[] crewMembers;

	/// <summary>Seconds an enemy takes to fall while the player is away.</summary>
	const double SECONDS_PER_ENEMY = 10;

	static double money;
	static int fame;
	static float goldDailyBonus = 1;
	static float dpsDailyBonus = 1;

	private void Awake()
	{
		crewMembers = crewMembersGO;
		DataManager.DataObjects.Add(this);
		DataManager.ReseteableObjects.Add(this);
	}

	/// <summary>
	/// Adds gold, times the daily gold bonus when asked, and shows the coins when asked.
	/// </summary>
	public static void AddMoney(double quantity, bool applyDailyBonus, bool showEffect)
	{
		if (applyDailyBonus)
			quantity *= goldDailyBonus;

		money += quantity;
		Debug.Log("[GameController] Money +" + Utils.ParseNumber(quantity) + " = " + Utils.ParseNumber(money));

		if (showEffect)
			RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.COINS, 5);
	}

	public static bool HasEnoughFame(int cost)
	{
		return fame >= cost;
	}

	public static void SubstractObtainedFame(int cost)
	{
		fame -= cost;
		Debug.Log("[GameController] Fame -" + cost + " = " + fame);
	}

	public static void SetGoldDailyBonus(float bonus)
	{
		goldDailyBonus = bonus;
		Debug.Log("[GameController] Gold daily bonus: x" + bonus);
	}

	public static void SetDPSDailyBonus(float bonus)
	{
		dpsDailyBonus = bonus;
		Debug.Log("[GameController] DPS daily bonus: x" + bonus);
	}

	/// <summary>
	/// Gold for the enemies that fell since the time saved at pause.
	/// </summary>
	public static void CalculateGoldReward()
	{
		if (!ObscuredPrefs.HasKey(GlobalConstants.LAST_TIME))
			return;

		long secondsAway = GlobalMethods.GetCurrentTime() - ObscuredPrefs.GetLong(GlobalConstants.LAST_TIME);
		Debug.Log("[GameController] Away for " + secondsAway + " s");
		// Example: 300 s away at level 1 with no gold value effect gives 300 / 10 * 10 = 300
		// coins, times the gold daily bonus. The long divides as a double, so 5 s still counts as
		// half an enemy.
		AddMoney(secondsAway / SECONDS_PER_ENEMY * GlobalMethods.GetHighestEnemyCoinValue(), true, true);
	}

	public void LoadData()
	{
		money = double.Parse(PlayerPrefs.GetString(GlobalConstants.MONEY, "0"), CultureInfo.InvariantCulture);
		fame = PlayerPrefs.GetInt(GlobalConstants.FAME);
		goldDailyBonus = float.Parse(PlayerPrefs.GetString(GlobalConstants.GOLD_DAILY_BONUS, "1"), CultureInfo.InvariantCulture);
		dpsDailyBonus = float.Parse(PlayerPrefs.GetString(GlobalConstants.DPS_DAILY_BONUS, "1"), CultureInfo.InvariantCulture);
		Debug.Log("[GameController] Money: " + Utils.ParseNumber(money) + " | Fame: " + fame);
	}

	public void SaveData()
	{
		// The "R" format keeps enough digits for LoadData to parse back the same double.
		PlayerPrefs.SetString(GlobalConstants.MONEY, money.ToString("R", CultureInfo.InvariantCulture));
		PlayerPrefs.SetInt(GlobalConstants.FAME, fame);
		PlayerPrefs.SetString(GlobalConstants.GOLD_DAILY_BONUS, goldDailyBonus.ToString(CultureInfo.InvariantCulture));
		PlayerPrefs.SetString(GlobalConstants.DPS_DAILY_BONUS, dpsDailyBonus.ToString(CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Only money goes back to zero. Fame and the daily bonuses are kept.
	/// </summary>
	public void Reset()
	{
		money = 0;
		Debug.Log("[GameController] Money reset");
	}
}
