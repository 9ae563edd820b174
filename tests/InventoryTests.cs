/*
 * Drives the inventory screen with artifacts and treasures saved in prefs. It checks what the
 * description panel shows for each selection, leveling artifacts with fame, and buying treasure
 * slots with gems. It also covers filling, overflowing and substituting treasure slots, and how
 * slots owned on the server raise the local slot count.
 */
using System.Xml;
using Global;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InventoryTests
{
	const string Description = "InventoryCanvas/Description/";
	const string Treasures = "InventoryCanvas/TreasuresScrollView/Content/";
	const string BuySlot = Treasures + "BuySlot(Clone)";

	[Fact]
	public void TheInventoryShowsTheSelectedArtifactOrTreasure()
	{
		if (Isolated.Enter(this)) return;
		Game.SaveArtifacts(Game.Artifact(3, "TAP_DAMAGE", 4), Game.Artifact(0, "SKILL_COOLDOWN", 9, "2", 81, "3"));
		Game.SaveTreasures(Game.Treasure(0), Game.Treasure(4));
		Game.Start();
		Game.Run("wait 3", "click Menu/UI/Bottom/Menu/InventoryButton");

		Assert.Equal(120f, Game.Find<GridLayoutGroup>("InventoryCanvas/ArtifactsScrollView/Content").cellSize.y);
		// The first saved artifact is selected on opening. Saved with upgrade cost "n", it shows
		// "No limit" as its max level, while artifact 0, saved with "2", shows 10 just below.
		Assert.Equal(new[] { "Artifact 3", "Artifacts", "Lvl 4", "<b>+2%</b> tap_damage\n<color=#454583FF>Crew DPS: 40% (+10%)</color>", "+0.5%", "No limit" },
			new[] { Game.Text(Description + "TreasureName"), Game.Text(Description + "TreasureType"), Game.Text("InventoryCanvas/SelectedTreasure/Canvas/LvlText"),
				Game.Text(Description + "EffectsText"), Game.Text(Description + "NextLvlText"), Game.Text(Description + "MaxLvlText") });
		Game.Run("click InventoryCanvas/ArtifactsScrollView/Content/Slot(Clone)[2]");
		Assert.Equal("Artifact 0 10", Game.Text(Description + "TreasureName") + " " + Game.Text(Description + "MaxLvlText"));

		// Opening the treasures tab selects the first treasure, and the max level text is no
		// longer on screen.
		Game.Run("click InventoryCanvas/TreasuresButton");
		Assert.Equal("<color=#FFFFFF>Rusty Compass</color>", Game.Text(Description + "TreasureName"));
		Assert.Null(Game.Text(Description + "MaxLvlText"));
		Game.Run("click " + Treasures + "Slot(Clone)[1]");
		// The rare treasure shows its coloured rarity, both effects and the rare effect animation.
		Assert.Equal("<color=#FFB300>Rare</color> <b>+25%</b> tap damage\n<b>+10%</b> critical chance\n fx_t_rare",
			Game.Text(Description + "TreasureType") + " " + Game.Text(Description + "TreasureEffectsText") + " " + Game.Find<Spine.Unity.SkeletonAnimation>("InventoryCanvas/SelectedTreasure/TreasureFX").AnimationName);

		// Going back to artifacts selects the first artifact again.
		Game.Run("click InventoryCanvas/ArtifactsButton");
		Assert.Equal("Artifact 3", Game.Text(Description + "TreasureName"));
	}

	[Fact]
	public void WithNoItemsBothTabsAreDisabled()
	{
		if (Isolated.Enter(this)) return;
		Game.Start();
		Game.Run("wait 3", "click Menu/UI/Bottom/Menu/InventoryButton");

		Assert.False(Game.Find<Button>("InventoryCanvas/ArtifactsButton").interactable);
		Assert.False(Game.Find<Button>("InventoryCanvas/TreasuresButton").interactable);
	}

	[Fact]
	public void LevelUpTakesFameUntilTheMaxLevelOrTheFameRunsOut()
	{
		if (Isolated.Enter(this)) return;
		// Fame trace: 99 - 81 = 18 lifts artifact 0 from level 9 to its max of 10, then 18 - 9 = 9
		// lifts the DPS artifact, then 9 - 5 = 4 lifts the tap artifact. That leaves 4 against the
		// next cost of 6, so the button ends disabled.
		Game.SaveArtifacts(Game.Artifact(0, "SKILL_COOLDOWN", 9, "2", 81, "3"), Game.Artifact(3, "TAP_DAMAGE", 4, "n", 5), Game.Artifact(18, "DPS", 3, "2", 9));
		PlayerPrefs.SetInt(GlobalConstants.FAME, 99);
		Game.Start();
		Game.Run("wait 3", "click Menu/UI/Bottom/Menu/InventoryButton", "click InventoryCanvas/LvlUpButton");

		Assert.Equal("Lvl. 10 <b>+50%</b> skill_cooldown\nCrew DPS: 50% (+5%) Max level", Game.Text("InventoryCanvas/SelectedTreasure/Canvas/LvlText") + " "
			+ Game.Text(Description + "EffectsText") + " " + Game.Text("InventoryCanvas/LvlUpButton/Label"));
		Assert.False(Game.Find<Button>("InventoryCanvas/LvlUpButton").interactable);
		// The +50% effect reaches skill 3, the one named by the artifact's info.
		Assert.Equal(50f, Game.Skill(3).TargetCooldownDecreasePercentageLocal);

		Game.Run("click InventoryCanvas/ArtifactsScrollView/Content/Slot(Clone)[3]", "click InventoryCanvas/LvlUpButton");
		Assert.Equal(new[] { 40f, 170f }, new[] { GameController.IncreaseDPSArtifactEffect, ArtifactsManager.DPSEffect });

		Game.Run("click InventoryCanvas/ArtifactsScrollView/Content/Slot(Clone)[2]", "click InventoryCanvas/LvlUpButton");
		Assert.Equal("Level up <color=white>6</color>", Game.Text("InventoryCanvas/LvlUpButton/Label"));
		Assert.False(Game.Find<Button>("InventoryCanvas/LvlUpButton").interactable);

		// Pausing saves the prefs, where the leveled artifact now holds level 10 and an upgrade
		// cost of 100.
		Game.Run("pause");
		XmlDocument saved = new XmlDocument();
		saved.LoadXml(PlayerPrefs.GetString(GlobalConstants.ART_ID + 0));
		Assert.Equal("10 100", saved.DocumentElement["currentlvl"].InnerText + " " + saved.DocumentElement["currentupgradecost"].InnerText);
		Assert.Equal(4, PlayerPrefs.GetInt(GlobalConstants.FAME));
	}

	[Fact]
	public void BuyingASlotTakesTheGemsAndAddsAnEmptySlot()
	{
		if (Isolated.Enter(this)) return;
		SaveOneOfEach();
		Game.Start();
		Game.Run("wait 3", "click Menu/UI/Bottom/Menu/InventoryButton", "click InventoryCanvas/TreasuresButton");
		// The first extra slot costs 50 gems. After buying it, the next one costs 75, the slot
		// count goes from 3 to 4, a new empty slot appears, and 50 gems remain on the server.
		Assert.Equal("50", Game.Text(BuySlot + "/PriceText"));

		Game.Run("click " + BuySlot, "click BuyConfirmation/ConfirmScreen/ConfirmButton", "wait 1");

		Assert.Equal("75", Game.Text(BuySlot + "/PriceText"));
		Assert.Equal(new[] { 4, 2 }, new int[] { InventoryManager.maxSlots, InventoryManager.idSlotToBuy });
		Assert.NotNull(TreasureSlot("EmptySlot(Clone)[3]"));
		Assert.Equal(50, Game.Server().VirtualCurrency["GM"]);
	}

	[Fact]
	public void AFailedSlotPurchaseEnablesTheButtonAgainAndShakesIt()
	{
		// All four attempts fail and leave the button enabled and shaken. The cases are
		// cancelling; a second buy after a successful first one (4 slots), since 75 gems are asked
		// and 50 remain; buying offline; and buying with the store marked inactive.
		Assert.Equal("enabled, shaken, slots 3", Isolated.Run(this, nameof(BuyAfter), "", "", "CancelButton"));
		Assert.Equal("enabled, shaken, slots 4", Isolated.Run(this, nameof(BuyAfter), "", "click " + BuySlot + ";click BuyConfirmation/ConfirmScreen/ConfirmButton;wait 1", "ConfirmButton"));
		Assert.Equal("enabled, shaken, slots 3", Isolated.Run(this, nameof(BuyAfter), "", "offline", "ConfirmButton"));
		Assert.Equal("enabled, shaken, slots 3", Isolated.Run(this, nameof(BuyAfter), "BackEndManager.storeActive=False", "", "ConfirmButton"));
	}

	private string BuyAfter(string setting, string before, string answer)
	{
		SaveOneOfEach();
		Game.Start(setting == "" ? new string[0] : new[] { setting });
		Game.Run("wait 3", "click Menu/UI/Bottom/Menu/InventoryButton", "click InventoryCanvas/TreasuresButton");
		// before is a list of commands separated by ';', or empty for none.
		Game.Run(before.Split(';', System.StringSplitOptions.RemoveEmptyEntries));
		Game.Run("click " + BuySlot, "click BuyConfirmation/ConfirmScreen/" + answer, "wait 0.2");

		// A scale other than 1 after 0.2 seconds counts as the shake still under way.
		return (InventoryManager.buySlot.GetComponent<Button>().interactable ? "enabled" : "disabled")
			+ (InventoryManager.buySlot.transform.localScale.x != 1 ? ", shaken" : "") + ", slots " + (int)InventoryManager.maxSlots;
	}

	[Fact]
	public void TreasuresTakeEmptySlotsAreDroppedWhenFullAndAreSubstitutedInPlace()
	{
		if (Isolated.Enter(this)) return;
		Game.SaveTreasures(Game.Treasure(0));
		Game.Start();
		Game.Run("wait 3", "click Menu/UI/Bottom/Menu/InventoryButton", "click InventoryCanvas/TreasuresButton");

		// With one saved treasure and three slots, a second treasure fills a slot and leaves one
		// empty. The next two treasures fill that slot and then get dropped, logging the lack of
		// space.
		InventoryManager.AddTreasureToInventory(Xml(Game.Treasure(2)));
		Game.Run("wait 0.1");
		Assert.NotNull(TreasureSlot("EmptySlot(Clone)[1]"));
		Assert.Null(TreasureSlot("EmptySlot(Clone)[2]"));
		InventoryManager.AddTreasureToInventory(Xml(Game.Treasure(3)));
		InventoryManager.AddTreasureToInventory(Xml(Game.Treasure(4)));
		Game.Run("wait 0.1");
		Assert.Equal(3, InventoryManager.allTreasures.Count);
		Assert.Null(TreasureSlot("EmptySlot(Clone)"));
		Game.InOrder("[Inventory] No more space for treasures");

		// Substitution replaces the treasure at that list index, along with its slot's frame and
		// picture, in place.
		InventoryManager.SubstituteTreasure(2, Xml(Game.Treasure(5)));
		Assert.Equal("Captain's Hook", InventoryManager.allTreasures[2].name);
		Transform slot = TreasureSlot("Slot(Clone)[1]").transform;
		Assert.Equal("t_raro treasure_5", slot.GetComponent<Image>().sprite.name + " " + slot.GetChild(0).GetComponent<Image>().sprite.name);
	}

	[Fact]
	public void OwnedSlotsMissingHereAreAddedUpToThreePlusTheOwnedOnes()
	{
		// With two slots owned on the server, a local count of 4 becomes 5: three plus the two
		// owned.
		Isolated.Run(this, nameof(BuyTwoSlotsOnTheServer));
		Assert.Equal(5, Isolated.Again(this, nameof(SlotsAfterStartUp), 4));
	}

	private void BuyTwoSlotsOnTheServer()
	{
		Game.Start();
		Game.Run("wait 3");
		// The extra 25 gems let both slot prices, 50 and 75, be paid.
		PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = "GM", Amount = 25 }, null, null);
		PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest { ItemId = "slot_1", VirtualCurrency = "GM", Price = 50 }, null, null);
		PlayFabClientAPI.PurchaseItem(new PurchaseItemRequest { ItemId = "slot_2", VirtualCurrency = "GM", Price = 75 }, null, null);
		Game.Run("wait 0.1");
	}

	private int SlotsAfterStartUp(int maxSlots)
	{
		PlayerPrefs.SetInt(GlobalConstants.MAX_TREASURES, maxSlots);
		Game.Start();
		Game.Run("wait 3");
		return InventoryManager.maxSlots;
	}

	/// <summary>The treasures tab opens only when there are artifacts and treasures.</summary>
	static void SaveOneOfEach()
	{
		Game.SaveArtifacts(Game.Artifact(3, "TAP_DAMAGE", 4));
		Game.SaveTreasures(Game.Treasure(0));
	}

	static GameObject TreasureSlot(string slot) => Host.Commands.Find(Treasures + slot);

	static XmlDocument Xml(string text)
	{
		XmlDocument xml = new XmlDocument();
		xml.LoadXml(text);
		return xml;
	}
}
