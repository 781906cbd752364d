/*
 * Wraps a store product and its reward definition for UI code. When either is missing it returns
 * neutral values: empty strings for id and name, "--" for prices, zero for currency amounts and
 * false for the availability flags. Purchasing is delegated to MMStore.
 */
using UnityEngine;
using MelriLor;
using MelriLor.CrossPromo;
using MelriLor.Core;
using Definitions;

/// <summary>
/// Wrap over StoreProduct and RewardDefinition combination.
/// </summary>
public class MMStoreProduct
{
	/// <summary>
	/// Product property whose value is the reward id looked up in MonstersDatabase.
	/// </summary>
	private const string RewardIdentifierKey = "reward";

	MelriLor.Store.StoreProduct m_product;
	RewardDefinition m_rewardDefinition;

	public MMStoreProduct(MelriLor.Store.StoreProduct product)
	{
		if (product != null)
		{
			m_product = product;

			// Without this key, or with a null product, the reward stays null and the currency
			// getters return zero.
			if (product.Properties.ContainsKey(RewardIdentifierKey))
			{
				string rewardId = product.Properties[RewardIdentifierKey];
				m_rewardDefinition = MonstersDatabase.Instance.GetReward(rewardId);
			}
		}
	}

	public MMStoreProduct(MelriLor.Store.StoreProduct product, RewardDefinition reward)
	{
		if (product != null)
		{
			m_product = product;
			m_rewardDefinition = reward;
		}
	}

	public string ProductId { get { return m_product != null ? m_product.Identifier : string.Empty; } }
	public string ProductName { get { return m_product != null ? m_product.Name : string.Empty; } }

	public bool OnSale { get { return m_product != null && m_product.Sale != null; } }

	/// <summary>
	/// NormalPrice reads DefaultPurchaseInformation and SalePrice reads PurchaseInformation. Each
	/// price is shown only when its own pricing object is present.
	/// </summary>
	public bool NormalPriceInfoAvailable { get { return m_product != null && m_product.DefaultPurchaseInformation != null && m_product.DefaultPurchaseInformation.Pricing != null; } }
	public string NormalPrice { get { return NormalPriceInfoAvailable ? m_product.DefaultPurchaseInformation.Pricing.GetLocalisedPrice() : "--"; } }
	public bool SalePriceInfoAvailable { get { return m_product != null && m_product.PurchaseInformation != null && m_product.PurchaseInformation.Pricing != null; } }
	public string SalePrice { get { return SalePriceInfoAvailable ? m_product.PurchaseInformation.Pricing.GetLocalisedPrice() : "--"; } }

	public RewardDefinition Reward { get { return m_rewardDefinition; } }
	public int PremiumCurrency { get { return m_rewardDefinition != null ? m_rewardDefinition.PremiumCurrency : 0; } }
	public int AllianceCurrency { get { return m_rewardDefinition != null ? m_rewardDefinition.AllianceCurrency : 0; } }
	public int XPPotions { get { return m_rewardDefinition != null ? m_rewardDefinition.PotionsXP : 0; } }

	public AsyncStoreOperation Purchase(bool isSubscription = false)
	{
		// A null product is passed to MMStore.Purchase unchanged.
		return MMStore.Instance.Purchase(m_product, isSubscription);
	}
}
