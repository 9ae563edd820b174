/*
 * Starts the scene, then checks the compass's yaw after one second and that a logged line reaches
 * the Reporter's shown text.
 */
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

		Assert.Equal(145f, Host.Commands.Find("Menu/UI/Top/Compass").transform.eulerAngles.y, 3);
	}

	[Fact]
	public void ReporterGUIHandsEachGUIPassToTheReporter()
	{
		if (Isolated.Enter(this)) return;
		Game.Start();
		Game.Run("wait 0.02");
		Reporter reporter = Game.Find<Reporter>("Reporter");

		// The short wait that follows lets the line reach reporter.shown.
		Debug.Log("[Test] a line to draw");
		Game.Run("wait 0.02");
		Assert.Contains("[Test] a line to draw", reporter.shown);
	}
}
