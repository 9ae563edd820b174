/*
 * Starts the backend services in a fixed order once InternetChecker reports that the connection
 * check is done. Start sets the PlayFab title ID and waits for that event. InitServices then
 * starts DataManager when cloud save is on and data isn't loaded. When all data has loaded, login
 * begins, and notifications also start if a tutorial step is complete. A successful login stores
 * the session ticket and starts the store, which fetches the virtual currency balance and
 * republishes it through OnVirtualCurrencyUpdate. Static events let other code ask for an in-game
 * login or report that the currency changed.
 */
using UnityEngine;
using PlayFab;
using UnityEngine.SocialPlatforms;
using PlayFab.ClientModels;

[RequireComponent(typeof(StoreController))]
[RequireComponent(typeof(LoginController))]
[RequireComponent(typeof(NotificationsController))]
public class BackEndManager : MonoBehaviour {

    public delegate void CallLoginEvent();
    /// <summary>
    /// InitServices adds LoginServiceInit to this event, and TryInGameLogin raises it.
    /// </summary>
    public static event CallLoginEvent OnLoginEventCalled;

    [Header("General Settings")]
    public string playfabTitleID = string.Empty;
    public bool notificationsDebug;

    [Header("Active Services")]
    public bool notificationsActive = true;
    public bool storeActive = true;
    public bool loginActive = true;
    public bool cloudSaveActive = true;

    [Header("Login Settings")]
    public bool formatLoginData;
    bool forcedLogin;
    int initCount = 0;

    StoreController storeController;
    NotificationsController notifController;
    LoginController loginController;
    DataManager dataManager;
    /// <summary>
    /// Static copies let other classes read these states without a reference to this component.
    /// </summary>
    public static bool areNotificationsActive;
    public static bool isDataLoaded = false;
    

    private void Start()
    {
        if (!string.IsNullOrEmpty(playfabTitleID) && string.IsNullOrEmpty(PlayFabSettings.TitleId))
        {
            PlayFabSettings.TitleId = playfabTitleID;
        }
        else if (string.IsNullOrEmpty(PlayFabSettings.TitleId))
        {
            Debug.Log("PlayFab Title Id Required!");
        }

        // InitServices unsubscribes itself on its first call, so it runs at most once per
        // subscription.
        InternetChecker.OnInternetInitializedEvent += InitServices;
        Debug.Log("[BackEnd] Start");
    }

    /// <summary>
    /// Ecuentra los componentes que se usaran, y los activa si es necesario.    
    /// </summary>
    private void InitServices()
    {
        Debug.Log("[BackEnd] Init Services");
        InternetChecker.OnInternetInitializedEvent -= InitServices;

        // This handler is never removed here, so every later TryInGameLogin call runs
        // LoginServiceInit again.
        OnLoginEventCalled += LoginServiceInit;

        // Subscribed before the data service starts, so the load-complete event cannot fire before
        // a handler is attached.
        DataManager.OnAllDataLoaded += StartLoginAfterDataLoaded;

        areNotificationsActive = notificationsActive;

        // With cloud save off, or data already loaded, no login starts from here; login then waits
        // for TryInGameLogin.
        if (cloudSaveActive && !isDataLoaded)
        {
            DataManagerServiceInit();
        }
    }

    private void StartLoginAfterDataLoaded()
    {
        DataManager.OnAllDataLoaded -= StartLoginAfterDataLoaded;
        isDataLoaded = true;
        Debug.Log("[BackEnd] Todos los datos cargados. Intentando loguear y cargar notificaciones.");

        LoginServiceInit();

        // Notifications start only after the player has completed the tutorial step with this ID.
        if (Global.GlobalVariables.GetTutorialCompleted((int)Global.TutorialManager.TUTORIAL_IDS.accept_OnGetBonus))
        {
            NotificationsServiceInit();
        }

    }

    /// <summary>
    /// Inicia el proceso de login en el juego
    /// </summary>

    public static void TryInGameLogin()
    {
        Debug.Log("[BackEndManager] Try in-game login");
        if (OnLoginEventCalled != null)
            OnLoginEventCalled();
    }

    private void LoginServiceInit()
    {
        loginController = this.gameObject.GetComponent<LoginController>();

        // Remove-then-add keeps a single subscription even when LoginServiceInit runs both after
        // data load and through TryInGameLogin.
        LoginController.OnLoginSuccess -= OnLoginSuccess;
        LoginController.OnLoginSuccess += OnLoginSuccess;

        LoginController.OnLoginFail -= OnLoginFailed;
        LoginController.OnLoginFail += OnLoginFailed;

        if (formatLoginData && PlayerPrefs.HasKey("loginMethodUsed"))
        {
            PlayerPrefs.DeleteKey("loginMethodUsed");
        }

        Debug.Log("[BackEnd] Starting Login Service");
        loginController.Init();
    }

    private void OnLoginFailed(string message)
    {
        Debug.Log("[LoginController] Couldn't log in: " + message);
        // Both outcome handlers detach both events, so one result ends listening until
        // LoginServiceInit attaches them again.
        LoginController.OnLoginSuccess -= OnLoginSuccess;
        LoginController.OnLoginFail -= OnLoginFailed;
    }

    private void OnLoginSuccess(string sessionTicket)
    {
        Debug.Log("[BackEndManager] Succesfully logged in");
        LoginController.OnLoginSuccess -= OnLoginSuccess;
        LoginController.OnLoginFail -= OnLoginFailed;

        // The ticket is set before StoreServiceInit, so the store's requests are made after the
        // ticket is in place.
        PlayFabClientAPI.AuthKey = sessionTicket;

        if (storeActive)
            StoreServiceInit();
    }

    public delegate void OnVCModifiedEvent(string str);

    public static event OnVCModifiedEvent OnVCModified;
    public static void SendEventVirtualCurrencyModified()
    {
        // The empty string matches UpdateUserVC's parameter, which lets that method subscribe
        // directly.
        if (OnVCModified != null)
            OnVCModified(string.Empty);
    }

    public void UpdateUserVC(string itemID = "")
    {
        // Does nothing while logged out; the balance arrives later, asynchronously, in
        // OnGetUserInventoryResult.
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            GetUserInventoryRequest request = new GetUserInventoryRequest();

            PlayFabClientAPI.GetUserInventory(request, OnGetUserInventoryResult, OnGetUserInventoryError);
        }
    }

    public delegate void VirtualCurrencyUpdate(int vc);
    public static event VirtualCurrencyUpdate OnVirtualCurrencyUpdate;

    private void OnGetUserInventoryResult(GetUserInventoryResult result)
    {
        Debug.Log("[BackEndManager] Virtual currency updated");

        if (OnVirtualCurrencyUpdate != null)
            OnVirtualCurrencyUpdate(result.VirtualCurrency[StoreController.VC]);
    }

    private void OnGetUserInventoryError(PlayFabError error)
    {
        Debug.Log("[BackEnd] Couldn't get user's VC: " + error.ToString());
    }



    private void StoreServiceInit()
    {
        Debug.Log("[BackEndManager] Initializing Store Service");

        UpdateUserVC();

        storeController = GetComponent<StoreController>();
        // Store purchases and OnVCModified, raised for example after daily gems are granted, both
        // refresh the balance through UpdateUserVC. Remove-then-add avoids duplicate handlers when
        // the store restarts.
        StoreController.OnSuccessfulVirtualPurchase -= UpdateUserVC;
        StoreController.OnSuccessfulVirtualPurchase += UpdateUserVC;

        OnVCModified -= UpdateUserVC;
        OnVCModified += UpdateUserVC;

        storeController.InitService();
    }



    /// <summary>
    /// Recibe el token de Google Plus
    /// </summary>
    /// <param name="token">Token de G+</param>
    public void OnGoogleTokenReceived(string token)
    {
        Debug.Log("[G+ Login] Token Recieved from the native plugin");
        // Relies on LoginServiceInit having run, because loginController is only assigned there.
        loginController.GoogleToken = token;
        loginController.SignOnWithGoogle(token);
    }

    private void DataManagerServiceInit()
    {
        dataManager = GetComponent<DataManager>();
        // Loading finishes through DataManager.OnAllDataLoaded, which calls
        // StartLoginAfterDataLoaded.
        dataManager.StartService();
    }



    private void NotificationsServiceInit()
    {
        if (notificationsActive)
        {
            notifController = GetComponent<NotificationsController>();
            // notificationsDebug is passed straight to the controller.
            notifController.StartNotificationsController(notificationsDebug);
        }

    }
}
