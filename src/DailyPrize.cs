/*
 * Handles one day's prize on the daily-rewards screen. Init casts an integer from the controller
 * to a prize type, shows the matching icon and text, and subscribes to
 * DailyPrizeController.onClaimPrize. When that event names this object's day, GrantPrize plays the
 * collected animation and grants the prize by type. Gold is added locally, boosts set
 * GameController multipliers, gems go through a PlayFab currency request, and treasures are queued
 * once the treasure canvas finishes loading. If gems can't be granted, the saved last reward is
 * set back one day.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GameAnalyticsSDK;
using CodeStage.AntiCheat.ObscuredTypes;

public class DailyPrize : MonoBehaviour
{

	private enum PRIZE_TYPE{
		Gold,
		GoldBoost,
		Gems,
		DPSBoost,
        Treasure
    }

	/// <summary>
	/// Compared with the 1-based day number that onClaimPrize sends.
	/// </summary>
	public int day;
	PRIZE_TYPE prize_type;
	/// <summary>
	/// Holds a coin amount, a multiplier, a gem count, or 0 for a treasure, depending on
	/// prize_type.
	/// </summary>
	double quantity;
	Text body_text;
	GameObject collectedImage;

	bool claimed;
	bool available;

    TreasuresManager treasureManager;

	public bool isClaimed{
		get{ return claimed;}
		set{ claimed = value;}
	}

	/// <summary>
	/// The integer is cast without a range check, so a value outside 0–4 reaches default: no icon,
	/// no text, and quantity 0.
	/// </summary>
	public void Init(int playfab_data){
		body_text = transform.FindChild("InfoText").GetComponent<Text>();
		collectedImage = transform.FindChild("Prize/p_collected").gameObject;

        // Every DailyPrize on the screen subscribes, and each one filters by day. Remove-then-add
        // keeps one handler if Init runs again.
        DailyPrizeController.onClaimPrize -= GrantPrize;
        DailyPrizeController.onClaimPrize += GrantPrize;


        prize_type = (PRIZE_TYPE)playfab_data;

		switch(prize_type){
		case PRIZE_TYPE.Gold:
			// For example, a highest enemy coin value of 200 gives a prize of 10,000 coins.
			quantity = Global.GlobalMethods.GetHighestEnemyCoinValue() * 50;
			transform.FindChild("Prize/p_coins").gameObject.SetActive(true);
			body_text.text = Utils.ParseNumber(quantity)+" "+ LM.GetText(Global.GlobalConstants.T_DAILY_REWARDS, 0);
			Debug.Log("[DailyPrize] Gold prize created");
			break;
		case PRIZE_TYPE.GoldBoost:
			quantity = 1.2;
			transform.FindChild("Prize/p_gold_boost").gameObject.SetActive(true);
			// The "+20" label matches the 1.2 multiplier only by hand; changing one means changing
			// the other, as with "+25" and 1.25.
			body_text.text = "+20"+LM.GetText(Global.GlobalConstants.T_DAILY_REWARDS, 1);
			Debug.Log("[DailyPrize] Gold boost prize created");
			break;
		case PRIZE_TYPE.Gems:
			quantity = 50;
			transform.FindChild("Prize/p_gem").gameObject.SetActive(true);
			body_text.text = Utils.ParseNumber(quantity)+" "+ LM.GetText(Global.GlobalConstants.T_DAILY_REWARDS, 2);
			Debug.Log("[DailyPrize] Gem prize created");
			break;
		case PRIZE_TYPE.DPSBoost:
			quantity = 1.25;
			transform.FindChild("Prize/p_dps_boost").gameObject.SetActive(true);
			body_text.text = "+25"+LM.GetText(Global.GlobalConstants.T_DAILY_REWARDS, 3);
			Debug.Log("[DailyPrize] DPS boost prize created");
			break;

		case PRIZE_TYPE.Treasure:
			quantity = 0;
			transform.FindChild("Prize/p_treasure").gameObject.SetActive(true);
			body_text.text = LM.GetText(Global.GlobalConstants.T_DAILY_REWARDS, 4);
			Debug.Log("[DailyPrize] Treasure prize created");
			break;
		default:
			break;
		}

	}
    private void GrantPrize(int _day)
    {
        // Every subscribed prize receives each claim, and only the one whose day matches acts on
        // it.
        if (day == _day)
        {


            // An index of -1.8 gives tween delays of 0.5 × -1.8 + 1 = 0.1 s and 0.2 s, so a fresh
            // claim animates almost at once.
            SetAsCollected(-1.8f);
            switch (prize_type)
            {
                case PRIZE_TYPE.Gold:
                    GrantMoney();
                    break;
                case PRIZE_TYPE.GoldBoost:
                    GrantGoldBoost();
                    break;
                case PRIZE_TYPE.Gems:
                    GrantGems();
                    break;
                case PRIZE_TYPE.DPSBoost:
                    GrantDPSBoost();
                    break;
                case PRIZE_TYPE.Treasure:
                    GrantTreasure();
                    break;
                default:
                    break;
            }
        }
    }
    
    /// <summary>
    /// Gold, gems and treasures need no undo; the boost types return their multiplier to 1.0.
    /// </summary>
    public void ResetPrize(){
		claimed = false;
		switch (prize_type){
		case PRIZE_TYPE.Gold:
			break;
		case PRIZE_TYPE.GoldBoost:
			GameController.SetGoldDailyBonus(1.0f);
			break;
		case PRIZE_TYPE.Gems:
			break;
		case PRIZE_TYPE.DPSBoost:
			GameController.SetDPSDailyBonus(1.0f);
			break;
		case PRIZE_TYPE.Treasure:
			break;
		default:
			break;
		}
	}

	void GrantMoney(){
		GameController.AddMoney (quantity, false, false);
		RewardVisualEffect.StartEffect(RewardVisualEffect.TYPE.COINS, 5);
	}

	void GrantGems(){
		if (InternetChecker.IsConnected(true) && PlayFab.PlayFabClientAPI.IsClientLoggedIn()) {

			// The loading indicator stays up until one of the two currency callbacks hides it.
			BuyConfirmation.ShowLoading(true);

			PlayFab.ClientModels.AddUserVirtualCurrencyRequest request = new PlayFab.ClientModels.AddUserVirtualCurrencyRequest ();

			request.VirtualCurrency = StoreController.VC;
			// Converts the stored double to the integer amount the request needs; 50 becomes 50.
			request.Amount = (int)quantity;
			PlayFab.PlayFabClientAPI.AddUserVirtualCurrency (request, OnVirtualCurrencySuccesful, OnVirtualCurrencyFailed);
		} else {
			Debug.Log ("[Daily Prize] Can't recieve gems if the user is not logged in");
			// The gem day is offered again on the next day's claim.
			ObscuredPrefs.SetInt (Global.GlobalConstants.LAST_REWARD, day - 1);
		}
	}

	void OnVirtualCurrencySuccesful(PlayFab.ClientModels.ModifyUserVirtualCurrencyResult result)
	{
		BuyConfirmation.ShowLoading (false);
		BackEndManager.SendEventVirtualCurrencyModified ();
		RewardVisualEffect.StartEffect (RewardVisualEffect.TYPE.GEMS, result.BalanceChange);
		// Logs the actual balance change as a gem source in GameAnalytics.
		GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, StoreController.VC, result.BalanceChange, "daily", "dailyreward");
	}

	void OnVirtualCurrencyFailed(PlayFab.PlayFabError error){
		Debug.Log ("[Daily Prize] Failed to give gems: " + error.ErrorMessage);
		BuyConfirmation.ShowLoading (false);
		// For example, a failure on day 3 stores 2, so the next reward check works out day 3 as
		// the next reward.
		ObscuredPrefs.SetInt (Global.GlobalConstants.LAST_REWARD, day - 1);
	}

	void GrantGoldBoost(){
		// Uses a literal 1.2f rather than quantity; DPS works the same way with 1.25f.
		GameController.SetGoldDailyBonus (1.2f);
	}

	void GrantDPSBoost(){
		GameController.SetDPSDailyBonus (1.25f);
	}

	void GrantTreasure(){ 

        TreasuresManager.OnFinishLoadingEvent -= ProcessTreasures;
        // Subscribed before the canvas is created, so ProcessTreasures runs when TreasuresManager
        // reports that loading has finished.
        TreasuresManager.OnFinishLoadingEvent += ProcessTreasures;
        DOVirtual.DelayedCall(3.6f, () =>
        {
            Global.GlobalVariables.InstantiateTreasureCanvas();
        } );
    }

    void ProcessTreasures()
    {
        // Unsubscribing first stops a later canvas load from queueing another treasure.
        TreasuresManager.OnFinishLoadingEvent -= ProcessTreasures;

        // The integer upper bound is excluded, so value is 0 or 1 with equal chance and the
        // default branch never runs.
        int value = Random.Range(0, 2);

        switch (value)
        {
            case 0:
                TreasuresManager.AddBuyTreasureToQueue(Global.GlobalMethods.TREASURE_TYPE.RARE);
                break;
            case 1:
                TreasuresManager.AddBuyTreasureToQueue(Global.GlobalMethods.TREASURE_TYPE.MAGICAL);
                break;
            default:
                break;
        }
        TreasuresManager.CheckTreasuresInQueue(false);
    }

	/// <summary>
	/// The image starts at scale 0. After 0.5 × index + 1 seconds it grows to 4 in 0.01 s, and 0.1
	/// s later it shrinks to 1. Index 0 animates at 1.0 s and index 2 at 2.0 s, so the days appear
	/// in turn.
	/// </summary>
	public void SetAsCollected(float _index){
		collectedImage.SetActive (true);
		collectedImage.transform.localScale = new Vector3 (0, 0, 0);
		collectedImage.transform.DOScale (4, 0.01f).SetEase(Ease.OutQuad).SetDelay(0.5f * _index + 1);
		collectedImage.transform.DOScale (1, 0.1f).SetEase(Ease.OutQuad).SetDelay(0.5f * _index + 1.1f);	
	}
}
