// Stand-in for the PlayFab client SDK's request and result models (PlayFab.ClientModels).
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class LoginWithAndroidDeviceIDRequest { public string TitleId; public string AndroidDeviceId; public bool? CreateAccount; }

	public class LoginWithGoogleAccountRequest { public string TitleId; public string ServerAuthCode; public bool? CreateAccount; }

	/// <summary>
	/// PlayFab's LoginResult also has fields such as NewlyCreated and EntityToken, which are absent
	/// here.
	/// </summary>
	public class LoginResult { public string PlayFabId; public string SessionTicket; }

	public class LinkFacebookAccountRequest { public string AccessToken; }

	public class LinkFacebookAccountResult { }

	public class GetTimeRequest { }

	public class GetTimeResult { public DateTime Time; }

	public class GetUserInventoryRequest { }

	public class GetUserInventoryResult { public List<ItemInstance> Inventory; public Dictionary<string, int> VirtualCurrency; }

	public class AddUserVirtualCurrencyRequest { public string VirtualCurrency; public int Amount; }

	public class ModifyUserVirtualCurrencyResult { public int BalanceChange; }

	public class GetTitleDataRequest { public List<string> Keys; }

	public class GetTitleDataResult { public Dictionary<string, string> Data; }

	public class UpdateUserDataRequest { public Dictionary<string, string> Data; }

	public class UpdateUserDataResult { }

	public class GetUserDataRequest { public string PlayFabId; public List<string> Keys; }

	public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }

	public class UserDataRecord { public string Value; }

	public class GetCatalogItemsRequest { }

	public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }

	public class PurchaseItemRequest { public string CatalogVersion; public string ItemId; public string VirtualCurrency; public int Price; }

	public class PurchaseItemResult { public List<ItemInstance> Items; }

	public class ConsumeItemRequest { public string ItemInstanceId; public int ConsumeCount; }

	public class ConsumeItemResult { public string ItemInstanceId; }

	public class ValidateGooglePlayPurchaseRequest { public string ReceiptJson; public string Signature; public string CurrencyCode; public uint? PurchasePrice; }

	public class ValidateGooglePlayPurchaseResult { }

	public class ValidateIOSReceiptResult { }

	/// <summary>
	/// PlayFab's ItemInstance also carries fields such as CustomData and Expiration, absent here.
	/// </summary>
	public class ItemInstance
	{
		public string ItemId;
		public string ItemInstanceId;
		public string ItemClass;
		public DateTime? PurchaseDate;
		/// <summary>Uses left on a consumable; null for a durable item.</summary>
		public int? RemainingUses;
	}

	public class CatalogItem
	{
		public string ItemId;
		public string ItemClass;
		public string CatalogVersion;
		public Dictionary<string, uint> VirtualCurrencyPrices;
		public CatalogItemBundleInfo Bundle;
		public CatalogItemConsumableInfo Consumable;
	}

	public class CatalogItemBundleInfo { public Dictionary<string, uint> BundledVirtualCurrencies; }

	public class CatalogItemConsumableInfo { public uint? UsageCount; }
}
