// Stand-in for the platform's in-app billing service (the Google Play billing client): no store and no payment here, so products have no details and every purchase flow ends unpaid; only a test's own SetPaid call pays one.
using System;
using System.Collections.Generic;

namespace Billing
{
	public enum PurchaseState
	{
		Unpaid,
		Paid
	}

	public class ProductDetails
	{
		public string ProductId;
		public decimal Price;
		public string FormattedPrice;
		public string CurrencyCode;
	}

	public class BillingPurchase
	{
		public string ProductId;
		public string OrderId;
		public PurchaseState State;
		public bool Consumed;

		public string OriginalJson
		{
			get { return string.Format("{{\"orderId\":\"{0}\",\"productId\":\"{1}\",\"purchaseState\":\"{2}\"}}", OrderId, ProductId, State == PurchaseState.Paid ? "paid" : "unpaid"); }
		}
	}

	public static class BillingClient
	{
		static readonly List<BillingPurchase> s_purchases = new List<BillingPurchase>();
		static int s_nextOrder;

		public static event Action<BillingPurchase> PurchasesUpdated;

		public static bool IsReady
		{
			get { return true; }
		}

		public static List<ProductDetails> QueryProductDetails(IEnumerable<string> productIds)
		{
			return new List<ProductDetails>();
		}

		public static BillingPurchase LaunchPurchaseFlow(string productId)
		{
			BillingPurchase purchase = new BillingPurchase() { ProductId = productId, OrderId = "GPA.stand-in." + (++s_nextOrder), State = PurchaseState.Unpaid };
			s_purchases.Add(purchase);
			PurchasesUpdated?.Invoke(purchase);
			return purchase;
		}

		public static List<BillingPurchase> QueryPurchases()
		{
			return s_purchases.FindAll(p => p.State == PurchaseState.Paid && !p.Consumed);
		}

		public static void Consume(string orderId)
		{
			BillingPurchase purchase = s_purchases.Find(p => p.OrderId == orderId && p.State == PurchaseState.Paid);
			if (purchase != null)
			{
				purchase.Consumed = true;
			}
		}

		/// <summary>
		/// For tests only: pays an unpaid purchase, as a pending payment completing later would.
		/// </summary>
		public static void SetPaid(string orderId)
		{
			BillingPurchase purchase = s_purchases.Find(p => p.OrderId == orderId && p.State == PurchaseState.Unpaid);
			if (purchase != null)
			{
				purchase.State = PurchaseState.Paid;
				PurchasesUpdated?.Invoke(purchase);
			}
		}

		public static void Reset()
		{
			s_purchases.Clear();
		}
	}
}
