using System.Xml;
using Global;
using UnityEngine;
using Xunit;

public class ArtifactTests
{
	[Fact]
	public void SavedArtifactsPutTheirEffectsIntoTheGame()
	{
		if (Isolated.Enter(this)) return;
		Game.SaveArtifacts(Game.Artifact(3, "TAP_DAMAGE", 4), Game.Artifact(0, "SKILL_COOLDOWN", 2, info: "3"), Game.Artifact(12, "ENEMY_GOLD_VALUE", 2));
		Game.Start();
		Game.Run("wait 3", "click DailyRewards(Clone)/Collect_Button");

		Assert.Equal(2f, DamageSystem.TapDamageArtifactEffect);
		for (int i = 0; i < 5; i++)
			Assert.Equal(i == 3 ? 10f : 0f, Game.Skill(i).TargetCooldownDecreasePercentageLocal);
		Game.InOrder("[GameController] Money +600 = 600");
	}

	[Fact]
	public void LevelUpStepsLevelEffectDpsAndCostAndWritesTheSavedXml()
	{
		if (Isolated.Enter(this)) return;
		Game.SaveArtifacts(Game.Artifact(3, "TAP_DAMAGE", 4, "n", 5), Game.Artifact(18, "DPS", 3, "2", 9));
		Game.Start();
		Game.Run("wait 1");
		ArtifactItem tap = InventoryManager.allArtifacts[0];
		ArtifactItem dps = InventoryManager.allArtifacts[1];

		tap.LvlUp();
		dps.LvlUp();

		Assert.Equal(new object[] { 5, 2.5f, 50, 6 }, new object[] { tap.currentLvl, tap.currentEffectQuantity, tap.currentDPS, tap.upgradeCost });
		Assert.Equal(2.5f, DamageSystem.TapDamageArtifactEffect);
		Assert.Equal(16, dps.upgradeCost);
		Assert.Equal(40f, GameController.IncreaseDPSArtifactEffect);
		Assert.Equal(130, ArtifactsManager.DPSEffect);

		tap.SaveData();
		XmlDocument saved = new XmlDocument();
		saved.LoadXml(PlayerPrefs.GetString(GlobalConstants.ART_ID + 0));
		XmlElement root = saved.DocumentElement;
		Assert.Equal("5 2.5 50 6", root["currentlvl"].InnerText + " " + root["currenteffect"].InnerText + " " + root["currentdps"].InnerText + " " + root["currentupgradecost"].InnerText);
	}
}
