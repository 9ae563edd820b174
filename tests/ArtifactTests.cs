/*
 * Saves three artifacts before start and checks that each takes effect: tap damage, a 10% cooldown
 * cut on skill 3 (the skill the cooldown artifact's info names), a 70% DPS effect, and the day-one
 * reward's gold arriving as 600.
 */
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
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		Game.Run("wait 3", "click DailyRewards(Clone)/Collect_Button");

		Assert.Equal(2f, DamageSystem.TapDamageArtifactEffect);
		for (int i = 0; i < 5; i++)
			Assert.Equal(i == 3 ? 10f : 0f, Game.Skill(i).TargetCooldownDecreasePercentageLocal);
		Game.InOrder("[ArtifactsManager] DPS effect: 70%", "[GameController] Money: 0", "[GameController] Money +600 = 600");
	}
}
