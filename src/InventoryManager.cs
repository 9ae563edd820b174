/*
 * Manages the player's collection of artifacts and treasures and the panel that shows them. Items
 * arrive as XML, are wrapped in ArtifactItem or TreasureItem objects, and are stored in static
 * lists whose indexes match parallel lists of instantiated slot buttons. Clicking a slot fills a
 * shared detail panel, and artifacts can be levelled up there with fame. Treasure capacity is
 * capped by maxSlots, which grows through a confirm-then-purchase flow. LoadData rebuilds
 * everything from prefs, and SaveData writes the counts back. The static methods rely on the scene
 * references that Start copies into static fields, so they must not run before Start.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using PlayFab.ClientModels;
using Spine.Unity;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Global;

/// <summary>
/// Inspector references are copied into static fields in Start so that static methods, event
/// handlers and other classes can reach the UI without an instance. The instance is registered with
/// DataManager so its LoadData and SaveData are called with the others.
/// </summary>
public class InventoryManager : MonoBehaviour, IData {
    [Header("General")]
    public GameObject slotPrefabGO;
    public GameObject selectedTreasureGO;
    public GameObject descriptionContainerGO;
    public GameObject lvlUpBtnGO;
    public GameObject buySlotPlaceholderGO;
    public GameObject emptySlotPlaceholderGO;
    public SkeletonAnimation treasureFXGO;
    [Header("Scroll Views")]
    public GameObject treasuressScrollView;
    public GameObject artifactsScrollView;
    [Header("Containers")]
    public GameObject artifactsContainerGO;
    public GameObject treasuresContainerGO;
    [Header("Buttons")]
    public Button artifactsButtonGO;
    public Button treasuresButtonGO;

    /// <summary>
    /// Static mirrors of the inspector fields. They stay null until Start runs, and any static
    /// method that touches them before then will fail.
    /// </summary>
    private static GameObject slotPrefab;
    private static GameObject selectedTreasure;
    private static GameObject descriptionContainer;
    private static GameObject lvlUpBtn;
    private static GameObject artifactsContainer;
    private static GameObject treasuresContainer;
    private static GameObject buySlotPlaceholder;
    private static GameObject emptySlotPlaceholder;

    /// <summary>
    /// Buy button instance created by AddBuySlot during LoadData. UpdateBuySlotPrice, the purchase
    /// handlers and SubstitutionScreen-related callers read it, so it must exist before any of them
    /// run.
    /// </summary>
    public static GameObject buySlot;
    private static Text currentLvlText;
    private static Text artifactNameText;
    private static Text artifactTypeText;
    private static Text artifactEffectsText;
    private static Text treasurestEffectsText;
    private static Text artifactMaxLvlText;
    private static Text artifactMaxLvlLabel;
    private static Text artifactDescriptionText;
    private static Text artifactPerLvlText;
    private static Text artifactPerLvlLabel;
    private static SkeletonAnimation treasureFX;

    private static Button artifactsButton;
    private static Button treasuresButton;

    /// <summary>
    /// Width of the slot prefab, used to make the artifact grid cells square.
    /// </summary>
    private float slotSize;
    private bool isVisible = false; //Controla si el inventario está visible en pantalla o no
    /// <summary>
    /// Panel positions: inside is the visible spot, and outside is off-screen to the right.
    /// SetVisible switches between them.
    /// </summary>
    private Vector3 inside;
    private Vector3 outside;

    /// <summary>
    /// allArtifactsSlots[i] is the button for allArtifacts[i]. Both lists grow together in
    /// AddArtifactToInventory, and UpdateLvlInfo relies on that shared index.
    /// </summary>
    static List<GameObject> allArtifactsSlots; //Almacena los sprites de todos los slots de artefactos
    static List<GameObject> allTreasuresSlots; //Almacena los sprites de todos los slots de tesoros
    /// <summary>
    /// Placeholder slots filling unused treasure capacity. They are consumed oldest-first as
    /// treasures arrive and added when a slot is bought.
    /// </summary>
    static List<GameObject> allEmptySlots;
    /// <summary>
    /// Treasure capacity. AddTreasureToInventory refuses new treasures once allTreasures.Count
    /// reaches this value, and a successful slot purchase raises it by one.
    /// </summary>
    public static ObscuredInt maxSlots = 3; //Número máximo de slots que podrá tener el jugador. Empezamos en 3
    /// <summary>
    /// Index of the next slot product to buy. GetSlotIDName turns it into a catalog key, and it is
    /// incremented after each successful purchase.
    /// </summary>
    public static ObscuredInt idSlotToBuy = 1; //ID del slot a comprar

    /// <summary>
    /// An item's position in these lists is the id passed to the slot click handlers and to
    /// OnArtifactSelected, OnTreasureSelected and OnLvlUp.
    /// </summary>
    public static List<ArtifactItem> allArtifacts; //Almacena todos los artefactos actualmente obtenidos por el jugador
    public static List<TreasureItem> allTreasures; //Almacena todos los tesoros actualmente obtenidos por el jugador
    /// <summary>
    /// Set the first time an artifact is added so that only that first artifact is auto-selected.
    /// </summary>
    private static bool isAnArtifactSelected = false;
    public static bool isSlotBoughtFromSubstitutionScreen = false;

    //Eventos
    public delegate void OnBuySlotEvent();
    /// <summary>
    /// Raised after a slot purchase completes, and OnBuySlotFailed is raised after a cancel or
    /// failure. Listeners must be static-safe because the events are static.
    /// </summary>
    public static event OnBuySlotEvent OnSlotBought;

    public delegate void OnBuySlotFailedEvent();
    public static event OnBuySlotFailedEvent OnBuySlotFailed;

    /// <summary>
    /// Raised each time the panel is made visible, passing TUT_ARTIFACTS3 so a tutorial step can
    /// react.
    /// </summary>
    public delegate void TutorialArtifacts3(TutorialManager.TUTORIAL_TYPES index);
    public static event TutorialArtifacts3 tutorialArtifacts3;
    
    /// <summary>
    /// Recreates the static lists on every Awake, so anything held from a previous instance is
    /// dropped. It registers with DataManager before LoadData can be called.
    /// </summary>
    private void Awake() {
        allArtifactsSlots = new List<GameObject>();
        allTreasuresSlots = new List<GameObject>();
        allEmptySlots = new List<GameObject>();
        allArtifacts = new List<ArtifactItem>();
        allTreasures = new List<TreasureItem>();
        DataManager.DataObjects.Add(this);
    }

    // Use this for initialization
    private void Start() {
        //Posición inicial
        inside = new Vector3(0.0f, 0.0f);
        //Posición oculto
        outside = new Vector3(Screen.width + this.GetComponent<RectTransform>().rect.width * 1.5f, 94.0f);

        //Cargamos los objetos del inventario en los objetos (público y estático)
        artifactsContainer = artifactsContainerGO;
        // These assignments must happen before any static method that builds or fills slots,
        // including LoadData through AddArtifactToInventory.
        treasuresContainer = treasuresContainerGO;
        slotPrefab = slotPrefabGO;
        selectedTreasure = selectedTreasureGO;
        descriptionContainer = descriptionContainerGO;
        lvlUpBtn = lvlUpBtnGO;
        buySlotPlaceholder = buySlotPlaceholderGO;
        emptySlotPlaceholder = emptySlotPlaceholderGO;
        treasuresButton = treasuresButtonGO;
        artifactsButton = artifactsButtonGO;
        treasureFX = treasureFXGO;

        // Children are looked up by path and name. Renaming any of these children in the prefab
        // makes FindChild return null and the GetComponent call throw.
        currentLvlText = selectedTreasure.transform.FindChild("Canvas/LvlText").GetComponent<Text>();
        artifactNameText = descriptionContainer.transform.FindChild("TreasureName").GetComponent<Text>();
        artifactTypeText = descriptionContainer.transform.FindChild("TreasureType").GetComponent<Text>();
        artifactEffectsText = descriptionContainer.transform.FindChild("EffectsText").GetComponent<Text>();
        treasurestEffectsText = descriptionContainer.transform.FindChild("TreasureEffectsText").GetComponent<Text>();
        artifactMaxLvlText = descriptionContainer.transform.FindChild("MaxLvlText").GetComponent<Text>();
        artifactMaxLvlLabel = descriptionContainer.transform.FindChild("MaxLvlLabel").GetComponent<Text>();
        artifactPerLvlText = descriptionContainer.transform.FindChild("NextLvlText").GetComponent<Text>();
        artifactPerLvlLabel = descriptionContainer.transform.FindChild("NextLvlLabel").GetComponent<Text>();
        artifactDescriptionText = descriptionContainer.transform.FindChild("DescriptionText").GetComponent<Text>();

        //Desactivamos lo que no vamos a usar al iniciar
        selectedTreasure.SetActive(false);
        descriptionContainer.SetActive(false);
        lvlUpBtn.SetActive(false);
        treasuressScrollView.SetActive(false);
        currentLvlText.gameObject.SetActive(false);
        treasurestEffectsText.gameObject.SetActive(false);

        // The prefab's width is applied to both cell dimensions. Only the artifacts grid is
        // resized here.
        slotSize = slotPrefab.GetComponent<RectTransform>().rect.size.x;
        artifactsContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(slotSize, slotSize);
    }

    //Añade un artefacto a la lista de los obtenidos por el jugador
    public static void AddArtifactToInventory(XmlDocument xml) {
        //Primero creamos y añadimos el artefacto
        int count = allArtifacts.Count;
        ArtifactItem artItem = new ArtifactItem(count, xml);
        allArtifacts.Add(artItem);

        // The effect is loaded before the slot and detail panel are built, so the values they
        // display are already set.
        artItem.LoadEffect();

        //Añadimos el artefacto obtenido a nuestro inventario
        AddArtifactSlot(count);

        //Si no hay ningún artefacto seleccionado, seleccionamos el primero
        if (!isAnArtifactSelected) {
            isAnArtifactSelected = true;
            OnArtifactSelected(count);
        }
    }

    //Añade un tesoro a la lista de los obtenidos por el jugador
    public static void AddTreasureToInventory(XmlDocument xml) {
        // When capacity is full, the treasure is only logged and dropped. Callers that must not
        // lose it can check AreTreasureSlotsFull first and use SubstituteTreasure instead.
        if (allTreasures.Count < maxSlots) {
            int count = allTreasures.Count;
            TreasureItem treasureItem = new TreasureItem(count, xml);
            allTreasures.Add(treasureItem);

            //Añadimos el tesoro obtenido a nuestro inventario
            AddTreasureSlot(count);

            // The counter rises only when the treasure is actually stored. LoadData restores
            // treasures through this same method, so restored treasures increment it too.
            Global.GlobalVariables.numTreasuresObtained++;
        } else {
            Debug.Log("[Inventory] No more space for treasures");
        }
    }

    /// <summary>
    /// Replaces the treasure at index id in place, keeping its position and its existing slot
    /// button. The button's click listener is already bound to id, so it shows the new treasure. id
    /// must be a valid index into allTreasures and allTreasuresSlots.
    /// </summary>
    public static void SubstituteTreasure(int id, XmlDocument xml) {
        allTreasures.RemoveAt(id);
        TreasureItem treasureItem = new TreasureItem(id, xml);
        allTreasures.Insert(id, treasureItem);

        allTreasuresSlots[id].GetComponent<Image>().sprite = allTreasures[id].frameImage;
        allTreasuresSlots[id].transform.GetChild(0).GetComponent<Image>().sprite = allTreasures[id].treasureImage;

        Global.GlobalVariables.numTreasuresObtained++;
    }

    /// <summary>
    /// True when the count has reached capacity. For example, 3 treasures with maxSlots 3 gives
    /// true, and 2 gives false.
    /// </summary>
    public static bool AreTreasureSlotsFull() {
        return allTreasures.Count < maxSlots ? false : true;
    }

    /// <summary>
    /// Builds a slot button for allArtifacts[id]. Child 0 holds the item image and child 1 the
    /// level label. UpdateLvlInfo later rewrites child 1 through allArtifactsSlots[id].
    /// </summary>
    private static void AddArtifactSlot(int id) {
        GameObject slot = GameObject.Instantiate(slotPrefab);
        slot.GetComponent<Image>().sprite = allArtifacts[id].frameImage;
        slot.transform.GetChild(0).GetComponent<Image>().sprite = allArtifacts[id].artifactImage;
        slot.transform.SetParent(artifactsContainer.transform);
        slot.transform.GetChild(1).gameObject.SetActive(true);
        slot.transform.GetChild(1).GetComponent<Text>().text = "Lvl. " + allArtifacts[id].currentLvl;

        //Añadimos un mensaje a mostrar cuando se seleccione un artefacto
        slot.GetComponent<Button>().onClick.AddListener(() => OnArtifactSelected(id));

        allArtifactsSlots.Add(slot);
    }

    /// <summary>
    /// Treasure slots have their level label hidden. SetAsFirstSibling places each new treasure
    /// ahead of earlier ones, the empty placeholders and the buy button in the layout, while the
    /// list index stays in insertion order.
    /// </summary>
    private static void AddTreasureSlot(int id) {
        GameObject slot = GameObject.Instantiate(slotPrefab);
        slot.GetComponent<Image>().sprite = allTreasures[id].frameImage;
        slot.transform.GetChild(0).GetComponent<Image>().sprite = allTreasures[id].treasureImage;
        slot.transform.SetParent(treasuresContainer.transform);
        slot.transform.SetAsFirstSibling();
        slot.transform.GetChild(1).gameObject.SetActive(false);

        //Añadimos un mensaje a mostrar cuando se seleccione un tesoro
        slot.GetComponent<Button>().onClick.AddListener(() => OnTreasureSelected(id));

        allTreasuresSlots.Add(slot);

        // A treasure takes the place of one empty placeholder. When none remain, nothing is
        // removed.
        RemoveEmptySlot();
    }

    /// <summary>
    /// Snaps the new placeholder to zero scale, then tweens it to full size over 0.8 seconds so it
    /// pops in. It is appended after existing children, so the buy button must be moved last again
    /// afterwards, as OnBuySlotSuccessful does.
    /// </summary>
    public static void AddEmptySlot() {
        GameObject emptySlot = GameObject.Instantiate(emptySlotPlaceholder);
        emptySlot.transform.DOScale(0.0f, 0.0f);
        emptySlot.transform.SetParent(treasuresContainer.transform);
        allEmptySlots.Add(emptySlot);
        emptySlot.transform.DOScale(1.0f, 0.8f);
    }

    /// <summary>
    /// Removes the oldest placeholder, and does nothing when the list is empty.
    /// </summary>
    private static void RemoveEmptySlot() {
        if (allEmptySlots.Count > 0) {
            Destroy(allEmptySlots[0]);
            allEmptySlots.RemoveAt(0);
        }
    }

    private static void AddBuySlot() {
        buySlot = GameObject.Instantiate(buySlotPlaceholder);
        buySlot.transform.SetParent(treasuresContainer.transform);

        // The buy button opens the confirmation screen through OnBuySlot.
        buySlot.GetComponent<Button>().onClick.AddListener(() => OnBuySlot());
    }

    /// <summary>
    /// Shows the price of the slot product for idSlotToBuy in the store's virtual currency. It
    /// needs buySlot to exist and the catalog to contain that key, so it is hooked to
    /// OnCatalogConstructed and called after each purchase.
    /// </summary>
    public static void UpdateBuySlotPrice() {
        Debug.Log("[Inventory] Slot price update: " + StoreController.slotItems[GetSlotIDName()].VirtualCurrencyPrices[StoreController.VC]);
        buySlot.transform.FindChild("PriceText").GetComponent<Text>().text = StoreController.slotItems[GetSlotIDName()].VirtualCurrencyPrices[StoreController.VC].ToString();
    }

    /// <summary>
    /// Fills the shared detail panel for allArtifacts[id] in artifact mode. It shows the level, max
    /// level and effect texts that treasure mode hides.
    /// </summary>
    private static void OnArtifactSelected(int id) {
        if (!selectedTreasure.activeInHierarchy) {
            selectedTreasure.SetActive(true);
            descriptionContainer.SetActive(true);
        }

        artifactEffectsText.gameObject.SetActive(true);
        treasurestEffectsText.gameObject.SetActive(false);
        artifactMaxLvlLabel.gameObject.SetActive(true);
        currentLvlText.gameObject.SetActive(true);
        artifactMaxLvlText.gameObject.SetActive(true);

        lvlUpBtn.SetActive(true);
        lvlUpBtn.GetComponent<Button>().interactable = true;
        treasureFX.gameObject.SetActive(true);
        treasureFX.AnimationName = "fx_t_legendary";

        //Si ha alcanzado el lvl máximo o no tiene suficiente fama, no se deja entrar al botón de lvl up
        if ((allArtifacts[id].maxLvl != -1 && allArtifacts[id].currentLvl >= allArtifacts[id].maxLvl) || GameController.HasEnoughFame(allArtifacts[id].upgradeCost) == false) {
            lvlUpBtn.GetComponent<Button>().interactable = false;
        }

        //Lo pongo así para que no se añada un nuevo listener más de una vez
        lvlUpBtn.GetComponent<Button>().onClick.RemoveAllListeners();
        lvlUpBtn.GetComponent<Button>().onClick.AddListener(() => OnLvlUp(id));

        //Actualizamos la descripción de nuestro artefacto
        lvlUpBtn.transform.GetChild(0).GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_UI, 8) + " <color=white>" + allArtifacts[id].upgradeCost + "</color>";

        //En caso de llegar al máximo le sale un mensaje
        if (allArtifacts[id].maxLvl != -1 && allArtifacts[id].currentLvl >= allArtifacts[id].maxLvl) {
            // At the cap, the cost text is replaced by a separate localized message.
            lvlUpBtn.transform.GetChild(0).GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_UI, 22);
        }

        //Actualizamos lo que vamos a mostrar por pantalla
        selectedTreasure.GetComponent<Image>().sprite = allArtifacts[id].frameImage;
        selectedTreasure.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = allArtifacts[id].artifactImage;
        artifactNameText.text = allArtifacts[id].name;
        artifactTypeText.text = LM.GetText(Global.GlobalConstants.T_OBJECTCLASSES, 4); //Artefactos
        currentLvlText.text = "Lvl " + allArtifacts[id].currentLvl;
        artifactDescriptionText.text = LM.GetText(Global.GlobalConstants.T_ARTIFACT_STORIES, allArtifacts[id].id);

        string sign = string.Empty; //El signo del texto, positivo, negativo, o nada
        // Only non-negative values get an explicit "+". Negative numbers carry their own minus, so
        // 5 shows as "+5" and -2 as "-2".
        if (allArtifacts[id].currentEffectQuantity >= 0) {
            sign = "+";
        }

        artifactEffectsText.text = "<b>" + sign + allArtifacts[id].currentEffectQuantity + allArtifacts[id].expressionSymbol + "</b> " + allArtifacts[id].effectDescription + "\n";
        artifactEffectsText.text += "<color=#454583FF>" + LM.GetText(Global.GlobalConstants.T_TREASURE_SUBSTITUTION, 7) + ": " + allArtifacts[id].currentDPS + "% (+" + allArtifacts[id].baseDPS + "%)</color>";

        //Comprobación del signo
        if (allArtifacts[id].effectQuantity >= 0) {
            sign = "+";
        } else {
            sign = string.Empty;
        }
        artifactPerLvlText.text = sign + allArtifacts[id].effectQuantity + allArtifacts[id].expressionSymbol;

        //Comprobación del máximo nivel, en caso de no tener
        if (allArtifacts[id].maxLvl == -1) {
            artifactMaxLvlText.text = LM.GetText(Global.GlobalConstants.T_UI, 7); //S/L
        } else {
            artifactMaxLvlText.text = allArtifacts[id].maxLvl.ToString();
        }
    }

    /// <summary>
    /// Fills the shared detail panel for allTreasures[id] in treasure mode. The artifact-only
    /// elements are hidden, and the name and type are wrapped in the treasure's color tag.
    /// </summary>
    private static void OnTreasureSelected(int id) {
        if (!selectedTreasure.activeInHierarchy) {
            selectedTreasure.SetActive(true);
            descriptionContainer.SetActive(true);
        }

        treasurestEffectsText.gameObject.SetActive(true);
        artifactEffectsText.gameObject.SetActive(false);
        artifactMaxLvlLabel.gameObject.SetActive(false);
        currentLvlText.gameObject.SetActive(false);
        lvlUpBtn.SetActive(false);
        artifactMaxLvlText.gameObject.SetActive(false);

        selectedTreasure.GetComponent<Image>().sprite = allTreasures[id].frameImage;
        selectedTreasure.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = allTreasures[id].treasureImage;
        artifactNameText.text = "<color=" + allTreasures[id].color + ">" + allTreasures[id].name + "</color>";
        artifactTypeText.text = "<color=" + allTreasures[id].color + ">" + allTreasures[id].treasureType + "</color>";
        
        // The effect animation is picked by comparing the treasure's type text with localized
        // class names 0, 1 and 2. A type matching none of them leaves the effect in whatever state
        // the previous selection set.
        if (allTreasures[id].treasureType == LM.GetText(Global.GlobalConstants.T_OBJECTCLASSES, 0)) {
            treasureFX.gameObject.SetActive(false);
        } else if(allTreasures[id].treasureType == LM.GetText(Global.GlobalConstants.T_OBJECTCLASSES, 1)) {
            treasureFX.gameObject.SetActive(true);
            treasureFX.AnimationName = "fx_t_magic";
        } else if(allTreasures[id].treasureType == LM.GetText(Global.GlobalConstants.T_OBJECTCLASSES, 2)) {
            treasureFX.gameObject.SetActive(true);
            treasureFX.AnimationName = "fx_t_rare";
        }

        string sign = string.Empty; //El signo del texto, positivo, negativo, o nada
        string treasureEffectsLine = string.Empty; //El texto de los efectos a mostrar

        //Para cada uno de los efectos del tesoro, si el efecto es positivo el signo será +
        for (int i = 0; i < allTreasures[id].numEffects; i++) {
            sign = string.Empty;

            if (allTreasures[id].effectQuantity[i] >= 0) {
                sign = "+";
            }

            treasureEffectsLine += "<b>" + sign + allTreasures[id].effectQuantity[i] + allTreasures[id].expressionSymbol + "</b> " + allTreasures[id].effectDescription[i] + "\n";
        }
        treasurestEffectsText.text = treasureEffectsLine;
    }

    /// <summary>
    /// Removing each handler before adding it keeps at most one subscription, so repeated clicks do
    /// not stack handlers. Confirming leads to OnBuySlotAction, and cancelling leads to
    /// BuySlotFailed.
    /// </summary>
    public static void OnBuySlot() {
        //Nos aseguramos de no añadir el listener más de una vez
        BuyConfirmation.confirmBuy -= OnBuySlotAction;
        BuyConfirmation.confirmBuy += OnBuySlotAction;
        BuyConfirmation.cancelBuyEvent -= BuySlotFailed;
        BuyConfirmation.cancelBuyEvent += BuySlotFailed;

        BuyConfirmation.ShowScreen(true, 0); //0 = comprar slot
    }

    /// <summary>
    /// Runs when the purchase is confirmed. It unsubscribes from the confirmation events at once,
    /// disables the button, and either starts the store purchase or fails straight away when
    /// offline or the catalog is not loaded. The outcome arrives through OnBuySlotSuccessful or
    /// BuySlotFailed.
    /// </summary>
    public static void OnBuySlotAction(int i) {
        BuyConfirmation.confirmBuy -= OnBuySlotAction;
        BuyConfirmation.cancelBuyEvent -= BuySlotFailed;

        //Desactivamos el botón para evitar doble compra
        buySlot.GetComponent<Button>().interactable = false;

        if (InternetChecker.IsConnected(true) && StoreController.isCatalogLoaded) {
            string slotID = GetSlotIDName();
            CatalogItem catalogItem = StoreController.slotItems[slotID];

            Debug.Log("[Inventory] Trying to buy slot | ID: " + catalogItem.ItemId + " | Price: " + (int)catalogItem.VirtualCurrencyPrices[StoreController.VC]);
            
            // Same remove-then-add pattern as OnBuySlot, so a single purchase produces a single
            // callback.
            StoreController.OnSuccessfulVirtualPurchase -= OnBuySlotSuccessful;
            StoreController.OnSuccessfulVirtualPurchase += OnBuySlotSuccessful;
            StoreController.OnFailedVirtualPurchase -= BuySlotFailed;
            StoreController.OnFailedVirtualPurchase += BuySlotFailed;

            StoreController.StartVirtualPurchase(catalogItem.ItemId, (int)catalogItem.VirtualCurrencyPrices[StoreController.VC], catalogItem.ItemClass, catalogItem.CatalogVersion);
        } else {
            BuySlotFailed();
        }
    }

    //Se ejecuta si hay fallado la compra de un slot
    private static void BuySlotFailed() {
        Debug.Log("[Inventory] Couldn't buy a new slot");

        BuyConfirmation.confirmBuy -= OnBuySlotAction;
        BuyConfirmation.cancelBuyEvent -= BuySlotFailed;
        StoreController.OnSuccessfulVirtualPurchase -= OnBuySlotSuccessful;
        StoreController.OnFailedVirtualPurchase -= BuySlotFailed;
        buySlot.GetComponent<Button>().interactable = true;

        //De esta forma hacemos que el botón de comprar slot se sacuda para indicar que no se pueden comprar
        buySlot.transform.DOShakeScale(0.6f, 0.1f, 10, 90f);

        if (OnBuySlotFailed != null) OnBuySlotFailed();
    }

    //Se ejecuta si la compra de un slot ha salido bien
    private static void OnBuySlotSuccessful(string itemID) {
        StoreController.OnFailedVirtualPurchase -= BuySlotFailed;
        StoreController.OnSuccessfulVirtualPurchase -= OnBuySlotSuccessful;

        Debug.Log("[Inventory] Slot bought: " + itemID);

        idSlotToBuy++; //Siguiente slot a comprar
        maxSlots++; //Hacemos que el jugador pueda tener un slot más
        UpdateBuySlotPrice(); //Actualizamos el precio del próximo slot a comprar en el botón

        AddEmptySlot(); //Añadimos un slot vacío
        buySlot.transform.SetAsLastSibling(); //Pasa el botón a ser el último

        buySlot.GetComponent<Button>().interactable = true;

        if (OnSlotBought != null) OnSlotBought();
    }

    /// <summary>
    /// Builds the catalog key for slot idSlotToBuy minus num. For example, idSlotToBuy 3 gives
    /// SLOT_ID + "3", and num 1 gives SLOT_ID + "2". Once idSlotToBuy reaches 9, the key is SLOT_ID
    /// + "9" whatever num is.
    /// </summary>
    public static string GetSlotIDName(int num = 0) {
        string slotIDName = string.Empty;
        int slot = idSlotToBuy - num;

        if (idSlotToBuy < 9) {
            slotIDName = Global.GlobalConstants.SLOT_ID + (slot);
        } else {
            slotIDName = Global.GlobalConstants.SLOT_ID + 9;
        }

        return slotIDName;
    }

    /// <summary>
    /// Fame is spent before LvlUp, which then changes currentLvl and upgradeCost. The button is
    /// disabled if the new cost cannot be paid or the cap has been reached.
    /// </summary>
    private static void OnLvlUp(int id) {
        //Quitamos la famita necesaria para subir de lvl a nuestro artefacto
        GameController.SubstractObtainedFame(allArtifacts[id].upgradeCost);

        allArtifacts[id].LvlUp(); //Lo subimos

        //Comprobamos si hemos alcanzado el máximo lvl con él y en ese caso desactivamos el botón
        if ((allArtifacts[id].maxLvl != -1 && allArtifacts[id].currentLvl >= allArtifacts[id].maxLvl) || GameController.HasEnoughFame(allArtifacts[id].upgradeCost) == false) {
            lvlUpBtn.GetComponent<Button>().interactable = false;
        }

        UpdateLvlInfo(id);
    }

    /// <summary>
    /// Refreshes the detail panel and the slot's level label after a level-up. It uses the slot
    /// list at the same index, so allArtifactsSlots and allArtifacts must stay aligned. The cost is
    /// formatted through Utils.ParseNumber here.
    /// </summary>
    private static void UpdateLvlInfo(int id) {
        //Actualizamos los niveles en los artefactos
        currentLvlText.text = "Lvl. " + allArtifacts[id].currentLvl;
        allArtifactsSlots[id].transform.GetChild(1).GetComponent<Text>().text = "Lvl. " + allArtifacts[id].currentLvl;

        lvlUpBtn.transform.GetChild(0).GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_UI, 8) + " <color=white>" + Utils.ParseNumber(allArtifacts[id].upgradeCost) + "</color>";

        //En caso de llegar al máximo le sale un texto
        if (allArtifacts[id].maxLvl != -1 && allArtifacts[id].currentLvl >= allArtifacts[id].maxLvl) {
            lvlUpBtn.transform.GetChild(0).GetComponent<Text>().text = LM.GetText(Global.GlobalConstants.T_UI, 22);
        }

        //Actualizamos a su vez el texto con la información del artefacto
        string sign = string.Empty; //El signo del texto, positivo, negativo, o nada
        if (allArtifacts[id].currentEffectQuantity >= 0) {
            sign = "+";
        }

        artifactEffectsText.text = "<b>" + sign + allArtifacts[id].currentEffectQuantity + allArtifacts[id].expressionSymbol + "</b> " + allArtifacts[id].effectDescription + "\n";
        artifactEffectsText.text += LM.GetText(Global.GlobalConstants.T_TREASURE_SUBSTITUTION, 7) + ": " + allArtifacts[id].currentDPS + "% (+" + allArtifacts[id].baseDPS + "%)";
    }

    /// <summary>
    /// Setting true raises the tutorial event, chooses the starting scroll view and tab state from
    /// what the player owns, then moves the panel on-screen. Setting false only moves it
    /// off-screen.
    /// </summary>
    public bool SetVisible {
        get {
            return isVisible;
        }

        set {
            isVisible = value;
            if (isVisible) {
                if (tutorialArtifacts3 != null) tutorialArtifacts3(TutorialManager.TUTORIAL_TYPES.TUT_ARTIFACTS3);

                //Si artefactos y tesoros son 0 desactivamos todo y aparecerá Scroll View para artefactos vacío
                if (allArtifacts.Count == 0 && allTreasures.Count == 0) {
                    treasuresButton.interactable = false;
                    artifactsButton.interactable = false;
                    SwitchScrollView = true;
                } else if (allArtifacts.Count > 0 && allTreasures.Count == 0) {
                    treasuresButton.interactable = false;
                    artifactsButton.interactable = false;
                    SwitchScrollView = true;
                } else if (allArtifacts.Count == 0 && allTreasures.Count > 0) {
                    treasuresButton.interactable = false;
                    artifactsButton.interactable = false;
                    SwitchScrollView = false;
                } else if (allArtifacts.Count > 0 && allTreasures.Count > 0) {
                    treasuresButton.interactable = true;
                    artifactsButton.interactable = true;
                    SwitchScrollView = true;
                }

                transform.position = inside;
            } else {
                transform.position = outside;
            }
        }
    }

    /// <summary>
    /// true shows the artifacts view and selects artifact 0 if one exists. false shows the
    /// treasures view and selects treasure 0, or clears and hides the detail panel when no
    /// treasures are owned. There is no getter.
    /// </summary>
    public bool SwitchScrollView {
        set {
            if (value == true) {
                artifactsScrollView.SetActive(true);
                treasuressScrollView.SetActive(false);
                artifactDescriptionText.gameObject.SetActive(true);
                artifactPerLvlLabel.gameObject.SetActive(true);

                if (allArtifacts.Count > 0) {
                    OnArtifactSelected(0);
                }
            } else {
                artifactsScrollView.SetActive(false);
                treasuressScrollView.SetActive(true);
                artifactDescriptionText.gameObject.SetActive(false);
                artifactPerLvlLabel.gameObject.SetActive(false);
                artifactPerLvlText.text = string.Empty;

                if (allTreasures.Count > 0) {
                    OnTreasureSelected(0);
                } else {
                    artifactNameText.text = string.Empty;
                    artifactMaxLvlText.text = string.Empty;
                    artifactEffectsText.text = string.Empty;
                    artifactTypeText.text = string.Empty;
                    selectedTreasure.SetActive(false);
                    artifactMaxLvlLabel.gameObject.SetActive(false);
                    lvlUpBtn.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Restores capacity, the next slot id, artifacts and treasures, then builds the placeholders
    /// and the buy button. Each key is read from PlayerPrefs when present there, and from
    /// ObscuredPrefs otherwise. It relies on Start having set the static UI references.
    /// </summary>
    public void LoadData() {
        if (PlayerPrefs.HasKey(Global.GlobalConstants.MAX_TREASURES)) {
            maxSlots = PlayerPrefs.GetInt(Global.GlobalConstants.MAX_TREASURES);
        } else if (ObscuredPrefs.HasKey(Global.GlobalConstants.MAX_TREASURES)) {
            maxSlots = ObscuredPrefs.GetInt(Global.GlobalConstants.MAX_TREASURES);
        }

        if (PlayerPrefs.HasKey(Global.GlobalConstants.STORE_SLOT_ID)) {
            idSlotToBuy = PlayerPrefs.GetInt(Global.GlobalConstants.STORE_SLOT_ID);
        } else if (ObscuredPrefs.HasKey(Global.GlobalConstants.STORE_SLOT_ID)) {
            idSlotToBuy = ObscuredPrefs.GetInt(Global.GlobalConstants.STORE_SLOT_ID);
        }

        if (PlayerPrefs.HasKey(Global.GlobalConstants.NUM_ARTIFACTS) || ObscuredPrefs.HasKey(Global.GlobalConstants.NUM_ARTIFACTS)) {
            List<XmlDocument> loadedXMLs = new List<XmlDocument>();
            int numArtifacts = PlayerPrefs.HasKey(Global.GlobalConstants.NUM_ARTIFACTS) ? PlayerPrefs.GetInt(Global.GlobalConstants.NUM_ARTIFACTS) : ObscuredPrefs.GetInt(Global.GlobalConstants.NUM_ARTIFACTS);
            bool exists = true;
            // Whether artifacts are read from PlayerPrefs or ObscuredPrefs is decided once, from
            // whether entry 0 is in PlayerPrefs. That choice is then used for every entry.
            if (numArtifacts > 0) exists = PlayerPrefs.HasKey(Global.GlobalConstants.ART_ID + 0) ? true : false;

            for (int i = 0; i < numArtifacts; i++) {
                if (PlayerPrefs.HasKey(Global.GlobalConstants.ART_ID + i) || ObscuredPrefs.HasKey(Global.GlobalConstants.ART_ID + i)) {
                    XmlDocument getInfo = new XmlDocument();
                    getInfo.XmlResolver = null;
                    if (exists) getInfo.LoadXml(PlayerPrefs.GetString(Global.GlobalConstants.ART_ID + i));
                    else getInfo.LoadXml(ObscuredPrefs.GetString(Global.GlobalConstants.ART_ID + i));

                    bool contains = false;
                    for (int j = 0; j < loadedXMLs.Count; j++) {
                        // Duplicates are detected by comparing the text of the first child of each
                        // document's root with entries already loaded. A repeat is deleted from
                        // storage and skipped, so it never gets an inventory slot.
                        if (getInfo.ChildNodes.Item(0).ChildNodes.Item(0).InnerText == loadedXMLs[j].ChildNodes.Item(0).ChildNodes.Item(0).InnerText) {
                            contains = true;
                            if (exists) PlayerPrefs.DeleteKey(Global.GlobalConstants.ART_ID + i);
                            else ObscuredPrefs.DeleteKey(Global.GlobalConstants.ART_ID + i);
                            break;
                        }
                    }

                    if (!contains) {
                        loadedXMLs.Add(getInfo);
                        AddArtifactToInventory(getInfo);
                        // The newly added artifact is last in allArtifacts, so its game id is read
                        // from there and recorded as owned.
                        ArtifactsManager.IDsOwned.Add(allArtifacts[allArtifacts.Count - 1].id);
                    }
                }
            }

            //Bit más adelante, cuando ya estén añadidos todos los artefactos
            ArtifactsManager.UpdateDPSEffect();
            loadedXMLs.Clear();
        }

        if (PlayerPrefs.HasKey(Global.GlobalConstants.NUM_TREASURES) || ObscuredPrefs.HasKey(Global.GlobalConstants.NUM_TREASURES)) {
            bool isSaveSystemInsecure = PlayerPrefs.HasKey(Global.GlobalConstants.NUM_TREASURES);
            int numTreasures = isSaveSystemInsecure ? PlayerPrefs.GetInt(Global.GlobalConstants.NUM_TREASURES) : ObscuredPrefs.GetInt(Global.GlobalConstants.NUM_TREASURES);
            for (int i = 0; i < numTreasures; i++) {
                if (PlayerPrefs.HasKey(Global.GlobalConstants.TRS_ID + i) || ObscuredPrefs.HasKey(Global.GlobalConstants.TRS_ID + i)) {
                    XmlDocument getInfo = new XmlDocument();
                    getInfo.XmlResolver = null;
                    if (isSaveSystemInsecure) getInfo.LoadXml(PlayerPrefs.GetString(Global.GlobalConstants.TRS_ID + i));
                    else getInfo.LoadXml(ObscuredPrefs.GetString(Global.GlobalConstants.TRS_ID + i));
                    // Treasures go through the normal add path, so any beyond maxSlots are logged
                    // and dropped.
                    AddTreasureToInventory(getInfo);
                }
            }
        }

        // Fills the remaining capacity with placeholders. For example, maxSlots 5 with 3 treasures
        // gives 2. When treasures meet or exceed capacity, the result is zero or negative and no
        // placeholder is added.
        int numEmptySlots = maxSlots - allTreasures.Count;
        for (int i = 0; i < numEmptySlots; i++) {
            AddEmptySlot();
        }

        // Created after the placeholders, so the buy button ends up last in the treasures
        // container.
        AddBuySlot();

        // The price is filled in once the store catalog is built. The remove-then-add keeps a
        // single subscription if LoadData runs again.
        StoreController.OnCatalogConstructed -= UpdateBuySlotPrice;
        StoreController.OnCatalogConstructed += UpdateBuySlotPrice;
    }

    /// <summary>
    /// Writes capacity, the next slot id and both item counts to PlayerPrefs, then has each item
    /// save its own data. LoadData reads the counts back and uses them to look up entries 0 to
    /// count minus 1.
    /// </summary>
    public void SaveData() {
        PlayerPrefs.SetInt(Global.GlobalConstants.MAX_TREASURES, maxSlots);
        PlayerPrefs.SetInt(Global.GlobalConstants.STORE_SLOT_ID, idSlotToBuy);

        PlayerPrefs.SetInt(Global.GlobalConstants.NUM_ARTIFACTS, allArtifacts.Count);
        PlayerPrefs.SetInt(Global.GlobalConstants.NUM_TREASURES, allTreasures.Count);

        for (int i = 0; i < allArtifacts.Count; i++) {
            allArtifacts[i].SaveData();
        }

        for (int i = 0; i < allTreasures.Count; i++) {
            allTreasures[i].SaveData();
        }
    }
}
