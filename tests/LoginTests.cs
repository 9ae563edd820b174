/*
 * Starts offline so the first login fails. After going online, an in-game retry logs in with the
 * device and loads the catalog, and a Google token sent to the game controller then signs in as
 * another player.
 */
using Global;
using UnityEngine;
using Xunit;

public class LoginTests
{
	[Fact]
	public void AnInGameRetryLogsInAfterAFailureAndAGoogleTokenSignsInWithGoogle()
	{
		if (Isolated.Enter(this)) return;
		int logins = 0;
		Game.Start();
		Game.Run("offline", "wait 3", "online");
		// Subscribed after the failed start, so only the retry and the Google sign-in are counted.
		LoginController.onPlayfabLogin += () => logins++;

		BackEndManager.TryInGameLogin();
		Game.Run("wait 1");
		Assert.True(StoreController.isCatalogLoaded);
		string devicePlayer = PlayerPrefs.GetString(GlobalConstants.PLAYFAB_ID);

		Game.Run("send Controllers/GameController OnGoogleTokenReceived 4/0AbCdEf", "wait 1");
		Game.InOrder("[G+ Login] Token Recieved from the native plugin", "[LoginController] Logging in with Google", "[LoginController] Logged in");
		Assert.NotEqual(devicePlayer, PlayerPrefs.GetString(GlobalConstants.PLAYFAB_ID));
		Assert.Equal(2, logins);
	}
}
