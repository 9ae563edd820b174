/*
 * Requests the server time on each PlayFab login event from LoginController, stores it in a static
 * field that ReturnDate reads, and raises onDataRetrieved or onDataFailed when the answer comes.
 * Until the first success, ReturnDate gives DateTime.MinValue.
 */
using System;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Asks the server for its time after every PlayFab login.
/// </summary>
public class UseCloudScript : MonoBehaviour
{
	public delegate void DataRetrieved();
	public static event DataRetrieved onDataRetrieved;

	public delegate void DataFailed();
	public static event DataFailed onDataFailed;

	static DateTime serverDate;

	private void Awake()
	{
		LoginController.onPlayfabLogin += GetServerTime;
	}

	private void OnDestroy()
	{
		// Without this, a destroyed instance would still be called on each later login.
		LoginController.onPlayfabLogin -= GetServerTime;
	}

	void GetServerTime()
	{
		PlayFabClientAPI.GetTime(new GetTimeRequest(), OnServerTime, OnServerTimeError);
	}

	void OnServerTime(GetTimeResult result)
	{
		serverDate = result.Time;

		if (onDataRetrieved != null)
			onDataRetrieved();
	}

	void OnServerTimeError(PlayFabError error)
	{
		Debug.Log("[UseCloudScript] Couldn't get the server time: " + error.ErrorMessage);

		if (onDataFailed != null)
			onDataFailed();
	}

	public static DateTime ReturnDate()
	{
		return serverDate;
	}
}
