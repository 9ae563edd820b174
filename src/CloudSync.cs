/*
 * Runs a cloud save popup. The upload and download buttons given to Init open it. If Facebook is
 * already logged in, the transfer starts at once; otherwise only the Facebook button is shown and
 * the transfer waits for LoginController's link success. The transfer itself is done by
 * subscribers to the static upload and download events. DataManager's succeeded and failed events
 * bring the result back, updating the info text and hiding the loading overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Facebook.Unity;

[RequireComponent (typeof (MoveMissionMenu))]
public class CloudSync : MonoBehaviour 
{
	[Header("Login")]
	public Button FacebookLogin;
	public Button GoogleLogin;

	/// <summary>
	/// Raised by OnFacebookLogin; the outcome comes back through the LoginController link events
	/// subscribed in Init.
	/// </summary>
	[HideInInspector]
	public delegate void CallFacebookLinkAccount();
	[HideInInspector]
	public static event CallFacebookLinkAccount OnFacebookLinkAccountEvent;

	[HideInInspector]
	public delegate void CallGoogleLogin();
	[HideInInspector]
	public static event CallGoogleLogin OnGoogleLoginEvent;

	/// <summary>
	/// DataManager.StartService subscribes its upload and download routines to these two events.
	/// </summary>
	[HideInInspector]
	public delegate void UploadToCloudEvent();
	[HideInInspector]
	public static event UploadToCloudEvent OnUploadToCloudEvent;

	[HideInInspector]
	public delegate void DownloadFromCloudEvent();
	[HideInInspector]
	public static event DownloadFromCloudEvent OnDownloadFromCloudEvent;

	private Button uploadButton;
	private Button downloadButton;
	private MoveMissionMenu moveMenu;
	private GameObject infoText;
	private Button closeWindowButton;
	private Button reUploadButton;
	private string pass;
	/// <summary>
	/// Transfer direction kept across the Facebook login: set by the two OpenPopUp methods and read
	/// by FacebookLoggedInSuccess to resume the matching transfer.
	/// </summary>
	private bool isUploading = false;

	/// <summary>
	/// Must run before the popup is used. Children named InfoText, CloseMenuButton and
	/// ReUploadButton are found by exact name, so a missing one throws here. A second call would
	/// add every listener and subscription again.
	/// </summary>
	public void Init(Button uploadBtn, Button downloadBtn)
	{
		DataManager.OnDataUploadSucceded += DataUploadSucceded;
		DataManager.OnDataUploadFailed += DataUploadFailed;

		DataManager.OnDataDownloadSucceded += DataDownloadSucceded;
		DataManager.OnDataDownloadFailed += DataDownloadFailed;

		LoginController.OnFacebookLinkSuccessEvent += FacebookLoggedInSuccess;
		LoginController.OnFacebookLinkFailEvent += FacebookLoggedInFail;

		uploadButton = uploadBtn;
		downloadButton = downloadBtn;

		infoText = gameObject.transform.Find ("InfoText").gameObject;
		moveMenu = GetComponent<MoveMissionMenu>();
		closeWindowButton = gameObject.transform.Find ("CloseMenuButton").GetComponent<Button>();
		reUploadButton = gameObject.transform.Find("ReUploadButton").GetComponent<Button>();

		closeWindowButton.onClick.AddListener(() => 
		{
			moveMenu.SetVisible = false;
		});

		uploadButton.onClick.AddListener(() =>
		{
			OpenUploadPopUp();
		});

		downloadButton.onClick.AddListener(() =>
		{
			OpenDownloadPopUp();
		});

		reUploadButton.onClick.AddListener(() =>
		{
			UploadContent();
		});

		FacebookLogin.onClick.AddListener(() =>
		{
			OnFacebookLogin();
		});
	}

	private void OpenUploadPopUp()
	{
		isUploading = true;
		if(Facebook.Unity.FB.IsLoggedIn)
		{
			infoText.SetActive(true);
			FacebookLogin.gameObject.SetActive(false);
			reUploadButton.gameObject.SetActive(true);
			UploadContent();
		}
		else
		{
			infoText.SetActive(true);
			FacebookLogin.gameObject.SetActive(true);
			reUploadButton.gameObject.SetActive(false);
		}

		moveMenu.SetVisible = true;
	}

	private void OpenDownloadPopUp()
	{
		isUploading = false;
		if(Facebook.Unity.FB.IsLoggedIn)
		{
			infoText.SetActive(true);
			FacebookLogin.gameObject.SetActive(false);
			reUploadButton.gameObject.SetActive(false);
			DownloadContent();
		}
		else
		{
			infoText.SetActive(true);
			FacebookLogin.gameObject.SetActive(true);
			reUploadButton.gameObject.SetActive(false);
		}

		moveMenu.SetVisible = true;
	}

	/// <summary>
	/// The button stays disabled until FacebookLoggedInFail runs. Clearing shouldShowGoldScreen
	/// makes DataManager's next resume skip the gold reward once.
	/// </summary>
	private void OnFacebookLogin()
	{
		FacebookLogin.interactable = false;
		DataManager.shouldShowGoldScreen = false;

		if(OnFacebookLinkAccountEvent != null)
		{
			OnFacebookLinkAccountEvent();
		}
	}

	private void FacebookLoggedInSuccess()
	{
		if(isUploading)
		{
			UploadContent();
		}
		else
		{
			DownloadContent();
		}
	}

	private void FacebookLoggedInFail()
	{
		FacebookLogin.interactable = true;
	}

	private void OnGoogleLogin()
	{
		if(OnGoogleLoginEvent != null)
		{
			OnGoogleLoginEvent();
		}
	}

	/// <summary>
	/// The overlay shown here is hidden again by DataUploadSucceded or DataUploadFailed.
	/// </summary>
	private void UploadContent()
	{
		BuyConfirmation.ShowLoading(true);

		if(infoText != null)
		{
			infoText.SetActive(true);
			infoText.GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_OPTIONS, 39);
		}

		if(OnUploadToCloudEvent != null)
		{
			OnUploadToCloudEvent();
		}
	}

	private void DataUploadSucceded()
	{
		BuyConfirmation.ShowLoading(false);

		if(infoText != null)
		{
			infoText.SetActive(true);
			infoText.GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_OPTIONS, 40);
		}

		// After a successful upload, the re-upload button replaces the login button.
		FacebookLogin.gameObject.SetActive(false);
		reUploadButton.gameObject.SetActive(true);
	}

	private void DataUploadFailed()
	{
		BuyConfirmation.ShowLoading(false);
		
		if(infoText != null)
		{
			infoText.SetActive(true);
			infoText.GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_OPTIONS, 38);
		}
	}

	/// <summary>
	/// If nothing listens, no result event will ever come, so the overlay is hidden right away.
	/// </summary>
	private void DownloadContent()
	{
		BuyConfirmation.ShowLoading(true);

		FacebookLogin.gameObject.SetActive(false);
		reUploadButton.gameObject.SetActive(false);

		if(OnDownloadFromCloudEvent != null)
		{
			OnDownloadFromCloudEvent();
		}
		else
		{
			BuyConfirmation.ShowLoading (false);
		}
	}

	private void DataDownloadSucceded()
	{
		BuyConfirmation.ShowLoading(false);

		if(infoText != null)
		{
			infoText.SetActive(true);
			infoText.GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_OPTIONS, 43);
		}
		
		// Once data is downloaded the close button is hidden, so this popup cannot be dismissed
		// from here.
		closeWindowButton.gameObject.SetActive(false);
	}
	
	private void DataDownloadFailed()
	{
		BuyConfirmation.ShowLoading(false);
		
		if(infoText != null)
		{
			infoText.SetActive(true);
			infoText.GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_OPTIONS, 38);
		}
	}
}
