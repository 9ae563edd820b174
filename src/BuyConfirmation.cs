using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The purchase confirmation screen and the loading overlay shown while a purchase or a cloud save runs.
/// </summary>
public class BuyConfirmation : MonoBehaviour
{
	public delegate void ConfirmBuy(int type);
	public static event ConfirmBuy confirmBuy;

	public delegate void CancelBuy();
	public static event CancelBuy cancelBuyEvent;

	[Header("Screens")]
	public GameObject loadingGO;
	public GameObject confirmScreenGO;

	[Header("Buttons")]
	public Button confirmButton;
	public Button cancelButton;

	private static GameObject loading;
	private static GameObject confirmScreen;
	private static int buyType;

	private void Awake()
	{
		loading = loadingGO;
		confirmScreen = confirmScreenGO;

		confirmButton.onClick.AddListener(() =>
		{
			confirmScreen.SetActive(false);
			if (confirmBuy != null) confirmBuy(buyType);
		});

		cancelButton.onClick.AddListener(() =>
		{
			confirmScreen.SetActive(false);
			if (cancelBuyEvent != null) cancelBuyEvent();
		});
	}

	public static void ShowLoading(bool show)
	{
		loading.SetActive(show);
	}

	/// <summary>
	/// Shows or hides the confirmation for a kind of purchase (0 = treasure slot).
	/// </summary>
	public static void ShowScreen(bool show, int type)
	{
		buyType = type;
		confirmScreen.SetActive(show);
	}
}
