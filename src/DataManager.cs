/*
 * Runs the game's save data flow. DataObjects and ReseteableObjects hold components implementing
 * IData and IReseteable. StartService orders DataObjects and loads each one, SaveLocalPrefs has
 * each save into prefs and then flushes, and ResetObjects resets the other list in a fixed order.
 * For the cloud it answers CloudSync's static events: an upload saves locally and sends known keys
 * from PlayerPrefs or ObscuredPrefs to PlayFab user data, and a download writes the returned
 * values back to prefs and reloads every data object. Results go out through the succeeded and
 * failed events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using CodeStage.AntiCheat.ObscuredTypes;
using Global;
using DG.Tweening;

public class DataManager : MonoBehaviour
{
	[HideInInspector]
	public static List<IData> DataObjects = new List<IData>();

	[HideInInspector]
	public static List<IReseteable> ReseteableObjects = new List<IReseteable>();

	/// <summary>
	/// When ticked in the Inspector, Start wipes both pref stores, erasing all local progress each
	/// time this object starts.
	/// </summary>
	[Header("Be careful!")]
	public bool deleteAllPlayerPrefs;

	[HideInInspector]
	public delegate void OnAllDataLoad();
	[HideInInspector]
	public static event OnAllDataLoad OnAllDataLoaded;

	[HideInInspector]
	public delegate void OnDataUploadSuccededEvent();
	[HideInInspector]
	public static event OnDataUploadSuccededEvent OnDataUploadSucceded;

	[HideInInspector]
	public delegate void OnDataUploadFailedEvent();
	[HideInInspector]
	public static event OnDataUploadFailedEvent OnDataUploadFailed;

	[HideInInspector]
	public delegate void OnDataDownloadSuccededEvent();
	[HideInInspector]
	public static event OnDataDownloadSuccededEvent OnDataDownloadSucceded;
	
	[HideInInspector]
	public delegate void OnDataDownloadFailedEvent();
	[HideInInspector]
	public static event OnDataDownloadFailedEvent OnDataDownloadFailed;

	private bool hasServiceStarted = false;

	private static bool isComingFromPause = false;

	/// <summary>
	/// Set by the first LoadData. Until then, pausing or ExitGameManually saves nothing, so objects
	/// that have not loaded cannot overwrite stored prefs.
	/// </summary>
	[HideInInspector]
	public static bool hasLoaded = false;

	/// <summary>
	/// One-shot switch: CloudSync clears it before a Facebook login, and the next resume in
	/// OnApplicationPause skips the gold reward and sets it back to true.
	/// </summary>
	[HideInInspector]
	public static bool shouldShowGoldScreen = true;

	private void Start ()
	{
		if(deleteAllPlayerPrefs)
		{
			ObscuredPrefs.DeleteAll ();
			PlayerPrefs.DeleteAll ();
		}
	}

	/// <summary>
	/// Subscribes to CloudSync's upload and download events. Before anything loads, it moves
	/// GameController and InventoryManager to the front of DataObjects and LevelController and
	/// MissionManager to the back. Calling it again would subscribe both handlers a second time.
	/// </summary>
	public void StartService()
	{
		Debug.Log ("[DataManager] Starting service");
		CloudSync.OnUploadToCloudEvent += UpdateCloudPrefs;
		CloudSync.OnDownloadFromCloudEvent += LoadCloudPrefs;

		SortData();
		LoadData();
		
		hasServiceStarted = true;
	}

	/// <summary>
	/// SaveLocalPrefs runs first so every data object has written its current state to prefs before
	/// they are read. For each key, PlayerPrefs takes precedence over ObscuredPrefs, and keys found
	/// in neither are left out. Every value is sent as a string, with ints and longs converted
	/// through ToString.
	/// </summary>
	private void UpdateCloudPrefs()
	{
		SaveLocalPrefs();

		UpdateUserDataRequest request = new UpdateUserDataRequest();
		request.Data = new Dictionary<string, string>();

		int numStringKeys = GlobalConstants.STRING_KEYS.Length;
		int numIntKeys = GlobalConstants.INT_KEYS.Length;
		int numLongKeys = GlobalConstants.LONG_KEYS.Length;
		int numBoolKeys = GlobalConstants.BOOL_KEYS.Length;

		for(int i=0; i<numStringKeys; i++)
		{
			if(PlayerPrefs.HasKey(GlobalConstants.STRING_KEYS[i]))
			{
				request.Data.Add(GlobalConstants.STRING_KEYS[i], PlayerPrefs.GetString(GlobalConstants.STRING_KEYS[i]));
			}
			else
			{
				if(ObscuredPrefs.HasKey(GlobalConstants.STRING_KEYS[i]))
				{
					request.Data.Add(GlobalConstants.STRING_KEYS[i], ObscuredPrefs.GetString(GlobalConstants.STRING_KEYS[i]));
				}
			}
		}

		for(int i=0; i<numIntKeys; i++)
		{
			if(PlayerPrefs.HasKey(GlobalConstants.INT_KEYS[i]))
			{
				request.Data.Add(GlobalConstants.INT_KEYS[i], PlayerPrefs.GetInt(GlobalConstants.INT_KEYS[i]).ToString());
			}
			else
			{
				if(ObscuredPrefs.HasKey(GlobalConstants.INT_KEYS[i]))
				{
					request.Data.Add(GlobalConstants.INT_KEYS[i], ObscuredPrefs.GetInt(GlobalConstants.INT_KEYS[i]).ToString());
				}
			}  
		}

		// Long values are read from ObscuredPrefs only.
		for(int i=0; i<numLongKeys; i++)
		{
			if(ObscuredPrefs.HasKey(GlobalConstants.LONG_KEYS[i]))
			{
				request.Data.Add(GlobalConstants.LONG_KEYS[i], ObscuredPrefs.GetLong(GlobalConstants.LONG_KEYS[i]).ToString());
			}
		}

		// Crew slots are numbered from 0. The scan stops at the first index found in neither
		// store, so 1000 only caps it and slots after a gap are not sent.
		for(int i=0; i<1000; i++)
		{
			if(PlayerPrefs.HasKey(GlobalConstants.CREW + i))
			{
				request.Data.Add(GlobalConstants.CREW + i, PlayerPrefs.GetInt(GlobalConstants.CREW + i).ToString());
			}
			else
			{
				if(ObscuredPrefs.HasKey(GlobalConstants.CREW + i))
				{
					request.Data.Add(GlobalConstants.CREW + i, ObscuredPrefs.GetInt(GlobalConstants.CREW + i).ToString());
				}
				else
				{
					break;
				}
			}
		}

		// Every artifact slot up to NUM_TOTAL_ARTIFACTS is checked; a missing one is skipped and
		// the scan goes on.
		for(int i=0; i<ArtifactsManager.NUM_TOTAL_ARTIFACTS; i++)
		{
			if(PlayerPrefs.HasKey(GlobalConstants.ART_ID + i))
			{
				request.Data.Add(GlobalConstants.ART_ID + i, PlayerPrefs.GetString(GlobalConstants.ART_ID + i));
			}
			else
			{
				if(ObscuredPrefs.HasKey(GlobalConstants.ART_ID + i))
				{
					request.Data.Add(GlobalConstants.ART_ID + i, ObscuredPrefs.GetString(GlobalConstants.ART_ID + i));
				}
			}
		}

		// Treasures follow the crew rule: they stop at the first index missing from both stores,
		// capped at 500.
		for(int i=0; i<500; i++)
		{
			if(PlayerPrefs.HasKey(GlobalConstants.TRS_ID + i))
			{
				Debug.Log ("[DataManager] Saving " + GlobalConstants.TRS_ID + i + " | " + PlayerPrefs.GetString(GlobalConstants.TRS_ID + i));
				request.Data.Add(GlobalConstants.TRS_ID + i, PlayerPrefs.GetString(GlobalConstants.TRS_ID + i));
			}
			else
			{
				if(ObscuredPrefs.HasKey(GlobalConstants.TRS_ID + i))
				{
					request.Data.Add(GlobalConstants.TRS_ID + i, ObscuredPrefs.GetString(GlobalConstants.TRS_ID + i));
				}
				else
				{
					break;
				}
			}
		}

		// Tutorial flags are read from PlayerPrefs only and stop at the first missing index,
		// capped at 50.
		for(int i=0; i<50; i++)
		{
			if(PlayerPrefs.HasKey(GlobalConstants.TUTORIAL_STATUS_ + i))
			{
				request.Data.Add(GlobalConstants.TUTORIAL_STATUS_ + i, PlayerPrefs.GetInt(GlobalConstants.TUTORIAL_STATUS_ + i).ToString());
			}
			else
			{
				break;
			}
		}

		Debug.Log ("[DataManager] Updating Cloud Data");
		// The call is asynchronous; PlayFab later calls OnUserUpdateData or
		// OnUpdateCloudPrefsError, which raise the event CloudSync listens for.
		PlayFabClientAPI.UpdateUserData(request, OnUserUpdateData, OnUpdateCloudPrefsError);
	}

	private void OnUpdateCloudPrefsError(PlayFabError error)
	{
		Debug.Log ("[DataManager] Error: " + error.ErrorMessage);

		if(OnDataUploadFailed != null)
		{
			OnDataUploadFailed();
		}
	}

	void OnUserUpdateData(UpdateUserDataResult result) 
	{
		Debug.Log ("[DataManager] User data was successfully updated");

		if(OnDataUploadSucceded != null)
		{
			OnDataUploadSucceded();
		}
	}

	/// <summary>
	/// Needs a stored PlayFab ID, preferring PlayerPrefs. Without one in either store, the download
	/// fails at once and no request is sent. A null Keys list asks PlayFab for every key of that
	/// user.
	/// </summary>
	private void LoadCloudPrefs()
	{
		if(PlayerPrefs.HasKey(GlobalConstants.PLAYFAB_ID) || ObscuredPrefs.HasKey(GlobalConstants.PLAYFAB_ID))
		{
			GetUserDataRequest request = new GetUserDataRequest();
			if(PlayerPrefs.HasKey(GlobalConstants.PLAYFAB_ID))
			{
				request.PlayFabId = PlayerPrefs.GetString(GlobalConstants.PLAYFAB_ID);
			}
			else
			{
				request.PlayFabId = ObscuredPrefs.GetString(GlobalConstants.PLAYFAB_ID);
			}
			request.Keys = null;
			PlayFabClientAPI.GetUserData(request, OnLoadedCloudPrefs, OnLoadCloudPrefsError);
		}
		else
		{
			if(OnDataDownloadFailed != null)
			{
				OnDataDownloadFailed();
			}
		}
	}

	private void OnLoadCloudPrefsError(PlayFabError error)
	{
		Debug.Log ("[DataManager] Error: " + error.ErrorMessage);
		
		if(OnDataDownloadFailed != null)
		{
			OnDataDownloadFailed();
		}
	}

	/// <summary>
	/// Values go back into PlayerPrefs, except longs, which go to ObscuredPrefs, matching where the
	/// upload reads them. Convert.ToInt32 and ToInt64 throw on a value that is not a whole number
	/// in range, which stops the restore partway before LoadData and the success event.
	/// </summary>
	private void OnLoadedCloudPrefs(GetUserDataResult result)
	{
		Debug.Log ("[DataManager] Loading Cloud Data");

		int numStringKeys = GlobalConstants.STRING_KEYS.Length;
		int numIntKeys = GlobalConstants.INT_KEYS.Length;
		int numLongKeys = GlobalConstants.LONG_KEYS.Length;
		int numBoolKeys = GlobalConstants.BOOL_KEYS.Length;
		int numCrew = GameController.crewMembers.Length;

		for(int i=0; i<numStringKeys; i++)
		{
			if(result.Data.ContainsKey(GlobalConstants.STRING_KEYS[i]))
			{
				Debug.Log ("[CloudPrefs] String Key: " + GlobalConstants.STRING_KEYS[i] + " | " + result.Data[GlobalConstants.STRING_KEYS[i]].Value);
				PlayerPrefs.SetString(GlobalConstants.STRING_KEYS[i], result.Data[GlobalConstants.STRING_KEYS[i]].Value);
			}
		}

		for(int i=0; i<numIntKeys; i++)
		{
			if(result.Data.ContainsKey(GlobalConstants.INT_KEYS[i]))
			{
				Debug.Log ("[CloudPrefs] Int Key: " + GlobalConstants.INT_KEYS[i] + " | " + result.Data[GlobalConstants.INT_KEYS[i]].Value);
				PlayerPrefs.SetInt(GlobalConstants.INT_KEYS[i], Convert.ToInt32(result.Data[GlobalConstants.INT_KEYS[i]].Value));
			}
		}

		for(int i=0; i<numLongKeys; i++)
		{
			if(result.Data.ContainsKey(GlobalConstants.LONG_KEYS[i]))
			{
				Debug.Log ("[CloudPrefs] Long Key: " + GlobalConstants.LONG_KEYS[i] + " | " + result.Data[GlobalConstants.LONG_KEYS[i]].Value);
				ObscuredPrefs.SetLong(GlobalConstants.LONG_KEYS[i], Convert.ToInt64(result.Data[GlobalConstants.LONG_KEYS[i]].Value));
			}
		}

		// Crew is restored only for indices below crewMembers.Length. Each restored member's
		// Tripulation component gets FakeLoad right after its value is written.
		for(int i=0; i<numCrew; i++)
		{
			if(result.Data.ContainsKey(GlobalConstants.CREW + i))
			{
				Debug.Log ("[CloudPrefs] Crew Key: " + GlobalConstants.CREW + i + " | " + result.Data[GlobalConstants.CREW + i].Value);
				PlayerPrefs.SetInt (GlobalConstants.CREW + i, Convert.ToInt32(result.Data[GlobalConstants.CREW + i].Value));

				GameController.crewMembers[i].GetComponent<Tripulation>().FakeLoad();
			}
		}

		// Artifacts are restored like the upload sends them: every slot, without stopping at a gap.
		for(int i=0; i<ArtifactsManager.NUM_TOTAL_ARTIFACTS; i++)
		{
			if(result.Data.ContainsKey(GlobalConstants.ART_ID + i))
			{
				Debug.Log ("[CloudPrefs] Artifact Key: " + GlobalConstants.ART_ID + i + " | " + result.Data[GlobalConstants.ART_ID + i].Value);
				PlayerPrefs.SetString (GlobalConstants.ART_ID + i, result.Data[GlobalConstants.ART_ID + i].Value);
			}
		}

		// Stops at the first missing treasure index, as the upload does.
		for(int i=0; i<500; i++)
		{
			if(result.Data.ContainsKey(GlobalConstants.TRS_ID + i))
			{
				Debug.Log ("[CloudPrefs] Treasure Key: " + GlobalConstants.TRS_ID + i + " | " + result.Data[GlobalConstants.TRS_ID + i].Value);
				PlayerPrefs.SetString (GlobalConstants.TRS_ID + i, result.Data[GlobalConstants.TRS_ID + i].Value);
			}
			else
			{
				break;
			}
		}

		for(int i=0; i<50; i++)
		{
			if(result.Data.ContainsKey(GlobalConstants.TUTORIAL_STATUS_ + i))
			{
				Debug.Log ("[CloudPrefs] Tutorial Key: " + GlobalConstants.TUTORIAL_STATUS_ + i + " | " + result.Data[GlobalConstants.TUTORIAL_STATUS_ + i].Value);
				PlayerPrefs.SetInt (GlobalConstants.TUTORIAL_STATUS_ + i, Convert.ToInt32(result.Data[GlobalConstants.TUTORIAL_STATUS_ + i].Value));
			}
			else
			{
				break;
			}
		}

		// Every data object rereads the restored prefs before CloudSync hears of the success.
		LoadData (); // Load all datas
		if(OnDataDownloadSucceded != null)
		{
			OnDataDownloadSucceded();
		}
	}

	private void SortData()
	{
		var numDataObjects = DataObjects.Count;
		Debug.Log ("[DataManager] Sorting data to load...");

		IData dataGamecontroller;
		IData dataInventory;
		IData dataLevelController;
		IData dataMission;

		// Known objects are moved to the front or back by their Unity ToString name; renaming the
		// GameObject or component silently drops it from this order. An object moved to the back
		// leaves the loop's range, and the object that takes its place is checked next.
		for(var i=0; i<numDataObjects; i++)
		{
			if(DataObjects[i].ToString() == "GameController (GameController)")
			{
				dataGamecontroller = DataObjects[i];
				DataObjects.Remove(dataGamecontroller);
				DataObjects.Insert(0, dataGamecontroller);
			}

			if(DataObjects[i].ToString() == "InventoryCanvas (InventoryManager)")
			{
				dataInventory = DataObjects[i];
				DataObjects.Remove(dataInventory);
				DataObjects.Insert(0, dataInventory);
			}

			// Example: for [A, LevelController, B], at i=1 LevelController moves to the end,
			// giving [A, B, LevelController]. Then i steps back to 0 and the limit drops to 2, so
			// the next pass checks B at index 1 and LevelController is not seen again.
			if(DataObjects[i].ToString() == "GameController (LevelController)")
			{
				dataLevelController = DataObjects[i];
				DataObjects.Remove(dataLevelController);
				DataObjects.Add(dataLevelController);
				i--;
				numDataObjects--;
				continue;
			}

			if(DataObjects[i].ToString() == "MissionsManager (MissionManager)")
			{
				dataMission = DataObjects[i];
				DataObjects.Remove(dataMission);
				DataObjects.Add(dataMission);
				i--;
				numDataObjects--;
			}
		}
	}

	/// <summary>
	/// Loads objects in list order using the count taken before the loop. It then sets hasLoaded
	/// and raises OnAllDataLoaded, which also happens after each cloud download.
	/// </summary>
	public static void LoadData()
	{
		Debug.Log ("[DataManager] Loading Data");
		int numDataObjects = DataObjects.Count;
		for(var i=0; i<numDataObjects; i++)
		{
			DataObjects[i].LoadData();
		}
		hasLoaded = true;

		if(OnAllDataLoaded != null)
		{
			OnAllDataLoaded();
		}
	}

	/// <summary>
	/// Records 1 in LAST_SESSION_WAS_ONLINE only when PlayFab is logged in and InternetChecker
	/// reports a connection, otherwise 0. Each data object then saves, and PlayerPrefs.Save writes
	/// everything to disk.
	/// </summary>
	public static void SaveLocalPrefs()
	{
		if(PlayFabClientAPI.IsClientLoggedIn() && InternetChecker.IsConnected(false))
		{
			Debug.Log ("[DataManager] Player is logged in");
			Debug.Log ("[DataManager] Starting cloud save");
			PlayerPrefs.SetInt (GlobalConstants.LAST_SESSION_WAS_ONLINE, 1);
		}
		else
		{
			if(!PlayFabClientAPI.IsClientLoggedIn())
			{
				Debug.Log ("[DataManager] Player is NOT logged in");
			}
			
			PlayerPrefs.SetInt (GlobalConstants.LAST_SESSION_WAS_ONLINE, 0);
		}
	
		int numDataObjects = DataObjects.Count;
		for(var i=0; i<numDataObjects; i++)
		{
			DataObjects[i].SaveData();
		}

		PlayerPrefs.Save();
	}

	/// <summary>
	/// Same scheme as SortData: GameController goes to the front, and Captain goes to the back and
	/// leaves the loop range.
	/// </summary>
	private static void SortResetObjects()
	{
		var numReseteables = ReseteableObjects.Count;
		Debug.Log ("[DataManager] Sorting data to reset");
		
		IReseteable objectsGamecontroller;
		IReseteable objectsCaptain;
		
		for(var i=0; i<numReseteables; i++)
		{
			if(ReseteableObjects[i].ToString() == "GameController (GameController)")
			{
				objectsGamecontroller = ReseteableObjects[i];
				ReseteableObjects.Remove(objectsGamecontroller);
				ReseteableObjects.Insert(0, objectsGamecontroller);
			}
			
			if(ReseteableObjects[i].ToString() == "Captain (Captain)")
			{
				objectsCaptain = ReseteableObjects[i];
				ReseteableObjects.Remove(objectsCaptain);
				ReseteableObjects.Add(objectsCaptain);
				i--;
				numReseteables--;
			}
		}
	}

	/// <summary>
	/// Sorts again on every call, then resets each object in the resulting order.
	/// </summary>
	public static void ResetObjects()
	{
		SortResetObjects();

		int numReseteableObjects = ReseteableObjects.Count;
		for(var i=0; i<numReseteableObjects; i++)
		{
			ReseteableObjects[i].Reset();
		}
	}

	/// <summary>
	/// Unity calls this with true on pause and false on resume. Pausing after load saves the
	/// current time, then the prefs. On resume, CalculateGoldReward runs only if data has loaded
	/// and the flag is set; otherwise the flag is set back to true.
	/// </summary>
	private void OnApplicationPause(bool isPaused)
	{
		if(isPaused && hasLoaded)
		{
			isComingFromPause = true;
			GlobalMethods.SaveCurrentTime (GlobalMethods.GetCurrentTime ());
			SaveLocalPrefs ();
		}
		else
		{
			if(hasLoaded && shouldShowGoldScreen)
			{
				GameController.CalculateGoldReward();
			}
			else
			{
				shouldShowGoldScreen = true;
			}
		}
	}

	/// <summary>
	/// Saves the same way as a pause does, and does nothing before data has loaded.
	/// </summary>
	public static void ExitGameManually()
	{
		if(hasLoaded)
		{
			isComingFromPause = true;
			GlobalMethods.SaveCurrentTime(GlobalMethods.GetCurrentTime());
			SaveLocalPrefs();
		}
	}
}
