using System.Collections.Generic;

namespace MelriLor.Store
{
	/// <summary>
	/// A product of the catalogue: the game's identifier and name, its properties (the reward it gives) and how
	/// it is bought on the platform store, at its normal price or under the sale put on it.
	/// </summary>
	public class StoreProduct
	{
		private SaleInformation m_sale;

		public string Identifier;
		public string Name;
		public string Category;
		public Dictionary<string, string> Properties = new Dictionary<string, string>();
		public PurchaseInformation DefaultPurchaseInformation;
		/// <summary>
		/// The platform purchase of each sale that has one, by sale name.
		/// </summary>
		public Dictionary<string, PurchaseInformation> SalePurchaseInformation = new Dictionary<string, PurchaseInformation>();

		/// <summary>
		/// Null when no sale is on or the sale has expired.
		/// </summary>
		public SaleInformation Sale
		{
			get { return m_sale != null && m_sale.Expires > System.DateTime.UtcNow ? m_sale : null; }
			set { m_sale = value; }
		}

		public PurchaseInformation PurchaseInformation
		{
			get
			{
				PurchaseInformation information;
				if (Sale != null && SalePurchaseInformation.TryGetValue(Sale.Name, out information))
				{
					return information;
				}
				return DefaultPurchaseInformation;
			}
		}
	}

	/// <summary>
	/// A purchase on the platform store: its product id there and, once the store has answered, its pricing.
	/// </summary>
	public class PurchaseInformation
	{
		public string PlatformIdentifier;
		public IPurchaseInformation Pricing;
	}

	public class PlatformPricing : IPurchaseInformation
	{
		private readonly decimal m_price;
		private readonly string m_localisedPrice;
		private readonly string m_currencyCode;

		public PlatformPricing(decimal price, string localisedPrice, string currencyCode)
		{
			m_price = price;
			m_localisedPrice = localisedPrice;
			m_currencyCode = currencyCode;
		}

		public decimal GetPrice() { return m_price; }
		public string GetLocalisedPrice() { return m_localisedPrice; }
		public string GetCurrencyCode() { return m_currencyCode; }
		public bool GetDiscountinued() { return false; }
	}
}
