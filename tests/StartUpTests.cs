/*
 * Checks start-up with and without a PlayFab title ID: the order of the logged steps, the loaded
 * artifact and catalog, the slot price shown, and that the inventory still opens when login fails.
 */
using Global;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartUpTests
{
	[Fact]
	public void StartUpLoadsTheDataLogsInAndBuildsTheStore()
	{
		if (Isolated.Enter(this)) return;
		Game.SaveArtifacts(Game.Artifact(3, "TAP_DAMAGE", 4));
		Game.Start();
		Game.Run("wait 3");

		// InOrder expects these lines in this order, from the internet check through to the slot
		// price update.
		Game.InOrder("[InternetChecker] Internet reachable: True", "[DataManager] Sorting data to load...", "[DataManager] Loading Data",
			"[LoginController] Logged in | PlayFab ID: " + PlayerPrefs.GetString(GlobalConstants.PLAYFAB_ID), "[Store] Number of Items to consume: 0",
			"[Store] Building store's catalog", "[Inventory] Slot price update: 50");
		Assert.True(StoreController.isCatalogLoaded);
		Assert.Single(InventoryManager.allArtifacts);
		Assert.Equal("50", InventoryManager.buySlot.transform.FindChild("PriceText").GetComponent<Text>().text);
	}

	[Fact]
	public void WithoutATitleIdTheLoginFailsAndTheGameRunsOnWithoutTheStore()
	{
		if (Isolated.Enter(this)) return;
		// An empty playfabTitleID makes the login fail, and the store catalog is then never
		// loaded.
		Game.Start("BackEndManager.playfabTitleID=");
		Game.Run("wait 3");

		Game.InOrder("PlayFab Title Id Required!", "[DataManager] Loading Data", "[LoginController] Couldn't log in: A title id is required");
		Assert.False(StoreController.isCatalogLoaded);
		Game.Run("click Menu/UI/Bottom/Menu/InventoryButton");
		Assert.Contains("InventoryCanvas", Host.Commands.Screen(), System.StringComparison.Ordinal);
	}
}
