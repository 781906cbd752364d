/*
 * Runs the store as a singleton. Awake makes an empty catalogue, listens to BillingClient and
 * starts Initialise. Initialise loads the catalogue file from streaming assets, asks the platform
 * for the details of every platform id, stores the pricing and then sets StoreReady. Purchases go
 * out through LaunchPurchaseFlow and come back through OnPurchasesUpdated as success or failure
 * events, and EnableSale and DisableSale put sales on products.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Billing;
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.Store
{
	/// <summary>
	/// The game's store over the platform billing: loads the catalogue, prices it, buys products and reports
	/// each purchase as it is paid, failed or finished. A paid purchase stays with the platform until
	/// FinishTransaction, so one that was never claimed comes back on RestorePurchases.
	/// </summary>
	public class StoreManager : Singleton<StoreManager>
	{
		public const string CatalogueFile = "ProductCatalogue.json";

		/// <summary>
		/// Each event starts with an empty handler, so raising it with no subscribers does not
		/// throw.
		/// </summary>
		public static event Action<Transaction> PurchaseSucceeded = delegate { };
		public static event Action<string> PurchaseFailed = delegate { };
		public static event Action<Transaction> PurchaseFinished = delegate { };

		private readonly List<SaleInformation> m_sales = new List<SaleInformation>();

		public ProductCatalogue Catalogue { get; private set; }
		public bool StoreReady { get; private set; }

		private void Awake()
		{
			Catalogue = new ProductCatalogue();
			BillingClient.PurchasesUpdated += OnPurchasesUpdated;
			StartCoroutine(Initialise());
		}

		private void OnDestroy()
		{
			BillingClient.PurchasesUpdated -= OnPurchasesUpdated;
		}

		private IEnumerator Initialise()
		{
			// Yielding the download's enumerator makes this coroutine wait until the file is read
			// and loaded.
			yield return new ProductCatalogueDownloader(Catalogue, Path.Combine(Application.streamingAssetsPath, CatalogueFile)).Download();

			if (Catalogue.Products != null)
			{
				List<string> platformIds = new List<string>();
				// Both the default and every sale platform id are queried, so a sale's price is
				// known before the sale is enabled.
				Catalogue.Products.ForEach(p => platformIds.Add(p.DefaultPurchaseInformation.PlatformIdentifier));
				Catalogue.Products.ForEach(p => platformIds.AddRange(new List<PurchaseInformation>(p.SalePurchaseInformation.Values).ConvertAll(i => i.PlatformIdentifier)));
				foreach (ProductDetails details in BillingClient.QueryProductDetails(platformIds))
				{
					StoreProduct product = Catalogue.FindByPlatformIdentifier(details.ProductId);
					PurchaseInformation information = product.DefaultPurchaseInformation.PlatformIdentifier == details.ProductId ? product.DefaultPurchaseInformation : new List<PurchaseInformation>(product.SalePurchaseInformation.Values).Find(i => i.PlatformIdentifier == details.ProductId);
					information.Pricing = new PlatformPricing(details.Price, details.FormattedPrice, details.CurrencyCode);
				}
			}

			// Set after the pricing step, even when the catalogue did not load.
			StoreReady = BillingClient.IsReady;
		}

		/// <summary>
		/// False when the purchase cannot be started; otherwise one of the purchase events follows.
		/// </summary>
		public bool PurchaseProduct(StoreProduct product)
		{
			if (!StoreReady || product == null || product.PurchaseInformation == null)
			{
				return false;
			}

			// While a sale with its own platform purchase is on, this is the sale's platform id.
			BillingClient.LaunchPurchaseFlow(product.PurchaseInformation.PlatformIdentifier);
			return true;
		}

		public void FinishTransaction(Transaction transaction)
		{
			BillingClient.Consume(transaction.TransactionId);
			PurchaseFinished(transaction);
		}

		public void RestorePurchases()
		{
			foreach (BillingPurchase purchase in BillingClient.QueryPurchases())
			{
				// Every purchase the platform still holds goes through the same handler, so an
				// unfinished paid one raises PurchaseSucceeded again.
				OnPurchasesUpdated(purchase);
			}
		}

		public void EnableSale(SaleInformation sale)
		{
			m_sales.Add(sale);
			ApplySales();
		}

		public void DisableSale(SaleInformation sale)
		{
			m_sales.Remove(sale);
			ApplySales();
		}

		/// <summary>
		/// Each product gets the highest priority sale that names it.
		/// </summary>
		private void ApplySales()
		{
			if (Catalogue.Products == null)
			{
				return;
			}

			foreach (StoreProduct product in Catalogue.Products)
			{
				SaleInformation best = null;
				foreach (SaleInformation sale in m_sales)
				{
					// The strict greater-than keeps the earlier enabled sale on a tie. With sale A
					// at priority 1 and sale B at 2, both naming "gems", gems gets B; a product
					// named by no sale gets null. Expiry is checked by StoreProduct.Sale, not
					// here.
					if (sale.ProductsIdentifiers.Contains(product.Identifier) && (best == null || sale.Priority > best.Priority))
					{
						best = sale;
					}
				}
				product.Sale = best;
			}
		}

		private void OnPurchasesUpdated(BillingPurchase purchase)
		{
			if (purchase.State != PurchaseState.Paid)
			{
				PurchaseFailed("Purchase not paid: " + purchase.ProductId);
				return;
			}

			// Product is null when the platform id is not in the catalogue.
			PurchaseSucceeded(new Transaction() { TransactionId = purchase.OrderId, Receipt = purchase.OriginalJson, Product = Catalogue.FindByPlatformIdentifier(purchase.ProductId) });
		}
	}
}
