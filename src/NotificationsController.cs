/*
 * Schedules and cancels push notifications through OneSignal for a full warehouse, a three-day
 * reminder and a gold-boost video. StartNotificationsController restores saved notification IDs,
 * deletes old ones over HTTP on later launches, then initialises OneSignal. When the IDs arrive,
 * the chain begins: the warehouse notification is posted first and its success callback posts the
 * three-day one. The gold-boost notification is posted each time the gold video event fires.
 * Returned notification IDs are kept in fields and written to PlayerPrefs by SaveData, so the next
 * launch can delete them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using System.Net;

public class NotificationsController : MonoBehaviour, IData {
	private const string appID = "YOUR_ONESIGNAL_APP_ID";

	[Header("OneSignal")]
	public string notificationsURL = "https://onesignal.com/api/v1/notifications/";
	
	/// <summary>
	/// Request bodies are reused on each post, and their keys are overwritten every time.
	/// </summary>
	private Dictionary < string, object > ntf_WarehouseFull = new Dictionary < string, object > ();
	private Dictionary< string, object > ntf_3Days = new Dictionary < string, object > ();
	private Dictionary< string, object > ntf_GoldBoost = new Dictionary < string, object > ();

	private int notifCount;
    
	/// <summary>
	/// Template IDs are sent as "template_id" and also serve as type tags for
	/// RemovePreviousNotification and HandleOpenedNotification.
	/// </summary>
	private const string ID_GOLD_BOOST = "a1c490b0-8488-11e5-ace7-a0369f2d9328";
	private const string ID_3_DAYS = "acedadd4-8486-11e5-a743-a0369f2d9328";
	private const string ID_WAREHOUSE_FULL = "030b1284-24e1-11e5-a39c-637f56aaad0b";

	/// <summary>
	/// An empty notification ID means nothing is scheduled for that kind.
	/// </summary>
	private string userID = string.Empty;
	private string notificationID_Warehouse = string.Empty;
	private string notificationID_3Days = string.Empty;
	private string notificationID_GoldBoost = string.Empty;

	/// <summary>
	/// True once the pending notification of that kind is known to be gone, which allows a new one
	/// to be posted.
	/// </summary>
	private bool wasNotifRemoved_3Days = false;
	private bool wasNotifRemoved_Warehouse = false;
	private bool wasNotifRemoved_Gold = false;

	/// <summary>
	/// Registers with DataManager so that SaveData is called with the other data objects.
	/// </summary>
	private void Awake() {
		DataManager.DataObjects.Add (this);
	}

	/// <summary>
	/// The certificate callback is added first, because the DELETE requests below go through
	/// WebRequest.
	/// </summary>
	public void StartNotificationsController(bool isDebug = false) {
		System.Net.ServicePointManager.ServerCertificateValidationCallback += Validator;

		notificationID_3Days = (PlayerPrefs.GetString("3days"));
		notificationID_Warehouse = (PlayerPrefs.GetString("warehouse"));
		notificationID_GoldBoost = (PlayerPrefs.GetString("goldboost"));

		// The first launch has no earlier notifications, so it only sets the marker; later
		// launches delete the saved warehouse and three-day notifications before new ones are
		// scheduled.
		if (PlayerPrefs.HasKey("firstTime")) {
			RemovePreviousNotification(notificationID_Warehouse, ID_WAREHOUSE_FULL);
			RemovePreviousNotification(notificationID_3Days, ID_3_DAYS);

		} else {
			PlayerPrefs.SetInt("firstTime", 1);
		}

		if (isDebug) {
			OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.DEBUG, OneSignal.LOG_LEVEL.DEBUG);
		}
		
		OneSignal.Init(appID, "YOUR_GOOGLE_PROJECT_NUMBER", HandleOpenedNotification);
		if(PlayerPrefs.HasKey(Global.GlobalConstants.NOTIFICATIONS)){
			// The stored int is read as a bool, so 0 unsubscribes and any other value subscribes;
			// with no stored value the player is subscribed.
			OneSignal.SetSubscription(Convert.ToBoolean(PlayerPrefs.GetInt(Global.GlobalConstants.NOTIFICATIONS)));
		}else{
			OneSignal.SetSubscription(true);
		}
		OneSignal.GetIdsAvailable(IdsAvailable);
	}

	/// <summary>
	/// The player ID is needed for include_player_ids, so scheduling only starts here.
	/// </summary>
	private void IdsAvailable(string _userID, string pushToken) {
		userID = _userID;
		GoldVideo.OnGoldVideoActiveEvent += SetGoldBoostNotification;
		SetWarehouseFullNotification();
	}
       
	private void RemovePreviousNotification(string id, string type) {
		try {
			string requestString = notificationsURL + id + "?app_id=" + appID;
			WebRequest request = WebRequest.Create(requestString);
			request.Method = "DELETE";
			// GetResponse blocks until the DELETE finishes, and it throws WebException on HTTP
			// error codes.
			HttpWebResponse response = (HttpWebResponse)request.GetResponse();
			if (response.StatusCode == HttpStatusCode.OK) {
				if (type == ID_3_DAYS) {
					wasNotifRemoved_3Days = true;
					notificationID_3Days = string.Empty;

				} else if (type == ID_WAREHOUSE_FULL) {
					wasNotifRemoved_Warehouse = true;
					notificationID_Warehouse = string.Empty;

				} else if (type == ID_GOLD_BOOST) {
					wasNotifRemoved_Gold = true;
					notificationID_GoldBoost = string.Empty;
				}

			} else {
				Debug.Log("Wasn't able to remove notification " + type + ": " + id);
			}
			response.Close();

		} catch (WebException exception) {

			// A protocol error also marks the notification as gone. For the warehouse, a stored ID
			// means the warehouse is filled to MAX_BOXES, as if the notification had come due.
			if (exception.Status == WebExceptionStatus.ProtocolError) {
				if (type == ID_3_DAYS) {
					wasNotifRemoved_3Days = true;
					notificationID_3Days = string.Empty;

				} else if (type == ID_WAREHOUSE_FULL) {
					if (notificationID_Warehouse !=  string.Empty) {						
						int warehouseSpaceToBeFilled = Warehouse.MAX_BOXES - Warehouse.currentBoxes;

						for (int i = 0; i < warehouseSpaceToBeFilled; i++) {
							Warehouse.AddBox();
						}
					}

					wasNotifRemoved_Warehouse = true;
					notificationID_Warehouse = string.Empty;

				} else if (type == ID_GOLD_BOOST) {
					wasNotifRemoved_Gold = true;
					notificationID_GoldBoost = string.Empty;

				}
			}
			Debug.Log("WEBERROR");
			Debug.Log("STATUS: " + exception.Status);
			Debug.Log("MESSAGE: " + exception.Message);
		}
	}

	/// <summary>
	/// The delay is one hour per missing box: MAX_BOXES 10 and currentBoxes 7 give send_after three
	/// hours from now, in UTC. A full warehouse skips straight to the three-day notification.
	/// </summary>
	private void SetWarehouseFullNotification() {
		int warehouseSpaceToBeFilled = Warehouse.MAX_BOXES - Warehouse.currentBoxes;

		if (warehouseSpaceToBeFilled > 0) {

			ntf_WarehouseFull ["include_player_ids"] = new List<string> () {
				userID
			};
			ntf_WarehouseFull ["template_id"] = ID_WAREHOUSE_FULL;
			ntf_WarehouseFull ["send_after"] = DateTime.Now.ToUniversalTime().AddHours(warehouseSpaceToBeFilled).ToString("U", System.Globalization.CultureInfo.InvariantCulture);


			// This reduces to: the old one was removed, or no ID is stored.
			if (wasNotifRemoved_Warehouse || (!wasNotifRemoved_Warehouse && notificationID_Warehouse == string.Empty)) {

                OneSignal.PostNotification(ntf_WarehouseFull, OnPostNotificationWarehouseSuccess, OnPostNotificationFailure);
            } else {
				// Reached when a warehouse notification is still pending, so only the three-day
				// one is attempted.
				Set3DayNotification();
			}
        } else {
			Set3DayNotification();
		}
	}

	private void Set3DayNotification() {
		ntf_3Days ["include_player_ids"] = new List<string> () {
			userID
		};
		ntf_3Days ["template_id"] = ID_3_DAYS;
		ntf_3Days ["send_after"] = DateTime.Now.ToUniversalTime().AddDays(3).ToString("U", System.Globalization.CultureInfo.InvariantCulture);


		// Posts only when no earlier three-day notification is still pending; otherwise nothing is
		// scheduled.
		if (wasNotifRemoved_3Days || (!wasNotifRemoved_3Days && notificationID_3Days == string.Empty)) {
			OneSignal.PostNotification(ntf_3Days, OnPostNotification3DaysSuccess, OnPostNotificationFailure);

		}
	}

	private void SetGoldBoostNotification() {
		ntf_GoldBoost ["include_player_ids"] = new List<string> () {
			userID
		};
		ntf_GoldBoost ["template_id"] = ID_GOLD_BOOST;
		// Set to fire when the video becomes available again, GetTimeLeftToEnableVideo seconds
		// from now.
		ntf_GoldBoost ["send_after"] = DateTime.Now.ToUniversalTime().AddSeconds(GoldVideo.GetTimeLeftToEnableVideo()).ToString("U", System.Globalization.CultureInfo.InvariantCulture);

		OneSignal.PostNotification(ntf_GoldBoost, OnPostNotificationGoldBonusSuccess, OnPostNotificationFailure);
	}

	private void OnPostNotificationFailure(Dictionary<string, object> response) {
		Debug.Log("Notification failed to post:\n" + OneSignalPush.MiniJSON.Json.Serialize(response));
	}

	private void OnPostNotificationWarehouseSuccess(Dictionary<string, object> response) {
		// Storing the ID lets the next launch delete it. Posting the three-day notification here
		// keeps the two posts in order; the failure callback only logs, so the chain stops there.
		notificationID_Warehouse = response ["id"] as string;
		Set3DayNotification();
	}

	private void OnPostNotification3DaysSuccess(Dictionary<string, object> response) {
		notificationID_3Days = response ["id"] as string;
	}

	private void OnPostNotificationGoldBonusSuccess(Dictionary<string, object> response) {
		notificationID_GoldBoost = response ["id"] as string;
	}

	/// <summary>
	/// The opened notification's template_id tells its kind.
	/// </summary>
	private void HandleOpenedNotification(string message, Dictionary<string, object> additionalData, bool isActive) {
		if (additionalData != null) {
			if (additionalData.ContainsKey("template_id")) {
				string type = additionalData["template_id"].ToString();
				switch (type) {
				case ID_WAREHOUSE_FULL:
					// The boxes are added once the warehouse raises its ready event, not
					// immediately.
					Warehouse.OnWarehouseReadyEvent += AddBoxesToWarehouse;
					wasNotifRemoved_Warehouse = true;
					break;
				case ID_GOLD_BOOST:
					wasNotifRemoved_Gold = true;
					break;
				case ID_3_DAYS:
					break;
				}
			}
		}
	}

	/// <summary>
	/// Accepts a server certificate only when SSL reports no policy errors.
	/// </summary>
	private bool Validator (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {
		return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
	}

	/// <summary>
	/// Unsubscribes first so the fill runs once per opened notification, then adds boxes up to
	/// MAX_BOXES.
	/// </summary>
	private void AddBoxesToWarehouse() {
		Warehouse.OnWarehouseReadyEvent -= AddBoxesToWarehouse;

		int warehouseSpaceToBeFilled = Warehouse.MAX_BOXES - Warehouse.currentBoxes;
		for (int i = 0; i < warehouseSpaceToBeFilled; i++) {
			Warehouse.AddBox();
		}
	}

	/// <summary>
	/// The keys match the ones read in StartNotificationsController, and an empty string is saved
	/// when nothing is pending.
	/// </summary>
	public void SaveData() {
		PlayerPrefs.SetString("3days", notificationID_3Days);
		PlayerPrefs.SetString("warehouse", notificationID_Warehouse);
		PlayerPrefs.SetString("goldboost", notificationID_GoldBoost);
	}

	public void LoadData() {

	}
}
