/*
 * Checks the daily reward screen: one claim per day, the prize of each consecutive day, a gem
 * prize offered again after an offline claim, and which day the screen offers after a given gap
 * since the last claim.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using Global;
using UnityEngine;
using Xunit;

public class DailyRewardTests
{
	const string Screen = "DailyRewards(Clone)";

	[Fact]
	public void TheScreensButtonClaimsTheDayOnce()
	{
		if (Isolated.Enter(this)) return;
		Game.Start();
		// The second click must not claim again. Day one pays 500 gold and records reward 1, and
		// the screen closes itself within the next few seconds.
		Game.Run("wait 3", "click " + Screen + "/Collect_Button", "click " + Screen + "/Collect_Button", "wait 1");

		Assert.Single(Regex.Matches(Isolated.Log, @"\[DPC\] Reward \[Day_1 \(DailyPrize\)\] Claimed!"));
		Game.InOrder("[GameController] Money +500 = 500");
		Assert.NotNull(GameObject.Find(Screen + "/Prize_Groups/Day_1/Prize/p_collected"));
		Assert.Equal(1, ObscuredPrefs.GetInt(GlobalConstants.LAST_REWARD));
		Game.Run("wait 3");
		Assert.Null(GameObject.Find(Screen));
	}

	[Fact]
	public void EachFollowingDayTheButtonClaimsThatDaysPrize()
	{
		// Each Again starts from the data folders of the run before, so the claims build on each
		// other: day 2 brings 100 gems, day 3 adds 50, day 4 adds the 1.25 DPS bonus and day 5 a
		// treasure, while the 1.2 gold bonus stays.
		Isolated.Run(this, nameof(ClaimOnDay), 1, false);
		Assert.Equal("gold x1.2, dps x1, gems 100, treasures 0", Isolated.Again(this, nameof(ClaimOnDay), 2, false));
		Assert.Equal("gold x1.2, dps x1, gems 150, treasures 0", Isolated.Again(this, nameof(ClaimOnDay), 3, false));
		Assert.Equal("gold x1.2, dps x1.25, gems 150, treasures 0", Isolated.Again(this, nameof(ClaimOnDay), 4, false));
		Assert.Equal("gold x1.2, dps x1.25, gems 150, treasures 1", Isolated.Again(this, nameof(ClaimOnDay), 5, false));
	}

	[Fact]
	public void GemsThatCouldNotBeGivenAreOfferedAgainTheNextDay()
	{
		Isolated.Run(this, nameof(ClaimOnDay), 1, false);
		Isolated.Again(this, nameof(ClaimOnDay), 2, false);
		// Claimed offline, day 3 leaves the gems at 100. The next day yields 150 and the DPS bonus
		// stays at 1, so day 3's prize is given in place of day 4's.
		Assert.Equal("gold x1.2, dps x1, gems 100, treasures 0", Isolated.Again(this, nameof(ClaimOnDay), 3, true));
		Assert.Equal("gold x1.2, dps x1, gems 150, treasures 0", Isolated.Again(this, nameof(ClaimOnDay), 4, false));
	}

	private string ClaimOnDay(int day, bool offline)
	{
		Environment.SetEnvironmentVariable("PLAYFAB_TIME_SHIFT_HOURS", (24 * (day - 1)).ToString());
		Game.Start();
		Game.Run("wait 3", offline ? "offline" : "online", "click " + Screen + "/Collect_Button", "wait 5", "online", "pause");
		return "gold x" + PlayerPrefs.GetString(GlobalConstants.GOLD_DAILY_BONUS) + ", dps x" + PlayerPrefs.GetString(GlobalConstants.DPS_DAILY_BONUS)
			+ ", gems " + Game.Server().VirtualCurrency["GM"] + ", treasures " + InventoryManager.allTreasures.Count;
	}

	[Fact]
	public void DaysFollowInOrderAndTheCycleStartsAgainAfterDayFiveOrAMissedDay()
	{
		// Five hours after the last claim no screen shows. After 30 hours the next day is offered,
		// with earlier days marked and the bonuses kept. After 50 hours, or 30 hours after day
		// five, the cycle restarts at day 1 with both bonuses back to 1.
		Assert.Equal("no screen", Isolated.Run(this, nameof(OfferAfter), 1, 5.0));
		Assert.Equal("day 2, collected 1, gold x1.2, dps x1.25", Isolated.Run(this, nameof(OfferAfter), 1, 30.0));
		Assert.Equal("day 1, collected , gold x1, dps x1", Isolated.Run(this, nameof(OfferAfter), 3, 50.0));
		Assert.Equal("day 1, collected , gold x1, dps x1", Isolated.Run(this, nameof(OfferAfter), 5, 30.0));
	}

	private string OfferAfter(int lastReward, double hoursAgo)
	{
		ObscuredPrefs.SetInt(GlobalConstants.LAST_REWARD, lastReward);
		ObscuredPrefs.SetString(GlobalConstants.LAST_REWARD_TIME, DateTime.SpecifyKind(DateTime.UtcNow.AddHours(-hoursAgo), DateTimeKind.Unspecified).ToString("O"));
		PlayerPrefs.SetString(GlobalConstants.GOLD_DAILY_BONUS, "1.2");
		PlayerPrefs.SetString(GlobalConstants.DPS_DAILY_BONUS, "1.25");
		Game.Start();
		Game.Run("wait 3");

		if (GameObject.Find(Screen) == null)
			return "no screen";
		float boat = GameObject.Find(Screen + "/Boat").transform.localPosition.x;
		// The offered day is read from the boat: its x position is looked up in the controller's
		// boat positions, and the index plus one is the day.
		int day = Array.FindIndex(Game.Find<DailyPrizeController>("Controllers/GameController").boat_positions, p => p.x == boat) + 1;
		var collected = new List<int>();
		for (int d = 1; d <= 5; d++)
			if (GameObject.Find(Screen + "/Prize_Groups/Day_" + d + "/Prize/p_collected") != null)
				collected.Add(d);
		DataManager.SaveLocalPrefs();
		return "day " + day + ", collected " + string.Join(" ", collected) + ", gold x" + PlayerPrefs.GetString(GlobalConstants.GOLD_DAILY_BONUS) + ", dps x" + PlayerPrefs.GetString(GlobalConstants.DPS_DAILY_BONUS);
	}
}
