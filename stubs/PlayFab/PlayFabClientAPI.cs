// Stand-in for the PlayFab client SDK (game's server): title data and catalog from PlayFab/TitleData.json, players kept in players.json under PLAYFAB_DATA_PATH; answers arrive on the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using PlayFab.ClientModels;
using UnityEngine;
using static PlayFab.PlayFabErrorCode;

namespace PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId;
	}

	/// <summary>
	/// Only these twelve codes exist here, numbered from 0 in this order; PlayFab's enum is much
	/// larger with fixed numbers, such as 1000 for InvalidParams, so cast numbers don't match.
	/// </summary>
	public enum PlayFabErrorCode
	{
		ServiceUnavailable, NotAuthenticated, InvalidParams, InvalidTitleId, AccountNotFound, LinkedAccountAlreadyClaimed,
		ItemNotFound, WrongPrice, InsufficientFunds, NoRemainingUses, InvalidReceipt, ReceiptAlreadyUsed
	}

	public class PlayFabError
	{
		public PlayFabErrorCode Error;
		public string ErrorMessage;
		public Dictionary<string, List<string>> ErrorDetails;

		public override string ToString()
		{
			string details = ErrorDetails == null ? string.Empty : " " + string.Join("; ", ErrorDetails.Select(d => d.Key + ": " + string.Join(" ", d.Value)));
			return $"PlayFabError {Error}: {ErrorMessage}{details}";
		}
	}

	public static class PlayFabClientAPI
	{
		public static string AuthKey;

		class Title
		{
			public Dictionary<string, string> TitleData { get; set; }
			public Dictionary<string, int> StartingVirtualCurrency { get; set; }
			public string CatalogVersion { get; set; }
			public List<CatalogItem> Catalog { get; set; }
		}

		class Player
		{
			public string Id;
			/// <summary>Login keys by kind: AndroidDeviceId, Google, Facebook.</summary>
			public Dictionary<string, string> Links = new Dictionary<string, string>();
			public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
			public List<ItemInstance> Inventory = new List<ItemInstance>();
			public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
			public List<string> UsedOrderIds = new List<string>();
		}

		class Refusal : Exception
		{
			public PlayFabError Error;
		}

		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, ReadCommentHandling = JsonCommentHandling.Skip };

		static string session;
		static Title title;
		static List<Player> players;
		static Player me;

		public static bool IsClientLoggedIn() => session != null;

		public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Send(request, true, request?.TitleId, () => Login("AndroidDeviceId", request.AndroidDeviceId, request.CreateAccount), resultCallback, errorCallback);

		/// <summary>
		/// The auth code itself is kept as the account key, whereas PlayFab exchanges it with
		/// Google for the user; a fresh code for the same user is not recognized and, with
		/// CreateAccount, makes a new player.
		/// </summary>
		public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Send(request, true, request?.TitleId, () => Login("Google", request.ServerAuthCode, request.CreateAccount), resultCallback, errorCallback);

		public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Ask(request, () =>
			{
				if (string.IsNullOrEmpty(request.AccessToken))
					throw Invalid("AccessToken");
				// The token string itself is the link key; PlayFab checks the token with Facebook
				// and links the Facebook user, so here a new token for the same user counts as
				// another account.
				Player holder = Linked("Facebook", request.AccessToken);
				if (holder != null && holder != me)
					throw Refuse(LinkedAccountAlreadyClaimed, "Another player holds this Facebook account");
				me.Links["Facebook"] = request.AccessToken;
				return new LinkFacebookAccountResult();
			}, resultCallback, errorCallback);

		public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Ask(request, () => new GetTimeResult { Time = DateTime.SpecifyKind(Now, DateTimeKind.Unspecified) }, resultCallback, errorCallback);

		public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Ask(request, () => new GetUserInventoryResult { Inventory = me.Inventory, VirtualCurrency = me.VirtualCurrency }, resultCallback, errorCallback);

		public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Ask(request, () =>
			{
				// Allowed for any signed-in client here; PlayFab refuses client currency grants
				// unless the title's settings permit them.
				if (request.VirtualCurrency == null || !title.StartingVirtualCurrency.ContainsKey(request.VirtualCurrency))
					throw Invalid("VirtualCurrency");
				if (request.Amount < 0)
					throw Invalid("Amount");
				me.VirtualCurrency[request.VirtualCurrency] = Balance(request.VirtualCurrency) + request.Amount;
				return new ModifyUserVirtualCurrencyResult { BalanceChange = request.Amount };
			}, resultCallback, errorCallback);

		/// <summary>
		/// Keys is ignored and all title data is returned, whereas PlayFab returns only the keys
		/// asked for.
		/// </summary>
		public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Ask(request, () => new GetTitleDataResult { Data = title.TitleData }, resultCallback, errorCallback);

		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Ask(request, () =>
			{
				if (request.Data == null)
					throw Invalid("Data");
				foreach (KeyValuePair<string, string> pair in request.Data)
				{
					if (pair.Value == null)
						me.Data.Remove(pair.Key);
					else
						me.Data[pair.Key] = new UserDataRecord { Value = pair.Value };
				}
				return new UpdateUserDataResult();
			}, resultCallback, errorCallback);

		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Ask(request, () =>
			{
				// Keys is ignored and another player's data comes back whole; PlayFab filters by
				// Keys and shows other players only public data.
				Player player = request.PlayFabId == null ? me : players.Find(p => p.Id == request.PlayFabId);
				if (player == null)
					throw Refuse(AccountNotFound, "User not found");
				return new GetUserDataResult { Data = player.Data };
			}, resultCallback, errorCallback);

		public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Ask(request, () => new GetCatalogItemsResult { Catalog = title.Catalog }, resultCallback, errorCallback);

		public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Ask(request, () =>
			{
				CatalogItem item = title.Catalog.Find(i => i.ItemId == request.ItemId);
				if (item == null)
					throw Refuse(ItemNotFound, $"No item {request.ItemId}");
				uint price = 0;
				if (request.VirtualCurrency == null || item.VirtualCurrencyPrices == null || !item.VirtualCurrencyPrices.TryGetValue(request.VirtualCurrency, out price) || price != request.Price)
					throw Refuse(WrongPrice, $"{item.ItemId} does not cost {request.Price} {request.VirtualCurrency}");
				if (Balance(request.VirtualCurrency) < price)
					throw Refuse(InsufficientFunds, $"Not enough {request.VirtualCurrency}");
				me.VirtualCurrency[request.VirtualCurrency] = Balance(request.VirtualCurrency) - (int)price;
				return new PurchaseItemResult { Items = new List<ItemInstance> { Grant(item) } };
			}, resultCallback, errorCallback);

		public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Ask(request, () =>
			{
				if (request.ConsumeCount <= 0)
					throw Invalid("ConsumeCount");
				ItemInstance instance = me.Inventory.Find(i => i.ItemInstanceId == request.ItemInstanceId);
				if (instance == null)
					throw Refuse(ItemNotFound, $"No item instance {request.ItemInstanceId}");
				if (instance.RemainingUses == null || instance.RemainingUses < request.ConsumeCount)
					throw Refuse(NoRemainingUses, "Not enough uses left");
				instance.RemainingUses -= request.ConsumeCount;
				if (instance.RemainingUses == 0)
					me.Inventory.Remove(instance);
				return new ConsumeItemResult { ItemInstanceId = instance.ItemInstanceId };
			}, resultCallback, errorCallback);

		/// <summary>
		/// Only checks that the receipt has productId and orderId and that some signature is given;
		/// PlayFab verifies the signature with the title's Google key. CurrencyCode and
		/// PurchasePrice are ignored.
		/// </summary>
		public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback)
			=> Ask(request, () =>
			{
				string product = null, order = null;
				try
				{
					using JsonDocument receipt = JsonDocument.Parse(request.ReceiptJson);
					product = receipt.RootElement.GetProperty("productId").GetString();
					order = receipt.RootElement.GetProperty("orderId").GetString();
				}
				catch (Exception) { }
				if (string.IsNullOrEmpty(product) || string.IsNullOrEmpty(order) || string.IsNullOrEmpty(request.Signature))
					throw Refuse(InvalidReceipt, "Receipt or signature not valid");
				CatalogItem item = title.Catalog.Find(i => i.ItemId == product);
				if (item == null)
					throw Refuse(InvalidReceipt, $"Unknown product {product}");
				if (players.Any(p => p.UsedOrderIds.Contains(order)))
					throw Refuse(ReceiptAlreadyUsed, "Receipt already used");
				me.UsedOrderIds.Add(order);
				Grant(item);
				return new ValidateGooglePlayPurchaseResult();
			}, resultCallback, errorCallback);

		static void Ask<T>(object request, Func<T> handle, Action<T> resultCallback, Action<PlayFabError> errorCallback) => Send(request, false, null, handle, resultCallback, errorCallback);

		/// <summary>Checks the call's common errors, then runs it against the stored players and hands the answer to the next frame.</summary>
		static void Send<T>(object request, bool login, string requestTitleId, Func<T> handle, Action<T> resultCallback, Action<PlayFabError> errorCallback)
		{
			bool offline = Application.internetReachability == NetworkReachability.NotReachable;
			EngineHost.Engine.Later(() =>
			{
				T result = default;
				PlayFabError error = null;
				// Only a Refusal reaches errorCallback; any other exception, such as a missing or
				// malformed JSON file or a null request field, leaves this lambda and neither
				// callback runs.
				try
				{
					if (offline)
						throw Refuse(ServiceUnavailable, "Cannot reach the server");
					if (string.IsNullOrEmpty(PlayFabSettings.TitleId) && (!login || string.IsNullOrEmpty(requestTitleId)))
						throw Refuse(InvalidTitleId, "A title id is required");
					Load();
					me = players.Find(p => p.Id == session);
					if (!login && me == null)
						throw Refuse(NotAuthenticated, "Must be logged in to call this method");
					if (request == null)
						throw Invalid("request");
					result = handle();
					File.WriteAllText(PlayersFile, JsonSerializer.Serialize(players, options));
				}
				catch (Refusal refusal)
				{
					error = refusal.Error;
				}
				if (error != null)
					errorCallback?.Invoke(error);
				else
					resultCallback?.Invoke(result);
			});
		}

		static LoginResult Login(string kind, string key, bool? createAccount)
		{
			if (string.IsNullOrEmpty(key))
				throw Invalid(kind);
			Player player = Linked(kind, key);
			if (player == null)
			{
				if (createAccount != true)
					throw Refuse(AccountNotFound, "User not found");
				player = new Player { Id = NewId(), VirtualCurrency = new Dictionary<string, int>(title.StartingVirtualCurrency) };
				player.Links[kind] = key;
				players.Add(player);
			}
			session = player.Id;
			AuthKey = player.Id + "-" + NewId();
			return new LoginResult { PlayFabId = player.Id, SessionTicket = AuthKey };
		}

		static ItemInstance Grant(CatalogItem item)
		{
			ItemInstance instance = new ItemInstance { ItemId = item.ItemId, ItemInstanceId = NewId(), ItemClass = item.ItemClass, PurchaseDate = Now, RemainingUses = (int?)item.Consumable?.UsageCount };
			me.Inventory.Add(instance);
			if (item.Bundle?.BundledVirtualCurrencies != null)
				foreach (KeyValuePair<string, uint> pair in item.Bundle.BundledVirtualCurrencies)
					me.VirtualCurrency[pair.Key] = Balance(pair.Key) + (int)pair.Value;
			return instance;
		}

		static Player Linked(string kind, string key) => players.Find(p => p.Links.TryGetValue(kind, out string linked) && linked == key);

		static int Balance(string currency) => me.VirtualCurrency.TryGetValue(currency, out int balance) ? balance : 0;

		static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(8));

		/// <summary>The server's clock: UTC now, moved by PLAYFAB_TIME_SHIFT_HOURS.</summary>
		static DateTime Now => DateTime.UtcNow.AddHours(double.TryParse(Environment.GetEnvironmentVariable("PLAYFAB_TIME_SHIFT_HOURS"), NumberStyles.Float, CultureInfo.InvariantCulture, out double hours) ? hours : 0);

		static string PlayersFile
		{
			get
			{
				string folder = Environment.GetEnvironmentVariable("PLAYFAB_DATA_PATH");
				if (string.IsNullOrEmpty(folder))
					folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PlayFabServer");
				Directory.CreateDirectory(folder);
				return Path.Combine(folder, "players.json");
			}
		}

		static void Load()
		{
			title = JsonSerializer.Deserialize<Title>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFab", "TitleData.json")), options);
			foreach (CatalogItem item in title.Catalog)
				item.CatalogVersion = title.CatalogVersion;
			players = File.Exists(PlayersFile) ? JsonSerializer.Deserialize<List<Player>>(File.ReadAllText(PlayersFile), options) : new List<Player>();
		}

		static Refusal Invalid(string field)
		{
			Refusal refusal = Refuse(InvalidParams, "Invalid input parameters");
			refusal.Error.ErrorDetails = new Dictionary<string, List<string>> { [field] = new List<string> { field + " is missing or not valid" } };
			return refusal;
		}

		static Refusal Refuse(PlayFabErrorCode code, string message) => new Refusal { Error = new PlayFabError { Error = code, ErrorMessage = message } };
	}
}
