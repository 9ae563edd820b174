using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Security.Cryptography;
using System.Globalization;

public class DailyPrizeController : MonoBehaviour
{
	   

    public delegate void OnClaimPrize(int day);
    public static event OnClaimPrize onClaimPrize;

    /// <summary>
    /// "O" is the round-trip ISO 8601 format. CheckRewards parses with the same format and
    /// invariant culture, so both must change together.
    /// </summary>
    const string FMT = "O";
    //Last prize claimed day and time
    int lastReward;
    int availableReward;
    DateTime timer;
    DateTime lastRewardTime;

    //PlayFab data
    GetTitleDataResult serverResults;
    bool rewardsChecked;

    //Days information
    DailyPrize[] daily_prizes = new DailyPrize[5];

    //Boat positions
    public Vector3[] boat_positions = new Vector3[5];

    bool serverTimeRetrieved;
    bool serverDataRetrieved;

    GameObject boat;

    // Use this for initialization
    void Start ()
	{
        UseCloudScript.onDataRetrieved -= onServerTimerRetrieved;
        UseCloudScript.onDataRetrieved += onServerTimerRetrieved;
        UseCloudScript.onDataFailed -= onServerTimerFailed;
        UseCloudScript.onDataFailed += onServerTimerFailed;

        LoginController.onPlayfabLogin -= OnPlayfabLogin;
        LoginController.onPlayfabLogin += OnPlayfabLogin;
	}

    void Update()
    {
        // This is polled each frame until both server time and title data arrive. CheckRewards
        // sets rewardsChecked, so it runs once.
        if (!rewardsChecked && serverDataRetrieved && serverTimeRetrieved)
        {
            CheckRewards();
            // This marks the days before the available one, so availableReward 3 marks days 1 and
            // 2. With 0 or 1 nothing is marked.
            for (int i = 0; i < availableReward - 1; i++)
            {
                daily_prizes[i].SetAsCollected(i);
            }
        }
    }

    void OnPlayfabLogin()
    {
        GetServerData();
    }

    void onServerTimerRetrieved()
    {
        // Server time is read once and timer never advances, so a claim records the time fetched
        // at startup, not the time of the click.
        timer = UseCloudScript.ReturnDate();
        serverTimeRetrieved = true;
        Debug.Log("[DPC] Server time: " + timer);
        UseCloudScript.onDataRetrieved -= onServerTimerRetrieved;
    }

    void onServerTimerFailed()
    {
        // serverTimeRetrieved stays false, so rewards are never checked this session.
        UseCloudScript.onDataFailed -= onServerTimerFailed;
        Debug.Log("[DPC] Failed to retrieve the date from the server");
    }

    void GetServerData()
    {
        GetTitleDataRequest request = new GetTitleDataRequest();
        request.Keys = null;//Mandamos _key = "null" porque queremos que Playfab nos retorne todos los valores que tenga en TitleData
        PlayFabClientAPI.GetTitleData(request, OnDataSucceed, OnDataFailed);
    }

    void OnDataSucceed(GetTitleDataResult result)
    {
        serverResults = result;
        serverDataRetrieved = true;
        Debug.Log("[DPC] Daily data retrieved from Playfab");
    }

    void OnDataFailed(PlayFabError error)
    {
        // serverDataRetrieved stays false, which also keeps rewards from being checked.
        Debug.Log("[DPC] Error fetching daily data");
    }

    //Compare server date with local saved data
    public void CheckRewards()
    {

        string saveTime = ObscuredPrefs.GetString(Global.GlobalConstants.LAST_REWARD_TIME);
        lastReward = ObscuredPrefs.GetInt(Global.GlobalConstants.LAST_REWARD);

        // This is set before any branch, so Update never calls CheckRewards again, even if a
        // branch throws.
        rewardsChecked = true;

        if (!string.IsNullOrEmpty(saveTime))//Si hay informacion guardada
        {
            lastRewardTime = DateTime.ParseExact(saveTime, FMT, CultureInfo.InvariantCulture);

            // The difference becomes whole days, truncated: 47 hours gives 1 and 48 gives 2. Abs
            // makes a saved time in the future count like one in the past.
            TimeSpan diff = timer - lastRewardTime;
            Debug.Log("[DPC] Last claim was " + (long)diff.TotalHours + " hours ago.");

            //Intervalo en días
            int days = (int)((Math.Abs(diff.TotalHours)) / 24);

            Debug.Log("[DPC] Days passed: " + days);
            // Under 24 hours no screen opens and nothing is claimable.
            if (days < 1)//Ya se cogió hoy
            {
                availableReward = 0;
                Debug.Log("[DPC] Prize already claimed -> Available reward: " + availableReward);
            }
            else if (days >= 1 && days < 2)//Han pasado unos días y se puede coger un nuevo robo
            {
                // After day 5 the cycle wraps back to day 1.
                if (lastReward == 5)
                {
                    availableReward = 1;
                    lastReward = 0;
                    ResetAllPrizes();
                    Debug.Log("[DPC] Resetting cycle -> Available reward: " + availableReward);
                }
                else
                {
                    availableReward = lastReward + 1;


                    InstantiateDailyRewardScreen();

                    Debug.Log("[DPC] Player can claim prize " + availableReward);
                }
            }
            else if (days >= 2)//Han pasado mas de 2 días y se reatrueado el contador de robos
            {
                // Missing a whole day restarts the cycle at day 1.
                availableReward = 1;
                lastReward = 0;
                Debug.Log("[DPC] Days >= 2 -> Available reward: " + availableReward);
                Debug.Log("[DPC] Prize reset ");
                ResetAllPrizes();
            }
        }
        else
        {//Primera vez en coger robo
            availableReward = 1;
            Debug.Log("[DPC] First reward ever -> Available reward: " + availableReward);
            InstantiateDailyRewardScreen();
        }
        
    }

    //Reclama el robo y actualiza la informacion local de la última vez que se robó (Aquí es imprescindible usar la informacion del servidor)
    public void ClaimPrize()
    {
        //Si no ha pasado lo suficiente del tiempo desde la ultima vez
        if (availableReward == 0)
        {
            
        }

        //Si se le puede robar dependiendo de los días que hayan pasado
        else if (availableReward > 0 && !daily_prizes[availableReward - 1].isClaimed)
        {
            // availableReward must be 1 to 5 here, since it indexes daily_prizes and
            // boat_positions.
            daily_prizes[availableReward - 1].isClaimed = true;
            Debug.Log("[DPC] Reward [" + daily_prizes[availableReward - 1] + "] Claimed!");
            ObscuredPrefs.SetInt(Global.GlobalConstants.LAST_REWARD, availableReward);
            string saveTime = timer.ToString(FMT);
            ObscuredPrefs.SetString(Global.GlobalConstants.LAST_REWARD_TIME, saveTime);
            // The prize is handed out after the claim is saved, so a prize that can't be given can
            // take its day back.
            if (onClaimPrize != null)
                onClaimPrize(availableReward);
        }
        else if (availableReward <= lastReward)
        {
            Debug.Log("[DPC] Reward already claimed. Try again tomorrow");
        }
        else//Si se le intenta robar más de una vez por fecha  
        {
            Debug.Log("[DPC] Cannot Claim this reward! Can only claim reward #" + availableReward);
        }

        // Rechecking compares the just-saved time with the same timer, a 0-hour gap.
        // availableReward drops to 0, so a second claim does nothing.
        CheckRewards();
    }

    //Resetea los datos locales
    public void Reset()
    {
        // With both keys gone, the next check treats the player as new and offers day 1.
        ObscuredPrefs.DeleteKey(Global.GlobalConstants.LAST_REWARD);
        ObscuredPrefs.DeleteKey(Global.GlobalConstants.LAST_REWARD_TIME);
    }

    private void ResetAllPrizes()
    {
        // The screen is created first because it fills daily_prizes, which the loop then resets.
        InstantiateDailyRewardScreen();
        for (int i = 0; i < 5; i++)
        {
            daily_prizes[i].ResetPrize();
        }
    }

    void InstantiateDailyRewardScreen()
    {
        GameObject canvas_go = Resources.Load("Prefabs/UI/DailyRewards") as GameObject;
        GameObject dailyRewardCanvas = Instantiate(canvas_go);
        // Each call loads a new canvas, and daily_prizes then points at the newest one.
        dailyRewardCanvas.transform.position = new Vector3(5000, dailyRewardCanvas.transform.position.y, dailyRewardCanvas.transform.position.z);

        for (int i = 0; i < 5; i++)
        {
            daily_prizes[i] = dailyRewardCanvas.transform.FindChild("Prize_Groups/Day_" + (i + 1)).GetComponent<DailyPrize>();
            // Title data must hold integer values under day1 to day5; a missing key or a
            // non-number throws here.
            daily_prizes[i].Init(int.Parse(serverResults.Data["day" + (i + 1)]));
        }
        dailyRewardCanvas.transform.position = new Vector3(0, dailyRewardCanvas.transform.position.y, dailyRewardCanvas.transform.position.z);

        boat = dailyRewardCanvas.transform.FindChild("Boat").gameObject;
        // availableReward must be at least 1 here, and every caller sets it before creating the
        // screen.
        boat.transform.localPosition = boat_positions[availableReward - 1];
    }

   



}
