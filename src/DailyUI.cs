/*
 * Sets up a daily bonus panel. It shows the header for the current language, and its collect
 * button claims the prize through the scene's DailyPrizeController, then destroys the panel 3.5
 * seconds later.
 */
using UnityEngine;
using UnityEngine.UI;
using Global;

public class DailyUI : MonoBehaviour
{
	private GameObject daily_text_ENG;
	private GameObject daily_text_ESP;
	private Button claim_button;
	private DailyPrizeController dpController;
	
	private void Start(){
		// variables init
		dpController = GameObject.Find("Controllers/GameController").GetComponent<DailyPrizeController>();
		daily_text_ESP = transform.FindChild("Header_Texts/Daily_Bonus_ESP").gameObject;
		daily_text_ENG = transform.FindChild("Header_Texts/Daily_Bonus_ENG").gameObject;
		
		// Languages other than these two leave both headers hidden.
		if(LM.selectedLanguage == LM.LANGUAGES.SPANISH){
			daily_text_ESP.SetActive(true);
		}else if(LM.selectedLanguage == LM.LANGUAGES.ENGLISH){
			daily_text_ENG.SetActive(true);
		}
		
		// claim button
		claim_button = transform.FindChild("Collect_Button").GetComponent<Button>();
		
		claim_button.onClick.RemoveAllListeners();
		claim_button.onClick.AddListener(delegate
		{
			// Disabled first so repeated taps during the delay cannot claim again.
			claim_button.interactable = false;
			dpController.ClaimPrize();
			Invoke("DestroyDailyUI", 3.5f);
		});
	}
	
	private void DestroyDailyUI()
	{
		Destroy(gameObject);
		Resources.UnloadUnusedAssets();	
	}
}
