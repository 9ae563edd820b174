/*
 * Keeps a store button hidden until it may be shown: Start hides it, then checks whether tutorial
 * step 18 is recorded in plain or obscured prefs, and waits for either the store catalog event or
 * the tutorial's gems-counter event to reveal it.
 */
using UnityEngine;
using Global;

public class ButtonStoreControl : MonoBehaviour {
	// Use this for initialization
	void Start () {
		gameObject.SetActive (false);

		if(PlayerPrefs.HasKey(Global.GlobalConstants.TUTORIAL_STATUS_ + "18")){
			StoreController.OnCatalogConstructed+=EnableButton;
		}else if(CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.HasKey(Global.GlobalConstants.TUTORIAL_STATUS_ + "18")){
			StoreController.OnCatalogConstructed+=EnableButton;
		}else{
			TutorialManager.OnActivateGemsCounterEvent+=EnableButton;
		}
	}

	void EnableButton () {
		// Both events are removed whichever one fired, so the handler runs once.
		StoreController.OnCatalogConstructed-=EnableButton;

		TutorialManager.OnActivateGemsCounterEvent-=EnableButton;
		gameObject.SetActive(true);

		BackEndManager.SendEventVirtualCurrencyModified();
	}

	void OnDestroy(){
		StoreController.OnCatalogConstructed-=EnableButton;

		TutorialManager.OnActivateGemsCounterEvent-=EnableButton;

	}

	void OnDisable(){
		StoreController.OnCatalogConstructed-=EnableButton;

		TutorialManager.OnActivateGemsCounterEvent-=EnableButton;
	}
}
