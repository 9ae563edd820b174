using Global;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The gold boost video: once watched, it waits out its cooldown before it can be watched again.
/// </summary>
public class GoldVideo : MonoBehaviour
{
	public delegate void GoldVideoActive();
	public static event GoldVideoActive OnGoldVideoActiveEvent;

	[Header("Settings")]
	public long cooldownSeconds = 4 * 60 * 60;

	[Header("Buttons")]
	public Button videoButton;

	private static long enableTime;

	private void Awake()
	{
		videoButton.onClick.AddListener(() =>
		{
			enableTime = GlobalMethods.GetCurrentTime() + cooldownSeconds;
			Debug.Log("[GoldVideo] Gold video watched, next one in " + cooldownSeconds + " s");

			if (OnGoldVideoActiveEvent != null)
				OnGoldVideoActiveEvent();
		});
	}

	public static long GetTimeLeftToEnableVideo()
	{
		return System.Math.Max(0, enableTime - GlobalMethods.GetCurrentTime());
	}
}
