/*
 * Exercises the PlayFab-backed store: leftover server items on start-up, gem purchases, real
 * purchases through Billing, the errors for too few gems, no connection or no billing, and when
 * the top store button appears. Tests listen to StoreController and BackEndManager events and read
 * the server inventory through Game.Server.
 */
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Global;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

public class StoreTests
{
	[Fact]
	public void StartUpConsumesLeftoverItemsAndBuildsTheCatalogOnce()
	{
		Isolated.Run(this, nameof(BuyOnTheServer));
		Isolated.Again(this, nameof(StartUpAfterPurchases));
	}

	private void BuyOnTheServer()
	{
		Game.Start();
		Game.Run("wait 3");
		// These 490 gems plus the 100 that the other tests show at start make 590, exactly the
		// four prices 20+30+500+40.
		PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = "GM", Amount = 490 }, null, null);
		foreach (var (item, price) in new[] { ("gold_chest", 20), ("random_treasure", 30), ("power_idol", 500), ("skill_autotap", 40) })
			PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest { ItemId = item, VirtualCurrency = "GM", Price = price }, null, null);
		// The purchase calls pass null callbacks, so this wait lets them finish before the step
		// ends.
		Game.Run("wait 0.1");
	}

	private void StartUpAfterPurchases()
	{
		var succeeded = new List<string>();
		int catalogs = 0;
		StoreController.OnSuccessfulVirtualPurchase += id => succeeded.Add(id);
		StoreController.OnCatalogConstructed += () => catalogs++;
		// Start-up runs at half time scale, and the assertion below expects it back at 1
		// afterwards.
		Time.timeScale = 0.5f;
		Game.Start();
		Game.Run("wait 3");

		Assert.Equal(new[] { "power_idol", "gold_chest", "skill_autotap" }, succeeded);
		// power_idol and random_treasure stay on the server, while gold_chest and skill_autotap
		// are gone from it.
		Assert.Equal(new[] { "power_idol", "random_treasure" }, Game.Server().Inventory.Select(i => i.ItemId).OrderBy(i => i));
		Assert.Equal(new[] { "gold_chest", "random_treasure" }, StoreController.consumableItems.Select(i => i.ItemId));
		Assert.Equal(new[] { "gems_100 99 $0.99", "gems_550 499 $4.99", "pirate_pack 299 $2.99" }, StoreController.gemItems.Concat(StoreController.packItems)
			.Select(i => i.catalogItem.ItemId + " " + i.itemPriceValue + " " + i.itemPriceComplete));
		Assert.Equal(new[] { 9, 1, 1 }, new[] { StoreController.slotItems.Count, StoreController.nonConsumableItems.Count, StoreController.skillsItems.Count });
		Assert.Equal(1f, Time.timeScale);

		// Asking for the catalog again must not rebuild it: the build count stays at 1 and there
		// are still 2 consumables.
		Game.Find<StoreController>("Controllers/GameController").LoadCatalog();
		Game.Run("wait 0.1");
		Assert.Equal(1, catalogs);
		Assert.Equal(2, StoreController.consumableItems.Count);
	}

	[Fact]
	public void AVirtualPurchaseTakesTheGemsAndConsumesTheItem()
	{
		if (Isolated.Enter(this)) return;
		var succeeded = new List<string>();
		int balance = -1;
		Game.Start();
		Game.Run("wait 3");
		StoreController.OnSuccessfulVirtualPurchase += id => succeeded.Add(id);
		BackEndManager.OnVirtualCurrencyUpdate += gems => balance = gems;

		// Buying gold_chest for 20 out of 100 gems leaves 80, and the consumed item leaves the
		// server inventory empty.
		StoreController.StartVirtualPurchase("gold_chest", 20, "consumable", "main");
		Game.Run("wait 0.1");

		Assert.Equal(new[] { "gold_chest" }, succeeded);
		Assert.Equal(80, balance);
		Assert.Empty(Game.Server().Inventory);
		Assert.Null(Host.Commands.Find("BuyConfirmation/Loading"));
	}

	[Fact]
	public void ARealPurchaseGrantsNothingUnpaidAndTheGemsOncePaid()
	{
		if (Isolated.Enter(this)) return;
		var succeeded = new List<string>();
		Game.Start();
		Game.Run("wait 3");
		StoreController.OnSuccessfulVirtualPurchase += id => succeeded.Add(id);

		// Unpaid, the purchase logs an error and the balance stays at 100.
		StoreController.StartRealPurchase(StoreController.gemItems[0]);
		Game.Run("wait 0.1");
		Game.InOrder("[Store] Purchase error: The payment was not made");
		Assert.Equal(100, Game.Server().VirtualCurrency["GM"]);
		Assert.Null(Host.Commands.Find("BuyConfirmation/Loading"));

		// Once paid, gems_100 adds 100 gems, taking 100 to 200, and leaves nothing in the
		// inventory.
		Billing.PayNextPurchase();
		StoreController.StartRealPurchase(StoreController.gemItems[0]);
		Game.Run("wait 0.1");
		Assert.Equal(new[] { "gems_100" }, succeeded);
		GetUserInventoryResult server = Game.Server();
		Assert.Equal(200, server.VirtualCurrency["GM"]);
		Assert.Empty(server.Inventory);
	}

	[Fact]
	public void StoreErrorsAreLoggedAndBuyNothing()
	{
		Assert.Equal("catalog False", Isolated.Run(this, nameof(BillingUnreachable)));
		Isolated.Run(this, nameof(PurchasesWithTooFewGemsOrOffline));
	}

	private void PurchasesWithTooFewGemsOrOffline()
	{
		int failed = 0;
		Game.Start();
		Game.Run("wait 3");
		StoreController.OnFailedVirtualPurchase += () => failed++;

		// 500 gems exceed the 100 held. The offline purchase below fails too, but only one of the
		// two failures raises OnFailedVirtualPurchase, as failed ends at 1.
		StoreController.StartVirtualPurchase("power_idol", 500, "durable", "main");
		Game.Run("wait 0.1", "offline");
		StoreController.StartVirtualPurchase("gold_chest", 20, "consumable", "main");
		Game.Run("wait 0.1");

		Assert.Equal(1, failed);
		Game.InOrder("[Store] Virtual purchase error: Not enough GM", "[Store] No internet connection");
		Assert.Null(Host.Commands.Find("BuyConfirmation/Loading"));
		Game.Run("online");
		Assert.Equal(100, Game.Server().VirtualCurrency["GM"]);
	}

	private string BillingUnreachable()
	{
		Game.Start();
		// Going offline 0.06 s in catches the catalog build at 0%, so the item request fails and
		// the catalog stays unloaded.
		Game.Run("wait 0.06", "offline", "wait 1");
		Game.InOrder("[Store] Building store's catalog - 0%", "[Store] Item request failed: Cannot reach the store");
		return "catalog " + StoreController.isCatalogLoaded;
	}

	[Fact]
	public void TheStoreButtonShowsOnceWithTheCatalogAfterTheGemsTutorialOrWhenItEnds()
	{
		Assert.Equal("shown, balance asked 2 times", Isolated.Run(this, nameof(StoreButton), "plain"));
		Assert.Equal("shown, balance asked 2 times", Isolated.Run(this, nameof(StoreButton), "obscured"));
		Assert.Equal("hidden, then shown, balance asked 2 times", Isolated.Run(this, nameof(StoreButton), "tutorial"));
	}

	private string StoreButton(string step)
	{
		// plain and obscured mark tutorial step 18 as done in PlayerPrefs or ObscuredPrefs before
		// start, and both must show the button.
		if (step == "plain")
			PlayerPrefs.SetInt(GlobalConstants.TUTORIAL_STATUS_ + 18, 1);
		if (step == "obscured")
			ObscuredPrefs.SetInt(GlobalConstants.TUTORIAL_STATUS_ + 18, 1);
		Game.Start();
		Game.Run("wait 3");
		string shown = StoreButtonShown();
		if (step == "tutorial")
		{
			// Completing step 18 twice still gives 2 balance requests, the same count as the other
			// cases.
			TutorialManager.CompleteStep(18);
			TutorialManager.CompleteStep(18);
			Game.Run("wait 0.1");
			shown += ", then " + StoreButtonShown();
		}
		return shown + ", balance asked " + System.Text.RegularExpressions.Regex.Matches(Isolated.Log, @"Virtual currency updated").Count + " times";
	}

	static string StoreButtonShown() => Host.Commands.Find("Menu/UI/Top/StoreButton") == null ? "hidden" : "shown";
}
