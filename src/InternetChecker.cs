using UnityEngine;

/// <summary>
/// Tells the services when the game is up, and whether the device can reach the internet.
/// </summary>
public class InternetChecker : MonoBehaviour
{
	public delegate void InternetInitialized();
	public static event InternetInitialized OnInternetInitializedEvent;

	bool isInitialized = false;

	// The first Update comes after every Start, so every service has subscribed by then.
	private void Update()
	{
		if (!isInitialized)
		{
			isInitialized = true;
			Debug.Log("[InternetChecker] Internet reachable: " + IsConnected(false));

			if (OnInternetInitializedEvent != null)
				OnInternetInitializedEvent();
		}
	}

	public static bool IsConnected(bool showMessage)
	{
		bool isConnected = Application.internetReachability != NetworkReachability.NotReachable;

		if (!isConnected && showMessage)
			Debug.Log("[InternetChecker] No internet connection");

		return isConnected;
	}
}
