// Stand-in for the Facebook SDK's sign-in: logging in answers on the next frame with this device's Facebook user.
using System.Collections.Generic;
using EngineHost;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result);

	public interface ILoginResult
	{
		string Error { get; }
		bool Cancelled { get; }
		AccessToken AccessToken { get; }
	}

	class LoginResult : ILoginResult
	{
		public string Error { get; internal set; }
		public bool Cancelled { get; internal set; }
		public AccessToken AccessToken { get; internal set; }
	}

	public class AccessToken
	{
		public string TokenString { get; internal set; }
	}

	public static class FB
	{
		public static bool IsLoggedIn { get; private set; }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			// Always succeeds next frame, needing no FB.Init; real sign-in requires it and can be
			// cancelled.
			Engine.Later(() =>
			{
				IsLoggedIn = true;
				callback?.Invoke(new LoginResult { AccessToken = new AccessToken { TokenString = "fb-" + SystemInfo.deviceUniqueIdentifier } });
			});
		}
	}
}
