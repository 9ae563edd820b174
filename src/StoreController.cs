/*
 * Runs an in-game store that sells PlayFab catalog items for virtual currency and billing-plugin
 * products for real money. InitService subscribes the billing callbacks and starts a chain: an
 * inventory fetch consumes leftover consumables and restores owned slots, then the PlayFab catalog
 * is requested, then billing products are requested, and their result sorts catalog items into
 * static collections and raises OnCatalogConstructed. A virtual purchase runs PurchaseItem and
 * then ConsumeItem. A real purchase runs BuyProduct, the billing callback, Google Play receipt
 * validation on PlayFab, and then an inventory fetch with consumption. The purchase in progress
 * lives in shared static fields, so each new start overwrites the data of the one before.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using VoxelBusters.NativePlugins;

/// <summary>
/// Unity adds a BackEndManager to the same GameObject whenever this component is added.
/// </summary>
[RequireComponent(typeof(BackEndManager))]
public class StoreController : MonoBehaviour
{
    public delegate void CatalogConstructed();
    /// <summary>
    /// Raised at the end of a successful SetUpCatalogItems, after every static item collection has
    /// been filled.
    /// </summary>
    public static event CatalogConstructed OnCatalogConstructed;

    public delegate void CatalogConstructionFailedEvent();
    /// <summary>
    /// Raised when LoadCatalog finds no connection, when the PlayFab catalog request fails, or when
    /// the billing product request returns an error.
    /// </summary>
    public static event CatalogConstructionFailedEvent OnCatalogConstructionFailed;

    public delegate void FailedVirtualPurchase();
    /// <summary>
    /// Raised when a PlayFab purchase fails, when consuming a bought virtual item fails, or when
    /// Google Play validation fails.
    /// </summary>
    public static event FailedVirtualPurchase OnFailedVirtualPurchase;

    public delegate void SuccessfulVirtualPurchase(string itemID);
    /// <summary>
    /// Carries a catalog ItemId. It is raised after virtual and validated real purchases, after
    /// each consumed item, and once at startup for an owned "power_idol".
    /// </summary>
    public static event SuccessfulVirtualPurchase OnSuccessfulVirtualPurchase;

    [Header("General Settings")]
    public string googlePublicKey = string.Empty;

    [Header("Catalog Settings")]
    public string virtualCurrencyCode = string.Empty;
    public string RealCurrencyCode = string.Empty;
    public string consumableItemClass = string.Empty;
    public string nonConsumableItemClass = string.Empty;
    public string gemsItemClass = string.Empty;
    public string slotItemClass = string.Empty;
    public string packItemClass = string.Empty;
    public string skillItemClass = string.Empty;

    bool isBillingSupported = true;

    /// <summary>
    /// Raw PlayFab catalog, held between ConstructCatalog and the billing callback
    /// SetUpCatalogItems.
    /// </summary>
    List<CatalogItem> items;

    /// <summary>
    /// These collections are only added to and never cleared here. isCatalogLoaded stops a second
    /// build from filling them twice.
    /// </summary>
    public static List<CatalogItem> consumableItems = new List<CatalogItem>();
    public static List<CatalogItem> nonConsumableItems = new List<CatalogItem>();
    /// <summary>
    /// Gem and pack entries also carry billing price data, because they are sold for real money.
    /// </summary>
    public static List<StoreItemDetails> gemItems = new List<StoreItemDetails>();
    public static List<StoreItemDetails> packItems = new List<StoreItemDetails>();
    /// <summary>
    /// Keyed by catalog ItemId.
    /// </summary>
    public static Dictionary<string, CatalogItem> slotItems = new Dictionary<string, CatalogItem>();
    /// <summary>
    /// Keyed by the order in which skill items appear in the catalog, starting at 0.
    /// </summary>
    public static Dictionary<int, CatalogItem> skillsItems = new Dictionary<int, CatalogItem>();

    /// <summary>
    /// Becomes true only after a successful SetUpCatalogItems. LoadCatalog sends no new request
    /// while it is true.
    /// </summary>
    public static bool isCatalogLoaded = false;

    /// <summary>
    /// The static fields below hold the one purchase in progress, and the static callbacks read
    /// them back.
    /// </summary>
    static bool isBuying = false;
    static string itemType = string.Empty;
    static string itemID = string.Empty;
    /// <summary>
    /// Real-money price in hundredths of the store price, taken from
    /// StoreItemDetails.itemPriceValue.
    /// </summary>
    static int itemPurchasePrice = 0;
    static int itemVirtualPrice = 0;
    string receipt = string.Empty;
    string signature = string.Empty;
    static string itemCurrencyCode = string.Empty;
    /// <summary>
    /// Amount of VC bundled in the real-money item being bought, or 0 if there is none.
    /// </summary>
    static uint gemsQuantity;

    #region public currency variables
    /// <summary>
    /// Copied from the inspector by InitService. It is the currency code in PurchaseItem requests
    /// and analytics events, and the key used to read bundled currency.
    /// </summary>
    public static string VC = string.Empty;
    public static string RC = string.Empty;
    static string catalogVersion;
    #endregion

	#region General Functions

    /// <summary>
    /// The -= before each += keeps a repeated call from subscribing the same handler twice. This
    /// must run before any purchase, because it sets VC and binds the billing callbacks that later
    /// steps depend on.
    /// </summary>
    public void InitService()
    {
        StoreController.VC = virtualCurrencyCode;
        StoreController.RC = RealCurrencyCode;
        VoxelBusters.NativePlugins.Billing.DidFinishRequestForBillingProductsEvent -= SetUpCatalogItems;
        VoxelBusters.NativePlugins.Billing.DidFinishRequestForBillingProductsEvent += SetUpCatalogItems;

        Billing.DidFinishProductPurchaseEvent -= OnRealPurchaseSucceded;
        Billing.DidFinishProductPurchaseEvent += OnRealPurchaseSucceded;

        // Consumption runs before the catalog load. On success or failure, or when offline or logged
        // out, the chain goes on to LoadCatalog.
        ConsumePurchasedItems();
    }

    /// <summary>
    /// Inventory is fetched only when logged in and online. Otherwise the chain skips straight to
    /// the catalog load.
    /// </summary>
    void ConsumePurchasedItems()
    {
        if (PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
        {
            GetUserInventoryRequest inventoryRequest = new GetUserInventoryRequest();
            PlayFabClientAPI.GetUserInventory(inventoryRequest, ProcessPurchasedItems, ProcessPurchasedItemsFailed);
        }
        else
        {
            LoadCatalog();
        }
    }

    /// <summary>
    /// Consumes one use of each recent consumable, raises the event for an owned idol, and counts
    /// owned slot items so InventoryManager can be brought up to 3 plus that count.
    /// </summary>
    void ProcessPurchasedItems(GetUserInventoryResult result)
    {
        int inventoryCount = result.Inventory.Count;
        int amountOfSlots = 0;
        bool hasIdol = false;

        Debug.Log("[Store] Number of Items to consume: " + inventoryCount);

        // Only items bought on or after this cutoff are consumed here. The durable check further
        // down still looks at every item.
        System.DateTime lastDateCheck = new System.DateTime(2016, 3, 19);

        for (int i = 0; i < inventoryCount; i++)
        {
            if (result.Inventory[i].PurchaseDate != null && result.Inventory[i].PurchaseDate >= lastDateCheck)
            {
                // "random_treasure" is never consumed here, even when it has uses left.
                if (result.Inventory[i].RemainingUses != null && result.Inventory[i].RemainingUses > 0 && result.Inventory[i].ItemId != "random_treasure")
                {
                    Debug.Log("[Store] Consumable item: " + result.Inventory[i].ItemId);
                    ConsumeVirtualItem(result.Inventory[i].ItemInstanceId, result.Inventory[i].ItemId);
                }
            }

            // A null RemainingUses marks an item without a use count. Only such items count as the
            // idol or as slots.
            if (result.Inventory[i].RemainingUses == null)
            {
                Debug.Log("[Store] Durable item: " + result.Inventory[i].ItemId);

                // hasIdol keeps the idol event to a single raise, even when the inventory holds
                // several copies.
                if (!hasIdol && result.Inventory[i].ItemId == "power_idol")
                {
                    hasIdol = true;

                    if (OnSuccessfulVirtualPurchase != null)
                    {
                        OnSuccessfulVirtualPurchase("power_idol");
                    }
                }

                if (result.Inventory[i].ItemClass == "slot")
                {
                    amountOfSlots++;
                }
            }
        }

        // Corrects amount of bought slots, this might happen when consuming previously bought slots floods the server.
        if (InventoryManager.maxSlots < (amountOfSlots+3))
        {            
            // Adds only the missing slots, up to 3 plus the owned ones. For example, with maxSlots 4
            // and 2 owned slots, 4 < 5, so one slot is added and maxSlots becomes 5.
            for (int i = InventoryManager.maxSlots; i < amountOfSlots + 3; i++)
            {
                // idSlotToBuy is advanced together with maxSlots, so the two stay in step for each
                // restored slot.
                InventoryManager.idSlotToBuy++;
                InventoryManager.maxSlots++;
                InventoryManager.AddEmptySlot();
                Debug.Log("[Store] Adding empty slot, previously bought.");
            }

            // Moves the buy-slot object to the end of its siblings, after the empty slots just
            // added.
            InventoryManager.buySlot.transform.SetAsLastSibling();
        }

        // The catalog loads only after the slot correction, and before any consumption callback is
        // sure to have returned.
        LoadCatalog();
    }

    /// <summary>
    /// Even when the inventory fetch fails, the chain goes on to LoadCatalog so the store can still
    /// open.
    /// </summary>
    void ProcessPurchasedItemsFailed(PlayFabError error)
    {
        Debug.Log("[PlayfabError] Error: " + error.ErrorMessage);
        GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "[PlayfabError] Error: " + error.ErrorMessage);
        LoadCatalog();
    }

    #endregion

    #region CataLog Loading Functions
    /// <summary>
    /// This load the catalog and calls for billing request
    /// </summary>
    public void LoadCatalog()
    {
        Debug.Log("[Store] Loading store data...");

        // A request is sent only when the catalog is not yet built and the device is online.
        if (!isCatalogLoaded && InternetChecker.IsConnected(false))
        {
            GetCatalogItemsRequest request = new GetCatalogItemsRequest();
            PlayFabClientAPI.GetCatalogItems(request, ConstructCatalog, OnCatalogRequestFailed);
        }
        else
        {
            // The two checks are independent. Offline, the failure event fires even if the catalog
            // is already loaded. Online and already loaded, only a log line is written, and
            // OnCatalogConstructed is not raised again.
            if (!InternetChecker.IsConnected(false))
            {
                Debug.Log("[Store] Internet is not reachable");

                if (OnCatalogConstructionFailed != null)
                {
                    OnCatalogConstructionFailed();
                }
            }

            if (isCatalogLoaded)
            {
                Debug.Log("[Store] Catalog was already loaded");
            }
        }
    }

    void OnCatalogRequestFailed(PlayFabError error)
    {
        // isCatalogLoaded stays false, so a later LoadCatalog call sends the request again.
        OnPlayFabError(error);

        if (OnCatalogConstructionFailed != null)
        {
            OnCatalogConstructionFailed();
        }
    }

    /// <summary>
    /// This construct the store's catalog with the results from PlayFab 
    /// </summary>
    /// <param name="result"></param>
    void ConstructCatalog(GetCatalogItemsResult result)
    {
        Debug.Log("[Store] Building store's catalog - 0%");

        // The billing result arrives through DidFinishRequestForBillingProductsEvent, which
        // InitService binds to SetUpCatalogItems. Without that binding the catalog is never
        // sorted.
        items = result.Catalog;

        NPBinding.Billing.RequestForBillingProducts(NPSettings.Billing.Products);
    }

    /// <summary>
    /// This adds more data about the CataLog.
    /// </summary>
    /// <param name="regProductsList"></param>
    /// <param name="error"></param>
    void SetUpCatalogItems(BillingProduct[] regProductsList, string error)
    {
        // On error nothing is added and isCatalogLoaded stays false, so a later LoadCatalog can
        // try again.
        if (!string.IsNullOrEmpty(error))
        {
            Debug.Log("[Store] Item request failed: " + error);

            GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Warning, "[Store] Item request failed: " + error);

            if (OnCatalogConstructionFailed != null)
            {
                OnCatalogConstructionFailed();
            }
        }
        else
        {
            int j = 0;

            for (int i = 0; i < items.Count; i++)
            {
                string priceComplete = string.Empty;
                int priceValue = 0;

                // With a null product list, every item keeps an empty price string and a price
                // value of 0.
                if (regProductsList != null)
                {
                    bool ifFound = false;
                    int productIndex = 0;

                    // Linear search for a product whose ProductIdentifier equals the catalog
                    // ItemId. The first match wins.
                    for (productIndex = 0; productIndex < regProductsList.Length; productIndex++)
                    {
                        if (items[i].ItemId == regProductsList[productIndex].ProductIdentifier)
                        {
                            ifFound = true;
                            break;
                        }
                    }

                    if (ifFound)
                    {
                        priceComplete = regProductsList[productIndex].LocalizedPrice;
                        // Converts the store price to hundredths. For example, a price of 2.50
                        // gives 250, and any finer fraction is dropped by the cast.
                        priceValue = (int)(regProductsList[productIndex].Price * 100);
                        // itemCurrencyCode is shared static state. An item with no matching
                        // product is stored with the code left by the last match.
                        itemCurrencyCode = regProductsList[productIndex].CurrencyCode;
                    }
                }

                if (items[i].ItemClass == consumableItemClass)
                {
                    consumableItems.Add(items[i]);
                }
                else if (items[i].ItemClass == gemsItemClass)
                {
                    gemItems.Add(new StoreItemDetails(items[i], priceValue, priceComplete, itemCurrencyCode));
                }
                else if (items[i].ItemClass == packItemClass)
                {
                    packItems.Add(new StoreItemDetails(items[i], priceValue, priceComplete, itemCurrencyCode));
                }
                else if (items[i].ItemClass == slotItemClass)
                {
                    slotItems.Add(items[i].ItemId, items[i]);
                }
                else if (items[i].ItemClass == nonConsumableItemClass)
                {
                    nonConsumableItems.Add(items[i]);
                }
                else if (items[i].ItemClass == skillItemClass)
                {
                    // j counts only skill items. Three skills scattered through the catalog get
                    // keys 0, 1 and 2 in catalog order.
                    skillsItems.Add(j, items[i]);
                    j++;
                }
            }

            // Sets game time back to normal speed once the store data is ready.
            Time.timeScale = 1;

            isCatalogLoaded = true;

            if (OnCatalogConstructed != null)
            {
                OnCatalogConstructed();
            }
        }
    }

    /// <summary>
    /// This method will be called when there is an error related to playFab
    /// </summary>
    /// <param name="error"></param>
    static void OnPlayFabError(PlayFabError error)
    {
        Debug.Log("[PlayfabError] Error: " + error.ErrorMessage);

        GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "[PlayfabError] Error: " + error.ErrorMessage);
    }

    #endregion

    #region Virtual Functions

    /// <summary>
    /// This start the process when buying with a virtual currency
    /// </summary>
    /// <param name="_itemID"></param>
    /// <param name="_itemPrice"></param>
    /// <param name="_itemType"></param>
    /// <param name="_catalogVersion"></param>
    public static void StartVirtualPurchase(string _itemID, int _itemPrice, string _itemType,string _catalogVersion)
    {
        itemVirtualPrice = _itemPrice;
        itemID = _itemID;
        itemType = _itemType;
        catalogVersion =_catalogVersion;

        BuyConfirmation.ShowLoading(true);

        if (InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            Debug.Log("[Store] Starting Virtual Purchase | Item ID: " + itemID + " | Price: " + itemVirtualPrice);

            PurchaseItemRequest request = new PurchaseItemRequest();
            request.CatalogVersion = catalogVersion;
            request.VirtualCurrency = VC;
            request.Price = itemVirtualPrice;
            request.ItemId = itemID;
            PlayFabClientAPI.PurchaseItem(request, OnVirtualPurchaseSucceded, OnVirtualPurchaseFailed);
        }
        else
        {
            Debug.Log("[Store] No internet connection");
            BuyConfirmation.ShowLoading(false);
        }
    }

    /// <summary>
    /// Slot items raise the success event right away. Every other granted item is consumed first,
    /// and its event comes from OnVirtualItemConsumed, so a grant of several items raises several
    /// events.
    /// </summary>
    static void OnVirtualPurchaseSucceded(PurchaseItemResult result)
    {
        Debug.Log("[Store] Successful Virtual purchase");

        // Records the spent VC as a sink, using the price and item saved by StartVirtualPurchase.
        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, VC, itemVirtualPrice, itemType, itemID);

        for (int i = 0; i < result.Items.Count; i++)
        {
            if (result.Items[i].ItemClass == "slot")
            {
                BuyConfirmation.ShowLoading(false);

                if (OnSuccessfulVirtualPurchase != null)
                {
                    OnSuccessfulVirtualPurchase(result.Items[i].ItemId);
                }
            }
            else
            {
                ConsumeVirtualItem(result.Items[i].ItemInstanceId, result.Items[i].ItemId);
            }
        }
    }

    static void OnVirtualPurchaseFailed(PlayFabError error)
    {
        Debug.Log("[Store] Virtual purchase error: " + error.ErrorMessage);

        GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "[Store] OnVirtualPurchaseFailed: " + error.ErrorDetails);

        BuyConfirmation.ShowLoading(false);

        if (OnFailedVirtualPurchase != null)
        {
            OnFailedVirtualPurchase();
        }
    }

    #endregion

    #region DataBase Consuming Functions

    /// <summary>
    /// Consumes one use of the given instance. The lambda captures itemCatalogID, so each callback
    /// reports the item it consumed, even with several requests in flight. Offline, the loading
    /// indicator is hidden and no event is raised.
    /// </summary>
    static void ConsumeVirtualItem(string vItemInstanceID, string itemCatalogID)
    {
        if (PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
        {
            Debug.Log("[Store] Consuming item: " + vItemInstanceID + " || " + itemCatalogID);

            // The shared itemID keeps the last item sent; each consume callback reports its own item.
            itemID = itemCatalogID;

            ConsumeItemRequest request = new ConsumeItemRequest();
            request.ConsumeCount = 1;
            request.ItemInstanceId = vItemInstanceID;
            PlayFabClientAPI.ConsumeItem(request, result => OnVirtualItemConsumed(result, itemCatalogID), OnVirtualItemConsumeFailed);
        }
        else
        {
            Debug.Log("[Store] Couldn't consume item. No internet or not logged in: " + vItemInstanceID + " || " + itemCatalogID);
            BuyConfirmation.ShowLoading(false);
        }
    }

    /// <summary>
    /// Hides the loading indicator and reports success for this item.
    /// </summary>
    static void OnVirtualItemConsumed(ConsumeItemResult result, string itemCatalogID)
    {
        Debug.Log("[Store] Item successfully consumed: " + result.ItemInstanceId + " || " + itemCatalogID);
        BuyConfirmation.ShowLoading(false);

        if (OnSuccessfulVirtualPurchase != null)
        {
            OnSuccessfulVirtualPurchase(itemCatalogID);
        }
    }

    /// <summary>
    /// The failure event carries no item ID, so subscribers cannot tell which consume failed.
    /// </summary>
    static void OnVirtualItemConsumeFailed(PlayFabError error)
    {
        Debug.Log("[Store] Item not consumed. Error: " + error.ErrorMessage);
        BuyConfirmation.ShowLoading(false);

        if (OnFailedVirtualPurchase != null)
        {
            OnFailedVirtualPurchase();
        }
    }
	#endregion

    #region Real Purchase Functions

    /// <summary>
    /// This start the process when buying with a real currency
    /// </summary>
    /// <param name="itemDetails"></param>
    public static void StartRealPurchase(StoreItemDetails itemDetails)
    {
        itemID = itemDetails.catalogItem.ItemId;
        itemPurchasePrice = itemDetails.itemPriceValue;
        itemType = itemDetails.catalogItem.ItemClass;
        // Gem counts are read this way for every real purchase; an item whose bundle holds no
        // virtual currency brings 0 gems.
        gemsQuantity = 0;
        if (itemDetails.catalogItem.Bundle != null && itemDetails.catalogItem.Bundle.BundledVirtualCurrencies != null)
            itemDetails.catalogItem.Bundle.BundledVirtualCurrencies.TryGetValue(VC, out gemsQuantity);
        itemCurrencyCode = itemDetails.itemCurrencyCode;

        BuyConfirmation.ShowLoading(true);

        if (InternetChecker.IsConnected(true) && PlayFabClientAPI.IsClientLoggedIn())
        {
            Debug.Log("[Store] Starting Real Purchase | Item ID: " + itemID + " | Price: " + itemPurchasePrice + " | Gems Quantity: " + gemsQuantity + " | Item Type: " + itemType + " | Currency Code: " + itemCurrencyCode);

            isBuying = true;

            DataManager.shouldShowGoldScreen = false;

            // The outcome returns through DidFinishProductPurchaseEvent, which InitService binds
            // to OnRealPurchaseSucceded.
            NPBinding.Billing.BuyProduct(itemID);
        }
        else
        {
            // Offline, the shared purchase fields are reset and the indicator is hidden. No
            // failure event is raised.
            Debug.Log("[Store] User didn't have an internet connection. Reseting purchase data.");

            itemID = string.Empty;
            itemPurchasePrice = 0;
            itemType = string.Empty;
            gemsQuantity = 0;
            itemCurrencyCode = string.Empty;

            BuyConfirmation.ShowLoading(false);
        }
    }

    /// <summary>
    /// This method is called when the real purchase goes through.
    /// </summary>
    /// <param name="transaction"></param>
    void OnRealPurchaseSucceded(BillingTransaction transaction)
    {
        if (transaction != null && string.IsNullOrEmpty(transaction.Error))
        {
            if (transaction.VerificationState == eBillingTransactionVerificationState.SUCCESS)
            {
                Debug.Log("[Store] Purchase verified!");

                if (transaction.TransactionState == eBillingTransactionState.PURCHASED)
                {
                    Debug.Log("[Store] Real Purchase succeeded");

                    if (gemsQuantity > 0)
                    {
                        // Gems are logged as a currency source only when the bundle held some.
                        GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, VC, gemsQuantity, itemType, itemID);
                    }

                    // RawPurchaseData is sent as the receipt JSON and TransactionReceipt as its
                    // signature, both to analytics and to PlayFab validation.
                    receipt = transaction.RawPurchaseData;
                    signature = transaction.TransactionReceipt;

                    GameAnalyticsSDK.GameAnalytics.NewBusinessEventGooglePlay(itemCurrencyCode, itemPurchasePrice, itemType, itemID, "shop", receipt, signature);

                    ValidateGooglePlayPurchaseRequest request = new ValidateGooglePlayPurchaseRequest();
                    request.ReceiptJson = receipt;
                    request.Signature = signature;
                    request.CurrencyCode = itemCurrencyCode;
                    // The price in hundredths is cast to the unsigned type that the request
                    // expects.
                    request.PurchasePrice = (uint)itemPurchasePrice;
                    PlayFabClientAPI.ValidateGooglePlayPurchase(request, OnAndroidSuccessfulPurchase, OnAndroidFailedPurchase);
                }
                else if (transaction.TransactionState == eBillingTransactionState.FAILED)
                {
                    Debug.Log("[Store] Transaction failed");

                    GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "[Store] Real Transaction failed");

                    BuyConfirmation.ShowLoading(false);
                }
            }
            else if (transaction.VerificationState == eBillingTransactionVerificationState.FAILED)
            {
                Debug.Log("[Store] Couldn't verify Real Purchase :(");

                GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "[Store] Couldn't verify Real Purchase :(");

                BuyConfirmation.ShowLoading(false);
            }
        }
        else
        {
            if (transaction == null)
            {
                Debug.Log("[Store] Purchase canceled by user");
            }
            else
            {
                Debug.Log("[Store] Purchase error: " + transaction.Error);
            }

            BuyConfirmation.ShowLoading(false);
        }
    }

    /// <summary>
    /// Raises success for the purchased itemID at once, without waiting for consumption. The
    /// inventory fetch that leads to consumption is skipped when logged out or offline.
    /// </summary>
    void OnAndroidSuccessfulPurchase(ValidateGooglePlayPurchaseResult result)
    {
        Debug.Log("[Store] Purchase info: " + itemPurchasePrice + " | " + itemType + " | " + itemID);

        if (PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
        {
            GetUserInventoryRequest inventoryRequest = new GetUserInventoryRequest();
            PlayFabClientAPI.GetUserInventory(inventoryRequest, ConsumeValidatedItem, OnPlayFabError);
        }

        BuyConfirmation.ShowLoading(false);

        if (OnSuccessfulVirtualPurchase != null)
        {
            OnSuccessfulVirtualPurchase(itemID);
        }
    }

    /// <summary>
    /// Logs the error code, message and details, then hides the loading indicator and raises the
    /// failure event.
    /// </summary>
    void OnAndroidFailedPurchase(PlayFabError error)
    {
        Debug.Log("[Store] Couldn't validate GooglePlay purchase");
        Debug.Log("[Store] Error: " + error.Error + " " + error.ErrorMessage + " " + error.ErrorDetails);

        GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "[Store] Couldn't validate GooglePlay purchase" + error.Error + " " + error.ErrorMessage + " " + error.ErrorDetails);
        BuyConfirmation.ShowLoading(false);

        if (OnFailedVirtualPurchase != null)
        {
            OnFailedVirtualPurchase();
        }
    }

    void OnIOSSuccessfulPurchase(ValidateIOSReceiptResult result)
    {
        Debug.Log("[Store] Purchase info: " + itemPurchasePrice + " | " + itemType + " | " + itemID);

        if (PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
        {
            GetUserInventoryRequest inventoryRequest = new GetUserInventoryRequest();
            PlayFabClientAPI.GetUserInventory(inventoryRequest, ConsumeValidatedItem, OnPlayFabError);
        }

        BuyConfirmation.ShowLoading(false);

        if (OnSuccessfulVirtualPurchase != null)
        {
            OnSuccessfulVirtualPurchase(itemID);
        }
    }

    void OnIOSFailedPurchase(PlayFabError error)
    {
        Debug.Log("[Store] Couldn't validate IOS purchase: " + error.ErrorMessage);

        GameAnalyticsSDK.GameAnalytics.NewErrorEvent(GameAnalyticsSDK.GAErrorSeverity.Error, "[Store] Couldn't validate IOS purchase: " + error.ErrorMessage);

        BuyConfirmation.ShowLoading(false);

        if (OnFailedVirtualPurchase != null)
        {
            OnFailedVirtualPurchase();
        }
    }

    /// <summary>
    /// Consumes one use of every consumable with uses left except "random_treasure". Unlike
    /// ProcessPurchasedItems, it has no purchase-date filter. itemID is overwritten for each item,
    /// so after the loop it holds the last one sent.
    /// </summary>
    void ConsumeValidatedItem(GetUserInventoryResult result)
    {
        int inventoryCount = result.Inventory.Count;

        for (int i = 0; i < inventoryCount; i++)
        {
            if (result.Inventory[i].RemainingUses != null && result.Inventory[i].RemainingUses > 0 && result.Inventory[i].ItemId != "random_treasure")
            {
                Debug.Log("[Store] Consumable item: " + result.Inventory[i].ItemId);

                if (PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
                {
                    itemID = result.Inventory[i].ItemId;

                    ConsumeItemRequest request = new ConsumeItemRequest();
                    request.ConsumeCount = 1;
                    request.ItemInstanceId = result.Inventory[i].ItemInstanceId;
                    PlayFabClientAPI.ConsumeItem(request, ItemSuccesfullyConsumed, ItemConsumeFailed);
                }
            }
        }
    }

    /// <summary>
    /// Only logs. No event is raised and the loading indicator is not changed.
    /// </summary>
    void ItemSuccesfullyConsumed(ConsumeItemResult result)
    {
        Debug.Log("[StoreController] Item succesfully consumed: " + result.ItemInstanceId);
    }

    void ItemConsumeFailed(PlayFabError error)
    {
        Debug.Log("[StoreController] Error when consuming item: " + error.ErrorMessage);
    }

	#endregion
}

/// <summary>
/// Pairs a catalog item with its billing price data. itemPriceValue is in hundredths,
/// itemPriceComplete is the localized price string, and itemPriceValue is 0 with an empty string
/// when no billing product matched.
/// </summary>
public class StoreItemDetails
{
    public CatalogItem catalogItem;
    public int itemPriceValue;
    public string itemPriceComplete;
    public string itemCurrencyCode;

    public StoreItemDetails(CatalogItem item, int priceValue, string priceComplete, string currencyCode)
    {
        catalogItem = item;
        itemPriceValue = priceValue;
        itemPriceComplete = priceComplete;
        itemCurrencyCode = currencyCode;
    }
}
