// Stand-in for the VoxelBusters native plugin's billing service (app store): products from VoxelBusters/BillingSettings.json; purchases are answered unpaid on the next frame.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public enum eBillingTransactionState { PURCHASED, FAILED }

	public enum eBillingTransactionVerificationState { NOT_CHECKED, SUCCESS, FAILED }

	public class BillingProduct
	{
		public string ProductIdentifier;
		public string LocalizedPrice;
		public decimal Price;
		public string CurrencyCode;
	}

	public class BillingTransaction
	{
		public eBillingTransactionState TransactionState;
		public eBillingTransactionVerificationState VerificationState;
		public string RawPurchaseData;
		public string TransactionReceipt;
		public string Error;
	}

	public class BillingSettings
	{
		public BillingProduct[] Products;
	}

	public static class NPSettings
	{
		static BillingSettings billing;

		public static BillingSettings Billing => billing ??= JsonSerializer.Deserialize<BillingSettings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "VoxelBusters", "BillingSettings.json")), new JsonSerializerOptions { IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip });
	}

	public static class NPBinding
	{
		public static readonly Billing Billing = new Billing();
	}

	public class Billing
	{
		public delegate void RequestForBillingProductsCompletion(BillingProduct[] products, string error);
		public delegate void ProductPurchaseCompletion(BillingTransaction transaction);

		public static event RequestForBillingProductsCompletion DidFinishRequestForBillingProductsEvent;
		public static event ProductPurchaseCompletion DidFinishProductPurchaseEvent;

		static bool payNext;

		internal Billing() { }

		/// <summary>Only a test calls this: the next purchase goes through as paid.</summary>
		public static void PayNextPurchase() => payNext = true;

		public void RequestForBillingProducts(BillingProduct[] products)
		{
			bool offline = Application.internetReachability == NetworkReachability.NotReachable;
			EngineHost.Engine.Later(() =>
			{
				if (offline)
				{
					DidFinishRequestForBillingProductsEvent?.Invoke(null, "Cannot reach the store");
					return;
				}
				BillingProduct[] known = (products ?? new BillingProduct[0])
					.Select(p => Find(p?.ProductIdentifier))
					.Where(p => p != null)
					.Select(p => new BillingProduct { ProductIdentifier = p.ProductIdentifier, LocalizedPrice = p.LocalizedPrice, Price = p.Price, CurrencyCode = p.CurrencyCode })
					.ToArray();
				DidFinishRequestForBillingProductsEvent?.Invoke(known, null);
			});
		}

		/// <summary>
		/// Unlike the plugin, which asks the platform's app store, this stub decides on the spot.
		/// Being offline, an unknown id, or no PayNextPurchase call beforehand gives a FAILED
		/// transaction with an error text. A paid purchase gets a made-up order id, and its receipt
		/// is the Base64 SHA-256 hash of its own purchase data.
		/// </summary>
		public void BuyProduct(string productId)
		{
			bool offline = Application.internetReachability == NetworkReachability.NotReachable;
			BillingTransaction transaction = new BillingTransaction { TransactionState = eBillingTransactionState.FAILED, VerificationState = eBillingTransactionVerificationState.NOT_CHECKED };
			if (offline)
				transaction.Error = "Cannot reach the store";
			else if (Find(productId) == null)
				transaction.Error = $"Unknown product {productId}";
			else if (!payNext)
				transaction.Error = "The payment was not made";
			else
			{
				payNext = false;
				transaction.TransactionState = eBillingTransactionState.PURCHASED;
				transaction.VerificationState = eBillingTransactionVerificationState.SUCCESS;
				transaction.RawPurchaseData = JsonSerializer.Serialize(new { productId, orderId = "GPA." + Guid.NewGuid().ToString("N"), purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
				transaction.TransactionReceipt = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(transaction.RawPurchaseData)));
			}
			EngineHost.Engine.Later(() => DidFinishProductPurchaseEvent?.Invoke(transaction));
		}

		static BillingProduct Find(string productId) => NPSettings.Billing.Products.FirstOrDefault(p => p.ProductIdentifier == productId);
	}
}
