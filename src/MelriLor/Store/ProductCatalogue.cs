/*
 * Parses the catalogue JSON into StoreProduct objects and looks them up by game identifier or by
 * platform store id. Load replaces the whole list and records the state it was given.
 */
using System.Collections.Generic;

namespace MelriLor.Store
{
	/// <summary>
	/// The products the store sells, as the catalogue file lists them.
	/// </summary>
	public class ProductCatalogue
	{
		public enum CatalogueState
		{
			None,
			Cached,
			Latest
		}

		public CatalogueState State { get; private set; }
		public List<StoreProduct> Products { get; private set; }

		public bool TryGetProduct(string identifier, out StoreProduct product)
		{
			// Returns false with a null product until a catalogue has loaded, or when no product
			// has that identifier.
			product = Products != null ? Products.Find(p => p.Identifier == identifier) : null;
			return product != null;
		}

		/// <summary>
		/// Finds the product bought through a platform id, its normal one or a sale's.
		/// </summary>
		public StoreProduct FindByPlatformIdentifier(string platformIdentifier)
		{
			if (Products == null)
			{
				return null;
			}
			// The first product in list order whose default platform id or any sale platform id
			// matches wins.
			return Products.Find(p => (p.DefaultPurchaseInformation != null && p.DefaultPurchaseInformation.PlatformIdentifier == platformIdentifier)
			                          || new List<PurchaseInformation>(p.SalePurchaseInformation.Values).Exists(i => i.PlatformIdentifier == platformIdentifier));
		}

		/// <summary>
		/// Reads {"products":[{"id","name","category","platform_id","sales":{sale name: platform id},"properties":{..}}]}.
		/// </summary>
		public void Load(IDictionary<string, object> data, CatalogueState state)
		{
			List<StoreProduct> products = new List<StoreProduct>();
			List<object> list = data != null ? data["products"] as List<object> : null;
			// With no products list the method returns before assigning, so the earlier Products
			// and State stay.
			if (list == null)
			{
				return;
			}

			foreach (object entry in list)
			{
				IDictionary<string, object> item = entry as IDictionary<string, object>;
				if (item == null)
				{
					continue;
				}

				StoreProduct product = new StoreProduct();
				product.Identifier = item["id"] as string;
				// Missing fields fall back: {"id":"gems"} alone gives name "gems", an empty
				// category and platform id "gems".
				product.Name = item.ContainsKey("name") ? item["name"] as string : product.Identifier;
				product.Category = item.ContainsKey("category") ? item["category"] as string : string.Empty;
				product.DefaultPurchaseInformation = new PurchaseInformation() { PlatformIdentifier = item.ContainsKey("platform_id") ? item["platform_id"] as string : product.Identifier };
				if (item.ContainsKey("sales") && item["sales"] is IDictionary<string, object>)
				{
					foreach (KeyValuePair<string, object> sale in (IDictionary<string, object>)item["sales"])
					{
						// A sale value that is not a string gives a null platform id.
						product.SalePurchaseInformation[sale.Key] = new PurchaseInformation() { PlatformIdentifier = sale.Value as string };
					}
				}
				if (item.ContainsKey("properties") && item["properties"] is IDictionary<string, object>)
				{
					foreach (KeyValuePair<string, object> property in (IDictionary<string, object>)item["properties"])
					{
						// Every property value becomes a string, for example the number 100
						// becomes "100".
						product.Properties[property.Key] = System.Convert.ToString(property.Value);
					}
				}
				products.Add(product);
			}

			Products = products;
			State = state;
		}
	}
}
