/*
 * Drives the game through scripted clicks, waits, pause and resume to check saving: a cloud upload
 * and download through the Facebook popup, the failure text when offline, what a pause writes and
 * the gold a resume grants, and what a manual exit, a reset and a full wipe leave in PlayerPrefs
 * and ObscuredPrefs. Multi-step tests pass named private methods to Isolated.Run and
 * Isolated.Again, while single-step tests return early when Isolated.Enter returns true.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using Global;
using UnityEngine;
using Xunit;

public class SaveTests
{
	/// <summary>
	/// Path prefix of the cloud popup's objects, joined with a child name such as FacebookButton.
	/// </summary>
	const string Popup = "CloudPopup/";

	[Fact]
	public void AfterDataLossADownloadBringsTheUploadedProgressBack()
	{
		Isolated.Run(this, nameof(PlayAndUpload));
		// Removing this directory between the two steps drops the local save, so the expected
		// values have to come back through the download.
		Directory.Delete(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH"), true);
		// Fame and slots are the values set in PlayAndUpload. Artifacts 3 counts the two saved
		// artifacts plus the one written at index 3, with the empty index 2 not counted.
		Assert.Equal("money 500, fame 100, artifacts 3, treasures 2, slots 4", Isolated.Again(this, nameof(Download)));
	}

	private void PlayAndUpload()
	{
		Game.SaveArtifacts(Game.Artifact(3, "TAP_DAMAGE", 4), Game.Artifact(0, "SKILL_COOLDOWN", 9, "2", 81, "3"));
		Game.SaveTreasures(Game.Treasure(0), Game.Treasure(4));
		PlayerPrefs.SetInt(GlobalConstants.FAME, 100);
		PlayerPrefs.SetInt(GlobalConstants.MAX_TREASURES, 4);
		Game.Start();
		Game.Run("wait 3", "click DailyRewards(Clone)/Collect_Button", "wait 4", "click OptionsMenu/UploadButton");
		// The re-upload button is absent before the first upload and appears only after a
		// successful one, as asserted below.
		Assert.Null(Host.Commands.Find(Popup + "ReUploadButton"));

		Game.Run("click " + Popup + "FacebookButton", "wait 1");

		Assert.Equal("Progress uploaded!", Game.Text(Popup + "InfoText"));
		Assert.NotNull(Host.Commands.Find(Popup + "ReUploadButton"));

		// An earlier upload left a gap before the player's fourth artifact.
		PlayFab.PlayFabClientAPI.UpdateUserData(new PlayFab.ClientModels.UpdateUserDataRequest { Data = new System.Collections.Generic.Dictionary<string, string>
			{ [GlobalConstants.ART_ID + 3] = Game.Artifact(12, "ENEMY_GOLD_VALUE", 2), [GlobalConstants.NUM_ARTIFACTS] = "4" } }, null, null);
		// The update call passes null callbacks, so this wait gives it time to finish before the
		// step ends.
		Game.Run("wait 0.02");
	}

	private string Download()
	{
		Game.Start();
		Game.Run("wait 3", "click OptionsMenu/DownloadButton", "click " + Popup + "FacebookButton", "wait 1");

		Assert.Equal("Progress restored!", Game.Text(Popup + "InfoText"));
		Assert.Null(Host.Commands.Find(Popup + "CloseMenuButton"));
		// Writes the restored state to PlayerPrefs so that the MONEY and FAME reads below see it.
		DataManager.SaveLocalPrefs();
		return "money " + PlayerPrefs.GetString(GlobalConstants.MONEY) + ", fame " + PlayerPrefs.GetInt(GlobalConstants.FAME) + ", artifacts "
			+ InventoryManager.allArtifacts.Count + ", treasures " + InventoryManager.allTreasures.Count + ", slots " + (int)InventoryManager.maxSlots;
	}

	[Fact]
	public void CloudErrorsShowTheFailureText()
	{
		if (Isolated.Enter(this)) return;
		Game.Start();
		Game.Run("offline", "wait 3", "click OptionsMenu/DownloadButton", "click " + Popup + "FacebookButton", "wait 1");
		// The link fails because the game was switched offline, and FacebookButton stays
		// interactable so the player can retry.
		Game.InOrder("[LoginController] Couldn't link the Facebook account: Cannot reach the server");
		Assert.True(Game.Find<UnityEngine.UI.Button>(Popup + "FacebookButton").interactable);

		Game.Run("click OptionsMenu/DownloadButton");
		Assert.Equal("Something went wrong. Try again.", Game.Text(Popup + "InfoText"));

		Game.Run("click OptionsMenu/UploadButton");
		// Upload shows this progress text first and switches to the failure text only after the
		// 0.1 s wait.
		Assert.Equal("Uploading your progress...", Game.Text(Popup + "InfoText"));
		Game.Run("wait 0.1");
		Assert.Equal("Something went wrong. Try again.", Game.Text(Popup + "InfoText"));
	}

	[Fact]
	public void PauseSavesEverythingAndResumeAddsTheGoldForTheTimeAway()
	{
		if (Isolated.Enter(this)) return;
		Game.Start();
		Game.Run("wait 3", "click DailyRewards(Clone)/Collect_Button", "wait 4", "pause");

		string saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"));
		Assert.Matches("\"MONEY\": \"500\"", saved);
		Assert.Matches("\"LAST_SESSION_WAS_ONLINE\": 1", saved);
		// LAST_TIME is stamped at pause, so it lies within 5 of the current time.
		Assert.InRange(GlobalMethods.GetCurrentTime() - ObscuredPrefs.GetLong(GlobalConstants.LAST_TIME), 0, 5);

		// Moving LAST_TIME back by 100 makes the resume count 100 s away, which the log shows as
		// 100 more money: 500 to 600.
		ObscuredPrefs.SetLong(GlobalConstants.LAST_TIME, GlobalMethods.GetCurrentTime() - 100);
		Game.Run("resume");
		Game.InOrder("[GameController] Away for 100 s", "[GameController] Money +100 = 600");
	}

	[Fact]
	public void AResumeAfterAFacebookLogInSkipsTheGoldOnce()
	{
		if (Isolated.Enter(this)) return;
		Game.Start();
		// A Facebook login while paused makes the next resume skip the away gold.
		Game.Run("wait 3", "pause", "click OptionsMenu/UploadButton", "click " + Popup + "FacebookButton", "wait 1", "resume");
		Assert.DoesNotContain("Away for", Isolated.Log);

		Game.Run("pause", "resume");
		// The skip lasts for one resume only, so the next pause and resume logs the away time
		// exactly once.
		Assert.Single(Regex.Matches(Isolated.Log, "Away for"));
	}

	[Fact]
	public void OfflineExitSavesAsOfflineResetClearsMoneyAndTheWipeEmptiesBothStores()
	{
		Isolated.Run(this, nameof(ExitOfflineThenReset));
		Assert.Equal("False False", Isolated.Run(this, nameof(Wipe)));
	}

	private void ExitOfflineThenReset()
	{
		PlayerPrefs.SetString(GlobalConstants.MONEY, "300");
		Game.Start();
		Game.Run("wait 3", "offline");
		// Deleting MONEY after start shows that the exit writes it back from the game's own state.
		PlayerPrefs.DeleteKey(GlobalConstants.MONEY);

		DataManager.ExitGameManually();
		Assert.Equal("300 0", PlayerPrefs.GetString(GlobalConstants.MONEY) + " " + PlayerPrefs.GetInt(GlobalConstants.LAST_SESSION_WAS_ONLINE));
		Assert.True(ObscuredPrefs.HasKey(GlobalConstants.LAST_TIME));

		DataManager.ResetObjects();
		// ResetObjects clears the money, and SaveLocalPrefs is needed before PlayerPrefs shows the
		// 0.
		DataManager.SaveLocalPrefs();
		Assert.Equal("0", PlayerPrefs.GetString(GlobalConstants.MONEY));
	}

	private string Wipe()
	{
		// A key is seeded in each store, so the result False False means the wipe removed both.
		PlayerPrefs.SetString(GlobalConstants.MONEY, "300");
		ObscuredPrefs.SetInt(GlobalConstants.LAST_REWARD, 3);
		Game.Start("DataManager.deleteAllPlayerPrefs=True");
		Game.Run("wait 0.02");
		return PlayerPrefs.HasKey(GlobalConstants.MONEY) + " " + ObscuredPrefs.HasKey(GlobalConstants.LAST_REWARD);
	}
}
