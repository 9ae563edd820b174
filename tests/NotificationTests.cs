using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using Global;
using UnityEngine;
using Xunit;

public class NotificationTests
{
	/// <summary>
	/// Template ids the reminders are posted with; Pending keys its entries by them.
	/// </summary>
	const string Warehouse3Hours = "030b1284-24e1-11e5-a39c-637f56aaad0b";
	const string ThreeDays = "acedadd4-8486-11e5-a743-a0369f2d9328";
	const string GoldBoost = "a1c490b0-8488-11e5-ace7-a0369f2d9328";

	[Fact]
	public void RemindersArePostedWithTheirIdsSavedAndAnOpenedOneFillsTheWarehouse()
	{
		if (Isolated.Enter(this)) return;
		PostReminders();
		Game.Run("click Menu/UI/Top/GoldVideoButton", "wait 0.1", "pause");

		Dictionary<string, (string id, DateTime when)> pending = Pending();
		// Send times are about 3 hours, 3 days and 4 hours ahead, with slack for the test's own
		// run time.
		Assert.InRange((pending[Warehouse3Hours].when - DateTime.UtcNow).TotalHours, 2.9, 3);
		Assert.InRange((pending[ThreeDays].when - DateTime.UtcNow).TotalDays, 2.9, 3);
		Assert.InRange((pending[GoldBoost].when - DateTime.UtcNow).TotalHours, 3.9, 4);
		Assert.Equal(new[] { pending[Warehouse3Hours].id, pending[ThreeDays].id, pending[GoldBoost].id },
			new[] { PlayerPrefs.GetString("warehouse"), PlayerPrefs.GetString("3days"), PlayerPrefs.GetString("goldboost") });

		// Opening the warehouse reminder fills the warehouse to 5 boxes from the 2 saved.
		OneSignal.OpenNotification("Your warehouse is full", new Dictionary<string, object> { ["template_id"] = Warehouse3Hours });
		Game.Run("wait 0.1");
		Assert.Equal(5, Warehouse.currentBoxes);
	}

	[Fact]
	public void RemindersStartAfterTheFirstTutorialStepAndTheNextStartCancelsOrKeepsThem()
	{
		// With no tutorial step done, nothing is posted. Online, both reminders are cancelled and
		// posted again with new ids. When the service forgot them, nothing is cancelled, the
		// warehouse counts as full with 5 boxes, and only the three-day reminder is reposted.
		// Offline, the ids stay unchanged.
		Assert.Equal("cancelled 0, posted 0, boxes 0, warehouse none, 3days none", Isolated.Run(this, nameof(NextStart), false, false));
		Isolated.Run(this, nameof(PostRemindersAndPause));
		Assert.Equal("cancelled 2, posted 2, boxes 2, warehouse new, 3days new", Isolated.Again(this, nameof(NextStart), false, false));
		Isolated.Run(this, nameof(PostRemindersAndPause));
		Assert.Equal("cancelled 0, posted 1, boxes 5, warehouse none, 3days new", Isolated.Again(this, nameof(NextStart), false, true));
		Isolated.Run(this, nameof(PostRemindersAndPause));
		Assert.Equal("cancelled 0, posted 0, boxes 2, warehouse same, 3days same", Isolated.Again(this, nameof(NextStart), true, false));
	}

	private void PostReminders()
	{
		// Marks tutorial step 0 as done, which the reminders wait for, and saves 2 warehouse
		// boxes.
		PlayerPrefs.SetInt(GlobalConstants.TUTORIAL_STATUS_ + 0, 1);
		PlayerPrefs.SetInt(GlobalConstants.WAREHOUSE_BOXES, 2);
		Game.Start();
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		Game.Run("wait 3");
		Assert.True(PlayerPrefs.HasKey("firstTime"));
	}

	private void PostRemindersAndPause()
	{
		PostReminders();
		Game.Run("pause");
	}

	/// <summary>Starts, online or not; when the service forgot the reminders, as once they are sent, it answers 404.</summary>
	private string NextStart(bool offline, bool forgotten)
	{
		if (forgotten)
			File.Delete(Path.Combine(Application.persistentDataPath, "OneSignal.json"));
		string warehouse = PlayerPrefs.GetString("warehouse"), days = PlayerPrefs.GetString("3days");
		Game.Run(offline ? "offline" : "online");
		Game.Start();
		Game.Run("wait 3", "pause");

		// Only cancels answered with 200 count, so a 404 from a forgotten reminder does not.
		return "cancelled " + Regex.Matches(Isolated.Log, @"\[OneSignal\] Cancel .*: 200").Count + ", posted " + Regex.Matches(Isolated.Log, @"\[OneSignal\] Posted").Count
			+ ", boxes " + Warehouse.currentBoxes + ", warehouse " + Compare(warehouse, PlayerPrefs.GetString("warehouse")) + ", 3days " + Compare(days, PlayerPrefs.GetString("3days"));
	}

	static string Compare(string before, string after) => after == string.Empty ? "none" : after == before ? "same" : "new";

	static Dictionary<string, (string, DateTime)> Pending()
	{
		var pending = new Dictionary<string, (string, DateTime)>();
		// Each entry maps its template id to its id and its send time in UTC; a later entry with
		// the same template replaces an earlier one.
		foreach (JsonElement n in JsonDocument.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "OneSignal.json"))).RootElement.EnumerateArray())
			pending[n.GetProperty("template_id").GetString()] = (n.GetProperty("id").GetString(), n.GetProperty("send_after").GetDateTime().ToUniversalTime());
		return pending;
	}
}
