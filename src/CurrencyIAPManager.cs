/*
 * Fills the currency store's UI slots with catalogue products found by name ("obsidian_01",
 * "obsidian_02", …) and runs a single "shadow deal", a one-product sale registered with
 * StoreManager and shown in its own UI product. LoadShadowDealProduct restores the deal from the
 * identifier saved in PlayerState, or falls back to "obsidian_01". LoadBasicCurrencyProducts then
 * fills the basic slots and skips whatever the shadow UI shows, so it relies on the shadow product
 * already being set. After the deal product is bought, CheckForShadowDealPurchase moves the deal
 * to the next numbered product, or marks deals finished, and refills the slots. m_shadowDealInfo
 * holds the live sale so it can be disabled before another is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using MelriLor.Store;
using MelriLor.Core;
using MelriLor;

public class CurrencyIAPManager : SceneSingleton<CurrencyIAPManager>
{
	#region Non-serialized variables
	/// <summary>
	/// Counts all missed names in a scan, not consecutive ones, because the counters are never
	/// reset on a hit.
	/// </summary>
	private const int MaxTries = 3;
	private const string CurrencyNameKey = "obsidian_0";
	#endregion // Non-serialized variables

	#region Serialized variables
	[SerializeField]
	private List<UIStoreProduct> m_basicCurrencyProducts;
	[SerializeField]
	private UIShadowDealProduct m_shadowDealProduct;
	#endregion // Serialized variables

	/// <summary>
	/// The sale currently registered with StoreManager for the shadow deal; null when none is
	/// active.
	/// </summary>
	private SaleInformation m_shadowDealInfo;

	#region Properties
	public bool ShadowDealAvailable
	{
		get
		{
			return m_shadowDealProduct == null ? false : m_shadowDealProduct.ProductAvailable;
		}
	}
	#endregion//Properties

	public void RefreshUI()
	{
		if (m_basicCurrencyProducts != null)
		{
			m_basicCurrencyProducts.ForEach((x) => { x.Refresh(); });
		}

		if (m_shadowDealProduct != null)
		{
			m_shadowDealProduct.Refresh();
		}
	}

	public void PrioritiseShadowDeal(bool priority)
	{
        if (m_shadowDealProduct != null)
        {
            m_shadowDealProduct.PrioritiseButton = priority;
        }
    }

	/// <summary>
	/// Unless the player has finished all deals, looks up the saved deal by identifier. An empty or
	/// unknown identifier falls back to "obsidian_01". The saved identifier is rewritten with the
	/// product found.
	/// </summary>
	public void LoadShadowDealProduct()
	{
		PlayerStateStore storeState = Singleton<PlayerState>.Instance.Store;
		if (!storeState.FinishedShadowDeals)
		{
			if (string.IsNullOrEmpty(storeState.CurrentShadowDeal))
			{
				ResetShadowDealToLowestPriced();
			}
			else
			{
				StoreProduct storeProduct = null;
				if (TryGetProduct(storeState.CurrentShadowDeal, out storeProduct))
				{
					EnableShadowDeal(storeProduct.Identifier);
					if (m_shadowDealProduct != null)
					{
						m_shadowDealProduct.SetProduct(storeProduct, true);
					}
					storeState.SetShadowDeal(storeProduct.Identifier);
				}
				else
				{
					ResetShadowDealToLowestPriced();
				}
			}
			m_shadowDealProduct.Refresh();
		}
		else
		{
			DisableShadowDeal();
		}
	}

	private void ResetShadowDealToLowestPriced()
	{
		StoreProduct storeProduct = null;
		// If no product has this name, no sale is enabled and the saved deal is left unchanged.
		string lowestPricedCurrency = "obsidian_01";
		if (TryGetProductByName(lowestPricedCurrency, out storeProduct))
		{
			EnableShadowDeal(storeProduct.Identifier);
			if (m_shadowDealProduct != null)
			{
				m_shadowDealProduct.SetProduct(storeProduct, true);
			}
			Singleton<PlayerState>.Instance.Store.SetShadowDeal(storeProduct.Identifier);
		}
	}

	/// <summary>
	/// Returns early, without renewing the one-day expiry, when the live sale already lists
	/// productId. Otherwise it replaces the old sale with a new priority-1 sale that expires one
	/// UTC day from now.
	/// </summary>
	private void EnableShadowDeal(string productId)
	{
		if (m_shadowDealInfo != null)
		{
			bool isCurrentProduct = m_shadowDealInfo.ProductsIdentifiers.Exists(x => x == productId);
			if (isCurrentProduct)
			{
				return;
			}

			// DisableShadowDeal also resets the shadow UI product, so callers set the UI product
			// only after this call.
			DisableShadowDeal();
			m_shadowDealInfo = null;
		}

		m_shadowDealInfo = new SaleInformation();
		m_shadowDealInfo.Name = "shadow_deal";
		m_shadowDealInfo.Priority = 1;
		m_shadowDealInfo.Expires = DateTime.UtcNow.AddDays(1);
		m_shadowDealInfo.ProductsIdentifiers.Add(productId);

		Singleton<StoreManager>.Instance.EnableSale(m_shadowDealInfo);
	}

	private void DisableShadowDeal()
	{
		if (m_shadowDealInfo != null)
		{
			Singleton<StoreManager>.Instance.DisableSale(m_shadowDealInfo);
			m_shadowDealInfo = null;
		}
		m_shadowDealProduct.Reset();
	}

	public void LoadBasicCurrencyProducts()
	{
		var storeState = Singleton<PlayerState>.Instance.Store;

		int triesCounter = 0;
		int currencyNameIndex = 1;
		int uiIndex = 0;
		bool proceedWithBasicCurrency = true;

		while (proceedWithBasicCurrency)
		{
			// Index 10 formats as "obsidian_010", not "obsidian_10".
			string currencyName = string.Format("obsidian_0{0}", currencyNameIndex++);

			StoreProduct storeProduct = null;
			if (TryGetProductByName(currencyName, out storeProduct))
			{
				if (MatchesShadowDeal(storeProduct))
				{
					// A skipped product does not use up a UI slot index.
					continue;
				}
				// Example with 3 slots and the deal on obsidian_01: 01 is skipped and 02–04 fill
				// slots 0–2. Then 05 reaches SetProduct with index 3, finds the shadow UI already
				// filled and returns false, ending the loop.
				proceedWithBasicCurrency = SetProduct(storeProduct, uiIndex++, storeState.FinishedShadowDeals);
			}
			else
			{
				triesCounter++;
				if (triesCounter >= MaxTries)
				{
					proceedWithBasicCurrency = false;
				}
			}
		}
	}

	/// <summary>
	/// Returns whether scanning should go on. A product within the slot range is placed and gives
	/// true. Past the range, an empty shadow UI takes the product, prioritised unless deals are
	/// finished, and gives true. A filled shadow UI gives false.
	/// </summary>
	private bool SetProduct(StoreProduct storeProduct, int index, bool finishedShadowDeals)
	{
		if (index >= m_basicCurrencyProducts.Count)
		{
			if (!m_shadowDealProduct.HasValidProduct)
			{
				m_shadowDealProduct.SetProduct(storeProduct, !finishedShadowDeals);
				return true;
			}
		}
		else
		{
			var uiStoreProduct = m_basicCurrencyProducts[index];
			uiStoreProduct.SetProduct(storeProduct);
			return true;
		}
		return false;
	}

	private bool MatchesShadowDeal(StoreProduct storeProduct)
	{
		if (m_shadowDealProduct != null)
		{
			return m_shadowDealProduct.ProductId == storeProduct.Identifier;
		}
		return false;
	}

	public void CheckForShadowDealPurchase(StoreProduct purchasedProduct)
	{
		if (MatchesShadowDeal(purchasedProduct))
		{
			// "obsidian_02" parses to 2, so the search starts at "obsidian_03".
			int purchasedProductIndex = GetProductIndexByName(purchasedProduct.Name);
			if (purchasedProductIndex < 0) { return; }
			purchasedProductIndex += 1;
			int tryCounter = 0;
			bool nextShadowDealFound = true;
			StoreProduct storeProduct = null;
			while (nextShadowDealFound)
			{
				string nextCurrencyName = string.Format("obsidian_0{0}", purchasedProductIndex++);
				if (TryGetProductByName(nextCurrencyName, out storeProduct))
				{
					nextShadowDealFound = false;
				}
				else
				{
					tryCounter++;
					if (tryCounter >= MaxTries)
					{
						nextShadowDealFound = false;
					}
				}
			}

			PlayerStateStore storeState = Singleton<PlayerState>.Instance.Store;
			// Null only after three misses, because each failed lookup sets the out value to null.
			if (storeProduct == null)
			{
				storeState.SetShadowDeal(string.Empty);
				storeState.SetShadowDealsFinished();
				DisableShadowDeal();
			}
			else
			{
				EnableShadowDeal(storeProduct.Identifier);
				storeState.SetShadowDeal(storeProduct.Identifier);
				m_shadowDealProduct.SetProduct(storeProduct, true);
			}

			// Refilling lets the bought product take a basic slot, since it no longer matches the
			// deal, while the new deal product is skipped.
			LoadBasicCurrencyProducts();
		}
	}

	/// <summary>
	/// Parses the text after the last '_' as an integer: "obsidian_02" gives 2. An empty name, a
	/// name without '_' or a non-numeric suffix gives -1.
	/// </summary>
	private int GetProductIndexByName(string productName)
	{
		int currencyIndex = -1;
		if (string.IsNullOrEmpty(productName)) { return currencyIndex; }
		string[] currencySplitNames = productName.Split('_');
		if (currencySplitNames.Length > 1)
		{
			string intCurrencyIndex = currencySplitNames[currencySplitNames.Length - 1];
			if (!int.TryParse(intCurrencyIndex, out currencyIndex))
			{
				currencyIndex = -1;
			}
		}

		return currencyIndex;
	}

	/// <summary>
	/// Looks up by identifier, unlike TryGetProductByName, which matches the display Name.
	/// </summary>
	private bool TryGetProduct(string productId, out StoreProduct product)
	{
		product = null;
		if (Singleton<StoreManager>.Instance.Catalogue.TryGetProduct(productId, out product))
        {
            return true;
		}
        return false;
	}

	private bool TryGetProductByName(string name, out StoreProduct product)
	{
		product = null;
		var allProducts = Singleton<StoreManager>.Instance.Catalogue.Products;
		// Takes the first product with this name; Find returns null when there is none.
		product = allProducts.Find(x => x.Name == name);
		return product != null;
	}
}
