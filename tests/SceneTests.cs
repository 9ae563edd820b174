using UnityEngine;
using Xunit;

public class SceneTests
{
	[Fact]
	public void RotateTurnsItsObjectAHundredDegreesASecondFromItsPlacedPose()
	{
		if (Isolated.Enter(this)) return;
		Game.Start();
		Game.Run("wait 1");

		Vector3 angles = Host.Commands.Find("Menu/UI/Top/Compass").transform.eulerAngles;
		Assert.Equal(145f, angles.y, 3);
		Assert.Equal(0f, angles.x);
	}

	[Fact]
	public void ReporterGUIHandsEachGUIPassToTheReporter()
	{
		if (Isolated.Enter(this)) return;
		Game.Start();
		Game.Run("wait 0.02");
		Reporter reporter = Game.Find<Reporter>("Reporter");

		Debug.Log("[Test] a line to draw");
		Assert.DoesNotContain("[Test] a line to draw", reporter.shown);
		Game.Run("wait 0.02");
		Assert.Contains("[Test] a line to draw", reporter.shown);
	}
}
