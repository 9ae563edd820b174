/*
 * Logs in to PlayFab with the method saved from the last successful login. That is Google when
 * Google was recorded and GoogleToken is set, and otherwise the Android device id, creating the
 * account if none exists. A success saves the PlayFab id and the method, then raises
 * OnLoginSuccess with the session ticket and then onPlayfabLogin. An error raises OnLoginFail.
 * When CloudSync raises its Facebook link event, the player logs in to Facebook and that token is
 * linked to the PlayFab account, ending in one of the two link events.
 */
using System.Collections.Generic;
using Facebook.Unity;
using Global;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Logs the player in to PlayFab, with the device id or with Google, and links a Facebook account.
/// </summary>
public class LoginController : MonoBehaviour
{
	public delegate void LoginSuccess(string sessionTicket);
	public static event LoginSuccess OnLoginSuccess;

	public delegate void LoginFail(string message);
	public static event LoginFail OnLoginFail;

	public delegate void PlayfabLogin();
	public static event PlayfabLogin onPlayfabLogin;

	public delegate void FacebookLinkSuccess();
	public static event FacebookLinkSuccess OnFacebookLinkSuccessEvent;

	public delegate void FacebookLinkFail();
	public static event FacebookLinkFail OnFacebookLinkFailEvent;

	/// <summary>
	/// Pref key holding the last successful login method. Init reads it and OnLoggedIn writes it.
	/// </summary>
	const string LOGIN_METHOD = "loginMethodUsed";
	const string DEVICE_LOGIN = "device";
	const string GOOGLE_LOGIN = "google";

	[HideInInspector]
	public string GoogleToken = string.Empty;

	/// <summary>
	/// This subscribes to a static event, so OnDestroy must remove the handler or the event would
	/// keep calling a destroyed instance.
	/// </summary>
	private void Awake()
	{
		CloudSync.OnFacebookLinkAccountEvent += LinkFacebookAccount;
	}

	private void OnDestroy()
	{
		CloudSync.OnFacebookLinkAccountEvent -= LinkFacebookAccount;
	}

	/// <summary>
	/// Logs in with the method used last time: Google when it was Google and a token is known, else the device id.
	/// </summary>
	public void Init()
	{
		// With no saved method, or with no token, this falls through to the device id login.
		if (PlayerPrefs.GetString(LOGIN_METHOD) == GOOGLE_LOGIN && !string.IsNullOrEmpty(GoogleToken))
		{
			SignOnWithGoogle(GoogleToken);
			return;
		}

		Debug.Log("[LoginController] Logging in with the device id");
		LoginWithAndroidDeviceIDRequest request = new LoginWithAndroidDeviceIDRequest();
		request.TitleId = PlayFabSettings.TitleId;
		request.AndroidDeviceId = SystemInfo.deviceUniqueIdentifier;
		request.CreateAccount = true;
		PlayFabClientAPI.LoginWithAndroidDeviceID(request, result => OnLoggedIn(result, DEVICE_LOGIN), OnLoginError);
	}

	public void SignOnWithGoogle(string token)
	{
		Debug.Log("[LoginController] Logging in with Google");
		LoginWithGoogleAccountRequest request = new LoginWithGoogleAccountRequest();
		request.TitleId = PlayFabSettings.TitleId;
		request.ServerAuthCode = token;
		request.CreateAccount = true;
		PlayFabClientAPI.LoginWithGoogleAccount(request, result => OnLoggedIn(result, GOOGLE_LOGIN), OnLoginError);
	}

	void OnLoggedIn(LoginResult result, string method)
	{
		Debug.Log("[LoginController] Logged in | PlayFab ID: " + result.PlayFabId);
		// Written only on success, so a failed Google login leaves the earlier method in place.
		PlayerPrefs.SetString(GlobalConstants.PLAYFAB_ID, result.PlayFabId);
		PlayerPrefs.SetString(LOGIN_METHOD, method);

		// OnLoginSuccess subscribers get the session ticket before onPlayfabLogin is raised.
		if (OnLoginSuccess != null)
			OnLoginSuccess(result.SessionTicket);

		if (onPlayfabLogin != null)
			onPlayfabLogin();
	}

	void OnLoginError(PlayFabError error)
	{
		if (OnLoginFail != null)
			OnLoginFail(error.ErrorMessage);
	}

	void LinkFacebookAccount()
	{
		Debug.Log("[LoginController] Logging in to Facebook");
		FB.LogInWithReadPermissions(new List<string>() { "public_profile" }, OnFacebookLoggedIn);
	}

	void OnFacebookLoggedIn(ILoginResult result)
	{
		// Errors and cancels both end in the link fail event without calling PlayFab.
		if (!string.IsNullOrEmpty(result.Error) || result.Cancelled)
		{
			Debug.Log("[LoginController] Facebook log-in failed: " + result.Error);
			FacebookLinkFailed();
			return;
		}

		LinkFacebookAccountRequest request = new LinkFacebookAccountRequest();
		request.AccessToken = result.AccessToken.TokenString;
		PlayFabClientAPI.LinkFacebookAccount(request, OnFacebookLinked, OnFacebookLinkError);
	}

	void OnFacebookLinked(LinkFacebookAccountResult result)
	{
		Debug.Log("[LoginController] Facebook account linked");

		if (OnFacebookLinkSuccessEvent != null)
			OnFacebookLinkSuccessEvent();
	}

	void OnFacebookLinkError(PlayFabError error)
	{
		Debug.Log("[LoginController] Couldn't link the Facebook account: " + error.ErrorMessage);
		FacebookLinkFailed();
	}

	void FacebookLinkFailed()
	{
		if (OnFacebookLinkFailEvent != null)
			OnFacebookLinkFailEvent();
	}
}
